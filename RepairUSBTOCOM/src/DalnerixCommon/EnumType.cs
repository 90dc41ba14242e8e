namespace DalnerixCommon
{
    public class EnumType
    {
        /// <summary>
        /// What PrinterHandle reports through DownloadAction while it downloads or updates.
        /// </summary>
        public enum DownloadStatus
        {
            Start,
            Progress,
            Success,
            Cancel,
            Exception,
            FileIsNull,
            DataIsMissed,
            SlaveResponseFailed,
            EnterModeFailed,
            RestartPrinterFailed,
            SpaceNotEnough
        }
    }
}
