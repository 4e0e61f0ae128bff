/*
 * Checks a license bound to one computer and reports success only by returning true. It never
 * returns false, so callers must catch its exceptions to tell a valid license from an invalid one.
 * The exception type and message give the reason.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BralaZa.ACSAgent.EncryptionManager
{
    /// <summary>
    /// Проверка лицензии. Файл license.lic рядом с программой: первая строка - имя компьютера,
    /// вторая - подпись этого имени (RSA, SHA-256, base64). Подпись проверяется открытым ключом,
    /// закрытого ключа у программы нет. Любая неверная лицензия (нет файла, не читается, другое
    /// имя компьютера, неверная подпись) вызывает исключение.
    /// </summary>
    public static class EncryptionManager
    {
        private const string LicenseFileName = "license.lic";

        /// <summary>
        /// Base64 byte strings imported together as the RSA public key. Changing either one makes
        /// every issued license fail verification.
        /// </summary>
        private const string PublicKeyModulus =
            "r7sV55r1KiYjUF2Cwa9UFPXtvmyz8HJ94k4KLvMXv4mZty2UEeutYaoyRZvuk7HJ6rmn1Lrk4Lzbtk+we0D1l/OkpysK8+PMDB/soKJXyP+Z6Poq2RfF4n1/UpmuCwaVZ/1/dWJw32jzjzJDQBPPEnfINWTPNHlCqk4VMo2HZIgcVB90ECf6JYr3LT5fA4i5B0nx920o9VbmSHGYUjTm0+EQPxKACmgPE8rSUj3aosriLT7vE10+D/YKmH2ED9g0SgcXSg1u9Qm+86fo2lcXvVHQ+iLd/BfUJWxnGg/dA2MhWKMV4C1e+gUE5iZHHlzxvBCthkuz18Xg2y5qo1mxJw==";

        private const string PublicKeyExponent = "AQAB";

        public static bool ValidationLicenseCode()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LicenseFileName);
            if (!File.Exists(path))
                throw new FileNotFoundException("Не найден файл лицензии.", path);

            var lines = File.ReadAllLines(path);
            // Any lines after the second are ignored.
            if (lines.Length < 2)
                throw new InvalidDataException("Файл лицензии имеет неверный формат.");

            var machineName = lines[0].Trim();
            // The name comparison ignores case, so a first line of "ws-01" is accepted on a
            // computer named WS-01.
            if (!string.Equals(machineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Лицензия выдана для другого компьютера.");

            byte[] signature;
            try
            {
                // Whitespace around the base64 text is trimmed first. A parse failure is rethrown
                // as InvalidDataException, with the original as its inner exception.
                signature = Convert.FromBase64String(lines[1].Trim());
            }
            catch (FormatException ex)
            {
                throw new InvalidDataException("Подпись лицензии имеет неверный формат.", ex);
            }

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(new RSAParameters
                {
                    Modulus = Convert.FromBase64String(PublicKeyModulus),
                    Exponent = Convert.FromBase64String(PublicKeyExponent)
                });
                // The signed bytes are the UTF-8 form of the file's name in upper case. For
                // "ws-01" the verified data is "WS-01", so a signature over any other spelling
                // fails.
                var data = Encoding.UTF8.GetBytes(machineName.ToUpperInvariant());
                if (!rsa.VerifyData(data, "SHA256", signature))
                    throw new CryptographicException("Подпись лицензии неверна.");
            }

            return true;
        }
    }
}
