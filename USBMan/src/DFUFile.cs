using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace USBMan
{
    /// <summary>
    /// Wraps one open DFU file handle from STDFUFiles.dll; one shared instance is handed out by
    /// GetInstance.
    /// </summary>
    public class DFUFile
    {
        #region Private_Member
        /// <summary>
        /// Zero means no file is open; every close path resets it to zero so the handle is never
        /// closed twice.
        /// </summary>
        private IntPtr fileHandle = IntPtr.Zero;
        #endregion

        #region Attribute
        public IntPtr FileHandle { get { return fileHandle; } }
        #endregion

        #region Const_Member
        /// <summary>
        /// Success code returned by the STDFUFiles calls; any other value is an error.
        /// </summary>
        internal const UInt32 STDFUFILES_NOERROR = 0x12340000;
        #endregion

        #region APIimport

        [DllImport("STDFUFiles.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 STDFUFILES_OpenExistingDFUFile(
        //File to open
        [MarshalAs(UnmanagedType.LPStr)] string pPathFile,
        //Handle to access file
        out IntPtr phFile,
        //VID from DFU suffix
        out Int16 pVid,
        //PID from DFU suffix
        out Int16 pPid,
        //BCD from DFU suffix
        out Int16 pBcd,
        //Number of images contained in file
        out byte pNbImages
        );

        [DllImport("STDFUFiles.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 STDFUFILES_CloseDFUFile(
        //Handle to DFU File
        IntPtr hFile
        );

        [DllImport("STDFUFiles.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 STDFUFILES_ReadImageFromDFUFile(
        //DFU File Handle
        IntPtr hFile,
        //image rank in DFU File
        Int32 Rank,
        //Image Handle
        out IntPtr pImage
        );

        [DllImport("STDFUFiles.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 STDFUFILES_DuplicateImage(
        //Source
        IntPtr hSource,
        //Destination
        out IntPtr pDest
        );

        [DllImport("STDFUFiles.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 STDFUFILES_FilterImageForOperation(
        //Handle to Image
        IntPtr Handle,
        // Mapping from DFU driver
        IntPtr pMapping,
        // Upgrade / Return
        UInt32 Operation,
        // Set to TRUE when upgrading
        // fist segment contains only
        // -1 => leading 0xFF must be removed
        System.Int32 bTruncateLeadFFForUpgrade
        );

        /// <summary>
        /// Takes the handle by reference so the library can clear the caller's variable.
        /// </summary>
        [DllImport("STDFUFiles.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 STDFUFILES_DestroyImage(
        //Handle to image to destroy
        out IntPtr pHandle
        );

        #endregion

        #region Contructors

        //destruction
        ~DFUFile()
        {
            // The finalizer closes a handle left open, so a file still gets released if Close was
            // never called.
            if (IntPtr.Zero != fileHandle)
            {
                STDFUFILES_CloseDFUFile(fileHandle);
                fileHandle = IntPtr.Zero;
            }
            // Clears the shared instance only if it is this one, so a newer instance stays.
            if (dfuFile == this)
                dfuFile = null;
        }

        #endregion

        #region Static_Singleton
        private static DFUFile dfuFile;
        /// <summary>
        /// Lazily creates the shared instance; the check is not locked, so it is meant for a single
        /// thread.
        /// </summary>
        public static DFUFile GetInstance()
        {
            if (dfuFile == null)
            {
                dfuFile = new DFUFile();
            }
            return dfuFile;
        }
        #endregion
        #region Public_Function
        /// <summary>
        /// Any previously opened file is closed first, so at most one handle is held at a time.
        /// </summary>
        public bool LoadFromFile(string filePath)
        {
            if (IntPtr.Zero != fileHandle)
            {
                STDFUFILES_CloseDFUFile(fileHandle);
                fileHandle = IntPtr.Zero;
            }
            // The suffix values and image count are read but not kept; only the handle is stored.
            Int16 vid = 0, pid = 0, bcd = 0;
            byte nb = 0;
            return (STDFUFILES_NOERROR == DFUFile.STDFUFILES_OpenExistingDFUFile(filePath, out fileHandle, out vid, out pid, out bcd, out nb));
        }

        /// <summary>
        /// Releases the handle and drops the shared instance, so a later GetInstance returns a
        /// fresh object.
        /// </summary>
        public void Close()
        {
            if (IntPtr.Zero != fileHandle)
            {
                STDFUFILES_CloseDFUFile(fileHandle);
                fileHandle = IntPtr.Zero;
            }
            dfuFile = null;
        }
        #endregion
    }
}
