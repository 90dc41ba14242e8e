/*
 * Wraps a native port handle from hprtio.dll as a USB printer port behind the PrinterObject
 * interface. The constructor creates the handle, OpenPort and ClosePort open and close it, and the
 * read and write methods move bytes through it. Dispose destroys the handle and zeroes the field.
 * Every native call goes through the single intptrHandle field, so nothing else works unless the
 * constructor succeeded. Nonzero native results become exceptions carrying FormatExceptionMessage
 * text, but the read path, the status queries and Dispose do not check their results.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace DalnerixCommunication.Ports
{
    public class UsbObject:PrinterObject
    {
        #region 外部调用key
        /// <summary>
        /// Each import returns an Int32 status, and the callers below treat 0 as success and
        /// anything else as an error code.
        /// </summary>
        [DllImport("hprtio.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 dalnerix_io_port_creator(ref IntPtr intptrHandle, byte[] strPortName);
        [DllImport("hprtio.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 dalnerix_io_port_destroy(IntPtr intptrHandle);
        [DllImport("hprtio.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 dalnerix_io_open(IntPtr intptrHandle);
        [DllImport("hprtio.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 dalnerix_io_close(IntPtr intptrHandle);
        [DllImport("hprtio.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 dalnerix_io_read(IntPtr intptrHandle, byte[] bytBuffer, Int32 intOffset, Int32 intLength, ref Int32 intBytesTransferred);
        [DllImport("hprtio.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 dalnerix_io_write(IntPtr intptrHandle, byte[] bytBuffer, Int32 intOffset, Int32 intLength, ref Int32 intBytesTransferred);
        [DllImport("hprtio.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 dalnerix_io_control(IntPtr intptrHandle, Int32 intControlCode, string strIntLengthuts, byte[] bytInputBuffer, Int32 intInputBufferSize, byte[] bytOutputBuffer, Int32 intOutputBufferSize, ref Int32 intBytesReturned);
        #endregion

        #region 成员变量
        /// <summary>
        /// Native port handle. IntPtr.Zero means no handle exists, either before creation or after
        /// Dispose has destroyed it.
        /// </summary>
        private IntPtr intptrHandle;
        #endregion

        #region 构造函数

        /// <summary>
        /// 打印机USB端口的构造函数
        /// </summary>
        public UsbObject()
        {
            intptrHandle = IntPtr.Zero;
            // The handle comes back through the ref argument. On a nonzero result the constructor
            // throws, so the caller never receives an object whose handle failed to be created.
            int iResult = dalnerix_io_port_creator(ref intptrHandle, System.Text.Encoding.ASCII.GetBytes("USB"));
            if (iResult != 0)
            {
                throw new Exception(FormatExceptionMessage(iResult));
            }
            // PortType is assigned only after the native handle was created successfully.
            this.PortType = PrinterPort.USB;
        }

        #endregion

        #region 析构函数

        /// <summary>
        /// （Destructor）释放非托管资源，但保留托管资源
        /// </summary>
        ~UsbObject()
        {
            this.Dispose();
            GC.SuppressFinalize(this);
        }
        #endregion

        #region 成员函数

        /// <summary>
        /// （Dispose）释放非托管资源，但保留托管资源
        /// </summary>
        public override void Dispose()
        {
            if (intptrHandle != IntPtr.Zero)
            {
                Int32 iResult = dalnerix_io_port_destroy(intptrHandle);
                // Zeroing the field after destroying the handle makes later Dispose calls skip the
                // native destroy, including the call made from the finalizer.
                intptrHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// 打开打印机
        /// </summary>
        /// <exception cref="Exception">异常信息</exception>       
        public override void OpenPort()
        {
            // This open result is the only check in OpenPort that can throw.
            Int32 iResult = dalnerix_io_open(intptrHandle);
            if (iResult != 0)
            {
                throw new Exception(FormatExceptionMessage(iResult));
            }
            // One single-byte output buffer is reused for both control queries. A zero byte reads
            // as false and any other value as true.
            byte[] bytOutput = new byte[1] { 0 };
            Int32 intBytesReturned = 0;
            // 获取打印机是否处于联机状态
            iResult = dalnerix_io_control(intptrHandle, 0x05, "", null, 0, bytOutput, 1, ref intBytesReturned);
            bool bAttachStatus = (bytOutput[0] == 0) ? false : true;
            // The second query runs only when the first one returns a nonzero byte.
            if (bAttachStatus)
            {
                // 获取打印机打印缓存的状态
                iResult = dalnerix_io_control(intptrHandle, 0x07, "", null, 0, bytOutput, 1, ref intBytesReturned);
                // This flag stays local to the block, so neither status is visible outside
                // OpenPort.
                bool bPrintStatus = (bytOutput[0] == 0) ? false : true;
            }
            // IsOpen is set even when the printer reports offline, because only dalnerix_io_open can
            // stop OpenPort.
            this.IsOpen = true;
        }

        /// <summary>
        /// 关闭打印机
        /// </summary>       
        /// <exception cref="Exception">异常信息</exception>        
        public override void ClosePort()
        {
            Int32 iResult = dalnerix_io_close(intptrHandle);
            if (iResult != 0)
            {
                throw new Exception(FormatExceptionMessage(iResult));
            }
            // IsOpen is cleared only after a successful native close. A failed close throws and
            // leaves IsOpen true.
            this.IsOpen = false;
        }

        /// <summary>
        /// 从缓冲区读数据
        /// </summary>
        /// <exception cref="Exception">异常信息</exception>       
        public override void ClearBuffer()
        {
            // Drains pending incoming data by reading it all and discarding the result.
            ReadData();
        }

        /// <summary>
        /// 从缓冲区读数据
        /// </summary>
        /// <returns>存储数据的字节类型数组</returns>
        /// <exception cref="Exception">异常信息</exception>       
        public override byte[] ReadData()
        {
            List<byte> bytesList = new List<byte>();
            /* 以每 1KB 来读取打印机的上行数据 */
            const int BLOCK_SIZE = 1024;
            // Reads in 1024-byte blocks until a block comes back short. For example, 2500 pending
            // bytes give reads of 1024, 1024 and 452 bytes, and the loop stops after the third
            // read. Exactly 2048 bytes need a third read that returns 0 bytes before the loop
            // ends.
            while (true)
            {
                byte[] bytesTemp = ReadData(BLOCK_SIZE);
                bytesList.AddRange(bytesTemp);
                if (bytesTemp.Length < BLOCK_SIZE)
                {
                    break;
                }
            }
            return bytesList.ToArray();
        }

        /// <summary>
        /// 从缓冲区读数据从缓冲区中读取指定长度的数据
        /// </summary>
        /// <param name="intLength">从缓冲区中读取指定数据的长度</param>
        /// <returns>存储数据的字节类型数组</returns>
        /// <exception cref="Exception">异常信息</exception>
        public override byte[] ReadData(int intLength)
        {
            // The buffer matches the requested size, and the result is trimmed to
            // intBytesTransferred. The returned length is therefore between 0 and intLength. For
            // example, a request for 1024 bytes with 300 reported gives a 300-byte array.
            byte[] bytesData = new byte[intLength];
            Int32 intBytesTransferred = 0;
            Int32 iResult = dalnerix_io_read(intptrHandle, /* intptrHandle */
                bytesData, /* bytBuffer */
                0, /* intOffset */
                bytesData.Length, /* intLength */
                ref intBytesTransferred /* intBytesTransferred */);
            byte[] bytesRet = new byte[intBytesTransferred];
            Array.Copy(bytesData, bytesRet, bytesRet.Length);
            return bytesRet;
        }

        /// <summary>
        /// 向缓冲区写数据
        /// </summary>
        /// <param name="byteData">存储数据的字节类型数组</param>
        /// <exception cref="Exception">异常信息</exception>       
        public override void WriteData(byte[] byteData)
        {
            // Writes the whole array from offset 0. A null byteData throws a
            // NullReferenceException when .Length is read.
            WriteData(byteData, 0, byteData.Length);
        }

        /// <summary>
        /// 向缓冲区中的某个位置写指定长度的数据
        /// </summary>
        /// <param name="byteData">存储数据的字节类型数组</param>
        /// <param name="intOffset">缓冲区写数据起始位置（偏移量）</param>
        /// <param name="intLength">向缓冲区中写数据的长度</param>
        /// <exception cref="Exception">异常信息</exception>
        public override void WriteData(byte[] byteData, int intOffset, int intLength)
        {
            Int32 intBytesTransferred = 0;
            Int32 iResult = dalnerix_io_write(intptrHandle, /* intptrHandle */
                byteData, /* bytBuffer */
                intOffset, /* intOffset */
                intLength, /* intLength */
                ref intBytesTransferred /* intBytesTransferred */);

            /* 当初次写入失败时，重启端口(Close() && Open())，此时若仍然失败，则抛出异常。 */
            if (iResult != 0)
            {
                // The port is restarted only when it is marked open. Otherwise the first failure
                // throws at once.
                if (this.IsOpen)
                {
                    // The close result is overwritten without being checked. OpenPort then reopens
                    // the port, sets IsOpen true, and throws on its own if the reopen fails.
                    iResult = dalnerix_io_close(intptrHandle);
                    OpenPort();
                    // The retry sends the whole range again from intOffset. The byte count from
                    // the first attempt is not used to skip bytes that were already sent.
                    iResult = dalnerix_io_write(intptrHandle, /* intptrHandle */
                        byteData, /* bytBuffer */
                        intOffset, /* intOffset */
                        intLength, /* intLength */
                        ref intBytesTransferred /* intBytesTransferred */);
                    if (iResult != 0)
                    {
                        throw new Exception(FormatExceptionMessage(iResult));
                    }
                }
                else
                {
                    throw new Exception(FormatExceptionMessage(iResult));
                }
            }
        }
        #endregion

        #region 辅助方法
        /// <summary>
        /// 转化为可读的错误/异常信息
        /// </summary>
        /// <param name="iErr">错误编号</param>
        string FormatExceptionMessage(Int32 iErr)
        {
            string strRet = "";
            switch (iErr)
            {
                // Only -372 has a message. Any other code matches no case and returns strRet
                // unchanged.
                case -372:// read time out
                    strRet = "打印机连接超时，请检查打印机电源和端口";
                    break;
            }
            return strRet;
        }
        #endregion
    }
}
