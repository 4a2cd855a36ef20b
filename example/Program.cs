/*
 * Runs one file through a full encrypt, detect and decrypt cycle from the command line. The file
 * is encrypted to FILE.enc, and the bitshift cipher is requested with a second argument. The
 * program then prints the three detection checks for the original and the encrypted file. Finally
 * it decrypts FILE.enc into FILE.dec and prints whether FILE.dec matches the original byte for
 * byte.
 */
using System;
using System.IO;
using System.Linq;
using Crypt;

namespace Example
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Example FILE [--bitshift]");
                return;
            }

            var inputFilename = args[0];
            var encryptedFilename = inputFilename + ".enc";
            var decryptedFilename = inputFilename + ".dec";
            // Only an exact second argument of "--bitshift" turns the flag on; any other second
            // argument is ignored.
            var useBitshift = args.Length > 1 && args[1] == "--bitshift";

            Console.WriteLine("EncryptFile: " + Cryptographer.EncryptFile(inputFilename, encryptedFilename, useBitshift));

            foreach (var filename in new[] { inputFilename, encryptedFilename })
                Console.WriteLine(filename + ": IsEncrypted " + Cryptographer.IsEncrypted(filename)
                    + ", IsAesEncrypted " + Cryptographer.IsAesEncrypted(filename)
                    + ", IsBitShiftEncrypted " + Cryptographer.IsBitShiftEncrypted(filename));

            // Decryption runs even when EncryptFile reported false; each result is only printed,
            // never acted on.
            Console.WriteLine("DecryptFile: " + Cryptographer.DecryptFile(encryptedFilename, decryptedFilename));
            // The File.Exists checks make a missing input or output print false instead of letting
            // ReadAllBytes throw.
            Console.WriteLine(decryptedFilename + " equals " + inputFilename + ": "
                + (File.Exists(inputFilename) && File.Exists(decryptedFilename)
                   && File.ReadAllBytes(decryptedFilename).SequenceEqual(File.ReadAllBytes(inputFilename))));
        }
    }
}
