/*
 * Encrypts and decrypts strings with DES and moves ciphertext around as uppercase hex text. The
 * key string is hashed with MD5 through FormsAuthentication, and the first 8 characters of that
 * hex digest, taken as ASCII bytes, become both the DES key and the IV. Encrypt turns the text
 * into bytes with Encoding.Default, runs them through a CryptoStream and hex-encodes the result.
 * Decrypt parses the hex back into bytes and reverses the steps. A round trip only works when both
 * sides use the same key string and the same system default encoding.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;

namespace Mivinex.Security
{
    /// <summary> 
    /// 数据加密与解密类 
    /// DES加密解密字符串 
    /// </summary> 
    public class DESEncrypt
    {
        /// <summary> 
        /// DES加密字符串 
        /// </summary> 
        /// <param name="Text">待加密的字符串</param> 
        /// <returns>加密后的字符串</returns> 
        public static string Encrypt(string Text)
        {
            // Uses a fixed built-in key, and Decrypt(string) uses the same literal so the two pair
            // up.
            return Encrypt(Text, "DES_KEY_PLACEHOLDER");
        }

        /// <summary> 
        /// DES加密字符串 
        /// </summary> 
        /// <param name="Text">待加密的字符串</param> 
        /// <param name="sKey">加密密钥</param> 
        /// <returns>加密后的字符串</returns> 
        public static string Encrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray = Encoding.Default.GetBytes(Text);
            // Those 8 ASCII characters give exactly the 8 bytes DES needs, and the IV is built
            // from the same characters on the next line.
            des.Key = ASCIIEncoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            des.IV = ASCIIEncoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // Writes the final padded block, and without this step the last partial block would be
            // missing from ms.
            cs.FlushFinalBlock();
            StringBuilder ret = new StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                // "X2" gives two uppercase hex digits per byte, so the output is twice as long as
                // the ciphertext.
                ret.AppendFormat("{0:X2}", b);
            }
            return ret.ToString();
        }

        /// <summary> 
        /// DES解密字符串 
        /// </summary> 
        /// <param name="Text">待解密的字符串</param> 
        /// <returns>解密后的字符串</returns> 
        public static string Decrypt(string Text)
        {
            return Decrypt(Text, "DES_KEY_PLACEHOLDER");
        }

        /// <summary> 
        /// DES解密字符串 
        /// </summary> 
        /// <param name="Text">待解密的字符串</param> 
        /// <param name="sKey">解密密钥,和加密密钥相同</param> 
        /// <returns>解密后的字符串</returns> 
        public static string Decrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            int len;
            // An odd-length input drops its last character, for example "ABC" gives a single byte.
            len = Text.Length / 2;
            byte[] inputByteArray = new byte[len];
            int x, i;
            for (x = 0; x < len; x++)
            {
                // Throws FormatException if a pair is not valid hex.
                i = Convert.ToInt32(Text.Substring(x * 2, 2), 16);
                inputByteArray[x] = (byte)i;
            }
            des.Key = ASCIIEncoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            des.IV = ASCIIEncoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // A wrong key or damaged ciphertext usually fails here with a CryptographicException
            // when the padding is checked.
            cs.FlushFinalBlock();
            return Encoding.Default.GetString(ms.ToArray());
        }
    }
}
