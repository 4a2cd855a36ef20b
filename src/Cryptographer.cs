/*
 * Picks between the Bitshift and Aes schemes. Encryption uses Aes unless the caller asks for
 * Bitshift. Detection and decryption test for the Bitshift header first and fall back to Aes for
 * anything without it. The stream overloads rely on each successful Bitshift header read rewinding
 * the stream to position 0 before the next step reads it.
 */
using System.IO;

namespace Crypt
{
    public static class Cryptographer
    {
        public static bool IsEncrypted(string inputFilename)
        {
            return Bitshift.IsEncryptedFile(inputFilename) || Aes.IsEncryptedFile(inputFilename);
        }
        public static bool IsEncrypted(Stream inputStream)
        {
            return Bitshift.IsEncryptedStream(inputStream) || Aes.IsEncryptedStream(inputStream);
        }

        public static bool IsAesEncrypted(string inputFilename)
        {
            // A Bitshift header rules out AES, even if the AES trial decryption would have
            // succeeded.
            return !Bitshift.IsEncryptedFile(inputFilename) && Aes.IsEncryptedFile(inputFilename);
        }
        public static bool IsAesEncrypted(Stream inputStream)
        {
            return !IsBitShiftEncrypted(inputStream) && Aes.IsEncryptedStream(inputStream);
        }

        public static bool IsBitShiftEncrypted(string inputFilename)
        {
            return Bitshift.IsEncryptedFile(inputFilename);
        }
        public static bool IsBitShiftEncrypted(Stream inputStream)
        {
            return Bitshift.IsEncryptedStream(inputStream);
        }

        public static bool EncryptFile(string inputFilename, string outputFilename, bool useBitshift = false)
        {
            return useBitshift ? Bitshift.EncryptFile(inputFilename, outputFilename) : Aes.EncryptFile(inputFilename, outputFilename);
        }
        public static Stream EncryptStream(Stream inputStream, bool useBitshift = false)
        {
            return useBitshift ? Bitshift.EncryptStream(inputStream) : Aes.EncryptStream(inputStream);
        }

        public static bool DecryptFile(string inputFilename, string outputFilename)
        {
            // Any input without the Bitshift header, including unencrypted files, goes to
            // Aes.DecryptFile, which returns false if decryption fails.
            return Bitshift.IsEncryptedFile(inputFilename) ? Bitshift.DecryptFile(inputFilename, outputFilename) : Aes.DecryptFile(inputFilename, outputFilename);
        }
        public static Stream DecryptStream(Stream inputStream)
        {
            return Bitshift.IsEncryptedStream(inputStream) ? Bitshift.DecryptStream(inputStream) : Aes.DecryptStream(inputStream);
        }
    }
}
