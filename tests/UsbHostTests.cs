/*
 * Exercises the USB jobs against one device that shows up either as the printer or as its DFU
 * bootloader, with 128 KB of flash kept in the file USBHOST_FLASH names. The device's mode carries
 * over between tests, so each test first calls EnterPrinter or EnterDfu, and tests that end in DFU
 * mode switch it back. Each test gets a fresh zero-filled flash file, so erased bytes read 0xFF
 * and untouched ones read 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DalnerixCommon.CheckCode;
using DalnerixCommunication.Ports;
using PrinterUtility;
using USBMan;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The USB jobs against the stand-in of stubs/usbhost: one device, attached as the printer or
    /// in its DFU bootloader, whose flash lies in the file that USBHOST_FLASH names.
    /// </summary>
    public class UsbHostTests : IDisposable
    {
        /// <summary>
        /// Flash addresses become file offsets by subtracting this base, so FlashBase + 0x400 is
        /// byte 0x400 of the file.
        /// </summary>
        const uint FlashBase = 0x08000000;
        readonly string folder = Path.Combine(Path.GetTempPath(), "usb" + Guid.NewGuid().ToString("N"));
        readonly string flash;

        public UsbHostTests()
        {
            Directory.CreateDirectory(folder);
            flash = Path.Combine(folder, "flash.bin");
            File.WriteAllBytes(flash, new byte[128 * 1024]);
            Environment.SetEnvironmentVariable("USBHOST_FLASH", flash);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Gives the DevicePath of the present device of that class; the helpers take null as
        /// absent.
        /// </summary>
        static string PresentPath(Guid deviceClass)
        {
            USBDeviceInfo info = new USBDeviceInfo(deviceClass);
            info.GetInfo();
            return info.DevicePath;
        }

        static void WriteToPrinter(byte[] data)
        {
            UsbObject port = new UsbObject();
            port.OpenPort();
            port.WriteData(data);
            port.Dispose();
        }

        static readonly byte[] Reboot = { 0x1D, 0x75, 0x55, 0xAA };

        /// <summary>
        /// Reboot is sent only while no DFU device is present, that is, only from printer mode.
        /// </summary>
        static void EnterDfu()
        {
            if (PresentPath(USBDeviceGuid.USBDFU) == null)
                WriteToPrinter(Reboot);
        }

        /// <summary>
        /// Writes a DfuSe file with an 11-byte prefix holding a size placeholder and one target.
        /// The target has its signature, alternate setting 0, the named flag set, a blank 255-byte
        /// name, and the element total and count, then each element as address, length and data.
        /// </summary>
        string Image(string name, params KeyValuePair<uint, byte[]>[] elements)
        {
            List<byte> file = new List<byte>(Encoding.ASCII.GetBytes("DfuSe\x01\0\0\0\0\x01"));
            file.AddRange(Encoding.ASCII.GetBytes("Target\0\x01\0\0\0"));
            file.AddRange(new byte[255]);
            file.AddRange(BitConverter.GetBytes(elements.Sum(e => 8 + e.Value.Length)));
            file.AddRange(BitConverter.GetBytes(elements.Length));
            foreach (KeyValuePair<uint, byte[]> element in elements)
            {
                file.AddRange(BitConverter.GetBytes(element.Key));
                file.AddRange(BitConverter.GetBytes(element.Value.Length));
                file.AddRange(element.Value);
            }
            // The size patched into bytes 6 to 9 counts everything before the suffix: one 16-byte
            // element gives 11 + 274 + 8 + 16 = 309.
            byte[] size = BitConverter.GetBytes(file.Count);
            file.RemoveRange(6, 4);
            file.InsertRange(6, size);
            // The DFU suffix holds the device, product and vendor IDs, the DFU version, the
            // reversed signature and its length 16; the 4-byte CRC follows.
            file.AddRange(new byte[] { 0xFF, 0xFF, 0x11, 0xDF, 0x83, 0x04, 0x1A, 0x01, (byte)'U', (byte)'F', (byte)'D', 16 });
            byte[] bytes = file.ToArray();
            // The suffix CRC is CRC-32 without the final inversion, so the complement undoes the
            // xor that GetCrc32_1 applies.
            file.AddRange(BitConverter.GetBytes(~CheckCrc.GetCrc32_1(bytes, 0, (uint)bytes.Length)));
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        /// <summary>
        /// Byte i is i × seed + 1 modulo 256, starting at 1, so written data differs from the
        /// zeroed flash and between seeds.
        /// </summary>
        static KeyValuePair<uint, byte[]> Element(uint address, int length, int seed)
        {
            return new KeyValuePair<uint, byte[]>(address, Enumerable.Range(0, length).Select(i => (byte)(i * seed + 1)).ToArray());
        }

        /// <summary>Runs DFUUpgrader as Main does; answers the progress seen and the errors.</summary>
        static List<int[]> Upgrade(string image, List<string> errors)
        {
            USBDeviceInfo info = new USBDeviceInfo(USBDeviceGuid.USBDFU);
            info.GetInfo();
            DFUFile file = DFUFile.GetInstance();
            Assert.True(file.LoadFromFile(image));
            List<int[]> progress = new List<int[]>();
            DFUUpgrader upgrader = new DFUUpgrader(new USBDevice(info), file);
            upgrader.OnProgress += (status, percent) => progress.Add(new[] { status, percent });
            upgrader.OnError += errors.Add;
            upgrader.Upgrade();
            return progress;
        }

        void EnterPrinter()
        {
            // DFU mode is left by flashing a 16-byte image at the start of flash, after which the
            // printer is present again.
            if (PresentPath(USBDeviceGuid.USBDFU) != null)
                Upgrade(Image("back.bin", Element(FlashBase, 16, 1)), new List<string>());
        }

        /// <summary>
        /// These libc calls point file descriptor 2, stderr, at a log file and back again.
        /// </summary>
        [DllImport("libc")] static extern int dup(int fd);
        [DllImport("libc")] static extern int dup2(int fd, int fd2);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern int open(string path, int flags, int mode);

        [Fact]
        public void Button9ExchangeIdentifiesThePrinterAndSetsIt()
        {
            EnterPrinter();
            string log = Path.Combine(folder, "stderr");
            // 0x241 is O_WRONLY | O_CREAT | O_TRUNC on Linux and 420 is octal 0644; dup keeps the
            // real stderr for restoring.
            int saved = dup(2), logFd = open(log, 0x241, 420);
            dup2(logFd, 2);
            try
            {
                PrinterHandle handle = new PrinterHandle();
                handle.SetPrinter(new UsbObject());
                handle.WriteData(new byte[] { 0x1D, 0x28, 0x45, 0x03, 0x00, 0x01, 0x49, 0x4E });
                Thread.Sleep(20);
                Assert.Equal(new byte[] { 0x31 }, handle.ReadData());
                handle.WriteData(new byte[] { 0x1D, 0x28, 0x45, 0x03, 0x00, 0x0F, 0x02, 0x30, 0x00 });
                handle.WriteData(new byte[] { 0x1D, 0x28, 0x45, 0x04, 0x00, 0x02, 0x4F, 0x55, 0x54 });
                handle.Dispose();
            }
            finally
            {
                // stderr is restored and both descriptors are closed even if an assertion failed,
                // so later stderr output does not go to the log.
                dup2(saved, 2);
                close(logFd);
                close(saved);
            }
            // The device reports on stderr whether a setting was taken or kept; both lines must
            // appear.
            Assert.Contains("setting '0' taken", File.ReadAllText(log));
            Assert.Contains("setting '0' kept", File.ReadAllText(log));
        }

        [Fact]
        public void FlashWithTheDfuDevicePresentErasesWritesAndReturns()
        {
            EnterDfu();
            // In 1 KB sectors, the first element covers 0x400 to 0x9DB and the second covers
            // 0x1000 to 0x1257.
            KeyValuePair<uint, byte[]> first = Element(FlashBase + 0x400, 1500, 7), second = Element(FlashBase + 0x1000, 600, 13);
            List<string> errors = new List<string>();

            List<int[]> progress = Upgrade(Image("fw.bin", first, second), errors);

            Assert.Empty(errors);
            // Distinct keeps each status at its first appearance, so this checks the order in
            // which the statuses start.
            Assert.Equal(new[] { 3, 4, 1 }, progress.Select(p => p[0]).Distinct());
            Assert.True(progress.Where(p => p[0] == 4).Select(p => p[1]).SequenceEqual(new[] { 0, 33, 66 }));
            byte[] bytes = File.ReadAllBytes(flash);
            Assert.Equal(first.Value, bytes.Skip(0x400).Take(1500));
            Assert.Equal(second.Value, bytes.Skip(0x1000).Take(600));
            // Sectors 1, 2 and 4 (of 1 KB) are touched, so erased; the others keep what they held.
            Assert.All(bytes.Skip(0x400 + 1500).Take(0xC00 - 0x400 - 1500).Concat(bytes.Skip(0x1000 + 600).Take(0x400 - 600)), b => Assert.Equal(0xFF, b));
            // Sector 0, sector 3 at 0xC00 to 0xFFF, and everything from 0x1400 on keep the
            // constructor's zeros.
            Assert.All(bytes.Take(0x400).Concat(bytes.Skip(0xC00).Take(0x400)).Concat(bytes.Skip(0x1400)), b => Assert.Equal(0, b));
            // A finished upgrade leaves the device attached as the printer.
            Assert.NotNull(PresentPath(USBDeviceGuid.USBPRINTER));
        }

        [Fact]
        public void RebootCommandMakesUsbManaAnnounceTheDfuDevice()
        {
            EnterPrinter();
            USBDevice arrived = null;
            ManualResetEvent signal = new ManualResetEvent(false);
            USBMana manager = new USBMana();
            manager.OnUSBDeviceArrial += device => { arrived = device; signal.Set(); };
            // True gives the monitor window its own thread and message loop, which is needed
            // because this thread blocks in WaitOne.
            manager.Start(true);
            manager.RegisterNotification(new USBDeviceNotification(USBDeviceGuid.USBDFU));

            WriteToPrinter(Reboot);

            Assert.True(signal.WaitOne(5000));
            Assert.Equal(USBDeviceGuid.USBDFU, arrived.DeviceInfo.DeviceGuid);
            Assert.Equal(PresentPath(USBDeviceGuid.USBDFU), arrived.DeviceInfo.DevicePath);
            // Returns the device to printer mode for the tests that follow.
            EnterPrinter();
        }

        [Fact]
        public void VolumeBroadcastIsNotTakenForADeviceInterface()
        {
            // MonitorForm is not public, so it is created and its event wired by reflection;
            // CreateDelegate turns the list's Add into the event's handler type.
            Type monitorType = typeof(USBMana).Assembly.GetType("USBMan.MonitorForm");
            object monitor = Activator.CreateInstance(monitorType);
            List<DEV_BROADCAST_DEVICEINTERFACE> arrived = new List<DEV_BROADCAST_DEVICEINTERFACE>();
            Action<DEV_BROADCAST_DEVICEINTERFACE> add = arrived.Add;
            EventInfo arrival = monitorType.GetEvent("OnDeviceArrival");
            arrival.AddEventHandler(monitor, Delegate.CreateDelegate(arrival.EventHandlerType, add.Target, add.Method));
            // DEV_BROADCAST_VOLUME: size 20, device type 2 (volume), reserved, unit mask (drive E),
            // flags; in a zeroed buffer as long as a device-interface record.
            byte[] bytes = new byte[Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE))];
            BitConverter.GetBytes(20).CopyTo(bytes, 0);
            BitConverter.GetBytes(2).CopyTo(bytes, 4);
            BitConverter.GetBytes(1 << 4).CopyTo(bytes, 12);
            IntPtr volume = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, volume, bytes.Length);
            // 0x0219 is WM_DEVICECHANGE and 0x8000 is DBT_DEVICEARRIVAL, so this is an arrival
            // message carrying the volume record.
            object[] message = { Message.Create(IntPtr.Zero, 0x0219, (IntPtr)0x8000, volume) };

            monitorType.GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(monitor, message);
            Marshal.FreeHGlobal(volume);

            // The record's type 2 is not the device-interface type 5 that USBMana registers for,
            // and no arrival may be raised.
            Assert.Empty(arrived);
        }

        [Fact]
        public void GetInfoFindsHubAndPort()
        {
            EnterPrinter();
            USBDeviceInfo info = new USBDeviceInfo(USBDeviceGuid.USBPRINTER);
            Assert.True(info.GetInfo());
            Assert.Equal(3, info.HubNum);
            Assert.Equal(2, info.PortNum);
        }

        [Fact]
        public void GetPipeOpensOnlyAPresentDevice()
        {
            EnterPrinter();
            USBDevice device = new USBDevice(new USBDeviceInfo(PresentPath(USBDeviceGuid.USBPRINTER), USBDeviceGuid.USBPRINTER));
            Assert.NotNull(device.GetPipe());
            device.ReleasePipe();

            // A path that no device answers to makes GetPipe throw a plain Exception with this
            // exact message.
            USBDevice absent = new USBDevice(new USBDeviceInfo("\\\\?\\usb#absent", USBDeviceGuid.USBPRINTER));
            Assert.Equal("device create failed\n", Assert.Throws<Exception>(() => absent.GetPipe()).Message);
        }

        [Fact]
        public void FileWithBadCrcFailsToLoad()
        {
            string image = Image("bad.bin", Element(FlashBase, 64, 3));
            byte[] bytes = File.ReadAllBytes(image);
            // The last byte is the top byte of the stored CRC, so flipping it breaks the check.
            bytes[bytes.Length - 1] ^= 0xFF;
            File.WriteAllBytes(image, bytes);

            Assert.False(DFUFile.GetInstance().LoadFromFile(image));
        }

        [Fact]
        public void ImageOutsideTheFlashRaisesOnError()
        {
            EnterDfu();
            List<string> errors = new List<string>();

            // The element starts 1 KB before the end of the 128 KB flash and is 2 KB long, so it
            // runs 1 KB past the end.
            Upgrade(Image("big.bin", Element(FlashBase + 127 * 1024, 2048, 5)), errors);

            Assert.Equal(new[] { "STDFUFILES_FilterImageForOperation failed with operation upgrade" }, errors);
            // The rejected image leaves the flash all zeros, since nothing is erased or written.
            Assert.All(File.ReadAllBytes(flash), b => Assert.Equal(0, b));
            EnterPrinter();
        }
    }
}
