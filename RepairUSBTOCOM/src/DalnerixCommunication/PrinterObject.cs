namespace DalnerixCommunication
{
    using DalnerixCommunication.Ports;
    using System;

    /// <summary>
    /// 打印机对象
    /// </summary>
    public class PrinterObject
    {
        /// <summary>
        /// 打印端口类别
        /// </summary>
        public PrinterPort PortType { get; set; }

        /// <summary>
        /// 打印端口是否已被打开
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// 打开打印端口
        /// </summary>
        public virtual void OpenPort()
        {
        }

        /// <summary>
        /// 关闭打印端口
        /// </summary>
        public virtual void ClosePort()
        {
        }

        /// <summary>
        /// (Dispose)释放非托管资源，但保留托管资源
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// 从缓冲区读数据
        /// </summary>       
        public virtual void ClearBuffer()
        {
        }

        /// <summary>
        /// 从打印缓存中读取数据
        /// </summary>
        /// <returns>存储数据的字节类型数组</returns>
        public virtual byte[] ReadData()
        {
            // The base class does no I/O and returns null, so callers of ReadData on a bare
            // PrinterObject get null instead of an empty array.
            return null;
        }

        /// <summary>
        /// 从缓冲区中读取指定长度的数据
        /// </summary>
        /// <param name="intLength">从缓冲区中读取指定数据的长度</param>
        /// <returns>存储数据的字节类型数组</returns>
        public virtual byte[] ReadData(int intLength)
        {
            // Same as above: null, never an empty array.
            return null;
        }

        /// <summary>
        /// 向缓冲区写数据
        /// </summary>
        /// <param name="byteData">存储数据的字节类型数组</param>       
        public virtual void WriteData(byte[] byteData)
        {
        }

        /// <summary>
        /// 向缓冲区中的某个位置写指定长度的数据
        /// </summary>
        /// <param name="byteData">存储数据的字节类型数组</param>
        /// <param name="intOffset">缓冲区写数据起始位置（偏移量）</param>
        /// <param name="intLength">向缓冲区中写数据的长度</param>
        public virtual void WriteData(byte[] byteData, int intOffset, int intLength)
        {
        }

        #region 静态方法

        /// <summary>
        ///  创建端口对象
        /// </summary>
        /// <param name="strPortSetting">端口类型（USB、LPT1、Network)</param>
        /// <returns>创建端口对象</returns>
        /// <exception cref="Exception">不支持端口类型</exception>
        public static PrinterObject CreatePrinterObject(string strPortSetting)
        {
            // Only the first comma-separated field selects the port type, trimmed and upper-cased
            // before comparison. Any further fields are not used here. A null setting throws
            // NullReferenceException.
            string[] strArray = strPortSetting.Split(new char[] { ',' });
            string portType = strArray[0].Trim().ToUpper();
            // Only the type held at index 0 of the string table is supported, and the only object
            // created is a UsbObject. Every other type falls through to the exception.
            if (portType == Resources2.StringTable.GetString(0))
            {
                return new UsbObject();
            }
            // The message is built from string table entry 10 plus the full original setting
            // string.
            throw new Exception(Resources2.StringTable.GetString(10) + strPortSetting);
        }
        #endregion
    }
}
