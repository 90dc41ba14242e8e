/*
 * Flashes the first image of a loaded DFU file to a device through the STDFUPRT and STDFUFILES
 * libraries, in three phases (erase, upgrade, return) that run one after another on a single
 * unmanaged context buffer. Upgrade builds a sector mapping from the device path, reads image 0
 * and duplicates it, then filters the copy for upgrade and the original for erase. It launches
 * erase and polls the context every 100 ms, relaunching the same buffer as the next phase when the
 * current one reports 100 percent. Progress goes to OnProgress; a failure is reported through
 * OnError only after the images and mapping are destroyed.
 */
using System;
using System.Linq;

using System.Runtime.InteropServices;
using System.Threading;
namespace USBMan
{
    public class DFUUpgrader
    {
        //Delegate
        public delegate void ErrorHandler(string errorInfo);
        /// <summary>
        /// currentStatus receives the phase's operation code (3, 4 or 1), not a percentage.
        /// </summary>
        public delegate void ProgressHandler(int currentStatus,int percent);

        //Operation code
        public const uint OPERATION_RETURN = 1;
        /// <summary>
        /// These codes are passed both to STDFUFILES_FilterImageForOperation and, as Int32, in
        /// DFUThreadContext.Operation, which the polling loop compares against them.
        /// </summary>
        public const uint OPERATION_ERASE = 3;
        public const uint OPERATION_UPGRADE = 4;

        /// <summary>
        /// It has the same value as DFUFile.STDFUFILES_NOERROR, so one constant checks the results
        /// of both libraries' calls.
        /// </summary>
        internal const uint STDFUPRT_NOERROR = 0x12340000;
        internal readonly Guid GUID_DFU = USBDeviceGuid.USBDFU;
        /// <summary>
        /// Both GUIDs are copied into the context before the first launch and carried unchanged
        /// into the later phases.
        /// </summary>
        internal readonly Guid GUID_APP = new Guid("cb979912-5029-420a-aeb1-34fc0a7d5726");

        #region APIimport
        [DllImport("STDFUPRT.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        internal static extern UInt32 STDFUPRT_CreateMappingFromDevice(
           [MarshalAs(UnmanagedType.LPStr)] string szDevLink,
        //Alternate settings mapping
           out IntPtr ppMapping,
        //Number of alternate mappings returned in ppMapping
           out UInt32 pNbAlternates
        );

        [DllImport("STDFUPRT.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        internal static extern UInt32 STDFUPRT_DestroyMapping(
        //Mapping returned by the function
            out IntPtr ppMapping
        );

        /// <summary>
        /// Each launch returns a new operation code in pOperation, and that code must be the one
        /// given to GetOperationStatus and StopOperation for that phase.
        /// </summary>
        [DllImport("STDFUPRT.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        internal static extern UInt32 STDFUPRT_LaunchOperation(
        //Context to pass to operation thread
        // DFU_THREAD_CONTEXT
           IntPtr pContext,
        //code to identify operation
           out UInt32 pOperation
        );

        [DllImport("STDFUPRT.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        internal static extern UInt32 STDFUPRT_GetOperationStatus(
        //Code returned by STDFUPRT_LaunchOperation
            UInt32 OperationCode,
        //Pointer on the context used by the operation thread
        // DFU_THREAD_CONTEXT
            IntPtr pContext
        );

        [DllImport("STDFUPRT.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        internal static extern UInt32 STDFUPRT_StopOperation(
        //Code returned by STDFUPRT_LaunchOperation
            UInt32 OperationCode,
        //pContext when the operation ended
            IntPtr pLastContext
        );
        #endregion
        #region Internal_Struct
        /// <summary>
        /// Pack = 1 and fixed-size inline strings make Marshal.SizeOf and field offsets follow
        /// declaration order byte for byte, so adding, removing or resizing a field shifts every
        /// later offset the unmanaged side reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        internal struct MAPPINGSECTOR
        {
            public uint StartAddress;
            public uint AliasedAddress;
            public uint SectorIndex;
            public uint SectorSize;
            public byte SectorType;
            public int UseForOperation;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        internal struct MAPPING
        {
            public byte Alternate;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string Name;

            public UInt32 NbSectors;
            public IntPtr Sectors;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        internal struct DFUSTATUS
        {
            public byte bStatus;    // An indication of the status resulting from
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] bwPollTimeout;  // A value 0 to 16,777,21510 (16.7 s) representing the
            // time, in milliseconds, that the host should wait before
            // sending a subsequent GetStatus request.

            public byte bState;      // An indication of the state that the device is going to enter
            // immediately following transmission of this response. (By the
            // time the host receives this information, the device may have
            // already entered this state.
            public byte iString;     // Index of status description in string table.
        }

        /// <summary>
        /// Upgrade writes the input fields into unmanaged memory before each launch and reads the
        /// whole struct back after every status poll to see the output fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        internal struct DFUThreadContext
        {
            public Guid DfuGUID;       // selected device GUID
            public Guid AppGUID;       // bound Runtime GUID
            public Int32 Operation;    // operation to perform

            public Int32 bDontSendFFTransfersForUpgrade;
            // Set to TRUE until device takes FF into account
            public IntPtr hImage;      // Image to upgrade

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDevLink;
            public UInt32 dwTag;				// tag (ANDed with 0xFF000000)!

            // +++ output values +++
            public byte Percent;				// percentage of operation completed in 'Operation' phase
            public UInt16 wTransferSize;				// current DFU tranfer size

            public DFUSTATUS LastDFUStatus;			// last DFU status of device

            public Int32 CurrentRequest;			// Current DFU request ^ having encountered error
            public UInt32 CurrentNBlock;			// Current block number having encountered error
            public UInt32 CurrentLength;			// Current length having encountered error
            public UInt32 CurrentAddress;			// Current address having encountered error
            public UInt32 CurrentImageElement;      // Current Image Element having encountered error

            public UInt32 ErrorCode;			// Last error code
            public IntPtr hDevice;				// Device driver handle
        }
        #endregion
        #region Private_Member
        private USBDevice usbDevice;
        private DFUFile dfuFile;
        #endregion

        #region Constructors
        /// <summary>
        /// Only references are stored; the device path and file handle are read when Upgrade runs,
        /// so the DFUFile must already be loaded by then.
        /// </summary>
        public DFUUpgrader(USBDevice device, DFUFile file)
        {
            usbDevice = device;
            dfuFile = file;
        }
        #endregion

        #region Event
        public event ProgressHandler OnProgress;
        public event ErrorHandler OnError;
        #endregion
        #region BusinessFunction
        /// <summary>
        /// Runs synchronously on the caller's thread, blocking in Thread.Sleep between polls, and
        /// OnProgress and OnError are raised on that same thread.
        /// </summary>
        public void Upgrade()
        {
            UInt32 errorCode = STDFUPRT_NOERROR;
            IntPtr pImage = IntPtr.Zero;
            IntPtr pImageETS = IntPtr.Zero;
            IntPtr pMapping = IntPtr.Zero;
            UInt32 nbAlternate = 0;
            string errorInfo = "";
            Thread.Sleep(1000);
            try
            {
                // The same device path is later written into szDevLink; the mapping lets the
                // filter calls below select the device's sectors for each operation.
                if (STDFUPRT_NOERROR != (errorCode = STDFUPRT_CreateMappingFromDevice(usbDevice.DeviceInfo.DevicePath, out pMapping, out nbAlternate)))
                {
                    errorInfo = "STDFUPRT_CreateMappingFromDevice failed";
                    return;
                }
                // Rank 0 means only the first image in the file is flashed, whatever count the
                // file holds.
                if (STDFUPRT_NOERROR != (errorCode = DFUFile.STDFUFILES_ReadImageFromDFUFile(dfuFile.FileHandle, 0, out pImage)))
                {
                    errorInfo = "STDFUFILES_ReadImageFromDFUFile failed";
                    return;
                }

                // The duplicate lets the upgrade filter and the erase filter each work on their
                // own image, so the erase phase gets pImage and the upgrade phase gets pImageETS.
                if (STDFUPRT_NOERROR != (errorCode = DFUFile.STDFUFILES_DuplicateImage(pImage, out pImageETS)))
                {
                    errorInfo = "STDFUFILES_DuplicateImage failed";
                    return;
                }
                // A final argument of 0 leaves leading 0xFF bytes in the upgrade image.
                if (STDFUPRT_NOERROR != (errorCode = DFUFile.STDFUFILES_FilterImageForOperation(pImageETS, pMapping, OPERATION_UPGRADE, 0)))
                {
                    errorInfo = "STDFUFILES_FilterImageForOperation failed with operation upgrade";
                    return;
                }

                if (STDFUPRT_NOERROR != (errorCode = DFUFile.STDFUFILES_FilterImageForOperation(pImage, pMapping, OPERATION_ERASE, 0)))
                {
                    errorInfo = "STDFUFILES_FilterImageForOperation failed with operation erase";
                    return;
                }

                DFUThreadContext dfuContext = new DFUThreadContext();
                dfuContext.szDevLink = usbDevice.DeviceInfo.DevicePath;
                dfuContext.DfuGUID = GUID_DFU;
                dfuContext.AppGUID = GUID_APP;
                // The first phase is erase; only its reaching 100 percent starts the upgrade
                // phase.
                dfuContext.Operation = (int)OPERATION_ERASE;
                dfuContext.bDontSendFFTransfersForUpgrade = 0;
                dfuContext.hImage = pImage;

                IntPtr pContext = Marshal.AllocHGlobal(Marshal.SizeOf(dfuContext));
                Marshal.StructureToPtr(dfuContext, pContext, true);
                UInt32 opeCode;
                // A failed first launch frees the context here, because returning skips the
                // FreeHGlobal after the loop.
                if (STDFUPRT_NOERROR != (errorCode = STDFUPRT_LaunchOperation(pContext, out opeCode)))
                {
                    errorInfo = "STDFUPRT_LaunchOperation failed with operation erase";
                    Marshal.FreeHGlobal(pContext);
                    return;
                }
                // The loop ends only through a break: a failed status poll, a device error, a
                // failed relaunch, or completion of the return phase.
                while (true)
                {
                    Thread.Sleep(100);
                    if (STDFUPRT_NOERROR != (errorCode = STDFUPRT_GetOperationStatus(opeCode, pContext)))
                    {
                        errorInfo = "STDFUPRT_GetOperationStatus failed";
                        break;
                    }
                    // The operation thread writes Percent, ErrorCode and LastDFUStatus into the
                    // buffer, so the struct is unmarshaled again after every poll.
                    dfuContext = (DFUThreadContext)Marshal.PtrToStructure(pContext, typeof(DFUThreadContext));
                    // A nonzero ErrorCode stops the operation only when bState is not 4; with
                    // state 4 the loop keeps polling, and the next poll or relaunch overwrites
                    // errorCode.
                    if (STDFUPRT_NOERROR != (errorCode = dfuContext.ErrorCode)
                        && 4 != dfuContext.LastDFUStatus.bState)
                    {
                        STDFUPRT_StopOperation(opeCode, pContext);
                        errorInfo = string.Format("errorcode = {0}, state = {1}, status = {2}",
                            dfuContext.ErrorCode,
                            dfuContext.LastDFUStatus.bState,
                            dfuContext.LastDFUStatus.bStatus);
                        break;
                    }

                    // Example: erase reports Percent 100, so the thread is stopped, the buffer is
                    // re-read, and Operation becomes 4 with hImage switched to pImageETS. Percent
                    // is reset to 0 so the stale 100 is not read as the upgrade phase already
                    // being done.
                    if (OPERATION_ERASE == dfuContext.Operation && 100 == dfuContext.Percent)
                    {
                        STDFUPRT_StopOperation(opeCode, pContext);

                        dfuContext = (DFUThreadContext)Marshal.PtrToStructure(pContext, typeof(DFUThreadContext));
                        dfuContext.Operation = (int)OPERATION_UPGRADE;
                        dfuContext.hImage = pImageETS;
                        dfuContext.Percent = 0;
                        Marshal.StructureToPtr(dfuContext, pContext, true);

                        // The relaunch returns a new opeCode, which later polls and stops use.
                        if (STDFUPRT_NOERROR != (errorCode = STDFUPRT_LaunchOperation(pContext, out opeCode)))
                        {
                            errorInfo = "STDFUPRT_LaunchOperation failed with operation upgrade";
                            break;
                        }
                    }
                    else if (OPERATION_UPGRADE == dfuContext.Operation && 100 == dfuContext.Percent)
                    {
                        // The same reuse of the buffer as above turns the finished upgrade into
                        // the return phase; hImage keeps pImageETS.
                        STDFUPRT_StopOperation(opeCode, pContext);
                        dfuContext = (DFUThreadContext)Marshal.PtrToStructure(pContext, typeof(DFUThreadContext));
                        dfuContext.Operation = (int)OPERATION_RETURN;
                        dfuContext.Percent = 0;
                        Marshal.StructureToPtr(dfuContext, pContext, true);
                        if (STDFUPRT_NOERROR != (errorCode = STDFUPRT_LaunchOperation(pContext, out opeCode)))
                        {
                            errorInfo = "STDFUPRT_LaunchOperation failed with operation return";
                            break;
                        }
                        // The operation thread uses the context until the return ends, so it is
                        // polled to its end and stopped before the context is freed below.
                        while (STDFUPRT_NOERROR == STDFUPRT_GetOperationStatus(opeCode, pContext))
                        {
                            dfuContext = (DFUThreadContext)Marshal.PtrToStructure(pContext, typeof(DFUThreadContext));
                            // The inner poll ends on a device error, on 100 percent, or when
                            // GetOperationStatus itself fails.
                            if (STDFUPRT_NOERROR != dfuContext.ErrorCode || 100 == dfuContext.Percent)
                                break;
                            Thread.Sleep(100);
                        }
                        STDFUPRT_StopOperation(opeCode, pContext);
                        if (null != OnProgress)
                        {
                            // This final report carries OPERATION_RETURN and the return phase's
                            // last percent.
                            OnProgress(dfuContext.Operation, dfuContext.Percent);
                        }
                        break;
                    }
                    // Called once per poll of about 100 ms, so a phase can report the same percent
                    // many times.
                    if (null != OnProgress)
                    {
                        OnProgress(dfuContext.Operation, dfuContext.Percent);
                    }
                }
               
                // Reached when the loop breaks; the early return after a failed launch frees the
                // context itself.
                Marshal.FreeHGlobal(pContext);
                pContext = IntPtr.Zero;

            }
            finally
            {
                // The original image, its copy and the mapping are destroyed here.
                if (IntPtr.Zero != pImage)
                {
                    DFUFile.STDFUFILES_DestroyImage(out pImage);
                    pImage = IntPtr.Zero;
                }

                if (IntPtr.Zero != pImageETS)
                {
                    DFUFile.STDFUFILES_DestroyImage(out pImageETS);
                    pImageETS = IntPtr.Zero;
                }

                if (IntPtr.Zero != pMapping)
                {
                    STDFUPRT_DestroyMapping(out pMapping);
                    pMapping = IntPtr.Zero;
                }

                // On the success path errorCode holds the return launch's NOERROR. An exception
                // thrown before any call fails leaves it at NOERROR, so OnError is skipped and the
                // exception propagates after cleanup.
                if (STDFUPRT_NOERROR != errorCode)
                {
                    if (null != OnError)
                    {
                        OnError(errorInfo);
                    }

                }


            }
        }
        #endregion
    }
}
