/*
 * Runs PrinterHandle's download and update jobs against a ScriptedPrinter and checks the bytes
 * each job writes and the last status it reports. xUnit builds a new instance for each test, so
 * every test has its own printer, handle, status list and 300-byte temporary file, which Dispose
 * deletes. Answer scripts the replies; a write it does not match gets none.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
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
        /// <summary>
        /// Byte i is i × 7 modulo 256, giving 0, 7, 14 and so on, so misplaced bytes show up.
        /// </summary>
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
            // The one firmware packet has a 29-byte head: the start offset at 17, the length at 21
            // and the data's CRC-32 at 25; all 300 bytes follow it.
            byte[] packet = printer.Written.Single(w => StartsWith(w, 0x1B, 0x1C, 0x26));
            Assert.Equal(payload, packet.Skip(29).ToArray());
            Assert.Equal(0, BitConverter.ToInt32(packet, 17));
            Assert.Equal(payload.Length, BitConverter.ToInt32(packet, 21));
            Assert.Equal(CheckCrc.GetCrc32_1(payload, 0, (uint)payload.Length), BitConverter.ToUInt32(packet, 25));
        }

        [Fact]
        public void YModemBlockZeroNamesTheFile()
        {
            // YModem replies: 0x43 ('C') asks for CRC blocks and 0x06 acknowledges. A 133-byte
            // block is 3 head bytes, 128 data bytes and 2 CRC bytes, a 1029-byte block carries
            // 1024 data bytes, and 0x04 ends the file.
            printer.Answer = data => data.Length == 1 && data[0] == 0x31 ? new byte[] { 0x43 }
                : data.Length == 133 ? new byte[] { 0x06, 0x43 }
                : data.Length == 1029 || data[0] == 0x04 ? new byte[] { 0x06 } : new byte[0];

            handle.PrinterUpdate_YModem(file);

            Assert.Equal(EnumType.DownloadStatus.Success, statuses.Last());
            // Block zero holds SOH, block number 0 and its complement 0xFF, then the name, a NUL
            // and the size as decimal text, zero-padded to 128 bytes, then the CRC-16 high byte
            // first.
            byte[] block = printer.Written.First(w => w.Length == 133);
            string name = Path.GetFileName(file);
            byte[] expected = new byte[128];
            Encoding.UTF8.GetBytes(name + "\0" + payload.Length).CopyTo(expected, 0);
            Assert.Equal(new byte[] { 0x01, 0x00, 0xFF }, block.Take(3).ToArray());
            Assert.Equal(expected, block.Skip(3).Take(128).ToArray());
            ushort crc = CheckCrc.GetCrc16_1(expected, 128);
            Assert.Equal(new byte[] { (byte)(crc >> 8), (byte)crc }, block.Skip(131).ToArray());
        }

        /// <summary>Saves a 32 x 16 picture, green on the left half and blue on the right.</summary>
        string GreenAndBlueHalves()
        {
            string picture = Path.ChangeExtension(file, ".bmp");
            using (Bitmap bmp = new Bitmap(32, 16, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < 16; y++)
                    for (int x = 0; x < 32; x++)
                        bmp.SetPixel(x, y, x < 16 ? Color.Lime : Color.Blue);
                bmp.Save(picture, ImageFormat.Bmp);
            }
            return picture;
        }

        static double BlackShare(IEnumerable<byte> dots)
        {
            // Share of set bits: a lone 0xF0 gives 4 / 8 = 0.5.
            return dots.Sum(b => Convert.ToString(b, 2).Count(c => c == '1')) / (8.0 * dots.Count());
        }

        [Fact]
        public void ImageDotsFollowTheGreyOfEachColour()
        {
            string picture = GreenAndBlueHalves();
            printer.Answer = data => StartsWith(data, 0x1D, 0x28, 0x4C, 0x02, 0x00, 0x30, 0x03)
                ? Encoding.ASCII.GetBytes("70" + "99999" + "\0") : new byte[0];

            handle.Download_Image(picture, false, 0);
            File.Delete(picture);

            Assert.Equal(EnumType.DownloadStatus.Success, statuses.Last());
            int header = printer.Written.FindIndex(w => StartsWith(w, 0x1D, 0x38, 0x4C));
            byte[] dots = printer.Written[header + 1];
            // A 32-dot row takes 4 bytes, so byte k is in the green half when k % 4 is 0 or 1; k =
            // 6 gives 6 % 4 / 2 = 1, the blue half.
            Func<int, double> black = side => BlackShare(dots.Where((b, k) => k % 4 / 2 == side));
            // Under the usual luminance weights, lime is a light grey and pure blue a dark one, so
            // the green half should get fewer black dots.
            Assert.True(black(0) < 0.5, "green half is " + black(0) + " black");
            Assert.True(black(1) >= 0.75, "blue half is " + black(1) + " black");
        }

        [Fact]
        public void CompatDotsFollowTheGreyOfEachColour()
        {
            string picture = GreenAndBlueHalves();

            // This runs with the default Answer, so no write gets a reply.
            handle.Download_Compat(picture, false, 0);
            File.Delete(picture);

            Assert.Equal(EnumType.DownloadStatus.Success, statuses.Last());
            // Column order after the 4-byte size: 2 bytes a column, the green columns first.
            byte[] dots = printer.Written.Last().Skip(4).ToArray();
            // Sixteen green columns of 2 bytes each make up the first 32 bytes.
            double green = BlackShare(dots.Take(32)), blue = BlackShare(dots.Skip(32));
            Assert.True(green < 0.5, "green half is " + green + " black");
            Assert.True(blue >= 0.75, "blue half is " + blue + " black");
        }

        /// <summary>
        /// Echoes a packet's first eight bytes, leaves bytes 8 and 9 zero, and stores the sum of
        /// bytes 0 to 9 low byte first in bytes 10 and 11.
        /// </summary>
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
            // The packet is 10 head bytes, a 1024-byte data area holding the 300-byte payload, and
            // a 2-byte checksum; the field at 8 holds 300.
            Assert.Equal(10 + 1024 + 2, packet.Length);
            Assert.Equal(payload.Length, BitConverter.ToInt16(packet, 8));
            // The checksum is the byte sum of everything before it, cut to its low 16 bits.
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
                // Flipping the checksum's high byte makes each reply fail the check.
                reply[11] ^= 0xFF;
                return reply;
            };

            handle.Download_Font_1(file);

            Assert.Equal(EnumType.DownloadStatus.SlaveResponseFailed, statuses.Last());
            // Four packets are written in all, the first try and three resends, before the handle
            // gives up.
            Assert.Equal(4, printer.Written.Count(w => StartsWith(w, 0xDD)));
        }
    }
}
