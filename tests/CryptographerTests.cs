/*
 * Tests Cryptographer through both its file and stream APIs, for both the AES and bitshift
 * choices. Round trips must give back the original bytes, and the detection checks must agree with
 * the cipher that was chosen. Plain text and data starting with a ZIP signature must not count as
 * encrypted. Missing files must give false, and an unencrypted stream must give null from
 * DecryptStream. xUnit builds a new instance for each test, so every test works in its own fresh
 * temp directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Crypt.Tests
{
    public sealed class CryptographerTests : IDisposable
    {
        /// <summary>
        /// A random name under the temp path keeps test instances from sharing or overwriting each
        /// other's files.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public CryptographerTests()
        {
            Directory.CreateDirectory(directory);
        }

        public void Dispose()
        {
            // The delete is recursive, so the .enc and .dec outputs written during a test are
            // removed along with the inputs.
            Directory.Delete(directory, true);
        }

        private string WriteFile(string name, byte[] bytes)
        {
            var filename = Path.Combine(directory, name);
            File.WriteAllBytes(filename, bytes);
            return filename;
        }

        private static readonly byte[] Text = Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog, twice over.");

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EncryptFileThenDecryptFileGivesTheOriginalBack(bool useBitshift)
        {
            var input = WriteFile("plain.txt", Text);
            var encrypted = Path.Combine(directory, "plain.txt.enc");
            var decrypted = Path.Combine(directory, "plain.txt.dec");

            Assert.True(Cryptographer.EncryptFile(input, encrypted, useBitshift));
            // Checks that the output is not simply a copy of the input.
            Assert.NotEqual(Text, File.ReadAllBytes(encrypted));
            Assert.True(Cryptographer.IsEncrypted(encrypted));
            // Exactly one of the two cipher-specific checks must hold, chosen by the flag.
            Assert.Equal(!useBitshift, Cryptographer.IsAesEncrypted(encrypted));
            Assert.Equal(useBitshift, Cryptographer.IsBitShiftEncrypted(encrypted));

            Assert.True(Cryptographer.DecryptFile(encrypted, decrypted));
            Assert.Equal(Text, File.ReadAllBytes(decrypted));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EncryptStreamThenDecryptStreamGivesTheOriginalBack(bool useBitshift)
        {
            // The same returned stream goes through all three checks and then into DecryptStream,
            // so the test passes only if those checks leave it usable for decryption.
            var encrypted = Cryptographer.EncryptStream(new MemoryStream(Text), useBitshift);

            Assert.True(Cryptographer.IsEncrypted(encrypted));
            Assert.Equal(!useBitshift, Cryptographer.IsAesEncrypted(encrypted));
            Assert.Equal(useBitshift, Cryptographer.IsBitShiftEncrypted(encrypted));

            var decrypted = new MemoryStream();
            Cryptographer.DecryptStream(encrypted).CopyTo(decrypted);
            Assert.Equal(Text, decrypted.ToArray());
        }

        [Fact]
        public void PlainAndZipFilesAreNotEncrypted()
        {
            var plain = WriteFile("plain.txt", Text);
            // The first four bytes are the ZIP local file header signature, so detection must not
            // mistake a ZIP archive for encrypted output.
            var zip = WriteFile("archive.zip", new byte[] { 0x50, 0x4B, 0x03, 0x04 }.Concat(Text).ToArray());

            foreach (var filename in new[] { plain, zip })
            {
                Assert.False(Cryptographer.IsEncrypted(filename));
                Assert.False(Cryptographer.IsAesEncrypted(filename));
                Assert.False(Cryptographer.IsBitShiftEncrypted(filename));
            }
        }

        [Fact]
        public void EveryByteValueSurvivesTheBitshiftCipher()
        {
            // Range(0, 256) yields 0 through 255, so every possible byte value, including both
            // ends of the range, must come back unchanged.
            var allBytes = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            var input = WriteFile("all.bin", allBytes);
            var encrypted = Path.Combine(directory, "all.bin.enc");
            var decrypted = Path.Combine(directory, "all.bin.dec");

            Assert.True(Cryptographer.EncryptFile(input, encrypted, true));
            Assert.True(Cryptographer.DecryptFile(encrypted, decrypted));
            Assert.Equal(allBytes, File.ReadAllBytes(decrypted));
        }

        [Fact]
        public void MissingFilesAndUnencryptedStreamsFail()
        {
            var missing = Path.Combine(directory, "missing.txt");
            var output = Path.Combine(directory, "output.txt");

            Assert.False(Cryptographer.IsEncrypted(missing));
            Assert.False(Cryptographer.IsAesEncrypted(missing));
            Assert.False(Cryptographer.IsBitShiftEncrypted(missing));
            // Calling with two arguments relies on the default for the bitshift flag.
            Assert.False(Cryptographer.EncryptFile(missing, output));
            Assert.False(Cryptographer.DecryptFile(missing, output));
            // Plain data passed to DecryptStream must produce null, not an exception.
            Assert.Null(Cryptographer.DecryptStream(new MemoryStream(Text)));
        }
    }
}
