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
    }
}
