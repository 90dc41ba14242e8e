using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DalnerixCommon;
using DalnerixCommon.CheckCode;
using PrinterUtility;
using Xunit;

namespace Tests
{
    public class PrinterHandleTests : IDisposable
    {
        readonly ScriptedPrinter printer = new ScriptedPrinter();
        readonly PrinterHandle handle = new PrinterHandle();
        readonly List<EnumType.DownloadStatus> statuses = new List<EnumType.DownloadStatus>();
        readonly string file = Path.Combine(Path.GetTempPath(), "fw" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".bin");
        readonly byte[] payload = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();

        public PrinterHandleTests()
        {
            File.WriteAllBytes(file, payload);
            handle.SetPrinter(printer);
            handle.DownloadAction += (status, param) => statuses.Add(status);
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        static bool StartsWith(byte[] data, params byte[] head)
        {
            return data.Length >= head.Length && data.Take(head.Length).SequenceEqual(head);
        }

        [Fact]
        public void FirmwarePacketCarriesOffsetLengthAndCrc()
        {
            printer.Answer = data => StartsWith(data, 0x1B, 0x1C, 0x26)
                ? new byte[] { 0x1B, 0x1C, 0x26, 0, 0, 0, 0, 0 } : new byte[0];

            handle.PrinterUpdate_Bin(file);

            Assert.Equal(EnumType.DownloadStatus.Success, statuses.Last());
            byte[] packet = printer.Written.Single(w => StartsWith(w, 0x1B, 0x1C, 0x26));
            Assert.Equal(payload, packet.Skip(29).ToArray());
            Assert.Equal(0, BitConverter.ToInt32(packet, 17));
            Assert.Equal(payload.Length, BitConverter.ToInt32(packet, 21));
            Assert.Equal(CheckCrc.GetCrc32_1(payload, 0, (uint)payload.Length), BitConverter.ToUInt32(packet, 25));
        }

        [Fact]
        public void YModemBlockZeroNamesTheFile()
        {
            printer.Answer = data => data.Length == 1 && data[0] == 0x31 ? new byte[] { 0x43 }
                : data.Length == 133 ? new byte[] { 0x06, 0x43 }
                : data.Length == 1029 || data[0] == 0x04 ? new byte[] { 0x06 } : new byte[0];

            handle.PrinterUpdate_YModem(file);

            Assert.Equal(EnumType.DownloadStatus.Success, statuses.Last());
            byte[] block = printer.Written.First(w => w.Length == 133);
            string name = Path.GetFileName(file);
            byte[] expected = new byte[128];
            Encoding.UTF8.GetBytes(name + "\0" + payload.Length).CopyTo(expected, 0);
            Assert.Equal(new byte[] { 0x01, 0x00, 0xFF }, block.Take(3).ToArray());
            Assert.Equal(expected, block.Skip(3).Take(128).ToArray());
            ushort crc = CheckCrc.GetCrc16_1(expected, 128);
            Assert.Equal(new byte[] { (byte)(crc >> 8), (byte)crc }, block.Skip(131).ToArray());
        }

        static byte[] FontReply(byte[] packet)
        {
            byte[] reply = new byte[12];
            Array.Copy(packet, reply, 8);
            int sum = CheckCrc.GetCheckSum(reply, 0, 10);
            reply[10] = (byte)sum;
            reply[11] = (byte)(sum >> 8);
            return reply;
        }

        [Fact]
        public void FontPacketChecksumAndReplyCheck()
        {
            printer.Answer = data => StartsWith(data, 0x12, 0x46) ? Encoding.UTF8.GetBytes("OK")
                : StartsWith(data, 0xDD, 0xCC, 0xBB, 0xAA) ? FontReply(data) : new byte[0];

            handle.Download_Font_1(file);

            Assert.Equal(EnumType.DownloadStatus.Success, statuses.Last());
            byte[] packet = printer.Written.Single(w => StartsWith(w, 0xDD));
            Assert.Equal(10 + 1024 + 2, packet.Length);
            Assert.Equal(payload.Length, BitConverter.ToInt16(packet, 8));
            Assert.Equal((short)CheckCrc.GetCheckSum(packet, 0, 1034), BitConverter.ToInt16(packet, 1034));
        }

        [Fact]
        public void FontPacketWithBadReplyIsResentThenFails()
        {
            printer.Answer = data =>
            {
                if (StartsWith(data, 0x12, 0x46)) return Encoding.UTF8.GetBytes("OK");
                if (!StartsWith(data, 0xDD)) return new byte[0];
                byte[] reply = FontReply(data);
                reply[11] ^= 0xFF;
                return reply;
            };

            handle.Download_Font_1(file);

            Assert.Equal(EnumType.DownloadStatus.SlaveResponseFailed, statuses.Last());
            Assert.Equal(4, printer.Written.Count(w => StartsWith(w, 0xDD)));
        }
    }
}
