/*
 * Wraps one printer connection and turns parameter reads, parameter writes and file transfers into
 * command-and-reply exchanges over that port. The Get and Set parameter methods build a frame with
 * CommonCommand, write it with WriteData and read a single reply with ReadData; the getters decode
 * the reply bytes, and the setters pass the reply to CheckSetKeyStatus. The firmware, font, file
 * and image methods split data into packets, frame and checksum each one, wait for a matching
 * reply with bounded resends, report through DownloadAction and check StopFlag between packets.
 * SetPrinter has to run first, and a DownloadAction handler has to be attached before any
 * transfer, since every method uses _objPrinter and the transfers raise the event directly.
 */
using DorveNor;
using DalnerixCommunication;
using DalnerixCommon;
using DalnerixCommon.CheckCode;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace PrinterUtility
{
    /// <summary>
    /// Holds the printer in _objPrinter, the StopFlag that cancels transfers, and two bytes that
    /// bound the two-byte keys under which images are stored on the printer. Calls share one port
    /// and read replies in order, so they should not overlap: a reply left over from one exchange
    /// would be read as the answer to the next.
    /// </summary>
    public class PrinterHandle
    {
        /// <summary>
        /// 打印机抽象对像
        /// </summary>
        private PrinterObject _objPrinter = null;

        /// <summary>
        /// 停止通讯标志
        /// </summary>
        public bool StopFlag { get; set; }

        /// <summary>
        /// 图片上传信息日志输送事件委托
        /// </summary>
        /// <param name="ActionType">事件类型</param>
        /// <param name="ActionParam">事件参数</param>
        public delegate void DownloadActionDelegate(EnumType.DownloadStatus ActionType, object ActionParam);

        /// <summary>
        /// 图片上传信息日志输送事件
        /// </summary>
        public event DownloadActionDelegate DownloadAction = null;

        /// <summary>
        /// 清空事件代理
        /// </summary>
        public void ClearDelegate()
        {
            // With no subscribers the event field is null and GetInvocationList would throw, so
            // there is nothing to remove and the loop is skipped.
            if (DownloadAction != null)
            {
                // The subscriber list is copied into an array first, so removing handlers one at a
                // time does not change the array being walked; after the last removal the event is
                // null again.
                Delegate[] delList = DownloadAction.GetInvocationList();
                for (int i = 0; i < delList.Length; i++)
                {
                    DownloadAction -= delList[i] as DownloadActionDelegate;
                }
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public PrinterHandle()
        {
            // A new handle has no printer; every port method here dereferences _objPrinter, so
            // SetPrinter has to be called before anything else.
            _objPrinter = null;
            // Each of the two key bytes of a stored image is kept between 48 and 57 inclusive,
            // which gives 10 values per byte and 100 possible keys; pclImageName and GetImageList
            // both use this range.
            _bytFirstFont = 48;
            _bytLastFont = 57;
        }

        /// <summary>
        /// 设置打印机
        /// </summary>
        /// <param name="printer">打印机抽象对像</param>
        public void SetPrinter(PrinterObject printer)
        {
            // The printer is stored first, so it is kept even if opening fails; OpenPort runs at
            // once, and any open failure reaches the caller from here.
            _objPrinter = printer;
            _objPrinter.OpenPort();
        }

        /// <summary>
        /// 读取端口数据
        /// </summary>
        /// <returns>返回接收数据</returns>
        public byte[] ReadData()
        {
            // Returns whatever one read delivers; the parameter methods below treat that single
            // result as the whole reply, so a reply split across two reads would look short to
            // them.
            return _objPrinter.ReadData();
        }

        /// <summary>
        /// 发送数据到端口
        /// </summary>
        /// <param name="byteData">要发送的数据数组</param>
        public void WriteData(byte[] byteData)
        {
            // A plain pass-through write; no reply is read, so a later ReadData may still see
            // whatever the printer sends back for these bytes.
            _objPrinter.WriteData(byteData);
        }

        /// <summary>
        /// 清空缓冲区
        /// </summary>
        public void ClearBuffer()
        {
            // Used before handshakes and before resending a packet, so stale bytes already in the
            // receive buffer are not taken as the reply to the next command.
            _objPrinter.ClearBuffer();
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // The null check makes a second Dispose do nothing; after Dispose the handle has no
            // printer, so SetPrinter must be called again before any other method.
            if (this._objPrinter != null)
            {
                // The port is closed before the printer object is disposed, and the reference is
                // then cleared so no method keeps using the released object.
                _objPrinter.ClosePort();
                _objPrinter.Dispose();
                _objPrinter = null;
            }
        }

        //=======================================================================
        /// <summary>
        /// 执行CPCL Do 指令
        /// </summary>
        /// <param name="strDoCommand">Do指令</param>
        /// <returns></returns>
        public bool DoAction(String strDoCommand)
        {
            // The frame is written and true is returned without reading a reply, so the result
            // does not show whether the printer accepted the command.
            byte[] byteSend = CommonCommand.GetCommand_Do(strDoCommand);
            _objPrinter.WriteData(byteSend);
            return true;
        }

        /// <summary>
        /// 执行CPCL Do 指令
        /// </summary>
        /// <param name="strDoCommand">Do指令</param>
        /// <param name="byteDoParam">Do指令参数（没有空格）</param>
        /// <returns></returns>
        public bool DoAction(String strDoCommand, byte[] byteDoParam)
        {
            // The parameter bytes go to GetCommand_Do unchanged, so binary values can be sent that
            // a text command could not carry; the result is true without any reply being read.
            byte[] byteSend = CommonCommand.GetCommand_Do(strDoCommand, byteDoParam);
            _objPrinter.WriteData(byteSend);
            return true;
        }

        /// <summary>
        /// 执行DO指令得到结果
        /// </summary>
        /// <param name="strDoCommand">CPCL Do 指令</param>
        /// <param name="encoding">数据转换编码</param>
        /// <param name="strValue">参数值</param>
        /// <returns>布尔值，读取成功返回真，否则假</returns>
        public bool GetDoResult(String strDoCommand, Encoding encoding, out String strValue)
        {
            // One write followed by one read; the printer's answer has to arrive within that
            // single ReadData call to be seen here.
            byte[] byteSend = CommonCommand.GetCommand_Do(strDoCommand);
            _objPrinter.WriteData(byteSend);
            byte[] byteWebValue = _objPrinter.ReadData();

            // A zero-length reply counts as failure and yields an empty string, so callers can
            // tell "no answer" from an answer that trims down to empty.
            if (byteWebValue.Length > 0)
            {
                strValue = encoding.GetString(byteWebValue);
                // Trailing NUL padding is stripped first and then whitespace at both ends; for
                // example the reply bytes of "abc " followed by two NULs give "abc".
                strValue = strValue.TrimEnd('\0').Trim();
                return true;
            }
            else
            {
                strValue = "";
                return false;
            }
        }

        /// <summary>
        /// 发送16进制字符串数据
        /// </summary>
        /// <param name="strHex">HEX字符串</param>
        /// <returns>布尔值，写入成功返回真，否则假</returns>
        public bool SendHexString(String strHex)
        {
            // The hex text is turned into raw bytes and written; true comes back without a reply
            // being read, so it only means the write call returned.
            byte[] byteHex = CommonCommand.Hex2Byte(strHex);
            _objPrinter.WriteData(byteHex);
            return true;
        }

        //=========================================================================
        /// <summary>
        /// 获取参数字符串
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="byteParaLength">字符串长度</param>
        /// <param name="strValue">参数值</param>
        /// <returns></returns>
        public bool GetKeyParam(byte byteParaLevel, UInt16 intParaKey, byte byteParaLength, Encoding encoding, out String strValue)
        {
            // byteParaLength goes into the request as the number of bytes wanted for this key; the
            // reply length is not checked against it afterwards.
            byte[] byteSend = CommonCommand.GetCommand_GetKey(byteParaLevel, intParaKey, byteParaLength);
            _objPrinter.WriteData(byteSend);
            byte[] byteKeyValue = _objPrinter.ReadData();

            // Any non-empty reply is accepted; unlike GetDoResult only trailing NULs are removed,
            // so leading or trailing spaces in the value are kept.
            if (byteKeyValue.Length > 0)
            {
                strValue = encoding.GetString(byteKeyValue);
                strValue = strValue.TrimEnd('\0');
                return true;
            }
            else
            {
                strValue = "";
                return false;
            }
        }

        /// <summary>
        /// 获取参数SByte(带符号字节)
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="sbyteValue">参数值</param>
        /// <returns>布尔值，读取成功返回真，否则假</returns>
        public bool GetKeyParam(byte byteParaLevel, UInt16 intParaKey, out sbyte sbyteValue)
        {
            // A one-byte value is requested for the key; the reply must then be exactly one byte
            // long.
            byte[] byteSend = CommonCommand.GetCommand_GetKey(byteParaLevel, intParaKey, 1);
            _objPrinter.WriteData(byteSend);

            byte[] byteKeyValue = _objPrinter.ReadData();
            // A reply that is empty or longer than one byte is rejected with value 0, so an extra
            // byte from an earlier exchange also makes the read fail.
            if (byteKeyValue.Length == 1)
            {
                // Bytes 128 to 255 are mapped to -128 to -1 by subtracting 256; for example 0xFE
                // (254) becomes 254 - 256 = -2, and 0x7F stays 127.
                if (byteKeyValue[0] > 127)
                    sbyteValue = (sbyte)(byteKeyValue[0] - 256);
                else
                    sbyteValue = (sbyte)byteKeyValue[0];

                return true;
            }
            else
            {
                sbyteValue = 0;
                return false;
            }
        }

        /// <summary>
        /// 获取参数Byte(字节byte)
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="byteValue">参数值</param>
        /// <returns>布尔值，读取成功返回真，否则假</returns>
        public bool GetKeyParam(byte byteParaLevel, UInt16 intParaKey, out byte byteValue)
        {
            // One byte is requested, and the value is returned as read with no sign handling.
            byte[] byteSend = CommonCommand.GetCommand_GetKey(byteParaLevel, intParaKey, 1);
            _objPrinter.WriteData(byteSend);

            byte[] byteKeyValue = _objPrinter.ReadData();

            // Exactly one byte is accepted; any other length returns false with the value set to
            // 0.
            if (byteKeyValue.Length == 1)
            {
                byteValue = byteKeyValue[0];

                return true;
            }
            else
            {
                byteValue = 0;
                return false;
            }
        }

        /// <summary>
        /// 获取参数Int16(双字节short)
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="intValue">参数值</param>
        /// <returns>布尔值，读取成功返回真，否则假</returns>
        public bool GetKeyParam(byte byteParaLevel, UInt16 intParaKey, out Int16 intValue)
        {
            // Two bytes are requested; BitConverter reads them in host byte order, so on a
            // little-endian host the reply 0x34, 0x12 gives 0x1234 = 4660.
            byte[] byteValue = CommonCommand.GetCommand_GetKey(byteParaLevel, intParaKey, 2);
            _objPrinter.WriteData(byteValue);

            byte[] byteKeyValue = _objPrinter.ReadData();

            // The length has to be exactly two, because ToInt16 reads two bytes from offset 0 and
            // a longer reply would mean the frame is not the expected one.
            if (byteKeyValue.Length == 2)
            {
                intValue = BitConverter.ToInt16(byteKeyValue, 0);
                return true;
            }
            else
            {
                intValue = 0;
                return false;
            }
        }

        /// <summary>
        /// 获取参数UInt16(双字节ushort)
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="intValue">参数值</param>
        /// <returns>布尔值，读取成功返回真，否则假</returns>
        public bool GetKeyParam(byte byteParaLevel, UInt16 intParaKey, out UInt16 intValue)
        {
            // Two bytes are requested for an unsigned value; the conversion is the same as for
            // Int16 but without a sign, so 0xFF, 0xFF gives 65535 instead of -1.
            byte[] byteValue = CommonCommand.GetCommand_GetKey(byteParaLevel, intParaKey, 2);
            _objPrinter.WriteData(byteValue);

            byte[] byteKeyValue = _objPrinter.ReadData();

            // Any reply that is not exactly two bytes returns false with 0.
            if (byteKeyValue.Length == 2)
            {
                intValue = BitConverter.ToUInt16(byteKeyValue, 0);
                return true;
            }
            else
            {
                intValue = 0;
                return false;
            }
        }

        /// <summary>
        /// 获取参数Int32(四字节int)
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="intValue">参数值</param>
        /// <returns>布尔值，读取成功返回真，否则假</returns>
        public bool GetKeyParam(byte byteParaLevel, UInt16 intParaKey, out Int32 intValue)
        {
            // Four bytes are requested; on a little-endian host the reply 0x00, 0x00, 0x01, 0x00
            // gives 65536.
            byte[] byteValue = CommonCommand.GetCommand_GetKey(byteParaLevel, intParaKey, 4);
            _objPrinter.WriteData(byteValue);

            byte[] byteKeyValue = _objPrinter.ReadData();

            // Only a reply of exactly four bytes is decoded; a failure leaves the value at 0.
            if (byteKeyValue.Length == 4)
            {
                intValue = BitConverter.ToInt32(byteKeyValue, 0);
                return true;
            }
            else
            {
                intValue = 0;
                return false;
            }
        }

        /// <summary>
        /// 获取参数UInt32(四字节uint)
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="intValue">参数值</param>
        /// <returns>布尔值，读取成功返回真，否则假</returns>
        public bool GetKeyParam(byte byteParaLevel, UInt16 intParaKey, out UInt32 intValue)
        {
            // Four bytes are requested for an unsigned value; 0xFF four times gives 4294967295
            // here and -1 in the Int32 form.
            byte[] byteValue = CommonCommand.GetCommand_GetKey(byteParaLevel, intParaKey, 4);
            _objPrinter.WriteData(byteValue);

            byte[] byteKeyValue = _objPrinter.ReadData();

            // Exactly four bytes are required before ToUInt32 is called.
            if (byteKeyValue.Length == 4)
            {
                intValue = BitConverter.ToUInt32(byteKeyValue, 0);
                return true;
            }
            else
            {
                intValue = 0;
                return false;
            }
        }

        /// <summary>
        /// 获取参数Byte[](字节byte数组)
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="byteValue">参数值</param>
        /// <returns>布尔值，读取成功返回真，否则假</returns>
        public bool GetKeyParam(byte byteParaLevel, UInt16 intParaKey, ref byte[] byteValue)
        {
            // The caller's array length sets how many bytes are asked for; the cast to byte wraps
            // lengths above 255, so a 256-byte array asks for 0 bytes and 300 asks for 44.
            byte[] byteSend = CommonCommand.GetCommand_GetKey(byteParaLevel, intParaKey, (byte)byteValue.Length);
            _objPrinter.WriteData(byteSend);
            byte[] byteKeyValue = _objPrinter.ReadData();

            // On success and on a length mismatch alike, the caller's array is replaced by the
            // bytes that arrived, so after a false result the caller can still look at the partial
            // or oversized reply.
            if (byteKeyValue.Length == byteValue.Length)
            {
                byteValue = byteKeyValue;

                return true;
            }
            else
            {
                byteValue = byteKeyValue;
                return false;
            }
        }

        //=========================================================================
        /// <summary>
        /// 设置参数字符串
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="byteParaLength">字符串长度</param>
        /// <param name="strValue">参数值</param>
        /// <returns></returns>
        public DorveNor.SetKeyStatus SetKeyParam(byte byteParaLevel, UInt16 intParaKey, byte byteParaLength, Encoding encoding, String strValue)
        {
            // The string is encoded and then padded or cut to exactly byteParaLength bytes: with
            // length 8, "ABC" becomes the 3 bytes of "ABC" followed by 5 zero bytes, and a 10-byte
            // encoding is cut to 8, which can split a multi-byte character.
            byte[] byteByte = encoding.GetBytes(strValue);
            byte[] byteValue = new byte[byteParaLength];
            Array.Copy(byteByte, 0, byteValue, 0, Math.Min(byteByte.Length, byteValue.Length));
            // The value bytes are framed with the level and key by GetCommand_SetKey.
            byte[] byteSend = CommonCommand.GetCommand_SetKey(byteParaLevel, intParaKey, byteValue);

            _objPrinter.WriteData(byteSend);

            // The printer's reply to the set command is read straight after the write, and
            // CheckSetKeyStatus interprets it for this key.
            byte[] byteResult = _objPrinter.ReadData();
            return CommonCommand.CheckSetKeyStatus(intParaKey, byteResult);
        }

        /// <summary>
        /// 设置参数SByte(带符号字节)
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="sbyteValue">参数值</param>
        /// <returns></returns>
        public DorveNor.SetKeyStatus SetKeyParam(byte byteParaLevel, UInt16 intParaKey, sbyte sbyteValue)
        {
            byte[] byteValue = new byte[1];
            byte bytTemp = 0;
            // Reverses the mapping used when reading: -2 becomes -2 + 256 = 254, and values 0 to
            // 127 are stored unchanged.
            if (sbyteValue < 0)
                bytTemp = (byte)(sbyteValue + 256);
            else
                bytTemp = (byte)sbyteValue;
            byteValue[0] = bytTemp;

            // The one-byte value is framed and sent like the other setters, and the reply decides
            // the returned status.
            byte[] byteSend = CommonCommand.GetCommand_SetKey(byteParaLevel, intParaKey, byteValue);
            _objPrinter.WriteData(byteSend);

            byte[] byteResult = _objPrinter.ReadData();
            return CommonCommand.CheckSetKeyStatus(intParaKey, byteResult);
        }

        /// <summary>
        /// 设置参数Byte(字节byte)
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="byteValue">参数值</param>
        /// <returns></returns>
        public DorveNor.SetKeyStatus SetKeyParam(byte byteParaLevel, UInt16 intParaKey, byte byteValue)
        {
            // A one-element array wraps the byte so the same frame builder serves every value
            // size.
            byte[] byteValues = new byte[1];
            byteValues[0] = byteValue;
            byte[] byteSend = CommonCommand.GetCommand_SetKey(byteParaLevel, intParaKey, byteValues);
            _objPrinter.WriteData(byteSend);

            byte[] byteResult = _objPrinter.ReadData();
            return CommonCommand.CheckSetKeyStatus(intParaKey, byteResult);
        }

        /// <summary>
        /// 设置参数Int16(双字节short)
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="intValue">参数值</param>
        /// <returns></returns>
        public DorveNor.SetKeyStatus SetKeyParam(byte byteParaLevel, UInt16 intParaKey, Int16 intValue)
        {
            // GetBytes yields two bytes in host byte order, matching how the Int16 reader decodes
            // them, so a value written and read back on the same host round-trips.
            byte[] byteValue = BitConverter.GetBytes(intValue);
            byte[] byteSend = CommonCommand.GetCommand_SetKey(byteParaLevel, intParaKey, byteValue);
            _objPrinter.WriteData(byteSend);

            byte[] byteResult = _objPrinter.ReadData();
            return CommonCommand.CheckSetKeyStatus(intParaKey, byteResult);
        }

        /// <summary>
        /// 设置参数UInt16(双字节ushort)
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="intValue">参数值</param>
        /// <returns></returns>
        public DorveNor.SetKeyStatus SetKeyParam(byte byteParaLevel, UInt16 intParaKey, UInt16 intValue)
        {
            // Two bytes in host byte order; 4660 is sent as 0x34, 0x12 on a little-endian host.
            byte[] byteValue = BitConverter.GetBytes(intValue);
            byte[] byteSend = CommonCommand.GetCommand_SetKey(byteParaLevel, intParaKey, byteValue);
            _objPrinter.WriteData(byteSend);
            byte[] byteResult = _objPrinter.ReadData();
            return CommonCommand.CheckSetKeyStatus(intParaKey, byteResult);
        }

        /// <summary>
        /// 设置参数Int32(四字节int)
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="intValue">参数值</param>
        /// <returns></returns>
        public DorveNor.SetKeyStatus SetKeyParam(byte byteParaLevel, UInt16 intParaKey, Int32 intValue)
        {
            // Four bytes in host byte order, the same layout the Int32 reader expects.
            byte[] byteValue = BitConverter.GetBytes(intValue);
            byte[] byteSend = CommonCommand.GetCommand_SetKey(byteParaLevel, intParaKey, byteValue);
            _objPrinter.WriteData(byteSend);
            byte[] byteResult = _objPrinter.ReadData();
            return CommonCommand.CheckSetKeyStatus(intParaKey, byteResult);
        }

        /// <summary>
        /// 设置参数UInt32(四字节uint)
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="intValue">参数值</param>
        /// <returns></returns>
        public DorveNor.SetKeyStatus SetKeyParam(byte byteParaLevel, UInt16 intParaKey, UInt32 intValue)
        {
            // Four bytes in host byte order; the reply read afterwards is checked by
            // CheckSetKeyStatus against the key.
            byte[] byteValue = BitConverter.GetBytes(intValue);
            byte[] byteSend = CommonCommand.GetCommand_SetKey(byteParaLevel, intParaKey, byteValue);

            _objPrinter.WriteData(byteSend);
            byte[] byteResult = _objPrinter.ReadData();
            return CommonCommand.CheckSetKeyStatus(intParaKey, byteResult);
        }

        /// <summary>
        /// 设置参数Byte[](字节byte数组)
        /// </summary>
        /// <param name="byteParaLevel">参数级别</param>
        /// <param name="intParaKey">参数ID</param>
        /// <param name="byteValue">参数值</param>
        /// <returns></returns>
        public DorveNor.SetKeyStatus SetKeyParam(byte byteParaLevel, UInt16 intParaKey, byte[] byteValue)
        {
            // The caller's array is used as it is, so its length sets the value length sent with
            // the key.
            byte[] byteValues = byteValue;
            byte[] byteSend = CommonCommand.GetCommand_SetKey(byteParaLevel, intParaKey, byteValues);
            _objPrinter.WriteData(byteSend);
            byte[] byteResult = _objPrinter.ReadData();
            return CommonCommand.CheckSetKeyStatus(intParaKey, byteResult);
        }

        //=========================================================================
        /// <summary>
        /// 获取参数值
        /// </summary>
        /// <param name="strParamKey">参数名字</param>
        /// <param name="encoding">数据转换编码</param>
        /// <param name="strValue">参数值</param>
        /// <returns>布尔值，读取成功返回真，否则假</returns>
        public bool GetValueParam(String strParamKey, Encoding encoding, out String strValue)
        {
            // Named parameters are requested by their text name; the reply is decoded with the
            // caller's encoding.
            byte[] byteSend = CommonCommand.GetCommand_GetVal(strParamKey);
            _objPrinter.WriteData(byteSend);
            byte[] byteWebValue = _objPrinter.ReadData();

            // An empty reply returns false and an empty string; otherwise trailing NULs and
            // surrounding whitespace are removed as in GetDoResult.
            if (byteWebValue.Length > 0)
            {
                strValue = encoding.GetString(byteWebValue);
                strValue = strValue.TrimEnd('\0').Trim();
                return true;
            }
            else
            {
                strValue = "";
                return false;
            }
        }

        /// <summary>
        /// 获取参数值
        /// </summary>
        /// <param name="strParamKey">参数名字</param>
        /// <param name="strValue">参数值</param>
        /// <returns>布尔值，读取成功返回真，否则假</returns>
        public bool GetValueParam(String strParamKey, out String strValue)
        {
            byte[] byteSend = CommonCommand.GetCommand_GetVal(strParamKey);
            _objPrinter.WriteData(byteSend);
            byte[] byteWebValue = _objPrinter.ReadData();

            if (byteWebValue.Length > 0)
            {
                // The flag puts a dot between bytes but not before the first one, so a single byte
                // 7 gives "7".
                bool first = true;
                StringBuilder stringBuilder = new StringBuilder();
                foreach (byte item in byteWebValue)
                {
                    if (first)
                        first = false;
                    else
                        stringBuilder.Append(".");

                    // The "d" format writes each byte as plain decimal with no padding, so 5 gives
                    // "5" and not "005".
                    stringBuilder.Append(item.ToString("d"));
                }
                strValue = stringBuilder.ToString();
                return true;
            }
            else
            {
                strValue = "";
                return false;
            }
        }

        /// <summary>
        /// 获取参数值
        /// </summary>
        /// <param name="strParamKey">参数名字</param>
        /// <param name="byteValue">字节数组</param>
        /// <returns>布尔值，读取成功返回真，否则假</returns>
        public bool GetValueParam(String strParamKey, out byte[] byteValue)
        {
            byte[] byteSend = CommonCommand.GetCommand_GetVal(strParamKey);
            _objPrinter.WriteData(byteSend);
            // The raw reply is handed back even when it is empty, so the array can be inspected
            // whatever the result.
            byteValue = _objPrinter.ReadData();

            if (byteValue.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 获取参数值
        /// </summary>
        /// <param name="strParamKey">参数名字</param>
        /// <param name="intValue">整型</param>
        /// <returns>布尔值，读取成功返回真，否则假</returns>
        public bool GetValueParam(String strParamKey, out UInt32 intValue)
        {
            byte[] byteSend = CommonCommand.GetCommand_GetVal(strParamKey);
            _objPrinter.WriteData(byteSend);
            byte[] byteWebValue = _objPrinter.ReadData();

            // At least four bytes are needed; extra bytes after the first four are ignored, and a
            // shorter reply sets the value to 0 with false.
            if (byteWebValue.Length >= 4)
            {
                intValue = BitConverter.ToUInt32(byteWebValue, 0);
                return true;
            }
            else
            {
                intValue = 0;
                return false;
            }
        }

        /// <summary>
        /// 设置参数值
        /// </summary>
        /// <param name="encoding">数据转换编码</param>
        /// <param name="strParamKey">参数名字</param>
        /// <param name="strParamValue">参数值</param>
        public void SetValueParam(Encoding encoding, string strParamKey, string strParamValue)
        {
            // The set command is written without reading a reply, so nothing confirms that the
            // printer stored the value.
            byte[] byteSend = CommonCommand.GetCommand_SetVal(encoding, strParamKey, strParamValue);
            _objPrinter.WriteData(byteSend);
        }

        /// <summary>
        /// 固件升级
        /// </summary>
        /// <param name="strFilePath">文件路径</param>
        public void PrinterUpdate_Bin(string strFilePath)
        {
            // Any exception in the whole sequence, including failure to open the file, is caught
            // at the end and reported as an Exception event with its message instead of being
            // thrown to the caller.
            try
            {
                #region 初始化
                byte[] byteSend;

                // 1024 is a starting value; the printer's own maximum packet size replaces it once
                // the port is open again.
                uint intPacketMaxLen = 1024;
                long intSendDataSize = 0;
                bool boolPortStatus = false;

                // The port has to be open to send the restart command below.
                if (!_objPrinter.IsOpen)
                {
                    _objPrinter.OpenPort();
                }
                // After the restart command the port is closed; it is reopened below, retrying
                // until OpenPort succeeds.
                DoAction("MAINTAIN RESTART");
                _objPrinter.ClosePort();

                // Up to 10 attempts, each after a one-second pause, so the first try is one second
                // after closing and the last about ten seconds after; an exception from OpenPort
                // just moves on to the next try.
                for (int i = 0; i < 10; i++)
                {
                    Thread.Sleep(1000);
                    try
                    {
                        _objPrinter.OpenPort();
                        boolPortStatus = true;
                        break;
                    }
                    catch
                    {
                        continue;
                    }
                }
                // If none of the ten attempts opened the port, RestartPrinterFailed is reported
                // and nothing is sent.
                if (boolPortStatus == false)
                {
                    DownloadAction(EnumType.DownloadStatus.RestartPrinterFailed, null);
                    return;
                }
                // Bytes that arrived during the restart are discarded so they are not read as the
                // reply to the size query.
                ClearBuffer();

                // GetValueParam sets the value to 0 when it fails, so the reset to 1024 is needed
                // here; without it the packet count below would divide by zero.
                if (!GetValueParam("DOWNLOAD-MAXLENGTH", out intPacketMaxLen))
                {
                    intPacketMaxLen = 1024;
                }
                #endregion

                byte[] cmd = null;
                // Each packet has a 29-byte header: 17 fixed bytes, the 4-byte file offset at 17,
                // the 4-byte payload length at 21 and a 4-byte CRC at 25, with the payload
                // starting at 29.
                byte intCmdLen = 29;
                byte[] byt = null; //长度为4
                // The printer's answer to each packet is expected to be 8 bytes long.
                byte[] response = new byte[8]; //接收响应信号，用于判断是否读取成功
                boolPortStatus = false;

                using (System.IO.FileStream objFile = new System.IO.FileStream(strFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Packet count is the file length divided by the packet size, rounded up; a
                    // 2500-byte file with 1024-byte packets gives 3 packets of 1024, 1024 and 452
                    // bytes, and an empty file gives 0.
                    int splitCount = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(objFile.Length) / Convert.ToDouble(intPacketMaxLen)));
                    if (splitCount == 0)
                    {
                        DownloadAction(EnumType.DownloadStatus.FileIsNull, null);
                        return;
                    }
                    object[] objTemp = new object[2];
                    // The Start event carries "0/total" with the total in KiB rounded up (2500
                    // bytes gives "0/3") and the packet count.
                    objTemp[0] = $"{0}/{Math.Ceiling(objFile.Length / 1024.0)}";
                    objTemp[1] = splitCount;
                    DownloadAction(EnumType.DownloadStatus.Start, objTemp);
                    int intRemainedDataSize = (int)objFile.Length;
                    int singlePacketSize;

                    for (int i = 0; i < splitCount; i++)
                    {
                        // StopFlag is checked once per packet before it is built, so a packet
                        // already being sent finishes or fails before cancellation is seen.
                        if (StopFlag == true)
                        {
                            DownloadAction(EnumType.DownloadStatus.Cancel, null);
                            return;
                        }
                        // Full packets take intPacketMaxLen bytes and lower the remainder; the
                        // last packet takes what is left, and the remainder is not lowered then
                        // because the loop ends.
                        if (intRemainedDataSize > intPacketMaxLen)
                        {
                            singlePacketSize = (int)intPacketMaxLen;
                            intRemainedDataSize = intRemainedDataSize - singlePacketSize;
                        }
                        else
                            singlePacketSize = intRemainedDataSize;

                        // A new array is made for each packet, sized to header plus payload, so
                        // the last packet is shorter than the others.
                        cmd = new byte[intCmdLen + singlePacketSize];
                        cmd[0] = 0x1b;
                        cmd[1] = 0x1c;
                        cmd[2] = 0x26;
                        cmd[3] = 0x20;
                        cmd[4] = 0x56;
                        cmd[5] = 0x31;
                        cmd[6] = 0x20;
                        cmd[7] = 0x64;
                        cmd[8] = 0x6f;
                        cmd[9] = 0x20;
                        cmd[10] = 0x22;
                        cmd[11] = 0x6f;
                        cmd[12] = 0x74;
                        cmd[13] = 0x61;
                        cmd[14] = 0x22;
                        cmd[15] = 0x0d;
                        cmd[16] = 0x0a;
                        // The file is read straight into the payload area after the header; a
                        // zero-length payload skips the read.
                        if (singlePacketSize > 0)
                            objFile.Read(cmd, intCmdLen, singlePacketSize);
                        // The file offset of this packet is its index times the packet size, e.g.
                        // packet 2 with 1024-byte packets starts at 2048, written in host byte
                        // order.
                        byt = BitConverter.GetBytes((int)(i * intPacketMaxLen));
                        Array.Copy(byt, 0, cmd, 17, byt.Length);
                        byt = BitConverter.GetBytes(singlePacketSize);
                        Array.Copy(byt, 0, cmd, 21, byt.Length);

                        // The CRC routine is given the buffer, the header length and the payload
                        // size, so the value stored at offset 25 covers the payload region and not
                        // the header fields around it.
                        uint uintCheckCrc32_1 = CheckCrc.GetCrc32_1(cmd, intCmdLen, (uint)singlePacketSize);
                        byt = BitConverter.GetBytes(uintCheckCrc32_1);
                        Array.Copy(byt, 0, cmd, 25, byt.Length);

                        #region 响应检查
                        // Counts resends of this packet; together with the test at the end of the
                        // loop it limits a packet to four sends.
                        int intResponeCount = 0;

                        do
                        {
                            try
                            {
                                // The reply buffer is zeroed before each send so bytes from an
                                // earlier reply cannot satisfy the header check.
                                for (int j = 0; j < response.Length; ++j)
                                    response[j] = 0;

                                // The whole packet is written again on every resend.
                                _objPrinter.WriteData(cmd, 0, cmd.Length);

                                int packLen = 0;
                                int packTotLen = 0;
                                int packReqLen = response.Length;
                                int retryCount = 0;

                                // The last packet gets a longer wait: 500 ms, then up to 30 reads
                                // each after a further 500 ms, about 15.5 s in all; a read timeout
                                // just moves on to the next try.
                                if (i == splitCount - 1)    //下载最后一个文件包时可能需要较长的响应判断时间
                                {
                                    Thread.Sleep(500);  //通讯文档建议处理延时500ms
                                    for (int tryCount = 0; tryCount < 30; tryCount++)
                                    {
                                        Thread.Sleep(500);
                                        try
                                        {
                                            // Each read asks only for the bytes still missing and
                                            // appends them at packTotLen, so a reply arriving in
                                            // pieces is put back together in order.
                                            byteSend = _objPrinter.ReadData(packReqLen);
                                            packLen = byteSend.Length;
                                            Array.Copy(byteSend, 0, response, packTotLen, byteSend.Length);
                                            packTotLen += packLen;
                                            packReqLen -= packLen;

                                            if (packReqLen == 0)    //全部接收完毕
                                            {
                                                break;
                                            }
                                        }
                                        catch (TimeoutException)
                                        {
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    // Other packets get up to 5 reads with a 50 ms pause after
                                    // each short read, and stop early if StopFlag is set.
                                    do
                                    {
                                        retryCount++;
                                        try
                                        {
                                            byteSend = _objPrinter.ReadData(packReqLen);
                                            packLen = byteSend.Length;
                                            Array.Copy(byteSend, 0, response, packTotLen, byteSend.Length);
                                            packTotLen += packLen;
                                            packReqLen -= packLen;
                                        }
                                        catch (TimeoutException)
                                        {

                                        }

                                        if (packReqLen > 0) Thread.Sleep(50);
                                    } while (packReqLen > 0 && retryCount < 5 && StopFlag == false);
                                }

                                // An incomplete reply is tolerated on the first three sends and
                                // leads to a resend; on the fourth send (count above 2)
                                // DataIsMissed is reported and the update stops.
                                if (packReqLen > 0)
                                {
                                    if (intResponeCount > 2)
                                    {
                                        DownloadAction(EnumType.DownloadStatus.DataIsMissed, null);
                                        return;
                                    }
                                }


                                // A reply is accepted when its first three bytes equal the first
                                // three header bytes and its last byte is zero; bytes 3 to 6 are
                                // not examined.
                                boolPortStatus = (response[0] == 0x1b && response[1] == 0x1c && response[2] == 0x26 && response[7] == 0x00);
                            }
                            catch (Exception ex)
                            {
                                // Read timeouts are caught inside; any other exception leaves the
                                // loop here and reaches the outer catch, which reports it as an
                                // Exception event.
                                boolPortStatus = false;
                                throw ex;
                            }


                            // The post-increment lets counts 0, 1 and 2 resend; on the fourth
                            // failure the count is 3, the test fails and the loop exits still
                            // marked as failed. StopFlag also ends the loop, which then reports
                            // SlaveResponseFailed rather than Cancel.
                            if (boolPortStatus == false && intResponeCount++ < 3 && StopFlag == false)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        } while (true);
                        // After the last allowed resend without an accepted reply,
                        // SlaveResponseFailed is reported and no later packets are sent.
                        if (boolPortStatus == false)
                        {
                            DownloadAction(EnumType.DownloadStatus.SlaveResponseFailed, null);
                            return;
                        }
                        #endregion

                        // Progress reports the KiB sent so far, rounded up, against the total,
                        // plus the 1-based packet number: after the first 1024 bytes of a
                        // 2500-byte file it is "1/3" and 1.
                        intSendDataSize += singlePacketSize;
                        object[] objProgress = new object[2];
                        objProgress[0] = $"{Math.Ceiling(intSendDataSize / 1024.0)}/{Math.Ceiling(objFile.Length / 1024.0)}";
                        objProgress[1] = i + 1;
                        DownloadAction(EnumType.DownloadStatus.Progress, objProgress);
                    }
                }
                // Success is reported once every packet has been accepted; no closing command
                // follows the last packet.
                DownloadAction(EnumType.DownloadStatus.Success, null);
            }
            catch (Exception ex)
            {
                object[] objTemp = new object[1];
                objTemp[0] = ex.Message;
                DownloadAction(EnumType.DownloadStatus.Exception, objTemp);
            }
        }

        /// <summary>
        /// 固件升级YModel
        /// </summary>
        /// <param name="strFilePath">文件路径</param>
        public void PrinterUpdate_YModem(string strFilePath)
        {
            try
            {
                #region 初始化
                byte[] byteSend;

                // Packets here are fixed at 1024 bytes; the printer is not asked for its maximum.
                uint intPacketMaxLen = 1024;
                long intSendDataSize = 0;
                bool boolPortStatus = false;

                if (!_objPrinter.IsOpen)
                {
                    _objPrinter.OpenPort();
                }
                // The four-byte command is written before the port is closed, and the port is then
                // reopened with the same ten one-second attempts as the binary update.
                _objPrinter.WriteData(new byte[] { 0x1D, 0x75, 0x55,0xAA });
                _objPrinter.ClosePort();

                for (int i = 0; i < 10; i++)
                {
                    Thread.Sleep(1000);
                    try
                    {
                        _objPrinter.OpenPort();
                        boolPortStatus = true;
                        break;
                    }
                    catch
                    {
                        continue;
                    }
                }
                if (boolPortStatus == false)
                {
                    DownloadAction(EnumType.DownloadStatus.RestartPrinterFailed, null);
                    return;
                }
                // Bytes that arrived during the reconnect are discarded before the handshake.
                ClearBuffer();
                #endregion

                //第一次握手
                _objPrinter.WriteData(new byte[] { 0x31 });
                // After the first handshake byte the code waits 500 ms and reads one byte; no byte
                // gives DataIsMissed and a byte other than 0x43 gives SlaveResponseFailed.
                Thread.Sleep(500);
                byteSend = _objPrinter.ReadData(1);
                if (byteSend.Length < 1)
                {
                    DownloadAction(EnumType.DownloadStatus.DataIsMissed, null);
                    return;
                }
                if (byteSend[0] != 0x43)
                {
                    DownloadAction(EnumType.DownloadStatus.SlaveResponseFailed, null);
                    return;
                }

                byte[] cmd = null;
                byte[] byt = null;
                // cmd is reused as the one-byte reply buffer for the data packets below.
                cmd = new byte[1]; //接收响应信号，用于判断是否读取成功
                boolPortStatus = false;
                using (System.IO.FileStream objFile = new System.IO.FileStream(strFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // With 1024-byte packets, a 3000-byte file needs 3 packets; an empty file
                    // stops here with FileIsNull before the header block is sent.
                    int splitCount = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(objFile.Length) / Convert.ToDouble(intPacketMaxLen)));
                    if (splitCount == 0)
                    {
                        DownloadAction(EnumType.DownloadStatus.FileIsNull, null);
                        return;
                    }

                    //发送第一个文件包
                    byt = new byte[133];
                    // The header block is 133 bytes: a start byte, block number 0 at offset 1, its
                    // complement 255 at offset 2, 128 data bytes and two CRC bytes at 131 and 132.
                    byt[0] = 0x01;
                    byt[1] = 0x00;
                    byt[2] = 255;
                    // Only the file name, not the full path, goes into the data area at offset 3,
                    // encoded as UTF-8.
                    string fileName = Path.GetFileName(strFilePath);
                    byteSend = Encoding.UTF8.GetBytes(fileName);
                    Array.Copy(byteSend, 0, byt, 3, byteSend.Length);
                    int fileNameLen = byteSend.Length;
                    // The file size is written as decimal text one byte after the end of the name,
                    // so the zero between them separates the two; "fw.bin" fills offsets 3 to 8, 9
                    // stays 0 and a size of "20480" starts at 10. If the name and size text do not
                    // fit in the 128 data bytes, Array.Copy throws and the outer catch reports it.
                    byteSend = Encoding.UTF8.GetBytes(objFile.Length.ToString());
                    Array.Copy(byteSend, 0, byt, 3 + fileNameLen + 1, byteSend.Length);
                    // The CRC is taken over the 128 data bytes copied out of offsets 3 to 130,
                    // leaving out the three leading bytes.
                    byteSend = new byte[128];
                    Array.Copy(byt, 3, byteSend, 0, byteSend.Length);
                    byteSend = BitConverter.GetBytes(CheckCrc.GetCrc16_1(byteSend, (ushort)byteSend.Length));
                    // GetBytes gives the low byte first on a little-endian host, and reversing it
                    // places the high byte at 131 and the low byte at 132.
                    Array.Reverse(byteSend);
                    Array.Copy(byteSend, 0, byt, 131, byteSend.Length);
                    _objPrinter.WriteData(byt);

                    // Two reply bytes are expected for the header block; up to 10 reads 500 ms
                    // apart give it about five seconds to arrive.
                    byte[] dataPacket = new byte[2];
                    int dataPacket_ReqLen = dataPacket.Length;
                    int dataPacket_Len = 0;
                    int dataPacket_TotLen = 0;
                    int retryCount = 0;
                    do
                    {
                        retryCount++;
                        try
                        {
                            byteSend = _objPrinter.ReadData(dataPacket_ReqLen);
                            dataPacket_Len = byteSend.Length;
                            Array.Copy(byteSend, 0, dataPacket, dataPacket_TotLen, byteSend.Length);
                            dataPacket_TotLen += dataPacket_Len;
                            dataPacket_ReqLen -= dataPacket_Len;
                        }
                        catch (TimeoutException)
                        {

                        }

                        if (dataPacket_ReqLen > 0) Thread.Sleep(500);
                    } while (dataPacket_ReqLen > 0 && retryCount < 10 && StopFlag == false);

                    // If fewer than two bytes came back, DataIsMissed is reported and no data is
                    // sent.
                    if (dataPacket_ReqLen > 0)
                    {
                        DownloadAction(EnumType.DownloadStatus.DataIsMissed, null);
                        return;
                    }

                    // Either of the two reply bytes may be 0x06 for the header block to count as
                    // accepted; the other byte is not checked.
                    bool ackReceived = false;
                    for (int i = 0; i < dataPacket.Length; i++)
                    {
                        if (dataPacket[i] == 0x06)
                        {
                            ackReceived = true;
                            break;
                        }
                    }
                    if (ackReceived == false)
                    {
                        DownloadAction(EnumType.DownloadStatus.SlaveResponseFailed, null);
                        return;
                    }

                    // The Start event is raised only after the header block has been accepted.
                    object[] objTemp = new object[2];
                    objTemp[0] = $"{0}/{Math.Ceiling(objFile.Length / 1024.0)}";
                    objTemp[1] = splitCount;
                    DownloadAction(EnumType.DownloadStatus.Start, objTemp);
                    int intRemainedDataSize = (int)objFile.Length;
                    int singlePacketSize;
                    for (int i = 0; i < splitCount; i++)
                    {
                        if (StopFlag == true)
                        {
                            DownloadAction(EnumType.DownloadStatus.Cancel, null);
                            return;
                        }
                        if (intRemainedDataSize > intPacketMaxLen)
                        {
                            singlePacketSize = (int)intPacketMaxLen;
                            intRemainedDataSize = intRemainedDataSize - singlePacketSize;
                        }
                        else
                            singlePacketSize = intRemainedDataSize;

                        //发送数据包
                        byt = new byte[(1024 + 5)];
                        // Data blocks are 1029 bytes: three header bytes, 1024 data bytes and two
                        // CRC bytes. The 0xFF fill is written over completely, since the header,
                        // the full 1024-byte buffer and the CRC between them cover every offset.
                        for (int j = 0; j < byt.Length; j++)
                        {
                            byt[j] = 0xFF;
                        }
                        byt[0] = 0x02;
                        // Block numbers start at 1 and are cut to a byte, so the 256th block
                        // carries 0; offset 2 holds 255 minus the number, e.g. 254 for block 1.
                        byt[1] = (byte)((i + 1));
                        byt[2] = (byte)(0xFF - byt[1]);
                        // A fresh zeroed buffer for each block means a short last block is padded
                        // with zeros up to 1024 bytes.
                        byteSend = new byte[intPacketMaxLen];

                        if (singlePacketSize > 0)
                            objFile.Read(byteSend, 0, singlePacketSize);
                        Array.Copy(byteSend, 0, byt, 3, byteSend.Length);
                        // The CRC covers the whole 1024-byte buffer, padding included, and is
                        // stored high byte first at offsets 1027 and 1028 after the reverse.
                        byteSend = BitConverter.GetBytes(CheckCrc.GetCrc16_1(byteSend, (ushort)byteSend.Length));
                        Array.Reverse(byteSend);
                        Array.Copy(byteSend, 0, byt, 1024 + 3, byteSend.Length);

                        #region 响应检查
                        int intResponeCount = 0;

                        do
                        {
                            try
                            {
                                for (int j = 0; j < cmd.Length; ++j)
                                    cmd[j] = 0;
                                _objPrinter.WriteData(byt, 0, byt.Length);
                                // One reply byte is awaited per block, with up to 15 reads 200 ms
                                // apart, about three seconds.
                                dataPacket_ReqLen = cmd.Length;
                                dataPacket_Len = 0;
                                dataPacket_TotLen = 0;
                                retryCount = 0;
                                do
                                {
                                    retryCount++;
                                    try
                                    {
                                        byteSend = _objPrinter.ReadData(dataPacket_ReqLen);
                                        dataPacket_Len = byteSend.Length;
                                        Array.Copy(byteSend, 0, cmd, dataPacket_TotLen, byteSend.Length);
                                        dataPacket_TotLen += dataPacket_Len;
                                        dataPacket_ReqLen -= dataPacket_Len;
                                    }
                                    catch (TimeoutException)
                                    {
                                        
                                    }
                                    if (dataPacket_ReqLen > 0) Thread.Sleep(200);
                                } while (dataPacket_ReqLen > 0 && retryCount < 15 && StopFlag == false);

                                // An incomplete reply is tolerated on the first three sends and
                                // the block is resent; on the fourth send DataIsMissed ends the
                                // transfer.
                                if (dataPacket_ReqLen > 0)
                                {
                                    if (intResponeCount > 2)
                                    {
                                        DownloadAction(EnumType.DownloadStatus.DataIsMissed, null);
                                        return;
                                    }
                                }

                                // A block is accepted only when the reply byte is 0x06; anything
                                // else leads to a resend, up to four sends in total.
                                boolPortStatus = (cmd[0] == 0x06);
                            }
                            catch (Exception ex)
                            {
                                boolPortStatus = false;
                                throw ex;
                            }

                            // Same limit as the binary update: counts 0 to 2 resend, the fourth
                            // failure or StopFlag leaves the loop, and a failed block then reports
                            // SlaveResponseFailed.
                            if (boolPortStatus == false && intResponeCount++ < 3 && StopFlag == false)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        } while (true);
                        if (boolPortStatus == false)
                        {
                            DownloadAction(EnumType.DownloadStatus.SlaveResponseFailed, null);
                            return;
                        }
                        #endregion

                        // Progress counts real file bytes, not the zero padding, so the sent total
                        // ends equal to the file length.
                        intSendDataSize += singlePacketSize;
                        object[] objProgress = new object[2];
                        objProgress[0] = $"{Math.Ceiling(intSendDataSize / 1024.0)}/{Math.Ceiling(objFile.Length / 1024.0)}";
                        objProgress[1] = i + 1;
                        DownloadAction(EnumType.DownloadStatus.Progress, objProgress);
                    }
                }
                //发送结束包
                _objPrinter.WriteData(new byte[] { 0x04 });
                // After the single end byte the code waits 200 ms and expects a one-byte 0x06
                // reply; no byte gives DataIsMissed and any other byte gives SlaveResponseFailed.
                Thread.Sleep(200);
                byteSend = _objPrinter.ReadData(1);
                if (byteSend.Length < 1)
                {
                    DownloadAction(EnumType.DownloadStatus.DataIsMissed, null);
                    return;
                }
                if (byteSend[0] != 0x06)
                {
                    DownloadAction(EnumType.DownloadStatus.SlaveResponseFailed, null);
                    return;
                }

                //发送空文件
                byt = new byte[133];
                // The closing block has the same 133-byte layout as the header block, with block
                // number 0, complement 255 and 128 zero data bytes.
                byt[0] = 0x01;
                byt[1] = 0x00;
                byt[2] = 255;
                byteSend = new byte[128];
                // The CRC is computed over the 128 zero bytes and stored high byte first at 131
                // and 132, as in the header block.
                byteSend = BitConverter.GetBytes(CheckCrc.GetCrc16_1(byteSend, (ushort)byteSend.Length));
                Array.Reverse(byteSend);
                Array.Copy(byteSend, 0, byt, 131, byteSend.Length);
                _objPrinter.WriteData(byt);

                // The closing block's reply is checked the same way as the end byte's reply.
                Thread.Sleep(200);
                byteSend = _objPrinter.ReadData(1);
                if (byteSend.Length < 1)
                {
                    DownloadAction(EnumType.DownloadStatus.DataIsMissed, null);
                    return;
                }
                if (byteSend[0] != 0x06)
                {
                    DownloadAction(EnumType.DownloadStatus.SlaveResponseFailed, null);
                    return;
                }

                //发送第二次握手信号
                _objPrinter.WriteData(new byte[] { 0x33 });
                // Success is reported right after the final handshake byte is written, without
                // reading any reply to it.
                DownloadAction(EnumType.DownloadStatus.Success, null);
            }
            catch (Exception ex)
            {
                object[] objTemp = new object[1];
                objTemp[0] = ex.Message;
                DownloadAction(EnumType.DownloadStatus.Exception, objTemp);
            }
        }

        /// <summary>
        /// 字库文件下载
        /// </summary>
        /// <param name="strFilePath">本地字库文件路径</param>
        /// <param name="objExtendParam">扩展参数,0个表示默认下载包大小,1个表示下载包大小</param>
        public void Download_Font_1(string strFilePath, params object[] objExtendParam)
        {
            // As in the other transfers, exceptions anywhere below are caught at the end and
            // reported as an Exception event.
            try
            {
                #region 初始化
                byte[] byteSend;

                uint intPacketMaxLen = 1024;//默认下载包大小
                long intSendDataSize = 0;

                // The first extra argument replaces the packet size and must be a boxed uint;
                // passing an int fails the unboxing with InvalidCastException, which the outer
                // catch reports.
                if (objExtendParam.Length >= 1)
                {
                    intPacketMaxLen = (uint)objExtendParam[0];
                }

                bool boolPortStatus = false;
                if (!_objPrinter.IsOpen)
                {
                    _objPrinter.OpenPort();
                }
                #endregion

                // Up to three attempts to enter download mode; the check sits at the top, so the
                // fourth pass reports EnterModeFailed. An exception during an attempt uses up that
                // attempt.
                int tryCountAll3 = 3;
                do
                {
                    if (tryCountAll3 <= 0)
                    {
                        DownloadAction(EnumType.DownloadStatus.EnterModeFailed, null);
                        return;
                    }

                    tryCountAll3--;

                    if (StopFlag == true)
                    {
                        DownloadAction(EnumType.DownloadStatus.Cancel, null);
                        return;
                    }

                    // Each attempt starts with an empty receive buffer so only the reply to this
                    // attempt is compared.
                    ClearBuffer();

                    try
                    {
                        //按照协议第二版发送指令
                        byteSend = new byte[] { 0x12, 0x46 };
                        _objPrinter.WriteData(byteSend); //准备进入字库下载模式
                        Thread.Sleep(50);
                        // After a 50 ms pause two bytes are read; mode is entered only when they
                        // decode as "OK" in UTF-8.
                        byteSend = _objPrinter.ReadData(2);
                        if (byteSend != null && byteSend.Length >= 2)
                        {
                            if (Encoding.UTF8.GetString(byteSend) == "OK")
                            {
                                break;
                            }
                        }
                    }
                    catch
                    {
                        continue;
                    }
                } while (true);
                // Clears anything after "OK" so the first packet reply starts with a clean buffer.
                ClearBuffer();
                #region 变量
                byte[] byt = null;
                // Packets have a 10-byte header: four fixed bytes, the packet index at 4 and the
                // payload length at 8, then a full intPacketMaxLen payload and a 2-byte checksum;
                // with 1024 bytes every packet is 1036 bytes, whatever the payload size.
                byte cmdHeaderLen = 10; //指令头长度2字节:4byte
                byte[] cmd = new byte[(cmdHeaderLen + intPacketMaxLen + 2)]; //字库下载指令集
                cmd[0] = 0xDD;
                cmd[1] = 0xCC;
                cmd[2] = 0xBB;
                cmd[3] = 0xAA;
                // Each reply is expected to be 12 bytes: it echoes the first 8 header bytes, then
                // two status bytes and a two-byte checksum.
                byt = new byte[12]; //接收响应信号，用于判断是否读取成功
                #endregion

                boolPortStatus = false;
                using (System.IO.FileStream objFile = new System.IO.FileStream(strFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // When the packet count is itself a multiple of the packet size, one extra
                    // packet is sent: with 1024-byte packets a file of exactly 1,048,576 bytes
                    // gives 1024 packets, so 1025 are sent. The remainder is not lowered for the
                    // last real packet, so the extra one repeats that length field; the file is
                    // already at its end, so its payload stays 0xFF.
                    int splitCount = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(objFile.Length) / Convert.ToDouble(intPacketMaxLen)));
                    if (splitCount != 0 && splitCount % intPacketMaxLen == 0)
                    {
                        splitCount++;
                    }

                    if (splitCount == 0)
                    {
                        DownloadAction(EnumType.DownloadStatus.FileIsNull, null);
                        return;
                    }
                    object[] objTemp = new object[2];
                    objTemp[0] = $"{0}/{Math.Ceiling(objFile.Length / 1024.0)}";
                    objTemp[1] = splitCount;
                    DownloadAction(EnumType.DownloadStatus.Start, objTemp);
                    int intRemainedDataSize = (int)objFile.Length;
                    int singlePacketSize;

                    // Packets are numbered from 0 and sent strictly one after another; each must
                    // be accepted before the next is built.
                    for (int i = 0; i < splitCount; i++)
                    {
                        if (StopFlag == true)
                        {
                            DownloadAction(EnumType.DownloadStatus.Cancel, null);
                            return;
                        }

                        // The payload and checksum area is reset to 0xFF for each packet, so a
                        // short last packet is padded with 0xFF and no bytes are carried over from
                        // the previous packet.
                        for (int j = cmdHeaderLen; j < cmd.Length; j++)
                        {
                            cmd[j] = 0xFF;
                        } //清空变量中内容

                        if (intRemainedDataSize > intPacketMaxLen)
                        {
                            singlePacketSize = (int)intPacketMaxLen;
                            intRemainedDataSize = intRemainedDataSize - singlePacketSize;
                        }
                        else
                            singlePacketSize = intRemainedDataSize;

                        if (singlePacketSize > 0)
                            objFile.Read(cmd, cmdHeaderLen, singlePacketSize);
                        // The packet index is stored as a 4-byte int at offset 4 and the payload
                        // length as a 2-byte short at offset 8, both in host byte order.
                        byteSend = BitConverter.GetBytes(i);
                        Array.Copy(byteSend, 0, cmd, 4, byteSend.Length);
                        byteSend = BitConverter.GetBytes((short)(singlePacketSize));
                        Array.Copy(byteSend, 0, cmd, 8, byteSend.Length);

                        // The checksum covers the header and the full payload area, padding
                        // included (10 + 1024 bytes by default), and is stored as two bytes right
                        // after it, low byte first on a little-endian host.
                        int int16Sum = CheckCrc.GetCheckSum(cmd, 0, (int)(cmdHeaderLen + intPacketMaxLen));
                        byteSend = BitConverter.GetBytes((short)int16Sum);
                        Array.Copy(byteSend, 0, cmd, cmdHeaderLen + intPacketMaxLen, byteSend.Length);

                        #region 响应检查
                        // Counts resends of this packet; the test at the end allows up to four
                        // sends.
                        int intResponeCount = 0;
                        do
                        {
                            try
                            {
                                // The reply buffer is zeroed before each send so a stale reply
                                // cannot match.
                                for (int j = 0; j < byt.Length; ++j)
                                    byt[j] = 0;

                                _objPrinter.WriteData(cmd, 0, cmd.Length);

                                int packLen = 0;
                                int packTotLen = 0;
                                int packReqLen = byt.Length;
                                int retryCount = 0;
                                // A 50 ms pause comes before the first read, then up to 5 reads
                                // with 50 ms between short reads.
                                Thread.Sleep(50);
                                do
                                {
                                    retryCount++;
                                    try
                                    {
                                        byteSend = _objPrinter.ReadData(packReqLen);
                                        packLen = byteSend.Length;
                                        Array.Copy(byteSend, 0, byt, packTotLen, byteSend.Length);
                                        packTotLen += packLen;
                                        packReqLen -= packLen;
                                    }
                                    catch (TimeoutException)
                                    {

                                    }

                                    if (packReqLen > 0) Thread.Sleep(50);
                                } while (packReqLen > 0 && retryCount < 5 && StopFlag == false);

                                // A short reply is tolerated on the first three sends; on the
                                // fourth, DataIsMissed ends the download.
                                if (packReqLen > 0)
                                {
                                    if (intResponeCount > 2)
                                    {
                                        DownloadAction(EnumType.DownloadStatus.DataIsMissed, null);
                                        return;
                                    }
                                }

                                // A reply is valid when its first 8 bytes equal the packet's first
                                // 8 (fixed bytes, index and length), bytes 8 and 9 are zero, and
                                // bytes 10 and 11 hold the checksum of its first 10 bytes.
                                boolPortStatus = true;
                                for (int j = 0; j < cmdHeaderLen - 2; j++)
                                {
                                    if (byt[j] != cmd[j])
                                    {
                                        boolPortStatus = false;
                                        break;
                                    }
                                }
                                if (boolPortStatus == true)
                                {
                                    if (byt[8] != 0x00 || byt[9] != 0x00)
                                    {
                                        boolPortStatus = false;
                                    }
                                    else
                                    {
                                        int16Sum = CheckCrc.GetCheckSum(byt, 0, 10);
                                        // The reply checksum is compared low byte first: a sum of
                                        // 0x1234 must come as byt[10] = 0x34 and byt[11] = 0x12.
                                        if (byt[10] != (byte)((int16Sum & 0x00FF)) || byt[11] != (byte)((int16Sum & 0xFF00) >> 8))
                                        {
                                            boolPortStatus = false;
                                        }
                                    }
                                }

                                if (boolPortStatus == false)
                                {
                                    // A rejected reply is followed by a buffer clear so any of its
                                    // leftover bytes do not shift the reply to the resend.
                                    ClearBuffer();
                                }
                            }
                            catch (Exception ex)
                            {
                                boolPortStatus = false;
                                throw ex;
                            }

                            // Counts 0 to 2 resend the same packet; the fourth failure, or
                            // StopFlag, leaves the loop still marked as failed.
                            if (boolPortStatus == false && intResponeCount++ < 3 && StopFlag == false)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        } while (true);
                        if (boolPortStatus == false)
                        {
                            DownloadAction(EnumType.DownloadStatus.SlaveResponseFailed, null);
                            return;
                        }
                        #endregion

                        // Progress uses the real payload size; with the extra packet described
                        // above, the sent total can go past the file length.
                        intSendDataSize += singlePacketSize;
                        object[] objProgress = new object[2];
                        objProgress[0] = $"{Math.Ceiling(intSendDataSize / 1024.0)}/{Math.Ceiling(objFile.Length / 1024.0)}";
                        objProgress[1] = i + 1;
                        DownloadAction(EnumType.DownloadStatus.Progress, objProgress);
                    }
                }
                DownloadAction(EnumType.DownloadStatus.Success, null);
            }
            catch (Exception ex)
            {
                object[] objTemp = new object[1];
                objTemp[0] = ex.Message;
                DownloadAction(EnumType.DownloadStatus.Exception, objTemp);
            }
        }

        /// <summary>
        /// Runs the same packet exchange as Download_Font_1, with three differences: a ten-byte
        /// entry command, a long reply wait on the first packet, and a 256-byte reply expected on
        /// the last packet. An incomplete reply also ends the transfer at once instead of leading
        /// to a resend.
        /// </summary>
        public void Download_Font_1_Bak(string strFilePath, params object[] objExtendParam)
        {
            try
            {
                #region 初始化
                byte[] byteSend;

                uint intPacketMaxLen = 1024;//默认下载包大小
                long intSendDataSize = 0;

                if (objExtendParam.Length >= 1)
                {
                    intPacketMaxLen = (uint)objExtendParam[0];
                }

                bool boolPortStatus = false;
                if (!_objPrinter.IsOpen)
                {
                    _objPrinter.OpenPort();
                }
                #endregion

                int tryCountAll3 = 3;
                do
                {
                    if (tryCountAll3 <= 0)
                    {
                        DownloadAction(EnumType.DownloadStatus.EnterModeFailed, null);
                        return;
                    }

                    tryCountAll3--;

                    if (StopFlag == true)
                    {
                        DownloadAction(EnumType.DownloadStatus.Cancel, null);
                        return;
                    }

                    ClearBuffer();

                    try
                    {
                        //按照协议第二版发送指令
                        byteSend = new byte[] { 0x5A, 0x5A, 0x5A, 0x46, 0x4F, 0x4E, 0x54, 0x44, 0x4C, 0x20 };
                        // The ten-byte entry command is sent, and as before two bytes decoding to
                        // "OK" within three attempts are required.
                        _objPrinter.WriteData(byteSend); //准备进入字库下载模式
                        Thread.Sleep(50);
                        byteSend = _objPrinter.ReadData(2);
                        if (byteSend != null && byteSend.Length >= 2)
                        {
                            if (Encoding.UTF8.GetString(byteSend) == "OK")
                            {
                                break;
                            }
                        }
                    }
                    catch
                    {
                        continue;
                    }
                } while (true);
                ClearBuffer();
                #region 变量
                byte[] byt = null;
                byte cmdHeaderLen = 10; //指令头长度2字节:4byte
                // With the default 1024-byte payload each packet is 1036 bytes, as in
                // Download_Font_1.
                byte[] cmd = new byte[(cmdHeaderLen + intPacketMaxLen + 2)]; //字库下载指令集
                cmd[0] = 0xDD;
                cmd[1] = 0xCC;
                cmd[2] = 0xBB;
                cmd[3] = 0xAA;
                byt = new byte[12]; //接收响应信号，用于判断是否读取成功
                #endregion

                boolPortStatus = false;
                using (System.IO.FileStream objFile = new System.IO.FileStream(strFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // The same extra-packet rule as Download_Font_1 applies when the packet count
                    // is a multiple of the packet size.
                    int splitCount = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(objFile.Length) / Convert.ToDouble(intPacketMaxLen)));
                    if (splitCount != 0 && splitCount % intPacketMaxLen == 0)
                    {
                        splitCount++;
                    }

                    if (splitCount == 0)
                    {
                        DownloadAction(EnumType.DownloadStatus.FileIsNull, null);
                        return;
                    }
                    object[] objTemp = new object[2];
                    objTemp[0] = $"{0}/{Math.Ceiling(objFile.Length / 1024.0)}";
                    objTemp[1] = splitCount;
                    DownloadAction(EnumType.DownloadStatus.Start, objTemp);
                    int intRemainedDataSize = (int)objFile.Length;
                    int singlePacketSize;

                    for (int i = 0; i < splitCount; i++)
                    {
                        if (StopFlag == true)
                        {
                            DownloadAction(EnumType.DownloadStatus.Cancel, null);
                            return;
                        }

                        // Payload and checksum bytes are reset to 0xFF before each packet, padding
                        // a short last packet.
                        for (int j = cmdHeaderLen; j < cmd.Length; j++)
                        {
                            cmd[j] = 0xFF;
                        } //清空变量中内容

                        if (intRemainedDataSize > intPacketMaxLen)
                        {
                            singlePacketSize = (int)intPacketMaxLen;
                            intRemainedDataSize = intRemainedDataSize - singlePacketSize;
                        }
                        else
                            singlePacketSize = intRemainedDataSize;

                        if (singlePacketSize > 0)
                            objFile.Read(cmd, cmdHeaderLen, singlePacketSize);
                        byteSend = BitConverter.GetBytes(i);
                        Array.Copy(byteSend, 0, cmd, 4, byteSend.Length);
                        byteSend = BitConverter.GetBytes((short)(singlePacketSize));
                        Array.Copy(byteSend, 0, cmd, 8, byteSend.Length);

                        // The checksum covers the 10-byte header plus the full payload area and is
                        // stored after it in host byte order.
                        int int16Sum = CheckCrc.GetCheckSum(cmd, 0, (int)(cmdHeaderLen + intPacketMaxLen));
                        byteSend = BitConverter.GetBytes((short)int16Sum);
                        Array.Copy(byteSend, 0, cmd, cmdHeaderLen + intPacketMaxLen, byteSend.Length);

                        #region 响应检查
                        int intResponeCount = 0;
                        do
                        {
                            try
                            {
                                // The zeroing uses whatever buffer byt currently is, so on a
                                // resend of the last packet the 256-byte buffer is cleared too.
                                for (int j = 0; j < byt.Length; ++j)
                                    byt[j] = 0;

                                _objPrinter.WriteData(cmd, 0, cmd.Length);

                                // For the last packet the reply buffer grows to 256 bytes and all
                                // 256 must arrive; only its first 12 bytes are then checked.
                                if (i == splitCount - 1)
                                {
                                    byt = new byte[256];
                                }
                                int packLen = 0;
                                int packTotLen = 0;
                                int packReqLen = byt.Length;
                                int retryCount = 0;
                                Thread.Sleep(50);
                                // The first packet gets the long wait, 500 ms then up to 30 reads
                                // each after 500 ms; later packets use the short loop of 5 reads.
                                if (i == 0)
                                {
                                    Thread.Sleep(500);  //通讯文档建议处理延时500ms
                                    for (int tryCount = 0; tryCount < 30; tryCount++)
                                    {
                                        Thread.Sleep(500);
                                        try
                                        {
                                            byteSend = _objPrinter.ReadData(packReqLen);
                                            packLen = byteSend.Length;
                                            Array.Copy(byteSend, 0, byt, packTotLen, byteSend.Length);
                                            packTotLen += packLen;
                                            packReqLen -= packLen;

                                            if (packReqLen == 0)    //全部接收完毕
                                            {
                                                break;
                                            }
                                        }
                                        catch (TimeoutException)
                                        {
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    do
                                    {
                                        retryCount++;
                                        try
                                        {
                                            byteSend = _objPrinter.ReadData(packReqLen);
                                            packLen = byteSend.Length;
                                            Array.Copy(byteSend, 0, byt, packTotLen, byteSend.Length);
                                            packTotLen += packLen;
                                            packReqLen -= packLen;
                                        }
                                        catch (TimeoutException)
                                        {

                                        }

                                        if (packReqLen > 0) Thread.Sleep(50);
                                    } while (packReqLen > 0 && retryCount < 5 && StopFlag == false);
                                }


                                // Here an incomplete reply ends the download at once with
                                // DataIsMissed; Download_Font_1 resends up to three times first.
                                if (packReqLen > 0)
                                {
                                    DownloadAction(EnumType.DownloadStatus.DataIsMissed, null);
                                    return;
                                }

                                // Same reply check as Download_Font_1: matching first 8 bytes,
                                // zero status bytes and a low-byte-first checksum of the first 10
                                // bytes.
                                boolPortStatus = true;
                                for (int j = 0; j < cmdHeaderLen - 2; j++)
                                {
                                    if (byt[j] != cmd[j])
                                    {
                                        boolPortStatus = false;
                                        break;
                                    }
                                }
                                if (boolPortStatus == true)
                                {
                                    if (byt[8] != 0x00 || byt[9] != 0x00)
                                    {
                                        boolPortStatus = false;
                                    }
                                    else
                                    {
                                        int16Sum = CheckCrc.GetCheckSum(byt, 0, 10);
                                        if (byt[10] != (byte)((int16Sum & 0x00FF)) || byt[11] != (byte)((int16Sum & 0xFF00) >> 8))
                                        {
                                            boolPortStatus = false;
                                        }
                                    }
                                }

                                if (boolPortStatus == false)
                                {
                                    ClearBuffer();
                                }
                            }
                            catch (Exception ex)
                            {
                                boolPortStatus = false;
                                throw ex;
                            }

                            // Only a reply that arrived in full but failed the check leads to a
                            // resend here, up to four sends in total.
                            if (boolPortStatus == false && intResponeCount++ < 3 && StopFlag == false)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        } while (true);
                        if (boolPortStatus == false)
                        {
                            DownloadAction(EnumType.DownloadStatus.SlaveResponseFailed, null);
                            return;
                        }
                        #endregion

                        intSendDataSize += singlePacketSize;
                        object[] objProgress = new object[2];
                        objProgress[0] = $"{Math.Ceiling(intSendDataSize / 1024.0)}/{Math.Ceiling(objFile.Length / 1024.0)}";
                        objProgress[1] = i + 1;
                        DownloadAction(EnumType.DownloadStatus.Progress, objProgress);
                    }
                }
                DownloadAction(EnumType.DownloadStatus.Success, null);
            }
            catch (Exception ex)
            {
                object[] objTemp = new object[1];
                objTemp[0] = ex.Message;
                DownloadAction(EnumType.DownloadStatus.Exception, objTemp);
            }
        }
        /// <summary>
        /// Sends a font file with the same framing as PrinterUpdate_Bin but a 39-byte header,
        /// without restarting the printer first, and sends one Do command after the last packet.
        /// </summary>
        public void Download_Font_2(string strFilePath)
        {
            try
            {
                #region 初始化
                byte[] byteSend;

                uint intPacketMaxLen = 1024;//下载包大小
                long intSendDataSize = 0;

                bool boolPortStatus = false;
                if (!_objPrinter.IsOpen)
                {
                    _objPrinter.OpenPort();
                }
                // Stale bytes are cleared before the size query so its reply is not mixed with
                // older data.
                ClearBuffer();

                // A failed query leaves the size at 0, so it is reset to 1024 to keep the packet
                // count from dividing by zero.
                if (!GetValueParam("DOWNLOAD-MAXLENGTH", out intPacketMaxLen))
                {
                    intPacketMaxLen = 1024;
                }
                #endregion
                byte[] cmd = null;
                // The header is 39 bytes: 27 fixed bytes, the file offset at 27, the payload
                // length at 31 and the CRC at 35, with the payload starting at 39.
                byte intCmdLen = 39;
                byte[] byt = null; //长度为4
                byte[] response = new byte[8]; //接收响应信号，用于判断是否读取成功
                boolPortStatus = false;

                using (System.IO.FileStream objFile = new System.IO.FileStream(strFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Packet count is the file length over the packet size, rounded up; an empty
                    // file reports FileIsNull.
                    int splitCount = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(objFile.Length) / Convert.ToDouble(intPacketMaxLen)));
                    if (splitCount == 0)
                    {
                        DownloadAction(EnumType.DownloadStatus.FileIsNull, null);
                        return;
                    }
                    object[] objTemp = new object[2];
                    objTemp[0] = $"{0}/{Math.Ceiling(objFile.Length / 1024.0)}";
                    objTemp[1] = splitCount;
                    DownloadAction(EnumType.DownloadStatus.Start, objTemp);
                    int intRemainedDataSize = (int)objFile.Length;
                    int singlePacketSize;

                    for (int i = 0; i < splitCount; i++)
                    {
                        if (StopFlag == true)
                        {
                            DownloadAction(EnumType.DownloadStatus.Cancel, null);
                            return;
                        }
                        if (intRemainedDataSize > intPacketMaxLen)
                        {
                            singlePacketSize = (int)intPacketMaxLen;
                            intRemainedDataSize = intRemainedDataSize - singlePacketSize;
                        }
                        else
                            singlePacketSize = intRemainedDataSize;

                        // Each packet gets its own array of 39 + payload bytes, so the last one is
                        // shorter.
                        cmd = new byte[intCmdLen + singlePacketSize];
                        cmd[0] = 0x1b;
                        cmd[1] = 0x1c;
                        cmd[2] = 0x26;
                        cmd[3] = 0x20;
                        cmd[4] = 0x56;
                        cmd[5] = 0x31;
                        cmd[6] = 0x20;
                        cmd[7] = 0x64;
                        cmd[8] = 0x6f;
                        cmd[9] = 0x20;
                        cmd[10] = 0x22;
                        cmd[11] = 0x66;
                        cmd[12] = 0x6f;
                        cmd[13] = 0x6e;
                        cmd[14] = 0x74;
                        cmd[15] = 0x5f;
                        cmd[16] = 0x64;
                        cmd[17] = 0x6f;
                        cmd[18] = 0x77;
                        cmd[19] = 0x6e;
                        cmd[20] = 0x6c;
                        cmd[21] = 0x6f;
                        cmd[22] = 0x61;
                        cmd[23] = 0x64;
                        cmd[24] = 0x22;
                        cmd[25] = 0x0d;
                        cmd[26] = 0x0a;
                        if (singlePacketSize > 0)
                            objFile.Read(cmd, intCmdLen, singlePacketSize);
                        // The file offset is the index times the packet size in host byte order:
                        // packet 3 with 1024-byte packets carries 3072.
                        byt = BitConverter.GetBytes((int)(i * intPacketMaxLen));
                        Array.Copy(byt, 0, cmd, 27, byt.Length);
                        byt = BitConverter.GetBytes(singlePacketSize);
                        Array.Copy(byt, 0, cmd, 31, byt.Length);

                        // The CRC routine gets the buffer, the 39-byte header length and the
                        // payload size, and the result goes to offset 35.
                        uint uintCheckCrc32_1 = CheckCrc.GetCrc32_1(cmd, intCmdLen, (uint)singlePacketSize);
                        byt = BitConverter.GetBytes(uintCheckCrc32_1);
                        Array.Copy(byt, 0, cmd, 35, byt.Length);

                        #region 响应检查
                        int intResponeCount = 0;

                        do
                        {
                            try
                            {
                                // The 8-byte reply buffer is zeroed before every send.
                                for (int j = 0; j < response.Length; ++j)
                                    response[j] = 0;

                                _objPrinter.WriteData(cmd, 0, cmd.Length);

                                int packLen = 0;
                                int packTotLen = 0;
                                int packReqLen = response.Length;
                                int retryCount = 0;

                                // The last packet gets about 15.5 s to answer (500 ms plus up to
                                // 30 reads 500 ms apart); others get up to 5 reads 50 ms apart.
                                if (i == splitCount - 1)    //下载最后一个文件包时可能需要较长的响应判断时间
                                {
                                    Thread.Sleep(500);  //通讯文档建议处理延时500ms
                                    for (int tryCount = 0; tryCount < 30; tryCount++)
                                    {
                                        Thread.Sleep(500);
                                        try
                                        {
                                            byteSend = _objPrinter.ReadData(packReqLen);
                                            packLen = byteSend.Length;
                                            Array.Copy(byteSend, 0, response, packTotLen, byteSend.Length);
                                            packTotLen += packLen;
                                            packReqLen -= packLen;

                                            if (packReqLen == 0)    //全部接收完毕
                                            {
                                                break;
                                            }
                                        }
                                        catch (TimeoutException)
                                        {
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    do
                                    {
                                        retryCount++;
                                        try
                                        {
                                            byteSend = _objPrinter.ReadData(packReqLen);
                                            packLen = byteSend.Length;
                                            Array.Copy(byteSend, 0, response, packTotLen, byteSend.Length);
                                            packTotLen += packLen;
                                            packReqLen -= packLen;
                                        }
                                        catch (TimeoutException)
                                        {

                                        }

                                        if (packReqLen > 0) Thread.Sleep(50);
                                    } while (packReqLen > 0 && retryCount < 5 && StopFlag == false);
                                }


                                // An incomplete reply ends the download at once with DataIsMissed,
                                // unlike PrinterUpdate_Bin, which tolerates three short replies.
                                if (packReqLen > 0)
                                {
                                    DownloadAction(EnumType.DownloadStatus.DataIsMissed, null);
                                    return;
                                }


                                // Accepted when the first three bytes equal the header's first
                                // three and the eighth byte is zero.
                                boolPortStatus = (response[0] == 0x1b && response[1] == 0x1c && response[2] == 0x26 && response[7] == 0x00);
                            }
                            catch (Exception ex)
                            {
                                boolPortStatus = false;
                                throw ex;
                            }


                            // A full reply that fails the check is resent, counts 0 to 2, so up to
                            // four sends; StopFlag ends the loop as a failure.
                            if (boolPortStatus == false && intResponeCount++ < 3 && StopFlag == false)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        } while (true);
                        if (boolPortStatus == false)
                        {
                            DownloadAction(EnumType.DownloadStatus.SlaveResponseFailed, null);
                            return;
                        }
                        #endregion

                        intSendDataSize += singlePacketSize;
                        object[] objProgress = new object[2];
                        objProgress[0] = $"{Math.Ceiling(intSendDataSize / 1024.0)}/{Math.Ceiling(objFile.Length / 1024.0)}";
                        objProgress[1] = i + 1;
                        DownloadAction(EnumType.DownloadStatus.Progress, objProgress);
                    }
                }
                // After the last packet the Do command "BOLD OFF" is written without reading a
                // reply, and Success follows.
                DoAction("BOLD OFF");
                DownloadAction(EnumType.DownloadStatus.Success, null);
            }
            catch (Exception ex)
            {
                object[] objTemp = new object[1];
                objTemp[0] = ex.Message;
                DownloadAction(EnumType.DownloadStatus.Exception, objTemp);
            }
        }

        /// <summary>
        /// 下载矢量字库
        /// </summary>
        /// <param name="strFilePath">文件路径</param>
        public void Download_Vector(string strFilePath)
        {
            // Exceptions from the steps below, including a non-numeric size reply or a missing
            // file, end up as an Exception event.
            try
            {
                #region 初始化
                byte[] byteSend;

                // Packets have a fixed 1024-byte payload; the printer is not asked for its maximum
                // here.
                int intPacketMaxLen = 1024;
                long intSendDataSize = 0;
                bool boolPortStatus = false;
                if (!_objPrinter.IsOpen)
                {
                    _objPrinter.OpenPort();
                }
                // The buffer is cleared so the size query reads only its own reply.
                ClearBuffer();

                string strResult = "0";
                bool boolResult = false;
                int iSize = 0;
                // The size reply must be non-empty and parse as an int; for example "8388608"
                // gives 8388608, and text that does not parse reports DataIsMissed before anything
                // is sent.
                if (GetValueParam("SPEEDROM-TOTALSIZE", Encoding.UTF8, out strResult))
                {
                    if (int.TryParse(strResult, out iSize))
                    {
                        boolResult = true;
                    }
                }

                if (!boolResult)
                {
                    DownloadAction(EnumType.DownloadStatus.DataIsMissed, null);
                    return;
                }
                #endregion

                // Only the file name is sent to enter the mode, wrapped in double quotes: a path
                // ending in "a.bin" gives MAINTAIN ON "a.bin".
                string strFileName = Path.GetFileName(strFilePath);

                // Up to three attempts, each clearing the buffer, sending the command, waiting 100
                // ms and expecting "OK"; the fourth pass reports EnterModeFailed.
                int tryCountAll3 = 3;
                do
                {
                    if (tryCountAll3 <= 0)
                    {
                        DownloadAction(EnumType.DownloadStatus.EnterModeFailed, null);
                        return;
                    }

                    tryCountAll3--;
                    if (StopFlag == true)
                    {
                        DownloadAction(EnumType.DownloadStatus.Cancel, null);
                        return;
                    }

                    ClearBuffer();

                    try
                    {
                        DoAction("MAINTAIN ON " + @"""" + strFileName + @"""");
                        Thread.Sleep(100);

                        byteSend = _objPrinter.ReadData(2);
                        if (byteSend != null && byteSend.Length >= 2)
                        {
                            if (Encoding.UTF8.GetString(byteSend) == "OK")
                            {
                                break;
                            }
                        }
                    }
                    catch
                    {
                        continue;
                    }
                } while (true);

                byte[] cmd = null;
                byte intCmdLen = 10; //指令头长度
                byte[] byt = null;
                byt = new byte[12]; //接收响应信号，用于判断是否读取成功
                // The packet buffer is made once and used for every packet, holding the 10-byte
                // header, a 1024-byte payload and a 2-byte checksum.
                cmd = new byte[intCmdLen + intPacketMaxLen + 2]; //矢量字库下载指令集
                cmd[0] = 0xDD;
                cmd[1] = 0xCC;
                cmd[2] = 0xBB;
                cmd[3] = 0xAA;
                boolPortStatus = false;

                using (System.IO.FileStream objFile = new System.IO.FileStream(strFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // The file length is compared with the size read earlier; a longer file
                    // reports SpaceNotEnough before any packet is sent.
                    if (iSize < objFile.Length)
                    {
                        DownloadAction(EnumType.DownloadStatus.SpaceNotEnough, null);
                        return;
                    }
                    // A 5000-byte file gives ceil(5000 / 1024) = 5 packets, the last holding 904
                    // bytes.
                    int splitCount = (int)Math.Ceiling(Convert.ToDouble(objFile.Length) / Convert.ToDouble(intPacketMaxLen));
                    if (splitCount == 0)
                    {
                        DownloadAction(EnumType.DownloadStatus.FileIsNull, null);
                        return;
                    }
                    object[] objTemp = new object[2];
                    objTemp[0] = $"{0}/{Math.Ceiling(objFile.Length / 1024.0)}";
                    objTemp[1] = splitCount;
                    DownloadAction(EnumType.DownloadStatus.Start, objTemp);
                    int intRemainedDataSize = (int)objFile.Length;
                    int singlePacketSize;

                    for (int i = 0; i < splitCount; i++)
                    {
                        if (StopFlag == true)
                        {
                            DownloadAction(EnumType.DownloadStatus.Cancel, null);
                            return;
                        }

                        // Full packets lower the remainder; the last packet sends what is left.
                        if (intRemainedDataSize > intPacketMaxLen)
                        {
                            singlePacketSize = intPacketMaxLen;
                            intRemainedDataSize = intRemainedDataSize - singlePacketSize;
                        }
                        else
                            singlePacketSize = intRemainedDataSize;

                        // The payload area is not refilled between packets, so after a short last
                        // packet's data the bytes from the previous packet stay in place and count
                        // toward the checksum.
                        if (singlePacketSize > 0)
                            objFile.Read(cmd, intCmdLen, singlePacketSize);
                        // Index at offset 4 as a 4-byte int and payload length at offset 8 as a
                        // short, both in host byte order.
                        byteSend = BitConverter.GetBytes(i);
                        Array.Copy(byteSend, 0, cmd, 4, byteSend.Length);
                        byteSend = BitConverter.GetBytes((short)(singlePacketSize));
                        Array.Copy(byteSend, 0, cmd, 8, byteSend.Length);
                        // Checksum over the header plus the whole 1024-byte payload area, stored
                        // in two bytes at offset 1034, low byte first on a little-endian host.
                        int uintCheckSum16_2 = CheckCrc.GetCheckSum(cmd, 0, intCmdLen + intPacketMaxLen);
                        byteSend = BitConverter.GetBytes((short)uintCheckSum16_2);
                        Array.Copy(byteSend, 0, cmd, intCmdLen + intPacketMaxLen, byteSend.Length);

                        #region 响应检查
                        int intResponeCount = 0;
                        do
                        {
                            try
                            {
                                // The 12-byte reply buffer is zeroed before each send so no old
                                // reply can pass.
                                for (int j = 0; j < byt.Length; ++j)
                                    byt[j] = 0;

                                _objPrinter.WriteData(cmd, 0, cmd.Length);

                                int packLen = 0;
                                int packTotLen = 0;
                                int packReqLen = byt.Length;
                                int retryCount = 0;
                                // Up to 5 reads with a 50 ms pause after each short one; StopFlag
                                // ends the wait early.
                                do
                                {
                                    retryCount++;
                                    try
                                    {
                                        byteSend = _objPrinter.ReadData(packReqLen);
                                        packLen = byteSend.Length;
                                        Array.Copy(byteSend, 0, byt, packTotLen, byteSend.Length);
                                        packTotLen += packLen;
                                        packReqLen -= packLen;
                                    }
                                    catch (TimeoutException)
                                    {

                                    }

                                    if (packReqLen > 0) Thread.Sleep(50);
                                } while (packReqLen > 0 && retryCount < 5 && StopFlag == false);

                                // An incomplete 12-byte reply ends the download with DataIsMissed
                                // without a resend.
                                if (packReqLen > 0)
                                {
                                    DownloadAction(EnumType.DownloadStatus.DataIsMissed, null);
                                    return;
                                }

                                // Valid replies echo the first 8 packet bytes, have zero in bytes
                                // 8 and 9, and carry the checksum of their first 10 bytes low byte
                                // first in bytes 10 and 11.
                                boolPortStatus = true;
                                for (int j = 0; j < intCmdLen - 2; j++)
                                {
                                    if (byt[j] != cmd[j])
                                    {
                                        boolPortStatus = false;
                                        break;
                                    }
                                }
                                if (boolPortStatus == true)
                                {
                                    if (byt[8] != 0x00 || byt[9] != 0x00)
                                    {
                                        boolPortStatus = false;
                                    }
                                    else
                                    {
                                        uintCheckSum16_2 = CheckCrc.GetCheckSum(byt, 0, 10);
                                        if (byt[10] != (byte)((uintCheckSum16_2 & 0x00FF)) || byt[11] != (byte)((uintCheckSum16_2 & 0xFF00) >> 8))
                                        {
                                            boolPortStatus = false;
                                        }
                                    }
                                }

                                // After a rejected reply the buffer is cleared before the packet
                                // is resent, up to four sends in total.
                                if (boolPortStatus == false)
                                {
                                    ClearBuffer();
                                }
                            }
                            catch (Exception ex)
                            {
                                boolPortStatus = false;
                                throw ex;
                            }

                            if (boolPortStatus == false && intResponeCount++ < 3 && StopFlag == false)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        } while (true);
                        if (boolPortStatus == false)
                        {
                            DownloadAction(EnumType.DownloadStatus.SlaveResponseFailed, null);
                            return;
                        }

                        #endregion

                        // Progress totals use real payload sizes and the file length, both in KiB
                        // rounded up.
                        intSendDataSize += singlePacketSize;
                        object[] objProgress = new object[2];
                        objProgress[0] = $"{Math.Ceiling(intSendDataSize / 1024.0)}/{Math.Ceiling(objFile.Length / 1024.0)}";
                        objProgress[1] = i + 1;
                        DownloadAction(EnumType.DownloadStatus.Progress, objProgress);
                    }
                }

                DownloadAction(EnumType.DownloadStatus.Success, null);
            }
            catch (Exception ex)
            {
                object[] objTemp = new object[1];
                objTemp[0] = ex.Message;
                DownloadAction(EnumType.DownloadStatus.Exception, objTemp);
            }

        }

        /// <summary>
        /// 下载文件下载
        /// </summary>
        /// <param name="strFilePath">文件路径</param>
        /// <param name="dblMultiple">长宽比值</param>
        public void Download_File(string strFilePath, double dblMultiple)
        {
            // Exceptions raised while loading or converting the image, or while talking to the
            // printer, are reported through the Exception event.
            try
            {
                #region 初始化
                byte[] byteSend;

                // Payloads are fixed at 1024 bytes, as in Download_Vector.
                int intPacketMaxLen = 1024;
                long intSendDataSize = 0;
                bool boolPortStatus = false;
                if (!_objPrinter.IsOpen)
                {
                    _objPrinter.OpenPort();
                }
                ClearBuffer();

                string strResult = "0";
                bool boolResult = false;
                int iSize = 0;
                // The reported size must parse as an int, or DataIsMissed is raised before the
                // mode is entered.
                if (GetValueParam("SPEEDROM-TOTALSIZE", Encoding.UTF8, out strResult))
                {
                    if (int.TryParse(strResult, out iSize))
                    {
                        boolResult = true;
                    }
                }

                if (!boolResult)
                {
                    DownloadAction(EnumType.DownloadStatus.DataIsMissed, null);
                    return;
                }
                #endregion

                // The stored name is "RAM:" plus the file name without its extension: "logo.png"
                // is entered as MAINTAIN ON "RAM:logo".
                string strFileName = Path.GetFileName(strFilePath);

                // Three attempts to get "OK" after the mode command, each preceded by a buffer
                // clear and followed by a 100 ms wait.
                int tryCountAll3 = 3;
                do
                {
                    if (tryCountAll3 <= 0)
                    {
                        DownloadAction(EnumType.DownloadStatus.EnterModeFailed, null);
                        return;
                    }

                    tryCountAll3--;
                    if (StopFlag == true)
                    {
                        DownloadAction(EnumType.DownloadStatus.Cancel, null);
                        return;
                    }

                    ClearBuffer();

                    try
                    {
                        string strImgName = string.Format("RAM:{0}", Path.GetFileNameWithoutExtension(strFileName));
                        DoAction(string.Format("MAINTAIN ON \"{0}\"", strImgName));
                        Thread.Sleep(100);

                        byteSend = _objPrinter.ReadData(2);
                        if (byteSend != null && byteSend.Length >= 2)
                        {
                            if (Encoding.UTF8.GetString(byteSend) == "OK")
                            {
                                break;
                            }
                        }
                    }
                    catch
                    {
                        continue;
                    }
                } while (true);

                byte[] cmd = null;
                byte intCmdLen = 10;//指令头长度
                byte[] byt = null;
                byt = new byte[12]; //接收响应信号，用于判断是否读取成功
                // One packet buffer of 10 + 1024 + 2 bytes is reused for every packet, with the
                // four fixed leading bytes set once here.
                cmd = new byte[intCmdLen + intPacketMaxLen + 2]; //下载指令集
                cmd[0] = 0xDD;
                cmd[1] = 0xCC;
                cmd[2] = 0xBB;
                cmd[3] = 0xAA;
                boolPortStatus = false;

                // Both dimensions are scaled by dblMultiple and truncated: 0.5 on a 400 by 301
                // image gives 200 by 150. A factor that makes a side 0 makes the Bitmap
                // constructor throw, which the outer catch reports.
                using (var bmp = new Bitmap(strFilePath))
                {
                    int width = (int)(bmp.Width * dblMultiple);//按照长宽比例缩小
                    int height = (int)(bmp.Height * dblMultiple);

                    var bmpSmall = new Bitmap(bmp, width, height);

                    // Cloning to Format1bppIndexed makes GDI+ reduce the scaled image to one bit
                    // per pixel; the scaled copy is then disposed because only the 1-bit image is
                    // used.
                    Bitmap b8 = bmpSmall.Clone(new Rectangle(0, 0, bmpSmall.Width, bmpSmall.Height), PixelFormat.Format1bppIndexed);//把原图像复制的数组里
                    bmpSmall.Dispose();
                    // Bytes per row are the width rounded up to whole bytes, and the height is
                    // counted in groups of 8 rows: 203 by 150 gives 26 bytes per row and 19
                    // groups.
                    int bytCount = (b8.Width + 7) / 8;//确认图片的字节数
                    int bytCountHeight = (b8.Height + 7) / 8;//确认图片高度的字节数
                    // The bitmap buffer holds bytes per row times rows rounded up to a multiple of
                    // 8: 26 * 19 * 8 = 3952 bytes, so the rows past the real height stay zero.
                    byte[] bm1 = new byte[bytCount * bytCountHeight * 8];//要打印的字节数
                    int len = bm1.Length;
                    byte[] bm = new byte[len];

                    BitmapData src = b8.LockBits(
                        new Rectangle(0, 0, b8.Width, b8.Height),
                        ImageLockMode.ReadOnly,
                        PixelFormat.Format1bppIndexed);
                    try
                    {
                        IntPtr iPtrSrc = src.Scan0;
                        // Row by row from the locked stride, so bm holds bytCount bytes a row.
                        for (int i = 0; i < b8.Height; i++)
                            Marshal.Copy(iPtrSrc + i * src.Stride, bm, i * bytCount, bytCount); //将图像数据拷贝到数组中
                    }
                    finally
                    {
                        // Unlocking in finally releases the bitmap lock even if the copy throws.
                        b8.UnlockBits(src);//解锁定图片
                    }
                    //生成要打印的字模
                    for (int i = 0; i < b8.Height; i++)
                    {

                        // Every byte is inverted so the 1-bit palette indices are flipped; in the
                        // last byte of a row whose width is not a multiple of 8, the unused low
                        // bits are set first so they end as 0. For width 203, 203 % 8 = 3 and the
                        // mask 0xFF >> 3 = 0x1F forces the five unused bits to 1 before inverting.
                        for (int j = 0; j < bytCount; j++)
                        {
                            if (j == bytCount - 1 && b8.Width % 8 != 0)
                            {
                                bm1[(i) * bytCount + j] = (byte)~(bm[(i) * bytCount + j] | (0xff >> (b8.Width % 8)));

                            }
                            else
                            {
                                bm1[(i) * bytCount + j] = (byte)(~bm[(i) * bytCount + j]);
                            }
                        }
                    }
                    // The 1-bit image is released once its bits are in bm1.
                    b8.Dispose();
                    //字模拼接具体指令
                    len += 4;
                    //发送的字模数据
                    byte[] bmpArr = new byte[len];

                    //字模宽
                    byteSend = BitConverter.GetBytes((short)bytCount);
                    // The data starts with a 4-byte size header: bytes per row as a short at
                    // offset 0 and 8-row groups as a ushort at offset 2, e.g. 26 and 19, followed
                    // by the bitmap at offset 4.
                    Array.Copy(byteSend, 0, bmpArr, 0, byteSend.Length);

                    //字模高
                    byteSend = BitConverter.GetBytes((ushort)bytCountHeight);
                    Array.Copy(byteSend, 0, bmpArr, 2, byteSend.Length);

                    //字模转化为打印数据
                    bm1.CopyTo(bmpArr, 4);

                    // The total to send, bitmap plus the 4-byte header, is compared with the size
                    // read earlier; a larger total reports SpaceNotEnough.
                    if (iSize < len)
                    {
                        DownloadAction(EnumType.DownloadStatus.SpaceNotEnough, null);
                        return;
                    }
                    // With 3956 bytes to send and 1024-byte payloads there are 4 packets, the last
                    // carrying 884 bytes.
                    int splitCount = (int)Math.Ceiling(Convert.ToDouble(len) / Convert.ToDouble(intPacketMaxLen));
                    if (splitCount == 0)
                    {
                        DownloadAction(EnumType.DownloadStatus.FileIsNull, null);
                        return;
                    }

                    object[] objTemp = new object[2];
                    objTemp[0] = $"{0}/{Math.Ceiling(len / 1024.0)}";
                    objTemp[1] = splitCount;
                    DownloadAction(EnumType.DownloadStatus.Start, objTemp);
                    int intRemainedDataSize = len;
                    int singlePacketSize;

                    for (int i = 0; i < splitCount; i++)
                    {
                        if (StopFlag == true)
                        {
                            DownloadAction(EnumType.DownloadStatus.Cancel, null);
                            return;
                        }

                        // Full packets lower the remainder; the last packet takes the rest.
                        if (intRemainedDataSize > intPacketMaxLen)
                        {
                            singlePacketSize = intPacketMaxLen;
                            intRemainedDataSize = intRemainedDataSize - singlePacketSize;
                        }
                        else
                            singlePacketSize = intRemainedDataSize;

                        if (singlePacketSize > 0)
                        {
                            // The next slice of the data is copied from the running sent total,
                            // which serves as the source offset; as in Download_Vector, the
                            // payload area is not refilled between packets.
                            Array.Copy(bmpArr, intSendDataSize, cmd, intCmdLen, singlePacketSize);
                        }
                        // Index and length go into the header at offsets 4 and 8, in host byte
                        // order.
                        byteSend = BitConverter.GetBytes(i);
                        Array.Copy(byteSend, 0, cmd, 4, byteSend.Length);
                        byteSend = BitConverter.GetBytes((short)(singlePacketSize));
                        Array.Copy(byteSend, 0, cmd, 8, byteSend.Length);
                        // Checksum over the 10-byte header and full 1024-byte payload area, stored
                        // after it in two bytes.
                        int uintCheckSum16_2 = CheckCrc.GetCheckSum(cmd, 0, intCmdLen + intPacketMaxLen);
                        byteSend = BitConverter.GetBytes((short)uintCheckSum16_2);
                        Array.Copy(byteSend, 0, cmd, intCmdLen + intPacketMaxLen, byteSend.Length);

                        #region 响应检查
                        int intResponeCount = 0;
                        do
                        {
                            try
                            {
                                for (int j = 0; j < byt.Length; ++j)
                                    byt[j] = 0;

                                _objPrinter.WriteData(cmd, 0, cmd.Length);

                                int packLen = 0;
                                int packTotLen = 0;
                                int packReqLen = byt.Length;
                                int retryCount = 0;
                                // Up to 5 reads 50 ms apart for the 12-byte reply.
                                do
                                {
                                    retryCount++;
                                    try
                                    {
                                        byteSend = _objPrinter.ReadData(packReqLen);
                                        packLen = byteSend.Length;
                                        Array.Copy(byteSend, 0, byt, packTotLen, byteSend.Length);
                                        packTotLen += packLen;
                                        packReqLen -= packLen;
                                    }
                                    catch (TimeoutException)
                                    {

                                    }

                                    if (packReqLen > 0) Thread.Sleep(50);
                                } while (packReqLen > 0 && retryCount < 5 && StopFlag == false);

                                // An incomplete reply ends the transfer at once with DataIsMissed.
                                if (packReqLen > 0)
                                {
                                    DownloadAction(EnumType.DownloadStatus.DataIsMissed, null);
                                    return;
                                }

                                // The same echo, status and checksum test as the other packet
                                // transfers decides whether the packet is accepted.
                                boolPortStatus = true;
                                for (int j = 0; j < intCmdLen - 2; j++)
                                {
                                    if (byt[j] != cmd[j])
                                    {
                                        boolPortStatus = false;
                                        break;
                                    }
                                }
                                if (boolPortStatus == true)
                                {
                                    if (byt[8] != 0x00 || byt[9] != 0x00)
                                    {
                                        boolPortStatus = false;
                                    }
                                    else
                                    {
                                        uintCheckSum16_2 = CheckCrc.GetCheckSum(byt, 0, 10);
                                        if (byt[10] != (byte)((uintCheckSum16_2 & 0x00FF)) || byt[11] != (byte)((uintCheckSum16_2 & 0xFF00) >> 8))
                                        {
                                            boolPortStatus = false;
                                        }
                                    }
                                }

                                if (boolPortStatus == false)
                                {
                                    ClearBuffer();
                                }
                            }
                            catch (Exception ex)
                            {
                                boolPortStatus = false;
                                throw ex;
                            }

                            // Counts 0 to 2 resend a rejected packet; the fourth failure, or
                            // StopFlag, leaves with failure and SlaveResponseFailed is reported.
                            if (boolPortStatus == false && intResponeCount++ < 3 && StopFlag == false)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        } while (true);
                        if (boolPortStatus == false)
                        {
                            DownloadAction(EnumType.DownloadStatus.SlaveResponseFailed, null);
                            return;
                        }

                        #endregion

                        // Progress is measured against the converted data length, not the image
                        // file size.
                        intSendDataSize += singlePacketSize;
                        object[] objProgress = new object[2];
                        objProgress[0] = $"{Math.Ceiling(intSendDataSize / 1024.0)}/{Math.Ceiling(len / 1024.0)}";
                        objProgress[1] = i + 1;
                        DownloadAction(EnumType.DownloadStatus.Progress, objProgress);
                    }

                }

                DownloadAction(EnumType.DownloadStatus.Success, null);
            }
            catch (Exception ex)
            {
                object[] objTemp = new object[1];
                objTemp[0] = ex.Message;
                DownloadAction(EnumType.DownloadStatus.Exception, objTemp);
            }

        }

        /// <summary>
        /// 图片文件下载
        /// </summary>
        /// <param name="strFilePath">文件路径</param>
        /// <param name="boolPrintAfterDownload">下载完成是否打印</param>
        /// <param name="bytePrintPosition">打印位置</param>
        public void Download_Image(string strFilePath, bool boolPrintAfterDownload, byte bytePrintPosition)
        {
            // Converts an image to dithered 1-bit data, sends a header and the data in raw chunks
            // without waiting for per-chunk replies, and can then print the stored image;
            // exceptions are reported as an Exception event.
            try
            {
                #region 初始化
                byte[] byteSend;

                // Chunks are 2048 bytes; between chunks there is a 100 ms pause instead of a reply
                // check.
                int intPacketMaxLen = 2048;
                long intSendDataSize = 0;

                int intSendMax1 = 0;

                if (!_objPrinter.IsOpen)
                {
                    _objPrinter.OpenPort();
                }
                ClearBuffer();
                #endregion

                int intBmpSpace = 0;//bmp基本空间大小
                int intBmpExtra = 0;//存入空间的额外部分
                using (var bmp = new Bitmap(strFilePath))
                {
                    // The space estimate is bytes per row times rows rounded up to a multiple of
                    // 8: a 203 by 150 image needs 26 * 19 * 8 = 3952 bytes.
                    intBmpSpace = ((bmp.Width + 7) / 8) * ((bmp.Height + 7) / 8) * 8;//网址给的计算公式是除以8，本人认为是除以8*8比较合理

                    intSendMax1 = Math.Max(intSendMax1, intBmpSpace);

                    intBmpExtra += (bmp.Width + 7) / 8 * ((bmp.Height + 7) / 8) * 8;
                }
                // ImageQuerySpace returns -1 when no usable answer arrives, and any estimate of
                // zero or more exceeds that, so a silent printer reports SpaceNotEnough; a
                // non-numeric answer throws from there and reaches the outer catch.
                int imageSpace = ImageQuerySpace();
                if (intBmpExtra > imageSpace)
                {
                    DownloadAction(EnumType.DownloadStatus.SpaceNotEnough, null);
                    return;
                }

                #region 变量
                // The header is 18 bytes, and four of its fields are filled in below: a 4-byte
                // length at offset 3, the two key bytes at 10 and 11, the width at 13 and the
                // height at 15.
                byte[] bmpHeader = new byte[] { 0x1D, 0x38, 0x4C, 0x00, 00, 00, 0, 0x30, 0x43, 0x30, 0x33, 0x33, 0x01, 0x00, 0x00, 0x00, 0x00, 0x31 };//下载指令图片打印头加一个字节图片全精度位。C030传入的是位图,是统一的图片打印格式
                byte[] byt = new byte[2];
                // The buffer starts at the estimated size and is replaced below when the locked
                // pixel data is larger.
                byte[] byData = new byte[intSendMax1];
                int[] greyLevels = null;
                #endregion


                int row;
                int column1;
                int spitCount;
                int remainCount;
                int readCount;

                using (Bitmap bmp = new Bitmap(strFilePath))
                {
                    //计算bmp 的长宽为8的倍数，
                    column1 = (bmp.Width + 7) / 8;

                    // row is the real height; row1 rounds it up to a multiple of 8, so 150 becomes
                    // 152.
                    row = bmp.Height;//图片高
                    int row1 = bmp.Height % 8 == 0 ? bmp.Height : bmp.Height + 8 - bmp.Height % 8;
                    // column is the width rounded up to a multiple of 8 in pixels, so 203 becomes
                    // 208, while column1 is the same width in bytes, 26.
                    int column = bmp.Width % 8 == 0 ? bmp.Width : bmp.Width + 8 - bmp.Width % 8; //以8位为一组封装，还原图片的原始宽度

                    //图片打印指令首部
                    byt = BitConverter.GetBytes(11 + row1 * column1);
                    // The length field at offset 3 is 11 plus the bitmap bytes: for 203 by 150
                    // that is 11 + 152 * 26 = 3963, in host byte order.
                    Array.Copy(byt, 0, bmpHeader, 3, byt.Length);


                    // Both key bytes start at the lower bound before the name text is tried.
                    byte C0 = _bytFirstFont;
                    byte C1 = _bytFirstFont;
                    byte[] b = Encoding.UTF8.GetBytes("30");
                    // "30" encodes to two bytes, so the length test fails and the else branch
                    // takes the two characters of "30" as the starting key instead.
                    if (b.Length > 2
                        && b[0] >= _bytFirstFont && b[0] <= _bytLastFont
                        && b[1] >= _bytFirstFont && b[1] <= 126
                        && !(b[0] == 63 && b[1] == 63))
                    {

                        C0 = b[0];
                        C1 = b[1];
                    }
                    else
                    {
                        char[] chr = "30".ToCharArray();
                        C0 = (byte)chr[0]; C1 = (byte)chr[1];
                    }

                    // pclImageName moves the pair into range and on to the next pair not already
                    // stored on the printer, so an existing image is not overwritten.
                    pclImageName(ref C0, ref C1);

                    // The chosen key bytes are stored in the header, where they are read back
                    // later for printing.
                    bmpHeader[10] = C0;
                    bmpHeader[11] = C1;

                    #region 指令尾部
                    //宽
                    byt = BitConverter.GetBytes((short)(column));
                    // Width in pixels rounded up to a multiple of 8 at offset 13 and height
                    // rounded up to a multiple of 8 at offset 15, both as shorts.
                    Array.Copy(byt, 0, bmpHeader, 13, byt.Length);
                    byt = BitConverter.GetBytes((short)(row1));
                    Array.Copy(byt, 0, bmpHeader, 15, byt.Length);//高
                    #endregion

                    // The header is sent before the pixel conversion, so the data chunks written
                    // below follow it on the port.
                    _objPrinter.WriteData(bmpHeader, 0, bmpHeader.Length);

                    // Locking as Format24bppRgb gives three bytes per pixel in blue, green, red
                    // order, with each row padded out to the stride.
                    BitmapData src = bmp.LockBits(
                                 new Rectangle(0, 0, bmp.Width, bmp.Height),
                               ImageLockMode.ReadOnly,
                                PixelFormat.Format24bppRgb);

                    //***********************图片由彩色转黑白*********************
                    int height = bmp.Height;
                    int width = bmp.Width;
                    int stride = src.Stride;
                    // datasize is stride times height, padding included, so the copy below takes
                    // the whole locked block.
                    int datasize = stride * row;//图像数据的总字节数，其中包含上面提到的补齐字节。使用这个大小来申请字节数组
                    int len = column1 * row1;

                    try
                    {
                        IntPtr iPtrSrc = src.Scan0;
                        // The buffer is enlarged when the padded pixel data is bigger than the
                        // estimate.
                        if (datasize > byData.Length)
                            byData = new byte[datasize];
                        greyLevels = new int[height * width];
                        Marshal.Copy(iPtrSrc, byData, 0, datasize);//将图像数据拷贝到数组中
                        int iArray = 0;

                        // Each pixel's grey level uses the weights 0.29891, 0.58661 and 0.11448 on
                        // red, green and blue. When only row padding is left, the index jumps to
                        // the next row: width 203 gives 609 bytes per row and stride 612, so at
                        // offset 609 the test 612 - 609 <= 3 moves it to 612.
                        for (int i = 0, ic = width * height; i < ic; i++)
                        {
                            //'宽度的补齐，找到字节边界位置进行过滤
                            if (width * 3 != stride && (stride - (iArray % stride) <= 3))
                                iArray = (iArray / stride + 1) * stride;
                            //'对RGB空间进行计算出灰色
                            greyLevels[i] = (int)((byData[iArray + 2] * 0.29891 + byData[iArray + 1] * 0.58661 + byData[iArray] * 0.11448)) & 0x0ff;
                            // Pixels are 3 bytes apart, so the index steps by 3 unless it has just
                            // jumped over the row padding.
                            iArray += 3;
                        }
                        double L;
                        int wh = 0;
                        int whW = 0;

                        // Floyd-Steinberg error diffusion: values above 128 become 255 and the
                        // rest 0, and the error is spread 7/16 right, 3/16 down-left, 5/16 down
                        // and 1/16 down-right. A value of 100 becomes 0 with error 100, adding 43
                        // to the pixel on the right.
                        for (int i = 0; i < height; i++)
                        {
                            wh = i * width;
                            for (int j = 0; j < width; j++)
                            {
                                if (greyLevels[wh] > 128)
                                {
                                    //'误差
                                    L = greyLevels[wh] - 255;
                                    greyLevels[wh] = 255;
                                }
                                else
                                {
                                    //'误差
                                    L = greyLevels[wh];
                                    greyLevels[wh] = 0;
                                }
                                //'除去最右端及最下端
                                if (j < width - 1)
                                    greyLevels[wh + 1] += (int)(0.4375 * L);
                                // The checks on j and i keep the spreading inside the image, so no
                                // error falls off the left, right or bottom edge.
                                if (i < height - 1)
                                {
                                    //'除去最左端
                                    if (j > 0)
                                    {
                                        greyLevels[wh + width - 1] += (int)(0.1875 * L);
                                    }
                                    greyLevels[wh + width] += (int)(0.3125 * L);
                                    //'除去最右端
                                    if (j < width - 1)
                                    {
                                        greyLevels[wh + width + 1] += (int)(0.0625 * L);
                                    }
                                }
                                wh++;
                            }
                        }
                        //******* b黑色点存储为1，白色存储为0 ********
                        wh = 0;
                        // Counters for packing grey levels into bits: wh walks pixels, whW walks
                        // output bytes.
                        whW = 0;
                        int bytI = 0;
                        int bytIT = 0;
                        byte bytT = 0;
                        // The output holds column1 * row1 bytes, so the rows added to reach a
                        // multiple of 8 stay zero.
                        byData = new byte[len];
 
                        // Pixels at 128 or below after dithering set a bit, most significant bit
                        // first: pixel 0 of a byte sets 0x80 and pixel 7 sets 0x01. A byte is
                        // written after 8 pixels or at the row end, so each row starts on a new
                        // byte.
                        for (int y = 0; y < height; y++)
                        {
                            wh = y * width;
                            whW = y * column1;//每行的字节数
                            bytT = 0;
                            bytIT = 0;
                            for (int i = 0; i < width; i++)
                            {
                                bytI = i % 8;
                                if (greyLevels[wh++] <= 128)
                                    bytT = (byte)(bytT | (0x80 >> bytI));

                                bytIT++;

                                if (bytI == 7 || (bytIT == width))
                                {
                                    byData[whW++] = bytT;
                                    bytT = 0x00;
                                }
                            }
                        }
                        //*************存储完成************
                    }
                    finally
                    {
                        bmp.UnlockBits(src);//解锁定图片
                    }
                    // For 3952 bytes and 2048-byte chunks that is ceil(3952 / 2048) = 2 chunks, of
                    // 2048 and 1904 bytes.
                    spitCount = (int)Math.Ceiling((double)len / intPacketMaxLen);//总共要发送多少次
                    readCount = intPacketMaxLen;//每次发送的数量
                    remainCount = 0;//初始化为0，用来截取字节数组的位置，每次增加发送数量（   remainCount += readCount;）

                    object[] objTemp = new object[2];
                    objTemp[0] = $"{0}/{Math.Ceiling(byData.Length / 1024.0)}";
                    objTemp[1] = spitCount;
                    DownloadAction(EnumType.DownloadStatus.Start, objTemp);
                    for (int i = 0; i < spitCount; i++)
                    {
                        if (StopFlag == true)
                        {
                            DownloadAction(EnumType.DownloadStatus.Cancel, null);
                            return;
                        }

                        // len is lowered only for full chunks; the last chunk sends what is left.
                        if (len > intPacketMaxLen)
                        {
                            readCount = intPacketMaxLen;
                            len -= readCount;
                        }
                        else
                        {
                            readCount = len;
                        }
                        // Each chunk is written from the running offset, followed by a 100 ms
                        // pause; no reply is read, so a lost chunk is not noticed here.
                        _objPrinter.WriteData(byData, remainCount, readCount);
                        remainCount += readCount;
                        Thread.Sleep(100);

                        intSendDataSize += readCount;
                        objTemp = new object[2];
                        objTemp[0] = $"{Math.Ceiling(intSendDataSize / 1024.0)}/{Math.Ceiling(byData.Length / 1024.0)}";
                        objTemp[1] = i + 1;
                        DownloadAction(EnumType.DownloadStatus.Progress, objTemp);
                    }
                }

                // Printing right after the download uses the key bytes written into the header, so
                // it prints the image just stored.
                if (boolPrintAfterDownload)
                {
                    byte[] bytPosition1 = new byte[3] { 0x1b, (byte)'a', bytePrintPosition };
                    PrintImage(bmpHeader[10], bmpHeader[11], bytPosition1);
                }
                DownloadAction(EnumType.DownloadStatus.Success, null);
            }
            catch (Exception ex)
            {
                object[] objTemp = new object[1];
                objTemp[0] = ex.Message;
                DownloadAction(EnumType.DownloadStatus.Exception, objTemp);
            }

        }
        /// <summary>
        /// Converts an image to dithered 1-bit data in column order with a 4-byte size header,
        /// sends it after a three-byte setup command in 1024-byte chunks without replies, and can
        /// print it afterwards.
        /// </summary>
        public void Download_Compat(string strFilePath, bool boolPrintAfterDownload, byte bytePrintPosition)
        {
            try
            {
                #region 初始化
                byte[] byteSend;

                int intPacketMaxLen = 1024;
                long intSendDataSize = 0;

                int intSendMax1 = 0;

                if (!_objPrinter.IsOpen)
                {
                    _objPrinter.OpenPort();
                }
                ClearBuffer();
                #endregion

                int intBmpSpace = 0;
                int intBmpExtra = 0;
                using (var bmp = new Bitmap(strFilePath))
                {
                    // The same size estimate as Download_Image: 203 by 150 gives 26 * 19 * 8 =
                    // 3952 bytes.
                    intBmpSpace = ((bmp.Width + 7) / 8) * ((bmp.Height + 7) / 8) * 8;

                    intSendMax1 = Math.Max(intSendMax1, intBmpSpace);
                    intBmpExtra += (bmp.Width + 7) / 8 * ((bmp.Height + 7) / 8) * 8;
                }

                #region 变量
                byte[] byt = new byte[2];
                byte[] byData = new byte[intSendMax1];
                // The three-byte command goes out before the data, followed by a 5-second pause.
                byte[] cmdSetHeight = new byte[] { 0x1C, 0x71, 0x01 }; //同时设置长度和宽度
                // The send buffer is the 4-byte size header plus the estimated bitmap size, 3956
                // bytes for 203 by 150.
                byte[] cmd = new byte[intBmpExtra + 4];
                int[] greyLevels = null;
                int cmdLen = 0;
                #endregion

                using (var bmp = new Bitmap(strFilePath))
                {
                    //计算bmp 的长宽为8的倍数，
                    int line1 = (bmp.Width + 7) / 8;
                    int row = bmp.Height;//图片高

                    // line is the width rounded up to a multiple of 8 pixels, so 203 becomes 208;
                    // row1 is the height rounded the same way, so 150 becomes 152.
                    int line = bmp.Width % 8 == 0 ? bmp.Width : bmp.Width + 8 - bmp.Width % 8;//以8位为一组封装，还原图片的原始宽度
                    int row1 = bmp.Height % 8 == 0 ? bmp.Height : bmp.Height + 8 - bmp.Height % 8;

                    // The header holds the width in bytes (208 / 8 = 26) and the height in 8-row
                    // groups (152 / 8 = 19), each as a short in host byte order.
                    byt = BitConverter.GetBytes((short)(line / 8));
                    Array.Copy(byt, 0, cmd, cmdLen, byt.Length);
                    cmdLen += 2;
                    byt = BitConverter.GetBytes((short)(row1 / 8));
                    Array.Copy(byt, 0, cmd, cmdLen, byt.Length);
                    cmdLen += 2;

                    // Pixels are locked as 24-bit BGR and reduced to grey and then to bits in the
                    // same way as Download_Image.
                    BitmapData src = bmp.LockBits(
                                 new Rectangle(0, 0, bmp.Width, bmp.Height),
                               ImageLockMode.ReadOnly,
                                PixelFormat.Format24bppRgb);

                    //***********************图片由彩色转黑白*********************
                    int height = bmp.Height;
                    int width = bmp.Width;
                    int stride = src.Stride;
                    int datasize = stride * row;//图像数据的总字节数，其中包含上面提到的补齐字节。使用这个大小来申请字节数组
                    // lenBmp is the full send buffer length, header included, and sets how many
                    // bytes are sent.
                    int lenBmp = cmd.Length;

                    try
                    {
                        IntPtr iPtrSrc = src.Scan0;
                        if (datasize > byData.Length)
                            byData = new byte[datasize];
                        greyLevels = new int[height * width];
                        Marshal.Copy(iPtrSrc, byData, 0, datasize);//将图像数据拷贝到数组中
                        int iArray = 0;

                        for (int i = 0, ic = width * height; i < ic; i++)
                        {
                            //'宽度的补齐，找到字节边界位置进行过滤
                            if (width * 3 != stride && (stride - (iArray % stride) <= 3))
                                iArray = (iArray / stride + 1) * stride;
                            //'对RGB空间进行计算出灰色
                            greyLevels[i] = (int)((byData[iArray + 2] * 0.29891 + byData[iArray + 1] * 0.58661 + byData[iArray] * 0.11448)) & 0x0ff;
                            iArray += 3;
                        }
                        // Error diffusion with the same 7/16, 3/16, 5/16 and 1/16 weights and
                        // threshold 128 as Download_Image.
                        double L;
                        int wh = 0;
                        int whw = 0;

                        for (int i = 0; i < height; i++)
                        {
                            wh = i * width;
                            for (int j = 0; j < width; j++)
                            {
                                if (greyLevels[wh] > 128)
                                {
                                    //'误差
                                    L = greyLevels[wh] - 255;
                                    greyLevels[wh] = 255;
                                }
                                else
                                {
                                    //'误差
                                    L = greyLevels[wh];
                                    greyLevels[wh] = 0;
                                }
                                //'除去最右端及最下端
                                if (j < width - 1)
                                    greyLevels[wh + 1] += (int)(0.4375 * L);
                                if (i < height - 1)
                                {
                                    //'除去最左端
                                    if (j > 0)
                                    {
                                        greyLevels[wh + width - 1] += (int)(0.1875 * L);
                                    }
                                    greyLevels[wh + width] += (int)(0.3125 * L);
                                    //'除去最右端
                                    if (j < width - 1)
                                    {
                                        greyLevels[wh + width + 1] += (int)(0.0625 * L);
                                    }
                                }
                                wh++;
                            }
                        }
                        //******* b黑色点存储为1，白色存储为0 ********
                        wh = 0;
                        whw = 0;
                        int bytI = 0;
                        int bytIT = 0;
                        byte bytT = 0;

                        // A row-major 1-bit image is packed first, 8 pixels a byte, with zeroed
                        // rows up to a multiple of 8, then reordered into columns.
                        var bytbmp = new byte[(bmp.Width + 7) / 8 * ((bmp.Height + 7) / 8) * 8];
                        for (int Y = 0; Y < height; Y++)
                        {
                            wh = Y * width; //初始化当前判断位置为每行第一个字节
                            whw = Y * line1;//每行的字节数
                            bytT = 0;
                            bytIT = 0;
                            for (int i = 0; i < width; i++)
                            {
                                bytI = i % 8;
                                if (greyLevels[wh++] <= 128)
                                    bytT = (byte)(bytT | (0x80 >> bytI));

                                bytIT++;

                                if (bytI == 7 || (bytIT == width))
                                {
                                    bytbmp[whw++] = bytT;

                                    bytT = 0x00;

                                }
                            }
                        }
                        //*************存储完成************
                        bmpDataToColumnData(bytbmp, out byte[] newData, line, row1);
                        // The column data is (row1 / 8) * line bytes, 19 * 208 = 3952 for the
                        // example, which fills the buffer exactly after the 4-byte header.
                        newData.CopyTo(cmd, cmdLen);//将字节点复制到cmd数组，然后发送
                        cmdLen += newData.Length;
                    }
                    finally
                    {
                        bmp.UnlockBits(src);//解锁定图片
                    }

                    // 3956 bytes in 1024-byte chunks make 4 chunks of 1024, 1024, 1024 and 884.
                    int spitCount = (int)Math.Ceiling((double)lenBmp / intPacketMaxLen);//总共要发送多少次
                    int readCount = intPacketMaxLen;//每次发送的数量
                    int remainCount = 0;//初始化为0，用来截取字节数组的位置，每次增加发送数量（   remainCount += readCount;）

                    object[] objTemp = new object[2];
                    objTemp[0] = $"{0}/{Math.Ceiling(lenBmp / 1024.0)}";
                    objTemp[1] = spitCount;
                    DownloadAction(EnumType.DownloadStatus.Start, objTemp);
                    // The setup command is followed by a 5-second pause before the first data
                    // chunk.
                    _objPrinter.WriteData(cmdSetHeight);//先发送图片参数，同时设置长度和宽度
                    Thread.Sleep(5000);
                    for (int i = 0; i < spitCount; i++)
                    {
                        if (StopFlag == true)
                        {
                            DownloadAction(EnumType.DownloadStatus.Cancel, null);
                            return;
                        }
                        // lenBmp is lowered only for full chunks, so the final chunk sends the
                        // remainder.
                        if (lenBmp > intPacketMaxLen)
                        {
                            readCount = intPacketMaxLen;
                            lenBmp -= readCount;
                        }
                        else
                        {
                            readCount = lenBmp;
                        }

                        // Chunks are written from the running offset with a 200 ms pause and no
                        // reply check.
                        _objPrinter.WriteData(cmd, remainCount, readCount);
                        remainCount += readCount;
                        Thread.Sleep(200);

                        intSendDataSize += readCount;
                        objTemp = new object[2];
                        objTemp[0] = $"{Math.Ceiling(intSendDataSize / 1024.0)}/{Math.Ceiling(cmd.Length / 1024.0)}";
                        objTemp[1] = i + 1;
                        DownloadAction(EnumType.DownloadStatus.Progress, objTemp);
                    }
                }

                if (boolPrintAfterDownload)
                {
                    // Two bytes are written before printing, and Print is then called with key
                    // bytes 1 and 1.
                    byte[] byt2 = new byte[] { 0x1b, 0x40 };
                    _objPrinter.WriteData(byt2);
                    byte[] bytPosition1 = new byte[3] { 0x1b, (byte)'a', bytePrintPosition };
                    Print(1, 1, bytPosition1);
                }
                DownloadAction(EnumType.DownloadStatus.Success, null);
            }
            catch (Exception ex)
            {
                object[] objTemp = new object[1];
                objTemp[0] = ex.Message;
                DownloadAction(EnumType.DownloadStatus.Exception, objTemp);
            }
        }

        private void Print(byte kc1, byte kc2, byte[] position)
        {
            // If the port is closed it is opened here, and it is left open afterwards.
            bool isOpen = _objPrinter.IsOpen;
            if (!isOpen)
            {
                _objPrinter.OpenPort();
            }
            // The caller's position bytes are written first, before the print commands.
            _objPrinter.WriteData(position);

            // The key bytes are formatted as decimal numbers: bytes 1 and 1 give "11", while
            // PrintImage writes them as characters.
            byte[] cmd1 = Encoding.UTF8.GetBytes(string.Format("! U1 {0}{1}\r\n", kc1, kc2));
            _objPrinter.WriteData(cmd1);

            byte[] cmd2 = Encoding.UTF8.GetBytes(Environment.NewLine);
            _objPrinter.WriteData(cmd2);

            // Four bytes carry kc1; kc2 is used only in the text line above.
            byte[] cmd = { 0x1c, 0x70, kc1, 0x00 };
            _objPrinter.WriteData(cmd);

            _objPrinter.WriteData(cmd2);

            // The last four-byte command closes the sequence; nothing is read back.
            byte[] cmd3 = { 0x1d, 0x56, 0x42, 0x01 };
            _objPrinter.WriteData(cmd3);
        }

        /// <summary>
        /// 将bmp中图像数据转化为便于列式打印的单色点阵数据
        /// </summary>
        /// <param name="bData">bmp图像数据</param>
        /// <param name="newData">输出数据</param>
        /// <param name="imageWidth">图像宽度</param>
        /// <param name="imageHeight">图像高度</param>
        public void bmpDataToColumnData(byte[] bData, out byte[] newData, int imageWidth, int imageHeight)
        {
            // Converts row-major 1-bit data (leftmost pixel in the high bit) to column-major
            // bytes: for each pixel column and each group of 8 rows, one byte with the top row in
            // bit 7. Width and height must be multiples of 8, and bData needs at least height *
            // width / 8 bytes.
            int imageWidthBytes = imageWidth / 8;
            int k = 0;
            int count = 0;
            // The output has height / 8 bytes per column: 152 by 208 gives 19 * 208 = 3952 bytes.
            newData = new byte[(imageHeight / 8) * imageWidth];
            // Masks for pixel positions within a source byte, leftmost pixel first.
            byte[] bitArr = new byte[8] { 128, 64, 32, 16, 8, 4, 2, 1 };
            while (k < imageWidth)
            {
                for (int i = 0; i < imageHeight / 8; i++)
                {
                    // Column k is found in byte k / 8 of each row under mask k % 8: column 10 is
                    // byte 1 with mask 32.
                    int widthAdd = k % 8;
                    int widthCount = k / 8;

                    // 第i组第1个点;
                    byte a0 = (byte)(((bData[i * 8 * imageWidthBytes + widthCount] & bitArr[widthAdd]) != 0) ? 0x80 : 0x00);
                    // Each of the 8 rows in the group sets one output bit, row i*8 in bit 7 down
                    // to row i*8+7 in bit 0.
                    byte a1 = (byte)(((bData[(i * 8 + 1) * imageWidthBytes + widthCount] & bitArr[widthAdd]) != 0) ? 0x40 : 0x00);
                    byte a2 = (byte)(((bData[(i * 8 + 2) * imageWidthBytes + widthCount] & bitArr[widthAdd]) != 0) ? 0x20 : 0x00);
                    byte a3 = (byte)(((bData[(i * 8 + 3) * imageWidthBytes + widthCount] & bitArr[widthAdd]) != 0) ? 0x10 : 0x00);
                    byte a4 = (byte)(((bData[(i * 8 + 4) * imageWidthBytes + widthCount] & bitArr[widthAdd]) != 0) ? 0x08 : 0x00);
                    byte a5 = (byte)(((bData[(i * 8 + 5) * imageWidthBytes + widthCount] & bitArr[widthAdd]) != 0) ? 0x04 : 0x00);
                    byte a6 = (byte)(((bData[(i * 8 + 6) * imageWidthBytes + widthCount] & bitArr[widthAdd]) != 0) ? 0x02 : 0x00);
                    byte a7;
                    if ((bData[(i * 8 + 7) * imageWidthBytes + widthCount] & bitArr[widthAdd]) == 0)
                        a7 = 0x00;
                    else
                        a7 = 0x01;
                    // The eight bits are combined into one output byte for this column and row
                    // group.
                    newData[count++] = Convert.ToByte(a0 | a1 | a2 | a3 | a4 | a5 | a6 | a7);
                }
                k++;
                // Each column takes height / 8 consecutive output bytes, so column k starts at k *
                // (height / 8), the same value count already holds.
                count = k * (imageHeight / 8);
            }

        }
        /// <summary>
        /// 打印图片
        /// </summary>
        /// <param name="position">图片打印位置</param>
        public void PrintImage(byte kc1, byte kc2, byte[] position)
        {
            // The port is opened if needed and left open afterwards.
            bool isOpen = _objPrinter.IsOpen;
            if (!isOpen)
            {
                _objPrinter.OpenPort();
            }
            _objPrinter.WriteData(position);

            // The key bytes are written as characters here: bytes 51 and 48 give "30", while Print
            // writes decimal digits.
            byte[] cmd1 = Encoding.UTF8.GetBytes(string.Format("! U1 {0}{1}\r\n", (char)kc1, (char)kc2));
            _objPrinter.WriteData(cmd1);

            byte[] cmd2 = Encoding.UTF8.GetBytes(Environment.NewLine);
            _objPrinter.WriteData(cmd2);

            // The print command carries both key bytes followed by two bytes of 1.
            byte[] cmd = { 0x1d, 0x28, 0x4C, 0x06, 0x00, 0x30, 0x45, kc1, kc2, 1, 1 };
            _objPrinter.WriteData(cmd);

            _objPrinter.WriteData(cmd2);

            // The closing four-byte command is the same one Print ends with; no reply is read.
            byte[] cmd3 = { 0x1d, 0x56, 0x42, 0x01 };
            _objPrinter.WriteData(cmd3);
        }

        #region 图片存储打印功能
        /// <summary>
        /// Inclusive bounds, 48 and 57 from the constructor, for each byte of an image key;
        /// pclImageName keeps keys inside them.
        /// </summary>
        private byte _bytFirstFont;
        private byte _bytLastFont;


        /// <summary>
        /// 对C0C1赋新值
        /// </summary>
        /// <param name="C0"></param>
        /// <param name="C1"></param>
        private void pclImageName(ref byte C0, ref byte C1)
        {
            // A byte outside the range is replaced by the lower bound, so (60, 48) becomes (48,
            // 48) before the search.
            if (C0 > _bytLastFont || C0 < _bytFirstFont)
            {
                C0 = _bytFirstFont;
            }
            if (C1 > _bytLastFont || C1 < _bytFirstFont)
            {
                C1 = _bytFirstFont;
            }

            // The stored keys are read once, and candidate pairs are checked against that list.
            List<byte[]> lstKey = GetImageList();
            bool keyInUse = false;
            do
            {
                // The next pair advances the second byte; past the upper bound it goes back to the
                // lower bound and the first byte steps up, and the first byte wraps too: (51, 57)
                // in use leads to (52, 48).
                if (keyInUse)
                {
                    C1 = (byte)(C1 + 1);
                    if (C1 > _bytLastFont)
                    {
                        C0 = (byte)(C0 + 1);
                        C1 = _bytFirstFont;
                        if (C0 > _bytLastFont)
                            C0 = _bytFirstFont;
                    }
                    keyInUse = false;
                }
                // If (51, 48) and (51, 49) are both listed, the search ends on (51, 50).
                foreach (byte[] bytKey in lstKey)
                {
                    if (bytKey[0] == C0 && bytKey[1] == C1)
                    {
                        keyInUse = true;
                        break;
                    }
                }
            } while (keyInUse == true);
        }

        /// <summary>
        /// 获取打印机当前存有的图片列表
        /// </summary>
        /// <returns>图片键值列表</returns>
        public List<byte[]> GetImageList()
        {
            // Remembers whether the port was already open so the finally block can close it only
            // if this method opened it.
            bool isOpen = false;
            try
            {
                //打开打印机
                isOpen = _objPrinter.IsOpen;
                if (!isOpen)
                    _objPrinter.OpenPort();

                List<byte[]> lstKey = new List<byte[]>();
                int intCacheLen = 1500;
                byte[] cache = new byte[intCacheLen];
                byte[] cache1 = new byte[intCacheLen];
                // The nine-byte query is written once; its reply is collected below.
                byte[] bytKeys = { 0x1d, 0x28, 0x4c, 0x04, 0x00, 0x30, 0x40, 0x4b, 0x43 };
                _objPrinter.WriteData(bytKeys);
                int cacheTotLen = 0;
                int index = 0;
                try
                {
                    int readCount = 0;
                    bool zero = false;
                    bool blnFind = false;
                    do
                    {
                        // Up to three reads of up to 1500 bytes each; reading stops once a byte 64
                        // has been seen and a later byte is 0.
                        cache1 = _objPrinter.ReadData(intCacheLen);
                        for (int i = 0; i < cache1.Length; i++)
                        {
                            cache[cacheTotLen + i] = cache1[i];
                            if (cache1[i] == 64)
                            {
                                zero = true;
                            }
                            else if (cache1[i] == 0 && zero)
                            {
                                blnFind = true;
                                break;
                            }
                        }
                        cacheTotLen += cache1.Length;

                        if (blnFind)
                            break;
                        readCount += 1;
                    } while (readCount < 3);
                }
                catch { }

                // Parsing happens only when more than 5 bytes arrived and the last counted byte is
                // zero; otherwise the list comes back empty.
                if (cacheTotLen > 5 && cache[cacheTotLen - 1] == 0)
                {
                    index = 0;
                    while (index < cacheTotLen)
                    {
                        // Bytes 0x37 0x72 and the byte after them are skipped, and a single byte
                        // outside 48 to 57 is skipped; after that, byte pairs are read as keys
                        // until a zero, e.g. 51, 48, 51, 49, 0 gives (51, 48) and (51, 49).
                        if (cache[index] == 0x37 && cache[index + 1] == 0x72)
                        {
                            index += 3;
                        }
                        else if (cache[index] < 48 || cache[index] > 57)
                        {
                            index++;
                        }
                        if (index >= cacheTotLen)
                            return lstKey;

                        while (cache[index] != 0)
                        {
                            lstKey.Add(new byte[] { cache[index], cache[index + 1] });
                            index = index + 2;
                        }
                        // Steps past the zero that ended a run of keys before looking for the next
                        // run.
                        index++;
                    }
                    return lstKey;
                }
                else
                {
                    return lstKey;
                }
            }
            catch (Exception ex) { throw ex; }
            finally
            {
                //如果参数为关闭打印机关闭
                if (isOpen == false && _objPrinter.IsOpen)
                    _objPrinter.ClosePort();
            }
        }

        /// <summary>
        /// 图像存储区查询剩余空间大小
        /// </summary>
        /// <returns>返回剩余空间</returns>
        public int ImageQuerySpace()
        {
            // Sends the seven-byte query, then polls up to 10 times 100 ms apart, about one
            // second, for a reply longer than 3 bytes.
            byte[] bytCmd = { 0x1d, 0x28, 0x4c, 0x02, 0x00, 0x30, 0x03 };
            _objPrinter.WriteData(bytCmd);
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(100);
                byte[] bytResult = _objPrinter.ReadData();
                if (bytResult != null)
                {
                    int intLength = bytResult.Length;
                    if (intLength > 3)
                    {
                        String strResult = "";
                        // The first two bytes and the last byte are dropped and the rest read as
                        // decimal text: an 8-byte reply gives the 5 characters from offsets 2 to
                        // 6, e.g. "12345" giving 12345; non-numeric text makes Convert.ToInt32
                        // throw to the caller.
                        for (int j = 2; j < intLength - 1; j++)
                            strResult += ((char)bytResult[j]).ToString();
                        return Convert.ToInt32(strResult);
                    }
                }
            }
            // -1 means no usable reply within the ten polls.
            return -1;
        }

        /// <summary>
        /// 图像存储区查询总的空间大小
        /// </summary>
        /// <returns>返回总空间</returns>
        public int ImageQueryTotalSpace()
        {
            // Same exchange as ImageQuerySpace except for the last query byte; the reply is parsed
            // the same way.
            byte[] bytCmd = { 0x1d, 0x28, 0x4c, 0x02, 0x00, 0x30, 0x00 };
            _objPrinter.WriteData(bytCmd);
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(100);
                byte[] bytResult = _objPrinter.ReadData();
                if (bytResult != null)
                {
                    int intLength = bytResult.Length;
                    if (intLength > 3)
                    {
                        String strResult = "";
                        // Offsets 2 up to the second-to-last byte are read as decimal text;
                        // anything non-numeric throws from Convert.ToInt32.
                        for (int j = 2; j < intLength - 1; j++)
                            strResult += ((char)bytResult[j]).ToString();
                        return Convert.ToInt32(strResult);
                    }
                }
            }
            // -1 is returned when none of the ten polls gave a reply longer than 3 bytes.
            return -1;
        }
        #endregion
    }
}
