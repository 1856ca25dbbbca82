/*
 * Stream encryption for Encrypter. The output holds a random salt of SaltSize bytes, then a check
 * value of CheckSize bytes derived from the password and salt, then the ciphertext from the
 * algorithm that GetEncryptionAlgorithm builds from the same password and salt. Decrypt reads the
 * header in that same order and verifies the password before it decrypts anything.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Util.Common
{
    public partial class Encrypter
    {
        private const int SaltSize = 16;

        /// <summary>
        /// This must equal the length of GetHash's result, because Decrypt reads exactly this many
        /// bytes as the stored check value.
        /// </summary>
        private const int CheckSize = 32;

        /// <summary>
        /// 合并两个字节数组
        /// </summary>
        private static byte[] Combine(byte[] array1, byte[] array2)
        {
            byte[] combined = new byte[array1.Length + array2.Length];
            System.Buffer.BlockCopy(array1, 0, combined, 0, array1.Length);
            System.Buffer.BlockCopy(array2, 0, combined, array1.Length, array2.Length);
            return combined;
        }

        /// <summary>
        /// 密码校验值（与密钥的取法不同，不泄露密钥）
        /// </summary>
        private static byte[] GetCheckValue(string password, byte[] salt)
        {
            // The value is hash(salt + hash(password)). It therefore differs for every salt and is
            // not the key itself.
            return GetHash(Combine(salt, GetHash(Encoding.UTF8.GetBytes(password))));
        }

        /// <summary>
        /// 加密流：先写入随机盐和密码校验值，再写入密文
        /// </summary>
        private static void Encrypt(Stream fin, Stream fout, string password)
        {
            byte[] salt = GetSalt(SaltSize);
            byte[] check = GetCheckValue(password, salt);
            fout.Write(salt, 0, salt.Length);
            fout.Write(check, 0, check.Length);
            using (SymmetricAlgorithm sma = GetEncryptionAlgorithm(password, salt))
            {
                CryptoStream cout = new CryptoStream(fout, sma.CreateEncryptor(), CryptoStreamMode.Write);
                fin.CopyTo(cout);
                // FlushFinalBlock writes the last, padded block, which would otherwise be lost.
                // cout is not disposed, so fout stays open for the caller, since disposing a
                // CryptoStream closes its underlying stream.
                cout.FlushFinalBlock();
            }
        }

        /// <summary>
        /// 解密流：密码错误时在写出任何明文之前抛出 CryptoHelpException
        /// </summary>
        private static void Decrypt(Stream fin, Stream fout, string password)
        {
            byte[] salt = ReadFully(fin, SaltSize);
            byte[] check = ReadFully(fin, CheckSize);
            if (!AreEqual(check, GetCheckValue(password, salt)))
                throw new CryptoHelpException("密码错误或文件已损坏。");
            using (SymmetricAlgorithm sma = GetEncryptionAlgorithm(password, salt))
            {
                CryptoStream cin = new CryptoStream(fin, sma.CreateDecryptor(), CryptoStreamMode.Read);
                cin.CopyTo(fout);
            }
        }

        private static byte[] ReadFully(Stream fin, int size)
        {
            byte[] data = new byte[size];
            int read = 0, count;
            // Read may return fewer bytes than asked, so this loops until the buffer is full or
            // the stream ends. A short header raises CryptoHelpException.
            while (read < size && (count = fin.Read(data, read, size - read)) > 0)
                read += count;
            if (read < size)
                throw new CryptoHelpException("文件格式错误。");
            return data;
        }
    }
}
