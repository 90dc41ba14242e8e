/*
 * Appends one message per call to a dated text log under the application's base directory, with
 * names built from table strings; on an IOException it writes the exception message and a
 * timestamp to the same file instead.
 */
using Resources2;
using System;
using System.IO;

namespace Logging
{
  internal class LogWriter
  {
    public void WriteLog(string sMessage)
    {
      // The directory is created before any write, and creation is skipped when it already exists.
      string path = AppDomain.CurrentDomain.BaseDirectory + StringTable.GetString(2126);
      if (!Directory.Exists(path))
        Directory.CreateDirectory(path);
      // The current time formatted by a table string is part of the file name, so calls that
      // format to the same value append to one file.
      string str = AppDomain.CurrentDomain.BaseDirectory + StringTable.GetString(2136) + DateTime.Now.ToString(StringTable.GetString(2148)) + StringTable.GetString(2172);
      try
      {
        // AppendText creates the file when absent and otherwise appends to its end.
        using (StreamWriter streamWriter = File.AppendText(str))
        {
          streamWriter.WriteLine(sMessage);
          streamWriter.Flush();
          streamWriter.Close();
          streamWriter.Dispose();
        }
      }
      catch (IOException ex)
      {
        using (StreamWriter streamWriter = File.AppendText(str))
        {
          streamWriter.WriteLine(StringTable.GetString(2184) + ex.Message);
          streamWriter.WriteLine(StringTable.GetString(2194) + DateTime.Now.ToString(StringTable.GetString(2204)));
          streamWriter.WriteLine(StringTable.GetString(2244));
          streamWriter.WriteLine();
          streamWriter.Flush();
          streamWriter.Close();
          streamWriter.Dispose();
        }
      }
    }

    public LogWriter() { }
  }
}
