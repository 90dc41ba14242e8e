/*
 * Wraps one SerialPort: the constructor lists the port names, sets ASCII encoding and subscribes
 * to DataReceived; OpenPort configures and opens the port, SendData writes text or bytes, and each
 * received chunk is decoded with EncodingType, kept in Return and passed to
 * OnComReceiveDataHandler when one is set. Exceptions from port calls reach the caller.
 */
using System.IO.Ports;
using System.Text;
using System;

namespace RepairUSBTOCOM.Helper
{
  public class PortControlHelper
  {
    private SerialPort serialPort;
    public PortControlHelper.ComReceiveDataHandler OnComReceiveDataHandler;

    public string[] PortNameArr { get; set; }

    public bool PortState { get; set; }

    public Encoding EncodingType { get; set; }

    public string Return { get; set; }

    public PortControlHelper()
    {
      this.OnComReceiveDataHandler = null;
      this.PortState = false;
      this.EncodingType = Encoding.ASCII;
      // Taken once at construction, so ports attached later are not listed.
      this.PortNameArr = SerialPort.GetPortNames();
      this.serialPort = new SerialPort();
      this.serialPort.DataReceived += new SerialDataReceivedEventHandler(this.SerialPort_DataReceived);
    }

    public void OpenPort(
      string portName,
      int boudRate = 19200,
      int dataBit = 8,
      int stopBit = 1,
      int timeout = 5000)
    {
      try
      {
        this.serialPort.PortName = portName;
        this.serialPort.BaudRate = boudRate;
        this.serialPort.DataBits = dataBit;
        // The int is cast straight to the StopBits enum: 1 is One, 2 is Two, 3 is OnePointFive.
        this.serialPort.StopBits = (StopBits) stopBit;
        this.serialPort.ReadTimeout = timeout;
        this.serialPort.Open();
        // Set only after Open succeeds, so a failed open leaves PortState unchanged.
        this.PortState = true;
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public void ClosePort()
    {
      try
      {
        this.serialPort.Close();
        this.PortState = false;
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public void SendData(string sendData)
    {
      try
      {
        // Applied on every text write, so a changed EncodingType takes effect on the next call.
        this.serialPort.Encoding = this.EncodingType;
        this.serialPort.Write(sendData);
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public void SendData(byte[] buffer, int offset, int count)
    {
      try
      {
        this.serialPort.Write(buffer, offset, count);
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      // Runs on a SerialPort worker thread, not the UI thread, and reads only the bytes buffered
      // now, so one message may arrive split across several calls.
      byte[] buffer = new byte[this.serialPort.BytesToRead];
      this.serialPort.Read(buffer, 0, buffer.Length);
      this.Return = this.EncodingType.GetString(buffer, 0, buffer.Length);
      if (this.OnComReceiveDataHandler != null)
        this.OnComReceiveDataHandler(this.Return);
    }

    public delegate void ComReceiveDataHandler(string data);
  }
}
