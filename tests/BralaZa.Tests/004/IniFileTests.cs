/*
 * Checks IniFile against a fresh temporary file: a missing key reads as an empty string and does
 * not exist, and later writes go into their own section, replacing a key's value where it stands.
 */
using System;
using System.IO;
using BralaZa.LandeNor.KKMAgent;
using Xunit;

namespace BralaZa.Tests.KKMAgent
{
    public class IniFileTests : IDisposable
    {
        /// <summary>
        /// A unique name for each test instance keeps runs apart, and Dispose deletes the file.
        /// </summary>
        readonly string path = Path.Combine(Path.GetTempPath(), "bralaza-004-" + Guid.NewGuid().ToString("N") + ".ini");

        public void Dispose() => File.Delete(path);

        [Fact]
        public void MissingKeysReadEmptyAndWritesReplaceInTheirSection()
        {
            var ini = new IniFile(path);
            Assert.Equal("", ini.ReadINI("Default", "KKMType"));
            Assert.False(ini.KeyExists("KKMType", "Default"));

            ini.Write("Default", "KKMType", "АТОЛ");
            ini.Write("Other", "KKMType", "AMAN");
            ini.Write("Default", "KKMPort", "");
            ini.Write("Default", "KKMType", "АТОЛ 10");

            Assert.Equal("АТОЛ 10", ini.ReadINI("Default", "KKMType"));
            Assert.Equal("AMAN", ini.ReadINI("Other", "KKMType"));
            Assert.True(ini.KeyExists("KKMPort", "Default"));
            Assert.False(ini.KeyExists("KKMPort", "Other"));
            // The second KKMType write rewrites its line in place rather than appending, and the
            // key written with an empty value still counts as existing.
            Assert.Equal(new[] { "[Default]", "KKMType=АТОЛ 10", "KKMPort=", "[Other]", "KKMType=AMAN" }, File.ReadAllLines(path));
        }
    }
}
