/*
 * Checks the three check codes on the ASCII digits 123456789, with extra bytes beside them that
 * length and offset must skip.
 */
using System.Text;
using DalnerixCommon.CheckCode;
using Xunit;

namespace Tests
{
    public class CheckCrcTests
    {
        [Fact]
        public void SumsOfKnownData()
        {
            byte[] data = Encoding.ASCII.GetBytes("xx123456789");
            Assert.Equal(0x31C3, CheckCrc.GetCrc16_1(Encoding.ASCII.GetBytes("123456789yy"), 9));
            Assert.Equal(0xCBF43926u, CheckCrc.GetCrc32_1(data, 2, 9));
            // 477 = 49 + 50 + … + 57, the digits' ASCII codes.
            Assert.Equal(477, CheckCrc.GetCheckSum(data, 2, 9));
        }
    }
}
