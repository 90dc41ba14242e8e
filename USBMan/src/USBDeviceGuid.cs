/*
 * Fixed interface class GUIDs; DFUUpgrader copies USBDFU into the DFU operation context as
 * GUID_DFU.
 */
using System;

namespace USBMan
{
    public static class USBDeviceGuid
    {
        public static readonly Guid USB = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");
        public static readonly Guid USBPRINTER = new Guid("28D78FAD-5A12-11D1-AE5B-0000F803A8C2");
        public static readonly Guid USBDFU = new Guid("3FE809AB-FB91-4CB5-A643-69670D52366E");
    }
}
