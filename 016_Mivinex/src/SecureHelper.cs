/*
 * Computes MD5 digests of a string, a byte array or a stream and returns them as 32 lowercase hex
 * characters.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Mivinex
{
    public class SecureHelper
    {
        public static string MD5(string str)
        {
            // The string is encoded as UTF-8 first, so the same text gives the same digest on any
            // machine.
            return MD5(Encoding.UTF8.GetBytes(str));
        }

        public static string MD5(byte[] bytes)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();

            return _GetMD5(md5.ComputeHash(bytes));
        }

        public static string MD5(Stream st)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();

            return _GetMD5(md5.ComputeHash(st));
        }

        private static string _GetMD5(byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" pads each byte to two lowercase digits, for example 10 becomes "0a".
                sb.Append(data[i].ToString("x2"));
            }

            return sb.ToString();
        }
    }
}
