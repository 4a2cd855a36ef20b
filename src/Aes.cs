/*
 * Encrypts and decrypts whole files or streams with one fixed AES key and IV, which the static
 * constructor loads from an embedded resource into a shared RijndaelManaged instance. Each public
 * method reads its entire input into a byte array and passes it through a CryptoStream built from
 * a fresh encryptor or decryptor. Failure is reported by returning false or null instead of
 * throwing. Detection works by trial: input that does not start with the ZIP signature and
 * decrypts without error to at least one byte counts as encrypted.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;

namespace Crypt
{
    internal static class Aes
    {
        /// <summary>
        /// Compared with the first four input bytes via BitConverter.ToInt32. A match means the
        /// input is not encrypted, and input shorter than four bytes makes ToInt32 throw into the
        /// catch, which also gives false.
        /// </summary>
        private const int ZIP_MAGIC_HEADER = 0x04034b50;

        private static readonly RijndaelManaged RijndaelManaged;

        public static bool IsEncryptedFile(string inputFilename)
        {
            try
            {
                using (var inputStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read, FileShare.None))
                    return IsEncryptedStream(inputStream);
            }
            catch
            {
                return false;
            }
        }

        public static bool IsEncryptedStream(Stream inputStream)
        {
            try
            {
                // Reads from the current position into a buffer sized to the whole stream. A null
                // stream throws here, and the null-conditional seek in the finally keeps that path
                // from throwing a second time.
                var bytes = new byte[inputStream.Length];

                inputStream.Read(bytes, 0, bytes.Length);

                if (BitConverter.ToInt32(bytes, 0) == ZIP_MAGIC_HEADER)
                    return false;

                using (var cryptoTransform = RijndaelManaged.CreateDecryptor())
                using (var memoryStream = new MemoryStream(bytes))
                using (var decryptStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read))
                {
                    var decryptedBytes = new byte[inputStream.Length];

                    // Data that is not whole-block ciphertext under this key usually fails the
                    // default padding check and throws, which the catch turns into false. A
                    // successful read of at least one byte gives true.
                    return decryptStream.Read(decryptedBytes, 0, decryptedBytes.Length) > 0;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // Rewinds on every path so the caller can read or decrypt the same stream next.
                inputStream?.Seek(0, SeekOrigin.Begin);
            }
        }

        public static bool EncryptFile(string inputFilename, string outputFilename)
        {
            try
            {
                using (var inputStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read, FileShare.None))
                using (var outputStream = new FileStream(outputFilename, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var cryptoTransform = RijndaelManaged.CreateEncryptor())
                using (var encryptStream = new CryptoStream(outputStream, cryptoTransform, CryptoStreamMode.Write))
                {
                    var bytes = new byte[inputStream.Length];

                    inputStream.Read(bytes, 0, bytes.Length);
                    encryptStream.Write(bytes, 0, bytes.Length);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static Stream EncryptStream(Stream inputStream)
        {
            try
            {
                var outputStream = new MemoryStream();

                using (var cryptoTransform = RijndaelManaged.CreateEncryptor())
                using (var encryptStream = new CryptoStream(outputStream, cryptoTransform, CryptoStreamMode.Write))
                {
                    var bytes = new byte[inputStream.Length];

                    inputStream.Read(bytes, 0, bytes.Length);
                    encryptStream.Write(bytes, 0, bytes.Length);
                    outputStream.Flush();
                }

                // Disposing the CryptoStream writes the final padded block and closes
                // outputStream. Its bytes are therefore copied out with ToArray, which still works
                // on a closed MemoryStream, into a new stream at position 0.
                return new MemoryStream(outputStream.ToArray());
            }
            catch
            {
                return null;
            }
        }

        public static bool DecryptFile(string inputFilename, string outputFilename)
        {
            try
            {
                using (var inputStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read, FileShare.None))
                using (var outputStream = new FileStream(outputFilename, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var cryptoTransform = RijndaelManaged.CreateDecryptor())
                using (var decryptStream = new CryptoStream(inputStream, cryptoTransform, CryptoStreamMode.Read))
                {
                    // The buffer is sized to the ciphertext, which is never shorter than the
                    // plaintext. Padding removal makes the returned count smaller: for example, 20
                    // plaintext bytes are stored as 32, and only 20 are written back.
                    var bytes = new byte[inputStream.Length];
                    var decryptedBytesCount = decryptStream.Read(bytes, 0, bytes.Length);

                    outputStream.Write(bytes, 0, decryptedBytesCount);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static Stream DecryptStream(Stream inputStream)
        {
            try
            {
                using (var cryptoTransform = RijndaelManaged.CreateDecryptor())
                {
                    var outputStream = new MemoryStream();

                    using (var decryptStream = new CryptoStream(inputStream, cryptoTransform, CryptoStreamMode.Read))
                    {
                        var bytes = new byte[inputStream.Length];
                        var decryptedBytesCount = decryptStream.Read(bytes, 0, bytes.Length);

                        outputStream.Write(bytes, 0, decryptedBytesCount);
                        outputStream.Flush();
                    }

                    outputStream.Position = 0;

                    return outputStream;
                }
            }
            catch
            {
                return null;
            }
        }

        private sealed class KeyResourceBinder : SerializationBinder
        {
            /// <summary>
            /// Limits BinaryFormatter to List&lt;byte&gt;. Any other type named in the resource
            /// data aborts deserialization with a SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType(typeName + ", " + assemblyName);

                if (type == typeof(List<byte>))
                    return type;

                throw new SerializationException("Unexpected type in key resource: " + typeName);
            }
        }

        /// <summary>
        /// Runs once, before the first call into Aes. If the resource is missing or holds fewer
        /// than 31 bytes, this throws, and callers see a TypeInitializationException outside the
        /// methods' own catch blocks.
        /// </summary>
        static Aes()
        {
            using (var resourceStream = Assembly.GetAssembly(typeof(Aes)).GetManifestResourceStream("Crypt.key.bin"))
            {
                var keyAndIV = (List<byte>)new BinaryFormatter { Binder = new KeyResourceBinder() }.Deserialize(resourceStream);

                // The key is bytes 0 to 15, a 128-bit key. The IV is the 0x10 bytes starting at
                // index 0x0F, which is bytes 15 to 30, so byte 15 appears in both.
                RijndaelManaged = new RijndaelManaged
                {
                    Key = keyAndIV.GetRange(0, 0x10).ToArray(),
                    IV = keyAndIV.GetRange(0x0F, 0x10).ToArray(),
                };
            }
        }
    }
}
