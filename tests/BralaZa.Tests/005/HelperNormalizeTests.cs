/*
 * Checks how Helper.NormalizeMarkingCode rewrites scanned marking codes. The escaped text of the
 * group separator becomes the real control character. A separator missing before 93 is put back
 * only while the static RestoreMissingGSBeforeAI93 switch is on.
 */
using BralaZa.LandeNor.Piot;
using Xunit;

namespace BralaZa.Tests.Piot
{
    public class HelperNormalizeTests
    {
        [Fact]
        public void EscapedGroupSeparatorBecomesTheControlCharacter()
        {
            Assert.Equal("01\u001d93ab", Helper.NormalizeMarkingCode("01\\u001d93ab"));
        }

        [Fact]
        public void MissingSeparatorBeforeAi93IsRestoredOnlyWhenSwitchedOn()
        {
            // The same code with no separator before 93, as it arrives from a scanner.
            const string scanned = "0104600000000017215abcdef93abcd";
            Assert.Equal(scanned, Helper.NormalizeMarkingCode(scanned));
            try
            {
                // The switch is static and shared by every test in the process. The finally block
                // turns it off again, even when an assertion fails.
                Helper.RestoreMissingGSBeforeAI93 = true;
                Assert.Equal("0104600000000017215abcdef\u001d93abcd", Helper.NormalizeMarkingCode(scanned));
                // Here the separator is already present in escaped form, so it is only converted
                // and no second one is added.
                Assert.Equal("0104600000000017215abc\u001d93abcd", Helper.NormalizeMarkingCode("0104600000000017215abc\\u001d93abcd"));
                // Changing one digit pair (10 in place of 21 after the first sixteen digits) or
                // the 93 to 94 stops the insertion. Both codes come back unchanged.
                Assert.Equal("0104600000000017105abcdef93abcd", Helper.NormalizeMarkingCode("0104600000000017105abcdef93abcd"));
                Assert.Equal("0104600000000017215abcdef94abcd", Helper.NormalizeMarkingCode("0104600000000017215abcdef94abcd"));
            }
            finally
            {
                Helper.RestoreMissingGSBeforeAI93 = false;
            }
        }
    }
}
