/*
 * Wraps a device's info and caches one USBDevicePipe opened on its DevicePath. GetPipe returns the
 * cached pipe if there is one; otherwise it waits one second, opens the path with CreateFile for
 * read and write, exclusive sharing and overlapped I/O, and throws if the handle is invalid.
 * ReleasePipe closes and forgets the pipe, and ResetPipe does the same and then opens a fresh one
 * through GetPipe. DFUUpgrader uses only DeviceInfo.DevicePath, not the pipe.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace USBMan
{
    public class USBDevice
    {
        #region Attribute
        private USBDeviceInfo usbDeviceInfo;
        public USBDeviceInfo DeviceInfo
        {
            get { return usbDeviceInfo; }
            set { usbDeviceInfo = value; }
        }
        #endregion

        #region Const
        internal const uint GENERIC_READ = 0x80000000;
        internal const uint GENERIC_WRITE = 0x40000000;
        internal const uint FILE_SHARE_READ = 0x00000001;
        internal const uint FILE_SHARE_WRITE = 0x00000002;
        internal const int OPEN_EXISTING = 3;
        internal const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        internal const uint FILE_ATTRIBUTE_DEVICE = 0x00000040;
        #endregion

        #region Interface

        //WindowsAPI
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern SafeFileHandle CreateFile(string lpFileName,
           uint dwDesiredAccess, uint dwShareMode,
           IntPtr lpSecurityAttributes, uint dwCreationDisposition,
           uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        #region struct
        internal struct OVERLAPPED
        {
            public int Internal;
            public int InternalHigh;
            public int Offset;
            public int OffsetHigh;
            public int Event;
        }
        #endregion


        #endregion

        #region Constructors
        public USBDevice(USBDeviceInfo info)
        {
            usbDeviceInfo = info;
        }
        ~USBDevice()
        {
        }
        #endregion

        #region Private_Member
        private USBDevicePipe pipe;
        #endregion

        #region Public_Function
        public USBDevicePipe GetPipe()
        {
            if (pipe != null)
            {
                return pipe;
            }
            Thread.Sleep(1000);
            // Share mode 0 makes the handle exclusive, so a second CreateFile on the same path
            // fails while this pipe is open; FILE_FLAG_OVERLAPPED means I/O on the handle is
            // asynchronous.
            SafeFileHandle sfHandle = CreateFile(usbDeviceInfo.DevicePath,
                        GENERIC_READ | GENERIC_WRITE,
                        0,
                        IntPtr.Zero,
                        OPEN_EXISTING,
                        FILE_FLAG_OVERLAPPED,
                        IntPtr.Zero);
            // An open failure throws rather than returning null, and pipe stays null so a later
            // call retries.
            if (sfHandle.IsInvalid)
            {
                throw new Exception("device create failed\n");
            }
            pipe = new USBDevicePipe(sfHandle);
            return pipe;
        }

        public void ReleasePipe()
        {
            if (pipe != null)
            {
                pipe.Close();
                pipe = null;
            }
        }

        /// <summary>
        /// Unlike ReleasePipe, this always ends with an open pipe or an exception from GetPipe.
        /// </summary>
        public USBDevicePipe ResetPipe()
        {
            if (pipe != null)
            {
                pipe.Close();
                pipe = null;
            }
            return GetPipe();
        }
        #endregion
    }
}
