using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace USBMan
{
    /// <summary>
    /// Listens to a hidden MonitorForm and raises OnUSBDeviceArrial for each device interface
    /// that arrives in a registered class.
    /// </summary>
    public class USBMana
    {
        public delegate void USBDeviceArrialHandler(USBDevice device);
        public event USBDeviceArrialHandler OnUSBDeviceArrial;

        internal const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        internal const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr notificationFilter, int flags);

        private MonitorForm monitor;

        /// <summary>
        /// With newThread false the monitor is shown on the calling thread, which must run a
        /// message loop; with true it gets its own thread and message loop. Returns once the
        /// monitor has a window handle.
        /// </summary>
        public void Start(bool newThread)
        {
            if (!newThread)
            {
                CreateMonitor();
                return;
            }
            ManualResetEvent created = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                CreateMonitor();
                created.Set();
                Application.Run(monitor);
            });
            thread.IsBackground = true;
            thread.Start();
            created.WaitOne();
        }

        private void CreateMonitor()
        {
            monitor = new MonitorForm();
            monitor.ShowInTaskbar = false;
            monitor.OnDeviceArrival += Monitor_OnDeviceArrival;
            monitor.Show();
        }

        public void RegisterNotification(USBDeviceNotification notification)
        {
            DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE();
            filter.dbcc_size = Marshal.SizeOf(filter);
            filter.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            filter.dbcc_classguid = notification.ClassGuid;
            IntPtr buffer = Marshal.AllocHGlobal(filter.dbcc_size);
            try
            {
                Marshal.StructureToPtr(filter, buffer, false);
                RegisterDeviceNotification(monitor.Handle, buffer, DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private void Monitor_OnDeviceArrival(DEV_BROADCAST_DEVICEINTERFACE dbd)
        {
            if (null != OnUSBDeviceArrial)
            {
                OnUSBDeviceArrial(new USBDevice(new USBDeviceInfo(dbd.dbcc_name, dbd.dbcc_classguid)));
            }
        }
    }
}
