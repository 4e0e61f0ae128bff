using System.Security.Cryptography;
using System.Text;

namespace BralaZa.ACSAgent.Helpers
{
    /// <summary>
    /// String hashing helpers.
    /// </summary>
    public static class SecurityHelper
    {
        /// <summary>
        /// Создает MD5-хэш строки
        /// </summary>
        /// <param name="md5Hash"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string GetMd5Hash(MD5 md5Hash, string input)
        {
            // The input is encoded as UTF-8 and the hash is written as lowercase hex, two digits
            // per byte. This gives 32 characters for the 16-byte MD5.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            StringBuilder sBuilder = new StringBuilder();

            // Цикл по элементам создает шестнадцатеричную строку
            foreach (byte data_byte in data)
            {
                sBuilder.Append(data_byte.ToString("x2"));
            }

            // Возвращает строку
            return sBuilder.ToString();
        }

        /// <summary>
        /// Расширение, возвращает MD5 хэш строки
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetMd5Hash(this string str)
        {
            // Throws on null input, because Encoding.GetBytes rejects null.
            string result = str;

            // Создаем экземпляр класса, выводящего хэш-код
            using (MD5 md5Hash = MD5.Create())
            {
                // Передаем объект и строку в GetMd5Hash
                result = GetMd5Hash(md5Hash, result);
            }

            return result;
        }
    }
}
