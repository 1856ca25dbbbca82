/*
 * Gathers symmetric, asymmetric and hash helpers as static methods: DES and AES turn strings into
 * hex or Base64 ciphertext and back, the RSA methods exchange XML key strings and Base64 data, and
 * the SHA-1 helpers return hex digests of files or salted strings. GetEncryptionAlgorithm builds a
 * Rijndael instance from a password and an optional salt by chaining GetMD5Hash, UTF-16 encoding
 * and SHA-256. EncryptFile and DecryptFile open the two file streams and hand them to Encrypt and
 * Decrypt. The only shared state is the static RNG read by GetSalt, and each encrypt/decrypt pair
 * only round-trips when both sides use the same key and the same text encoding.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Security.Permissions;

namespace Util.Common
{
    public partial class Encrypter
    {
        /// <summary>
        /// Derives both the 32-byte key and the 16-byte IV from one SHA-256 digest of the password
        /// material, so the same password and salt always rebuild the same Rijndael instance; the
        /// 16-byte IV matches Rijndael's default 128-bit block.
        /// </summary>
        private static SymmetricAlgorithm GetEncryptionAlgorithm(
           string password, byte[] salt)
        {

            // The password is first replaced by the 32-character upper-case hex string from
            // GetMD5Hash, and it is that string, not the raw password, whose UTF-16 bytes are
            // hashed below.
            password = GetMD5Hash(password);
            byte[] key = new byte[32];
            byte[] IV = new byte[16];
            byte[] temp = new byte[32];
            byte[] combined;


            // 将密码转换为字节数组和
            // 添加Salt
            byte[] pwd = new UnicodeEncoding().GetBytes(password);
            // A null salt hashes the password bytes alone, while any non-null salt, even an empty
            // array, goes through Combine, so the same salt must be supplied every time the
            // algorithm is rebuilt for the same data.
            if (salt != null)

                combined = Combine(pwd, salt);
            else

                combined = pwd;





            // 哈希combined
            temp = GetHash(combined);

            // Key bytes are copied from the digest at the same index. The IV is written twice
            // over: first from the upper half of the digest while i is below 16, then from the
            // lower half for i from 16 on, and those later writes are the ones kept.
            for (int i = 1; i < 32; i++)
            {
                if (i < 16)
                {
                    key[i] = temp[i];
                    IV[i] = temp[(16 + i)];
                }
                else
                {
                    key[i] = temp[i];
                    IV[(i - 16)] = temp[(i - 16)];
                }
            }

            return new RijndaelManaged { Key = key, IV = IV };
        }


        /// <summary>
        /// One generator shared by every GetSalt call, created when the class is first used.
        /// </summary>
        static RandomNumberGenerator RNG = new RNGCryptoServiceProvider();


        /// <summary>
        /// Hashes the password with MD5 under Encoding.Default and turns the 16 digest bytes into
        /// 32 upper-case hex characters. It then hashes that hex text again and hex-encodes the
        /// second digest. The result is the first length characters, so the default 32 returns the
        /// whole string and a length above 32 makes ToString throw. Encoding.Default can differ
        /// between platforms, so non-ASCII passwords may hash differently on another host.
        /// </summary>
        private static string GetMD5Hash(string password, int length = 32)
        {

            System.Security.Cryptography.MD5CryptoServiceProvider Md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] data;
            byte[] sData;
            data = Md5.ComputeHash(System.Text.Encoding.Default.GetBytes(password));
            StringBuilder sb = new StringBuilder();

            foreach (byte b in data)
            {
                sb.Append(b.ToString("X2"));
            }
            sData = Md5.ComputeHash(System.Text.Encoding.Default.GetBytes(sb.ToString()));
            sb = new StringBuilder();
            foreach (byte b1 in sData)
            {
                sb.Append(b1.ToString("X2").Substring(0, 2));
            }
            return sb.ToString(0, length);
        }

        /// <summary>
        /// Returns the 32-byte SHA-256 digest that GetEncryptionAlgorithm splits into key and IV.
        /// </summary>
        private static byte[] GetHash(byte[] input)
        {

            SHA256Managed SHA256 = new SHA256Managed();

            return SHA256.ComputeHash(input);


        }

        /// <summary>
        /// Compares element by element and returns false at the first difference or when the
        /// lengths differ; two empty arrays compare equal, and a null argument throws on Length.
        /// </summary>
        private static bool AreEqual(byte[] array1, byte[] array2)
        {


            if (array1.Length == array2.Length)
            {
                for (int i = 0; i < array1.Length; i++)
                {
                    if (array1[i] != array2[i])

                        return false;
                }
                return true;
            }
            return false;


        }

        /// <summary>
        /// Fills a new array of size bytes from the shared RNG; a size of zero gives an empty
        /// array.
        /// </summary>
        private static byte[] GetSalt(int size)
        {


            byte[] data = new byte[size];
            RNG.GetBytes(data);


            return data;
        }
        /// <summary>
        /// Opens the input for reading and creates or truncates the output before passing both
        /// streams to Encrypt, so an existing outFile is emptied even if Encrypt then fails; the
        /// nested using blocks close the output before the input.
        /// </summary>
        public static void EncryptFile(string inFile, string outFile, string password)
        {


            // 创建输出文件
            using (FileStream fsIn = new FileStream(inFile, FileMode.Open, FileAccess.Read))
            {
                using (FileStream fsOut = new FileStream(outFile, FileMode.Create, FileAccess.Write))
                {
                    Encrypt(fsIn, fsOut, password);
                }
            }
        }

        /// <summary>
        /// Same ordering as EncryptFile: the output file is created or truncated before Decrypt
        /// runs, and both streams are closed when it returns or throws.
        /// </summary>
        public static void DecryptFile(string inFile, string outFile, string password)
        {
            using (FileStream fsIn = new FileStream(inFile, FileMode.Open, FileAccess.Read))
            {
                using (FileStream fsOut = new FileStream(outFile, FileMode.Create, FileAccess.Write))
                {
                    Decrypt(fsIn, fsOut, password);
                }
            }
        }


        /// <summary>
        /// SHA1加密文件
        /// </summary>
        /// <param name="fileName">要加密的文件</param>
        /// <returns>SHA1加密后的值</returns>
        public static string SHA1File(string fileName)
        {
            // Streams the file through SHA-1 rather than loading it whole and returns 40
            // lower-case hex characters via byteHash2Str; FileShare.ReadWrite lets the hash be
            // taken while another process has the file open for writing.
            try
            {
                //读取文件
                FileStream getFile = new FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                //创建SHA1对象
                System.Security.Cryptography.SHA1 getSHA1 = System.Security.Cryptography.SHA1.Create();
                //计算加密值
                byte[] byteSHA1 = getSHA1.ComputeHash(getFile);
                getFile.Close();
                return byteHash2Str(byteSHA1);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// sha1加密字符串，参数salt为密码加盐用到的随机数
        /// </summary>
        ///<param name="text">要加密的文本</param>
        ///<param name="salt">盐</param>
        ///<returns>加密后的值</returns>
        internal static string ComputeHash(string text, string salt)
        {
            System.Security.Cryptography.SHA1 sha;
            UTF8Encoding enc;
            string sResult = "";
            // Text and salt are joined before hashing, so ("ab","c") gives the same digest as
            // ("a","bc"). String concatenation turns null operands into empty text, so temp is
            // never null, and an empty result comes only when both inputs are null or empty.
            string temp = text+salt;
            if (temp != null && temp.Length != 0)
            {
                sha = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                enc = new UTF8Encoding();
                byte[] dataToHash = enc.GetBytes(temp);
                byte[] dataHashed = sha.ComputeHash(dataToHash);
                // BitConverter yields dash-separated pairs; removing the dashes leaves 40
                // upper-case hex characters for the 20-byte digest, unlike the lower-case output
                // of SHA1File.
                sResult = BitConverter.ToString(dataHashed).Replace("-", "");
            }
            return sResult;
        }

        /// <summary>
        /// Byte转换为string
        /// </summary>
        ///<param name="bHash">加密后的值</param>
        ///<returns>string字符值</returns>
        private static string byteHash2Str(byte[] bHash)
        {
            string strHash = "";
            for (int i = 0; i < bHash.Length; i++)
            {
                // Each byte is formatted without padding and then left-padded, so 0x0A becomes "a"
                // and then "0a"; the result is always two lower-case characters per byte.
                strHash = strHash + bHash[i].ToString("x").PadLeft(2, '0');
            }
            return strHash;
        }


        # region DES对称性加密解密

        /// <summary>
        /// Des对称性加密
        /// </summary>
        /// <param name="text">待加密的值</param>
        /// <param name="sKey">加密的key,使用8位的，16位将取前8位的值</param>
        /// <returns>加密后的值</returns>
        public static string DesEncrypt(string text, string sKey)
        {

            // Null or empty text returns null here, while DesDecrypt returns an empty string for
            // the same input, so the pair is not an exact inverse on empty values.
            string sResult = null;
            if (text != null && text.Length != 0)
            {
                System.Security.Cryptography.DESCryptoServiceProvider DES = new System.Security.Cryptography.DESCryptoServiceProvider();
                UTF8Encoding utf8 = new UTF8Encoding();
                // The plain text is read with Encoding.Default and DesDecrypt decodes with
                // Encoding.Default as well, so both ends must run with the same default.
                byte[] inputByteArray = System.Text.Encoding.Default.GetBytes(text);
                // DES takes exactly 8 key bytes: longer keys are cut to their first 8 characters,
                // and a key shorter than 8 characters makes the Key setter throw. The same 8 bytes
                // also serve as the IV, so equal text and key always give equal ciphertext.
                if (sKey.Length > 8) sKey = sKey.Substring(0, 8);
                DES.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
                DES.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                CryptoStream cs = new CryptoStream(ms, DES.CreateEncryptor(), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the padded last block. The cipher length is the next
                // multiple of 8 above the text length, so 5 text bytes give 8 cipher bytes (16 hex
                // characters) and 8 text bytes give 16.
                cs.FlushFinalBlock();
                StringBuilder ret = new StringBuilder();
                foreach (byte b in ms.ToArray())
                {
                    // Two upper-case hex characters per cipher byte, the form DesDecrypt parses
                    // back pair by pair.
                    ret.AppendFormat("{0:X2}", b);
                }
                sResult = ret.ToString();
            }
            return sResult;
        }

        /// <summary>
        /// des解密(对称)
        /// </summary>
        /// <param name="text">待解密的值</param>
        /// <param name="sKey">密钥</param>
        ///<returns>解密后的值</returns>
        public static string DesDecrypt(string text, string sKey)
        {
            string sResult = "";
            if (text != null && text.Length != 0)
            {
                System.Security.Cryptography.DESCryptoServiceProvider DES = new System.Security.Cryptography.DESCryptoServiceProvider();
                // Each pair of hex characters becomes one byte. An odd-length input loses its last
                // character, and a pair that isn't hex makes Convert.ToInt32 throw.
                Byte[] inputByteArray = new byte[text.Length / 2];
                for (int x = 0; x < text.Length / 2; x++)
                {
                    int i = (Convert.ToInt32(text.Substring(x * 2, 2), 16));
                    inputByteArray[x] = (byte)i;
                }
                // The key is cut and reused as IV exactly as in DesEncrypt. A different key or
                // text not produced by DesEncrypt usually makes FlushFinalBlock throw on invalid
                // padding.
                if (sKey.Length > 8) sKey = sKey.Substring(0, 8);
                DES.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
                DES.IV = ASCIIEncoding.ASCII.GetBytes(sKey);
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                CryptoStream cs = new CryptoStream(ms, DES.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                StringBuilder ret = new StringBuilder();
                sResult = System.Text.Encoding.Default.GetString(ms.ToArray());

            }
            return sResult;
        }
        #endregion

        #region RSA非对称加解密
        #region 生成
        /// <summary>
        ///   使用RSA算法生成一对密钥：str_Private_Key及str_Public_Key.  
        /// </summary>
        /// <param name="str_Private_Key"></param>
        /// <param name="str_Public_Key"></param>
        public static void RsaSetKeys(out string str_Private_Key, out string str_Public_Key)
        {
            try
            {
                // Creates a fresh 1024-bit pair on each call. The private XML also contains the
                // public parameters, so it can be passed wherever these methods take a public key.
                RSACryptoServiceProvider objProvider = new RSACryptoServiceProvider(1024);
                str_Private_Key = objProvider.ToXmlString(true);
                str_Public_Key = objProvider.ToXmlString(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region AES加解密

        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="input">加密字符</param>
        /// <param name="key">密钥</param>
        public static string AesEncrypt(string input, string key)
        {

            // Null and empty input are returned unchanged without touching the key.
            if (input == null) return null;
            else if (input == "") return "";
            try
            {
                // The key string must be Base64 of 16, 24 or 32 bytes; for example, 24 Base64
                // characters decode to 16 bytes and select a 128-bit key. Any other length, bad
                // Base64 or encryption error ends in CryptoHelpException.
                var b64Key = Convert.FromBase64String(key); //从Base64解密
                var bytes = Encoding.UTF8.GetBytes(input); //替换Encoding.Unicode
                // ECB uses no IV, so the same input and key always give the same output. PKCS7
                // pads to 16-byte blocks, so "abc" yields 16 cipher bytes and 24 Base64
                // characters.
                var aes = new RijndaelManaged//(128bit)
                  {
                      Key = b64Key,
                      Mode = CipherMode.ECB,
                      Padding = PaddingMode.PKCS7
                  };
                var encrypted = aes.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length);
                return Convert.ToBase64String(encrypted);
            }
            catch { throw new CryptoHelpException("AES.Encrypt fail."); }

        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="input">解密字符</param>
        /// <param name="key">密钥</param>
        public static string AesDecrypt(string input, string key)
        {
            if (input == null) return null;
            else if (input == "") return "";
            try
            {
                var b64Key = Convert.FromBase64String(key);//从Base64解密
                // The input must be Base64 produced by AesEncrypt with the same key. A wrong key
                // or damaged data normally fails on padding and surfaces as CryptoHelpException,
                // and the plain bytes are read back as UTF-8 to match the encryptor.
                var toEncryptArray = Convert.FromBase64String(input);
                var aes = new RijndaelManaged()//(128bit)
                  {
                      Key = b64Key,
                      Mode = CipherMode.ECB,
                      Padding = PaddingMode.PKCS7
                  };
                var bytes = aes.CreateDecryptor().TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                return Encoding.UTF8.GetString(bytes); //替换Encoding.Unicode
            }
            catch { throw new CryptoHelpException("AES.Decrypt fail."); }
        }
        #endregion
        #region RSA私钥加密
        /// <summary>
        /// RSA 数据私钥加密 
        /// </summary>
        /// <param name="str_Text"></param>
        /// <param name="str_Private_Key"></param>
        public static string RsaEncrypt(string str_Text, string str_Private_Key)
        {
            // Nothing is caught here, unlike RsaDecrypt: malformed key XML or over-long text
            // throws to the caller.
            string result = "";
            //创建新的加密和解密服务提供程序，每次创造一对新的独特密钥  
            System.Security.Cryptography.RSACryptoServiceProvider RSACSP = new System.Security.Cryptography.RSACryptoServiceProvider();
            //初始化一个 RSACryptoServiceProvider 类的新实例。该类是非托管 Microsoft 加密 API (CryptoAPI)  
            //的 RSA 算法的实现。使用构造函数的这一重载指定密钥容器参数，并添加一个名为 System.Security.Cryptography.CspParameters  
            //的布尔参数来指定密钥对是否以持久方式存储。此类提供非对称加密和解密功能，如 XML-Encryption 规范中所定义  
            byte[] str_Encrypted;
            //根据指定的特里ing返回Unicode 字符串对应的 byte 数组。  
            byte[] arr_Text = System.Text.Encoding.Unicode.GetBytes(str_Text);
            // RSA encryption uses only the public parameters of the loaded key, so either XML
            // string from RsaSetKeys works. The text was encoded as UTF-16, two bytes per
            // character, and with PKCS#1 v1.5 padding (the false argument) a 1024-bit key takes at
            // most 117 bytes, about 58 characters.
            RSACSP.FromXmlString(str_Private_Key);
            //使用FromXmlString()方法设置RSAClass对象的key（密钥）  
            str_Encrypted = RSACSP.Encrypt(arr_Text, false);
            // The cipher length is fixed by the key size: 128 bytes for a 1024-bit key, which is
            // 172 Base64 characters.
            result = Convert.ToBase64String(str_Encrypted);
            return result;
        }
        #endregion
        #region RSA公钥解密
        /// <summary>
        ///   RSA 数据公钥解密  
        /// </summary>
        /// <param name="str_Cypher_Text"></param>
        /// <param name="str_Private_Key"></param>
        public static string RsaDecrypt(string str_Cypher_Text, string str_Private_Key)
        {
            // Every failure, including a public-only key, bad Base64 or a key that doesn't match,
            // is swallowed and returns an empty string, so a caller cannot tell a failure from an
            // encrypted empty string.
            string result = "";

            try
            {
                //创建新的加密和解密服务提供程序，每次创造一对新的独特密钥  
                System.Security.Cryptography.RSACryptoServiceProvider RSASP = new System.Security.Cryptography.RSACryptoServiceProvider();
                //初始化一个 RSACryptoServiceProvider 类的新实例。该类是非托管 Microsoft 加密 API (CryptoAPI) 的 RSA 算法的实现。  
                //使用构造函数的这一重载指定密钥容器参数，并添加一个名为 System.Security.Cryptography.CspParameters 的布尔参数来指定密钥对是  
                //否以持久方式存储。此类提供非对称加密和解密功能，如 XML-Encryption 规范中所定义  
                byte[] arr_Cypher_Text;
                //该类用于将 Unicode 字符编码为 UTF-8 编码的字节序列和将 UTF-8 编码的字节序列解码为 Unicode 字符  
                UnicodeEncoding arr_Converter = new UnicodeEncoding();
                byte[] arr_Decrypted;
                // Decrypt needs the private parameters, so this must be the private XML from
                // RsaSetKeys.
                RSASP.FromXmlString(str_Private_Key);
                //从Base64字符串加密证书信息  
                arr_Cypher_Text = Convert.FromBase64String(str_Cypher_Text);
                //是否使用PKCS#1公钥加密方法  
                arr_Decrypted = RSASP.Decrypt(arr_Cypher_Text, false);
                // UnicodeEncoding reads the bytes as UTF-16, the encoding RsaEncrypt used.
                result = arr_Converter.GetString(arr_Decrypted);
            }
            catch (Exception ex)
            {
                return "";
            }
            return result;
        }
        #endregion
        #region 签名
        /// <summary>
        /// 2.  RSA数据签名  
        ///  使用RSA算法对数据进行签名.  
        ///  参数说明:str_Text:被签名的数据  
        /// str_Private_Key:进行签名的密钥(私钥)  
        /// 返回值说明:签名后的数据  
        /// </summary>
        /// <param name="str_Text"></param>
        /// <param name="str_Private_Key"></param>
        public static string RsaSignData(string str_Text, string str_Private_Key)
        {
            // Signs the UTF-8 bytes of the text with the private key using an MD5 digest and
            // returns the signature as Base64. RsaVerifySign must be given the same text to check
            // it, and errors such as public-only key XML are rethrown.
            string str_Signed_Data = "";
            try
            {
                //创建新的加密和解密服务提供程序，每次创造一对新的独特密钥  
                System.Security.Cryptography.RSACryptoServiceProvider RSACSP = new System.Security.Cryptography.RSACryptoServiceProvider();
                RSACSP.FromXmlString(str_Private_Key);
                //UTF8Encoding 的新实例（可提供 UTF-8 编码，但不能提供字节顺序标记 (BOM) 且无效的编码字节序列中不引发异常）  
                UTF8Encoding ByteConverter = new UTF8Encoding();
                //根据指定的str_Text 返回 UTF-8 字符串对应的 byte 数组。  
                byte[] str_test = ByteConverter.GetBytes(str_Text);
                //使用RSA算法对指定的哈希值进行签名  一字符串形式返回签字名转后的签字名  
                str_Signed_Data = Convert.ToBase64String(RSACSP.SignData(str_test, "md5"));

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return str_Signed_Data;
        }
        /// <summary>
        ///   用公钥验证签名（用prvKey签名，pubKey验签）
        /// </summary>
        /// <param name="str_Text"></param>
        /// <param name="str_SignedData"></param>
        /// <param name="str_Public_Key"></param>
        public static bool RsaVerifySign(string str_Text, string str_SignedData, string str_Public_Key)
        {
            // Returns true only when VerifyData accepts the signature. Every exception, from bad
            // Base64 to malformed key XML, falls through to false, so malformed input looks the
            // same as a wrong signature.
            bool bRet = false;
            try
            {
                //  创建一个"UTF8" 编码转化类  
                UTF8Encoding ByteConverter = new UTF8Encoding();
                //  创建几个字节类型组  
                byte[] str_Double_Text, str_Double_SignedData;
                //  创建一个"RsaCryptoServiceProvider类"实例对象  
                System.Security.Cryptography.RSACryptoServiceProvider RSACSP = new System.Security.Cryptography.RSACryptoServiceProvider();
                RSACSP.FromXmlString(str_Public_Key);
                //  初始化字节数组  
                str_Double_Text = ByteConverter.GetBytes(str_Text);
                str_Double_SignedData = Convert.FromBase64String(str_SignedData);
                //  执行RSA验签过程  
                bRet = RSACSP.VerifyData(str_Double_Text, "MD5", str_Double_SignedData);

                return bRet;
            }
            catch { }
            return false;
        }
        #endregion
        #endregion

    }
    #region Crypto异常
    /// <summary>
    /// Thrown by the AES methods in place of whatever failed. Only the fixed message is passed to
    /// the base class, so the caught exception is not attached.
    /// </summary>
    public class CryptoHelpException : System.ApplicationException
    {
        public CryptoHelpException(string message) : base(message)
        {
        }
    }
    #endregion
}
