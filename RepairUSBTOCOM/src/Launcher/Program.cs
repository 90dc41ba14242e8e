/*
 * Enables visual styles, then runs the message loop around a new RepairUSBTOCOM.Main until it
 * closes.
 */
using System.Windows.Forms;

namespace Launcher
{
  static class Program
  {
    internal static void Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new RepairUSBTOCOM.Main());
    }
  }
}
