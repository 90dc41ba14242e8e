/*
 * Pins the exact bytes CommonCommand builds for each kind of command, and how CheckSetKeyStatus
 * turns a reply, with or without an echoed key, into a SetKeyStatus.
 */
using System.Text;
using DorveNor;
using Xunit;

namespace Tests
{
    public class CommonCommandTests
    {
        /// <summary>
        /// Rebuilds an expected frame: the fixed prefix, marker, text and CR LF as UTF-8, then the
        /// raw tail bytes.
        /// </summary>
        static byte[] Frame(string marker, string text, params byte[] tail)
        {
            byte[] head = Encoding.UTF8.GetBytes("\x1B\x1C" + "AX" + marker + text + "\r\n");
            byte[] frame = new byte[head.Length + tail.Length];
            head.CopyTo(frame, 0);
            tail.CopyTo(frame, head.Length);
            return frame;
        }

        [Fact]
        public void FramesOfEachKind()
        {
            Assert.Equal(Frame("BJOH", "CMD continue"), CommonCommand.GetCommand_Do(CommonCommand.Do_continue));
            // Key 443 is 0x01BB, so it is written low byte first, 0xBB then 0x01, between the
            // other two arguments.
            Assert.Equal(Frame("FBGH", "", 2, 0xBB, 0x01, 16), CommonCommand.GetCommand_GetKey(2, 443, 16));
            // The tail is 1, then the key, then the value length 2, then the value bytes.
            Assert.Equal(Frame("GFBG", "", 1, 0xBB, 0x01, 2, 7, 8), CommonCommand.GetCommand_SetKey(1, 443, new byte[] { 7, 8 }));
            Assert.Equal(Frame("OBGFJGO", "CMD temp"), CommonCommand.GetCommand_GetVal(CommonCommand.Param_temp));
            Assert.Equal(Frame("OGJGFFG", "CMD shift 3"), CommonCommand.GetCommand_SetVal(Encoding.UTF8, CommonCommand.Param_shift, "3"));
        }

        /// <summary>
        /// A keyed reply shorter than three bytes is a length error, and one not starting with the
        /// key is a key error; otherwise the third byte is the status, and codes above 3, such as
        /// 9, count as ValueError.
        /// </summary>
        [Theory]
        [InlineData(null, SetKeyStatus.LengthError)]
        [InlineData(new byte[] { 0xBB, 0x01 }, SetKeyStatus.LengthError)]
        [InlineData(new byte[] { 0xBC, 0x01, 0 }, SetKeyStatus.KeyError)]
        [InlineData(new byte[] { 0xBB, 0x01, 0 }, SetKeyStatus.Success)]
        [InlineData(new byte[] { 0xBB, 0x01, 1 }, SetKeyStatus.KeyError)]
        [InlineData(new byte[] { 0xBB, 0x01, 2 }, SetKeyStatus.LengthError)]
        [InlineData(new byte[] { 0xBB, 0x01, 3 }, SetKeyStatus.ValueError)]
        [InlineData(new byte[] { 0xBB, 0x01, 9 }, SetKeyStatus.ValueError)]
        public void KeyedSetStatus(byte[] reply, SetKeyStatus expected)
        {
            Assert.Equal(expected, CommonCommand.CheckSetKeyStatus(443, reply));
        }

        /// <summary>
        /// Without a key the reply must be exactly one byte; two bytes are a length error.
        /// </summary>
        [Theory]
        [InlineData(null, SetKeyStatus.LengthError)]
        [InlineData(new byte[] { 0, 0 }, SetKeyStatus.LengthError)]
        [InlineData(new byte[] { 0 }, SetKeyStatus.Success)]
        [InlineData(new byte[] { 1 }, SetKeyStatus.KeyError)]
        [InlineData(new byte[] { 9 }, SetKeyStatus.ValueError)]
        public void UnkeyedSetStatus(byte[] reply, SetKeyStatus expected)
        {
            Assert.Equal(expected, CommonCommand.CheckSetKeyStatus(reply));
        }
    }
}
