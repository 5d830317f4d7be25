/*
 * Produces the lowercase hexadecimal MD5 digest of a string's UTF-8 bytes, which the rest of the
 * code uses for request signatures, stored passwords, user ids and login keys.
 */
using System.Security.Cryptography;
using System.Text;

namespace ClassLibrary
{
    public class Global
    {
        public static int Platform = 3;

        public static string HashToMD5Hex(string sourceStr)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(sourceStr);

            using (var md5 = new MD5CryptoServiceProvider())
            {
                var result = md5.ComputeHash(bytes);

                var sb = new StringBuilder();
                for (int i = 0; i < result.Length; i++)
                {
                    sb.Append(result[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }
    }
}
