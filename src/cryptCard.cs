using System.Security.Cryptography;
using System.Text;

namespace Eltavik
{
    class cryptCard
    {
        /// <summary>
        /// Returns the MD5 hash of the text as 32 lowercase hexadecimal digits
        /// </summary>
        public static string getMd5Hash(string input)
        {
            MD5 md5 = MD5.Create();
            byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                sb.Append(data[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
