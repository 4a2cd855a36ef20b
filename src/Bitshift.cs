/*
 * Obscures data with a fixed byte-for-byte substitution instead of a key. Encryption prepends a
 * 16-byte ASCII header and maps every byte, header included, through EncryptByte. Decryption maps
 * the bytes after the header back with DecryptByte and drops the first 16. Detection decodes only
 * the first 16 bytes and compares them to the header text. Each public method reads its whole
 * input with a single Read call and catches exceptions, returning false or null rather than
 * throwing.
 */
using System;
using System.IO;
using System.Text;

namespace Crypt
{
    public static class Bitshift
    {
        private const string CRYPT_HDR_CONTENT = "MSDCrypt V  1.00";
        /// <summary>
        /// Must equal the ASCII length of CRYPT_HDR_CONTENT, which is 16 characters. The encrypt
        /// methods copy exactly this many header bytes.
        /// </summary>
        private const int CRYPT_HDR_SIZE = 16;

        /// <summary>
        /// Permutes byte values by range: 128-255 become 32-159, 32-127 become 160-255, 16-30
        /// become 1-15 and 1-15 become 16-30. Values 0 and 31 are left unchanged, so every output
        /// value comes from exactly one input. Example: 'A' (65) becomes 193.
        /// </summary>
        private static void EncryptByte(ref byte byteToEncrypt)
        {
            if (byteToEncrypt >= 128)
            {
                byteToEncrypt -= 96;
            }
            else if (byteToEncrypt >= 32)
            {
                byteToEncrypt += 128;
            }
            else if (byteToEncrypt == 31)
            {
                // do nothing...
            }
            else if (byteToEncrypt >= 16)
            {
                byteToEncrypt -= 15;
            }
            else if (byteToEncrypt >= 1)
            {
                byteToEncrypt += 15;
            }
        }
        /// <summary>
        /// Exact inverse of EncryptByte: 160-255 return to 32-127, 32-159 to 128-255, 16-30 to 1-15
        /// and 1-15 to 16-30. Example: 193 becomes 65, and 104, which came from 200, becomes 200
        /// again.
        /// </summary>
        private static void DecryptByte(ref byte byteToDecrypt)
        {
            if (byteToDecrypt >= 160)
            {
                byteToDecrypt -= 128;
            }
            else if (byteToDecrypt >= 32)
            {
                byteToDecrypt += 96;
            }
            else if (byteToDecrypt == 31)
            {
                // do nothing...
            }
            else if (byteToDecrypt >= 16)
            {
                byteToDecrypt -= 15;
            }
            else if (byteToDecrypt >= 1)
            {
                byteToDecrypt += 15;
            }
        }

        public static bool IsEncryptedStream(Stream inputStream)
        {
            try
            {
                var hdrBytes = new byte[CRYPT_HDR_SIZE];

                // Reads from the current position. A stream with fewer than 16 bytes left is
                // reported as not encrypted.
                if (inputStream.Read(hdrBytes, 0, hdrBytes.Length) != CRYPT_HDR_SIZE)
                    return false;

                for (var i = 0; i < hdrBytes.Length; i++)
                    DecryptByte(ref hdrBytes[i]);

                var result = Equals(Encoding.ASCII.GetString(hdrBytes), CRYPT_HDR_CONTENT);

                // Rewinding lets a following DecryptStream or AES check read the stream from its
                // first byte.
                inputStream.Seek(0, SeekOrigin.Begin); // return back to begining of stream

                return result;
            }
            catch { }
            return false;
        }
        public static bool IsEncryptedFile(string inputFilename)
        {
            try
            {
                using (FileStream inputStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read, FileShare.None))
                    return IsEncryptedStream(inputStream);
            }
            catch { }
            return false;
        }

        public static Stream EncryptStream(Stream inputStream)
        {
            try
            {
                // The output is the header plus the content, so a 100-byte input yields a 116-byte
                // result whose first 16 bytes are the encoded header.
                var bytesToEncrypt = new byte[CRYPT_HDR_SIZE + inputStream.Length];
                var outputStream = new MemoryStream();

                Array.Copy(Encoding.ASCII.GetBytes(CRYPT_HDR_CONTENT), bytesToEncrypt, CRYPT_HDR_SIZE);

                // The single Read must return all Length bytes. Otherwise nothing is written, and
                // the caller gets an empty stream at position 0 rather than null.
                if (inputStream.Read(bytesToEncrypt, CRYPT_HDR_SIZE, bytesToEncrypt.Length - CRYPT_HDR_SIZE) == inputStream.Length)
                {
                    for (var i = 0; i < bytesToEncrypt.Length; i++)
                        EncryptByte(ref bytesToEncrypt[i]);

                    outputStream.Write(bytesToEncrypt, 0, bytesToEncrypt.Length);
                    outputStream.Flush();
                }

                outputStream.Seek(0, SeekOrigin.Begin);
                return outputStream;
            }
            catch { }
            return null;
        }
        public static Stream DecryptStream(Stream inputStream)
        {
            try
            {
                var bytesToDecrypt = new byte[inputStream.Length];

                if (inputStream.Read(bytesToDecrypt, 0, bytesToDecrypt.Length) == inputStream.Length)
                {
                    for (var i = CRYPT_HDR_SIZE; i < bytesToDecrypt.Length; i++)
                        DecryptByte(ref bytesToDecrypt[i]);

                    // Wraps the same array without copying, starting after the header. Input
                    // shorter than 16 bytes gives a negative count, which throws, so the method
                    // returns null; the header's content itself is not checked here.
                    return new MemoryStream(bytesToDecrypt, CRYPT_HDR_SIZE, bytesToDecrypt.Length - CRYPT_HDR_SIZE);
                }
            }
            catch { }
            return null;
        }

        public static bool EncryptFile(string inputFilename, string outputFilename)
        {
            try
            {
                using (FileStream inputStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read, FileShare.None))
                using (FileStream outputStream = new FileStream(outputFilename, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var bytesToEncrypt = new byte[CRYPT_HDR_SIZE + inputStream.Length];

                    Array.Copy(Encoding.ASCII.GetBytes(CRYPT_HDR_CONTENT), bytesToEncrypt, CRYPT_HDR_SIZE);

                    if (inputStream.Read(bytesToEncrypt, CRYPT_HDR_SIZE, bytesToEncrypt.Length - CRYPT_HDR_SIZE) == inputStream.Length)
                    {
                        for (var i = 0; i < bytesToEncrypt.Length; i++)
                            EncryptByte(ref bytesToEncrypt[i]);

                        outputStream.Write(bytesToEncrypt, 0, bytesToEncrypt.Length);

                        return true;
                    }
                }
            }
            catch { }
            return false;
        }
        public static bool DecryptFile(string inputFilename, string outputFilename)
        {
            try
            {
                using (FileStream inputStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read, FileShare.None))
                using (FileStream outputStream = new FileStream(outputFilename, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var bytesToDecrypt = new byte[inputStream.Length];

                    if (inputStream.Read(bytesToDecrypt, 0, bytesToDecrypt.Length) == inputStream.Length)
                    {
                        for (var i = CRYPT_HDR_SIZE; i < bytesToDecrypt.Length; i++)
                            DecryptByte(ref bytesToDecrypt[i]);

                        // Writes everything after the header. FileMode.Create has already
                        // truncated the output file before the read, so when false is returned
                        // that file can exist and be empty.
                        outputStream.Write(bytesToDecrypt, CRYPT_HDR_SIZE, bytesToDecrypt.Length - CRYPT_HDR_SIZE);

                        return true;
                    }
                }
            }
            catch { }
            return false;
        }
    }
}
