/*
 * Enumerates the present device interfaces of one class GUID through SetupDi, keeps the one whose
 * path matches devicePath (or adopts the first when no path was given), and reads location text to
 * fill hubNum and portNum. The parent node's service name is read first; it decides whether the
 * location string comes from the parent through the CM calls or from the device through
 * SetupDiGetDeviceRegistryProperty. GetInfo must succeed before HubNum or PortNum is read, since
 * both throw while gotInfo is false.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace USBMan
{
    /// <summary>
    /// Finds a device interface by class GUID and works out the hub and port it sits on.
    /// </summary>
    public class USBDeviceInfo
    {
        #region SafeApi

        #region Constants
        /// <summary>
        /// Only valid together with DIGCF_DEVICEINTERFACE.
        /// </summary>
        internal const int DIGCF_DEFAULT = 0X00000001;  //only valid with DIGCF_DEVICEINTERFACE
        internal const int DIGCF_PRESENT = 0X00000002;
        internal const int DIGCF_ALLCLASSES = 0X00000004;
        internal const int DIGCF_PROFILE = 0X00000008;
        internal const int DIGCF_DEVICEINTERFACE = 0X00000010;

        /// <summary>
        /// Compared as an IntPtr with the handle SetupDiGetClassDevs returns to detect failure.
        /// </summary>
        internal const int INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// Used both as the byte size passed for the interface detail and as the size of every
        /// registry property buffer allocated in GetInfo.
        /// </summary>
        internal const int BUFFER_SIZE = 256;
        /// <summary>
        /// The SetupDi property code, used when reading location from the device itself.
        /// </summary>
        internal const int SPDRP_LOCATION_INFORMATION = 0x0000000D;
        /// <summary>
        /// CM property codes are one higher than the matching SPDRP codes, as 0x0D and 0x0E show
        /// for location information.
        /// </summary>
        internal const int CM_DRP_SERVICE = 0x00000005;
        internal const int CM_DRP_LOCATION_INFORMATION = 0x0000000E;
        #endregion

        #region interfaces
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator,
           IntPtr hwndParent, UInt32 Flags);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern Boolean SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern Boolean SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr devInfo,
           ref Guid interfaceClassGuid, UInt32 memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern Boolean SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet,
           ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, ref SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfaceDetailData,
           UInt32 deviceInterfaceDetailDataSize, ref UInt32 requiredSize, ref SP_DEVINFO_DATA deviceInfoData);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern Boolean SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet,
            ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, IntPtr deviceInterfaceDetailData,
            UInt32 deviceInterfaceDetailDataSize, ref UInt32 requiredSize, IntPtr deviceInfoData);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern Boolean SetupDiGetDeviceRegistryProperty(
           IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, UInt32 property,
           out UInt32 propertyRegDataType, IntPtr propertyBuffer,
           UInt32 propertyBufferSize, out UInt32 requiredSize);

        /// <summary>
        /// Returns a CONFIGRET code, where 0 means success; the parent node handle is written to
        /// pdnDevInst.
        /// </summary>
        [DllImport("setupapi.dll")]
        internal static extern int CM_Get_Parent(out UInt32 pdnDevInst, UInt32 dnDevInst, UInt32 ulFlags);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
        internal static extern int CM_Get_Device_ID(UInt32 dnDevInst, IntPtr buffer, Int32 bufferLen, Int32 flags);
        /// <summary>
        /// Returns 0 on success; length is in/out, holding the buffer size in bytes on entry and
        /// the size written on return.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern int CM_Get_DevNode_Registry_Property(UInt32 deviceInstance, UInt32 property, out UInt32 regType, IntPtr buffer, ref UInt32 length, UInt32 flags);

        #endregion

        #region struct
        /// <summary>
        /// No StructLayout is given, so the struct gets sequential layout by default; cbSize is
        /// filled from Marshal.SizeOf before enumeration.
        /// </summary>
        internal struct SP_DEVICE_INTERFACE_DATA
        {
            public Int32 cbSize;
            public Guid interfaceClassGuid;
            public Int32 flags;
            /// <summary>
            /// The pointer-sized field makes the size 28 bytes on 32-bit and 32 on 64-bit, which is
            /// why cbSize is computed, not fixed.
            /// </summary>
            private UIntPtr reserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            public Int32 cbSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DevicePath;
        }

        /// <summary>
        /// devInst is the device node handle that GetInfo passes to CM_Get_Parent to reach the
        /// parent.
        /// </summary>
        internal struct SP_DEVINFO_DATA
        {
            public UInt32 cbSize;
            public Guid classGuid;
            public UInt32 devInst;
            public IntPtr reserved;
        }


        #endregion




        #endregion
        #region attributes
        /// <summary>
        /// Null when built from the GUID alone; GetInfo then stores the first path it enumerates.
        /// </summary>
        private String devicePath;
        private Guid deviceGuid;
        /// <summary>
        /// Set only when both a first and a last '#' are found in a location string.
        /// </summary>
        private bool gotInfo;
        /// <summary>
        /// Throws until GetInfo has succeeded; before that both numbers stay -1.
        /// </summary>
        public int HubNum
        {
            get
            {
                if (!gotInfo)
                {
                    throw new Exception("unknow device info");
                }
                return hubNum;
            }
        }
        public int PortNum
        {
            get
            {
                if (!gotInfo)
                {
                    throw new Exception("unknow device info");
                }
                return portNum;
            }
        }
        public String DevicePath
        {
            get { return devicePath; }
        }
        public Guid DeviceGuid
        {
            get { return deviceGuid; }
        }
        #endregion

        #region private member
        /// <summary>
        /// Both start at -1 and change only through int.TryParse in GetInfo.
        /// </summary>
        private int hubNum = -1;
        private int portNum = -1;
        #endregion
        #region constructors

        public USBDeviceInfo(String devPath, Guid devGuid)
        {
            devicePath = devPath;
            deviceGuid = devGuid;
        }
        /// <summary>
        /// Leaves the path null, so GetInfo adopts the first present interface of this class.
        /// </summary>
        public USBDeviceInfo(Guid devGuid)
        {
            devicePath = null;
            deviceGuid = devGuid;
        }
        #endregion
        #region businessFunction
        //获取port信息
        public bool GetInfo()
        {
            // PRESENT with DEVICEINTERFACE limits the list to attached devices that expose this
            // interface class.
            IntPtr DeviceInfoSet = SetupDiGetClassDevs(ref deviceGuid, IntPtr.Zero, IntPtr.Zero,
                DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
            if ((IntPtr)INVALID_HANDLE_VALUE == DeviceInfoSet)
            {
                return false;
            }
            // Stays false unless a location string is parsed for a matching interface.
            bool ret = false;
            try
            {
                SP_DEVICE_INTERFACE_DATA deviceInterfaceData = new SP_DEVICE_INTERFACE_DATA();
                UInt32 memberIndex = 0;

                // cbSize must be set before the first enumeration call; the same struct is
                // refilled on each pass.
                deviceInterfaceData.cbSize = Marshal.SizeOf(deviceInterfaceData);
                // memberIndex runs 0, 1, 2 and so on; the loop ends when enumeration returns
                // false, and it does not stop after a successful parse.
                while (SetupDiEnumDeviceInterfaces(DeviceInfoSet, IntPtr.Zero, ref deviceGuid, memberIndex++,
                    ref deviceInterfaceData))
                {
                    UInt32 requiredSize = 0;

                    SP_DEVICE_INTERFACE_DETAIL_DATA deviceDetail = new SP_DEVICE_INTERFACE_DETAIL_DATA();
                    // cbSize must be the size of the native fixed header, not of this managed
                    // struct: 8 on 64-bit, 4 plus one character on 32-bit, e.g. 4 + 2 = 6 for
                    // Unicode.
                    if (8 == IntPtr.Size)
                    {
                        deviceDetail.cbSize = 8;
                    }
                    else
                    {
                        deviceDetail.cbSize = 4 + Marshal.SystemDefaultCharSize;
                    }
                    SP_DEVINFO_DATA did = new SP_DEVINFO_DATA();
                    did.cbSize = (UInt32)Marshal.SizeOf(did);
                    // The buffer size passed in is BUFFER_SIZE, so paths longer than the
                    // marshalled field do not fit.
                    if (SetupDiGetDeviceInterfaceDetail(DeviceInfoSet,
                        ref deviceInterfaceData, ref deviceDetail, BUFFER_SIZE, ref requiredSize, ref did))
                    {
                        // With no path given, the first interface whose detail is read becomes the
                        // target, and later interfaces are compared against it.
                        if (null == devicePath || 0 == devicePath.Length)
                        {
                            devicePath = deviceDetail.DevicePath;
                        }
                        else if (0 != devicePath.ToLower().CompareTo(deviceDetail.DevicePath.ToLower()))
                        {
                            continue;
                        }

                        UInt32 parent = 0;
                        // The parent's service name decides the route: if it contains "hub",
                        // location is read from the device itself, otherwise from the parent.
                        CM_Get_Parent(out parent, did.devInst, 0);
                        String parentDevIdStr = "";
                        UInt32 descripor_type;
                        UInt32 parentDevIdStrSize = BUFFER_SIZE;
                        // A fresh buffer is allocated for each interface and freed just after the
                        // service name is copied.
                        IntPtr parentDevIdBuffer = Marshal.AllocHGlobal(BUFFER_SIZE);
                        if (IntPtr.Zero != parentDevIdBuffer
                            && 0 == CM_Get_DevNode_Registry_Property(parent, CM_DRP_SERVICE,
                                out descripor_type, parentDevIdBuffer, ref parentDevIdStrSize, 0))
                        {
                            // The returned length is used as the character count, so the string
                            // may keep trailing null characters.
                            parentDevIdStr = Marshal.PtrToStringAnsi(parentDevIdBuffer, (int)parentDevIdStrSize);
                        }
                        if (IntPtr.Zero != parentDevIdBuffer)
                        {
                            Marshal.FreeHGlobal(parentDevIdBuffer);
                        }

                        // If the service read failed, parentDevIdStr stays empty, does not contain
                        // "hub", and the parent's location is read instead.
                        if (!parentDevIdStr.ToLower().Contains("hub"))
                        {
                            //parent is not hub
                            descripor_type = 0;
                            parentDevIdStrSize = BUFFER_SIZE;
                            parentDevIdBuffer = Marshal.AllocHGlobal(BUFFER_SIZE);
                            if (IntPtr.Zero !=parentDevIdBuffer 
                                && 0 == CM_Get_DevNode_Registry_Property(parent, CM_DRP_LOCATION_INFORMATION,
                                    out descripor_type, parentDevIdBuffer, ref parentDevIdStrSize, 0))
                            {
                                string str = Marshal.PtrToStringAnsi(parentDevIdBuffer, (int)parentDevIdStrSize);
                                // The port is the four characters after the first '#' and the hub
                                // the four after the last '#', e.g. "Port_#0002.Hub_#0003" gives
                                // port 2 and hub 3.
                                int idx = str.IndexOf("#");
                                // A '#' at index 0 or no '#' at all leaves both numbers and
                                // gotInfo unchanged. Substring throws when fewer than four
                                // characters follow the '#', and the exception leaves GetInfo
                                // after the finally runs.
                                if (idx > 0)
                                {
                                    // A failed parse leaves 0, not -1, yet gotInfo is still set.
                                    int.TryParse(str.Substring(idx + 1, 4), out portNum);
                                    // With a single '#', LastIndexOf finds the same one, so
                                    // "Port_#0002" gives port 2 and hub 2.
                                    idx = str.LastIndexOf("#");
                                    if (idx > 0)
                                    {
                                        int.TryParse(str.Substring(idx + 1, 4), out hubNum);
                                        gotInfo = true;
                                        ret = true;
                                    }
                                }
                            }
                            if (IntPtr.Zero != parentDevIdBuffer)
                            {
                                Marshal.FreeHGlobal(parentDevIdBuffer);
                            }
                        }
                        else
                        {
                            // The size variable is not reset here because the SetupDi call takes
                            // BUFFER_SIZE directly.
                            descripor_type = 0;
                            parentDevIdBuffer = Marshal.AllocHGlobal(BUFFER_SIZE);
                            //parent is hub
                            if (IntPtr.Zero != parentDevIdBuffer 
                                && SetupDiGetDeviceRegistryProperty(DeviceInfoSet, ref did, SPDRP_LOCATION_INFORMATION,
                                out descripor_type, parentDevIdBuffer, BUFFER_SIZE, out requiredSize))
                            {
                                // Read as an Auto string, since the SetupDi call was imported with
                                // the Auto character set.
                                string str = Marshal.PtrToStringAuto(parentDevIdBuffer);
                                int idx = str.IndexOf("#");
                                // Parsed the same way as the parent's location string in the
                                // branch above.
                                if (idx > 0)
                                {
                                    int.TryParse(str.Substring(idx + 1, 4), out portNum);
                                    idx = str.LastIndexOf("#");
                                    if (idx > 0)
                                    {
                                        int.TryParse(str.Substring(idx + 1, 4), out hubNum);
                                        gotInfo = true;
                                        ret = true;
                                    }
                                }
                            }
                            if (IntPtr.Zero != parentDevIdBuffer)
                            {
                                Marshal.FreeHGlobal(parentDevIdBuffer);
                            }
                        }
                    }
                }
            }
            finally
            {
                // The device list is always destroyed, even when the scan throws.
                SetupDiDestroyDeviceInfoList(DeviceInfoSet);
            }
            // True only if some matching interface yielded a parsed location during this call.
            return ret;
        }
        #endregion
    }
}
