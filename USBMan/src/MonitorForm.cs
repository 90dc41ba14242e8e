/*
 * A window that never stays visible and turns WM_DEVICECHANGE messages into device arrival and
 * removal events. For a device-interface broadcast, WndProc marshals LParam into
 * DEV_BROADCAST_DEVICEINTERFACE and raises OnDeviceArrival or OnDeviceRemove according to WParam.
 * Every message, handled or not, still reaches base.WndProc, and exceptions from marshaling or
 * from handlers are swallowed. The form needs a live window handle to receive messages, which is
 * why OnShown hides it rather than the form never being shown.
 */
using System;

using System.Windows.Forms;

using System.Runtime.InteropServices;

namespace USBMan
{
    class MonitorForm : Form
    {
        #region Const
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        #endregion

        public delegate void DeviceArrialHandler(DEV_BROADCAST_DEVICEINTERFACE dbd);
        public delegate void DeviceRemoveHandler(DEV_BROADCAST_DEVICEINTERFACE dbd);

        #region Public_Event
        public event DeviceArrialHandler OnDeviceArrival;
        public event DeviceRemoveHandler OnDeviceRemove;
        #endregion

        #region Constructor
        public MonitorForm()
            : base()
        {
        }
        #endregion

        #region WindowsAPI
        protected override void WndProc(ref Message m)
        {
            if (WM_DEVICECHANGE != m.Msg)
            {
                base.WndProc(ref m);
                return;
            }
            try
            {
                //it will cause exception with weired marshal error message if handle USBn
                // Only a device-interface broadcast (dbcc_devicetype at offset 4) has that layout.
                if (IntPtr.Zero != m.LParam && USBMana.DBT_DEVTYP_DEVICEINTERFACE == Marshal.ReadInt32(m.LParam, 4))
                {
                    // WParam holds the event type; any other device-change type is ignored after
                    // marshaling.
                    DEV_BROADCAST_DEVICEINTERFACE dbd = (DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_DEVICEINTERFACE));

                    if (DBT_DEVICEARRIVAL == m.WParam.ToInt32() && null != OnDeviceArrival)
                    {
                        OnDeviceArrival(dbd);
                    }
                    else if (DBT_DEVICEREMOVECOMPLETE == m.WParam.ToInt32() && null != OnDeviceRemove)
                    {
                        OnDeviceRemove(dbd);
                    }
                }
            }
            catch (System.Exception) { }
            // Runs even after a caught exception, so default processing of WM_DEVICECHANGE is
            // never skipped.
            base.WndProc(ref m);
        }
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            //invisible
            this.Visible = false;
            // Opacity 0 as well as Visible false keeps the window from showing, while its handle
            // stays alive for WndProc.
            this.Opacity = 0;
        }
        #endregion
    }
}
