/*
 * Round-trips data through the Encrypter helpers: file encryption with a password, SHA-1 of a
 * file, DES and AES on strings, and RSA encryption and signing. Each test also pins down failure
 * behaviour, such as which calls throw CryptoHelpException and which return an empty string.
 */
using System;
using System.IO;
using Util.Common;
using Xunit;

namespace Util.Tests
{
    public class EncrypterTests
    {
        [Fact]
        public void FileEncryptionRoundTripsAndRefusesAWrongPassword()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            byte[] data = new byte[5000];
            // A fixed seed gives the same 5000 bytes every run, far longer than a single cipher
            // block.
            new Random(1).NextBytes(data);
            File.WriteAllBytes(Path.Combine(dir, "plain"), data);
            Encrypter.EncryptFile(Path.Combine(dir, "plain"), Path.Combine(dir, "secret"), "pass word");
            Assert.NotEqual(data, File.ReadAllBytes(Path.Combine(dir, "secret")));
            Encrypter.DecryptFile(Path.Combine(dir, "secret"), Path.Combine(dir, "back"), "pass word");
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "back")));
            // A wrong password throws, and the output file is still created but left empty, as the
            // next line checks.
            Assert.Throws<CryptoHelpException>(() => Encrypter.DecryptFile(Path.Combine(dir, "secret"), Path.Combine(dir, "wrong"), "pass w0rd"));
            Assert.Equal(0, new FileInfo(Path.Combine(dir, "wrong")).Length);
        }

        [Fact]
        public void Sha1DesAndAes()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "abc");
            // Another handle holds the file open with read sharing, so SHA1File must open it in a
            // way compatible with that handle.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Encrypter.SHA1File(file));

            string des8 = Encrypter.DesEncrypt("机密 text", "k3y-8chr");
            // A longer key gives the same ciphertext, so only its first eight characters take
            // part; equal input also gives equal output.
            Assert.Equal(des8, Encrypter.DesEncrypt("机密 text", "k3y-8chr-and-more"));
            Assert.Equal("机密 text", Encrypter.DesDecrypt(des8, "k3y-8chr-and-more"));
            Assert.Equal("机密 text", Encrypter.DesDecrypt(des8, "k3y-8chr"));

            string key = Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 });
            string aes = Encrypter.AesEncrypt("明文 plain", key);
            Assert.Equal("明文 plain", Encrypter.AesDecrypt(aes, key));
            // Empty plain text gives an empty result rather than a ciphertext.
            Assert.Equal("", Encrypter.AesEncrypt("", key));
            // The key must be Base64 text of the key bytes; a key with spaces and punctuation is
            // not Base64 and throws.
            Assert.Throws<CryptoHelpException>(() => Encrypter.AesEncrypt("x", "bad key!"));
            // A wrong sixteen-byte key fails decryption with CryptoHelpException rather than
            // returning other text.
            Assert.Throws<CryptoHelpException>(() => Encrypter.AesDecrypt(aes, Convert.ToBase64String(new byte[16])));
        }

        [Fact]
        public void RsaEncryptionAndSignatures()
        {
            string privateKey, publicKey;
            Encrypter.RsaSetKeys(out privateKey, out publicKey);
            Assert.Equal("秘密", Encrypter.RsaDecrypt(Encrypter.RsaEncrypt("秘密", publicKey), privateKey));
            // Cipher text that cannot be decoded yields an empty string, not an exception.
            Assert.Equal("", Encrypter.RsaDecrypt("not base64", privateKey));
            string signature = Encrypter.RsaSignData("订单 42", privateKey);
            Assert.True(Encrypter.RsaVerifySign("订单 42", signature, publicKey));
            // Changing one character of the signed text makes verification fail.
            Assert.False(Encrypter.RsaVerifySign("订单 43", signature, publicKey));
        }
    }
}
