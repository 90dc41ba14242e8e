using Microsoft.Win32.SafeHandles;

namespace USBMan
{
    /// <summary>
    /// One open handle to a device, as USBDevice.GetPipe hands it out.
    /// </summary>
    public class USBDevicePipe
    {
        private SafeFileHandle handle;

        public USBDevicePipe(SafeFileHandle fileHandle)
        {
            handle = fileHandle;
        }

        public void Close()
        {
            handle.Close();
        }
    }
}
