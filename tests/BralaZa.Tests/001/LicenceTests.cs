/*
 * Tests EncryptionManager.ValidationLicenseCode against license.lic in the application base
 * directory. A missing file must give FileNotFoundException. Four malformed contents must each
 * throw some exception. The second test always deletes the file in finally, so neither test leaves
 * a licence behind.
 */
using System;
using System.IO;
using BralaZa.ACSAgent.EncryptionManager;
using Xunit;

namespace BralaZa.Tests.ACSAgent
{
    public class LicenceTests
    {
        static readonly string LicenceFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.lic");

        [Fact]
        public void LicenceCheckThrowsWithoutALicence()
        {
            File.Delete(LicenceFile);
            Assert.Throws<FileNotFoundException>(() => EncryptionManager.ValidationLicenseCode());
        }

        [Fact]
        public void LicenceWithoutAValidSignatureOrForAnotherComputerThrows()
        {
            try
            {
                // The cases are: the machine name alone; the name and a line that is not Base64;
                // the name and a Base64 line of 256 bytes; and that same line under another
                // machine name.
                foreach (var text in new[] {
                    Environment.MachineName,
                    Environment.MachineName + "\nnot base64!",
                    Environment.MachineName + "\n" + Convert.ToBase64String(new byte[256]),
                    "OTHER-PC\n" + Convert.ToBase64String(new byte[256]) })
                {
                    File.WriteAllText(LicenceFile, text);
                    Assert.ThrowsAny<Exception>(() => EncryptionManager.ValidationLicenseCode());
                }
            }
            finally
            {
                File.Delete(LicenceFile);
            }
        }
    }
}
