/*
 * A Windows Forms window that scans the registry's USB device entries once a second and enables
 * its buttons according to which port entries it finds. The buttons launch the stored port targets
 * or helper programs from the working directory, send fixed byte sequences to a printer over USB
 * or a chosen serial port, or flash a firmware image over DFU. UpdateView runs on a task started
 * at load and applies its button changes on the UI thread through Invoke. A flash button stores
 * the image path in DownLoadFile, starts a 30-second countdown and calls init, which starts a
 * DownLoad thread. If no DFU device is visible yet, DownLoad writes bytes through the printer
 * handle and hands off to WaitForDfuDevice, which waits for OnUSBDeviceArrial to set
 * dfuDeviceArrived; upgrade progress returns to the progress bar through DFUDownOnProgress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using DeviceModels;
using System.ComponentModel;
using System.Drawing;
using USBMan;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading;
using System.Threading.Tasks;
using RepairUSBTOCOM.Helper;
using RepairUSBTOCOM.Helper.Forms;
using PrinterUtility;
using TTOSDK.Forms;

namespace RepairUSBTOCOM
{
    public class Main : Form
    {
        
        /// <summary>
        /// Target handed to Process.Start by button1. It is filled from the port-name value of the
        /// entry whose friendly name is "Weltedex Printer".
        /// </summary>
        string printerPortName;
        /// <summary>
        /// Target handed to Process.Start by button2. UpdateView fills it from the port-name value
        /// of an entry whose friendly name is "USB Serial Port".
        /// </summary>
        string serialPortName;

        /// <summary>
        /// Path of the firmware image, set by button5 or button6 before init runs. StartDownload
        /// reads it and passes it trimmed to the DownLoad thread, and OnUSBDeviceArrial reads it
        /// again when a DFU device appears.
        /// </summary>
        string DownLoadFile;
        /// <summary>
        /// Image handed to DFUUpgrader. DownLoad loads it when a DFU device is already present;
        /// otherwise OnUSBDeviceArrial loads it before WaitForDfuDevice reads it.
        /// </summary>
        private DFUFile dFUFile;
        /// <summary>
        /// Device passed to DFUUpgrader, taken either from the arrival event or from a new
        /// USBDevice built on usbFilter when that filter has a device path.
        /// </summary>
        private USBDevice uSBDevice;
        private USBMana mUSBManager;
        /// <summary>
        /// DFU lookup rebuilt on each DownLoad call; a null DevicePath is what sends DownLoad down
        /// the waiting route.
        /// </summary>
        private USBDeviceInfo usbFilter;
        /// <summary>
        /// Created lazily by DownLoad or button9, whichever runs first, and then shared by both.
        /// </summary>
        private PrinterHandle printerHandle;

        /// <summary>
        /// Set by OnUSBDeviceArrial when the device shows up in DFU mode. WaitForDfuDevice polls it
        /// to know when it can start the upgrade.
        /// </summary>
        private bool dfuDeviceArrived;

        private IContainer components;
        private Button button1;
        private Button button2;
        private Button button4;
        private Button button8;
        private Button button6;
        private Button button5;
        private ProgressBar progressBar1;
        private Button button9;
        private Button button10;
        private Label label1;
        private Label label2;
       

        /// <summary>
        /// Fields get their starting values before InitializeComponent creates the controls, so the
        /// null checks in init, DownLoad and button9 see null until their first run.
        /// </summary>
        public Main()
        {
            printerPortName = string.Empty;
            serialPortName = string.Empty;

            DownLoadFile = string.Empty;
            dFUFile = null;
            uSBDevice = null;
            mUSBManager = null;
            usbFilter = null;
            printerHandle = null;

            dfuDeviceArrived = false;
            components = null;

            InitializeComponent();
        }

        /// <summary>
        /// Starts the polling loop on a task so the registry scan and its one-second sleep stay off
        /// the UI thread. Load is raised after the window handle exists, so the loop's Invoke calls
        /// have a handle to marshal to.
        /// </summary>
        private void Main_Load(Object sender, EventArgs e)// Form did appear
        {
            Task task = new Task(UpdateView);
            task.Start();
        }

        /// <summary>
        /// Ends the whole process, which also stops the endless UpdateView loop and any worker
        /// threads still running.
        /// </summary>
        private void Main_FormClosing(Object sender, FormClosingEventArgs e)// Form did Closing
        {
            Environment.Exit(0);
        }


        /// <summary>
        /// Walks every instance under the USB enumeration key and returns a DeviceEntry for each
        /// one that has both FriendlyName and PortName values and whose Mfg value is not one of the
        /// two names tested below. An exception stops the scan and is stored in o, but the entries
        /// gathered before it are still returned. When nothing fails, o keeps whatever the caller
        /// passed in.
        /// </summary>
        private List<DeviceEntry> GetOpenedCOM(ref Exception o)
        {
            List<DeviceEntry> result = new List<DeviceEntry>();

            String mfg = null;

            object portNameObj = null;
            object friendlyObj = null;
            object mfgObj = null;

            RegistryKey instanceKey = null;

            // OpenSubKey without a writable flag opens the key read-only.
            RegistryKey usbKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USB");
            try
            {
                
                // The values live on the instance subkeys of each device key, so the loop walks
                // them as "device\instance" paths.
                foreach (string instancePath in usbKey.GetSubKeyNames().SelectMany(device =>
                {
                    // ToArray reads the instance names while the device key is still open, because
                    // the using block disposes that key as soon as this lambda returns.
                    using (RegistryKey deviceKey = usbKey.OpenSubKey(device))
                        return deviceKey.GetSubKeyNames().Select(instance => device + "\\" + instance).ToArray();
                }))
                {

                    instanceKey = usbKey.OpenSubKey(instancePath);

                    // GetValue returns null for a value the key does not have, so a missing name
                    // is caught by the null checks below rather than throwing.
                    friendlyObj = instanceKey.GetValue("FriendlyName");
                    portNameObj = instanceKey.GetValue("PortName");
                    mfgObj = instanceKey.GetValue("Mfg");
                    bool isMakerEntry = false;
                    if (mfgObj != null)
                    {
                        mfg = mfgObj.ToString();
                        // A match here sets isMakerEntry, so the entry is dropped even if it has a
                        // port name.
                        if (mfg == "WELTEDEXLABEL" || mfg == "DALNERIX")
                            isMakerEntry = true;
                    }

                    if (isMakerEntry == false)
                    {
                        // An instance needs both values; one that has only one of them is skipped
                        // without any message.
                        if (portNameObj != null && friendlyObj != null)
                        {
                            DeviceEntry entry = new DeviceEntry();
                            entry.SetFriendlyName(friendlyObj.ToString());
                            entry.SetPortName(portNameObj.ToString());
                            result.Add(entry);
                        }
                    }
                    instanceKey.Close();

                }
            }
            catch (Exception ex)
            {
                o = ex;
            }
            finally
            {
                // The root key is closed on every path. Each subkey opened inside the loop is
                // closed at the end of its pass.
                usbKey.Close();
            }

            return result;
        }

        /// <summary>
        /// Runs forever on the task from Main_Load. Each pass scans the registry off the UI thread,
        /// then rebuilds the button states and port targets on the UI thread, then sleeps one
        /// second. The exception returned by the scan is not looked at.
        /// </summary>
        private void UpdateView()
        {
            while (true)
            {
                
                Exception exception = null;
                List<DeviceEntry> entries = this.GetOpenedCOM(ref exception);

                Action updateButtons = delegate
                {
                    
                    // Both launch buttons start each pass disabled, so a device that leaves the
                    // scan disables its button on the next refresh. printerPortName and
                    // serialPortName keep their last values.
                    this.button1.Enabled = false;
                    this.button2.Enabled = false;
                    
                    foreach (DeviceEntry entry in entries)
                    {
                        // If several entries match, the last one in scan order decides
                        // printerPortName.
                        if (entry.GetFriendlyName() == "Weltedex Printer")
                        {
                            this.button1.Enabled = true;
                            // The suffix text is stripped first. If the last six characters still
                            // hold no "COM" and the value has a double quote, the value inside the
                            // first pair of double quotes is used instead. For example, a value of
                            // the form ...\"x\"... gives x.
                            this.printerPortName = entry.GetPortName().Replace("Weltedex Printer -", "");

                            // Math.Max keeps Substring in range for short values. For a value of
                            // length 4 the start index is 0, so the whole string is checked.
                            if (!this.printerPortName.Substring(Math.Max(0, this.printerPortName.Length - 6)).Contains("COM") && this.printerPortName.Contains("\""))
                            {
                                // The split uses the unstripped port-name value. Index 1 exists
                                // because the stripped value was just found to hold a quote, so
                                // the original holds one too.
                                string[] istr = entry.GetPortName().Split('\"');
                                this.printerPortName = istr[1];
                            }
                        }
                        if (entry.GetFriendlyName() == "USB Serial Port")
                        {
                            this.button2.Enabled = true;
                            // Same rule as the printer branch, with its own suffix text removed
                            // first.
                            this.serialPortName = entry.GetPortName().Replace(" (USB Serial Port)", "");

                            if (!this.serialPortName.Substring(Math.Max(0, this.serialPortName.Length - 6)).Contains("COM") && this.serialPortName.Contains("\""))
                            {
                                string[] istr = entry.GetPortName().Split('\"');
                                this.serialPortName = istr[1];
                            }
                        }
                    }

                    // Each helper-program button is the inverse of a launch button. When no
                    // matching entry was found, button8 and button4 offer the programs their click
                    // handlers start.
                    this.button8.Enabled = !this.button2.Enabled;
                    this.button4.Enabled = !this.button1.Enabled;
                };

                // Invoke waits until the delegate has run on the UI thread, so a new scan never
                // starts while an update is still pending.
                this.Invoke(updateButtons);
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Runs dfu-util.exe with the given argument string, with no window and no shell, and
        /// blocks until it exits. The return value is true whatever the tool does.
        /// </summary>
        private bool ProcessCommand(string str)
        {

            Process process = new Process();
            process.StartInfo.FileName = "dfu-util.exe";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = false;
            process.StartInfo.Arguments = str;

            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            process.WaitForExit();
            process.Close();
            return true;
        }

        /// <summary>
        /// button1 is enabled only in the UpdateView pass that sets printerPortName, so a click
        /// uses the value from the latest scan that found the printer entry.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Process.Start(printerPortName);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Process.Start(serialPortName);
        }


        /// <summary>
        /// Environment.CurrentDirectory is the working directory, which is not necessarily the
        /// folder of the executable.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            Process.Start(Environment.CurrentDirectory+ "\\Weltedex Printer.exe");
        }

        /// <summary>
        /// Uses the same working-directory rule as button4.
        /// </summary>
        private void button8_Click(object sender, EventArgs e)
        {
            Process.Start(Environment.CurrentDirectory + "\\PortConfig.exe");
        }
        /// <summary>
        /// Picks this model's image file, disables the button for a 30-second countdown on its own
        /// thread, then calls init to start the download. The countdown only drives the button text
        /// and does not track or cancel the flash.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {

            DownLoadFile = Environment.CurrentDirectory + "\\GP2130TIII.bin";

            this.button5.Enabled = false;
            ParameterizedThreadStart parameterizedThreadStart = new ParameterizedThreadStart(button5_CountDown);
            Thread thread = new Thread(parameterizedThreadStart);
            thread.Start(30);

            
            init();
        }
        /// <summary>
        /// Counts down once a second and shows the remaining seconds on the button. For 30 the text
        /// goes 29, 28 and so on down to 0, then the button is re-enabled with empty text. Any
        /// exception ends the thread silently.
        /// </summary>
        private void button5_CountDown(object seconds)// Start Timer
        {
            try
            {

                int i = Convert.ToInt32(seconds);
                while (i > 0)
                {
                    i--;

                    // The lambda reads the captured i rather than its argument s. Invoke waits for
                    // the lambda to run, so i has not changed by then.
                    this.button5.Invoke(new Action<string>(s =>
                    {
                        this.button5.Text = i.ToString();
                    }),i.ToString());

                    Thread.Sleep(1000);
                }

                Action resetButton = delegate
                {
                    button5.Enabled = true;
                    button5.Text = "";
                };

                this.Invoke(resetButton);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same countdown as button5_CountDown, applied to button6.
        /// </summary>
        private void button6_CountDown(object seconds)// Start Timer
        {
            try
            {

                int i = Convert.ToInt32(seconds);
                while (i > 0)
                {
                    i--;

                    this.button6.Invoke(new Action<string>(s =>
                    {
                        this.button6.Text = i.ToString();
                    }), i.ToString());

                    Thread.Sleep(1000);
                }

                Action resetButton = delegate
                {
                    button6.Enabled = true;
                    button6.Text = "";
                };

                this.Invoke(resetButton);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same flow as button5_Click with a different image file. Both handlers write the shared
        /// DownLoadFile, so the last click decides which image a later DFU arrival loads.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {

            DownLoadFile = Environment.CurrentDirectory + "\\GP-C88251.bin";

            this.button6.Enabled = false;
            ParameterizedThreadStart parameterizedThreadStart = new ParameterizedThreadStart(button6_CountDown);
            Thread thread = new Thread(parameterizedThreadStart);
            thread.Start(30);


            init();
        }


        /// <summary>
        /// The first call creates the USBMana and adds the handler; later clicks of a flash button
        /// reuse it, so one manager raises the arrival events.
        /// </summary>
        private void init()
        {
            if (mUSBManager == null)
            {
                mUSBManager = new USBMana();
                mUSBManager.OnUSBDeviceArrial += new USBMana.USBDeviceArrialHandler(this.OnUSBDeviceArrial);
                mUSBManager.Start(false);
                USBDeviceNotification usbPrinter = new USBDeviceNotification(USBDeviceGuid.USBPRINTER);
                USBDeviceNotification uSBDFU = new USBDeviceNotification(USBDeviceGuid.USBDFU);
                mUSBManager.RegisterNotification(uSBDFU);
                mUSBManager.RegisterNotification(usbPrinter);
            }
            // StartDownload runs on every click, whether or not the manager was just created. Its
            // null sender and args are not read.
            StartDownload(null, null);
        }


        /// <summary>
        /// Acts only on DFU-class arrivals while the form has a window handle. It loads the current
        /// DownLoadFile image and keeps the device, and sets dfuDeviceArrived only after both are
        /// stored. If the load throws, its message is shown and the flag stays unset, so
        /// WaitForDfuDevice times out.
        /// </summary>
        private void OnUSBDeviceArrial(USBDevice device)
        {
            try
            {
                if (USBDeviceGuid.USBDFU == device.DeviceInfo.DeviceGuid)
                {
                   
                    if (this.IsHandleCreated == true)
                    {
                        dFUFile = DFUFile.GetInstance();
                        dFUFile.LoadFromFile(DownLoadFile.Trim());
                        uSBDevice = device;

                        dfuDeviceArrived = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Passes the trimmed path to DownLoad on a background thread, so the click returns at once
        /// and the thread does not keep the process alive.
        /// </summary>
        private void StartDownload(object sender, System.EventArgs e)
        {

            string filePath = DownLoadFile.Trim();
            Thread thread = new Thread(DownLoad);
            thread.IsBackground = true;
            thread.Start(filePath);

        }
        /// <summary>
        /// Takes one of two routes. If usbFilter finds a DFU device, the image is loaded and
        /// flashed right here. Otherwise a byte sequence goes out through printerHandle, the
        /// arrival flag is cleared and WaitForDfuDevice takes over. Errors on either route are
        /// shown in a message box from this worker thread.
        /// </summary>
        private void DownLoad(object o)
        {

            try
            {

                if (printerHandle == null)
                {
                    printerHandle = new PrinterHandle();
                    printerHandle.SetPrinter(new DalnerixCommunication.Ports.UsbObject());

                }

                // A path that is not ASCII gets this message, and the code goes on anyway.
                if (o.ToString().Any(c => c > 127))
                {
                    MessageDialog("Path must be ASCII coding");

                }

                string filePath = o.ToString();
                usbFilter = new USBDeviceInfo(USBDeviceGuid.USBDFU);
                // DevicePath is read after GetInfo, and a null path selects the printer route
                // below.
                usbFilter.GetInfo();
                if (usbFilter.DevicePath == null)
                {
                    byte[] send = { 0x1D, 0x75, 0x55, 0xAA };
                    printerHandle.WriteData(send);
                   
                    // The flag is cleared before the waiter starts, so an arrival from an earlier
                    // attempt cannot end the new wait at once.
                    dfuDeviceArrived = false;
                    Thread thread = new Thread(WaitForDfuDevice);
                    thread.IsBackground = true;
                    thread.Start();
                    // Returns early. The upgrade continues in WaitForDfuDevice once dfuDeviceArrived
                    // turns true.
                    return;
                }
                dFUFile = DFUFile.GetInstance();
                dFUFile.LoadFromFile(filePath);

                if (usbFilter.DevicePath != null)
                {
                    uSBDevice = new USBDevice(usbFilter);
                }
                DFUUpgrader dfu = new DFUUpgrader(uSBDevice, dFUFile);
                // Handlers are attached before Upgrade is called, so its progress and errors reach
                // DFUDownOnProgress and DFUDownOnError.
                dfu.OnProgress += new DFUUpgrader.ProgressHandler(DFUDownOnProgress);
                dfu.OnError += new DFUUpgrader.ErrorHandler(DFUDownOnError);
                dfu.Upgrade();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Polls dfuDeviceArrived every 200 ms for up to 30 seconds of clock time. On timeout it
        /// shows a message and returns without flashing. Once the flag is seen, it builds the
        /// upgrader from the dFUFile and uSBDevice stored by OnUSBDeviceArrial, or from a new
        /// device built on usbFilter if that filter has a path.
        /// </summary>
        private void WaitForDfuDevice()
        {
            try
            {
                
                DateTime startTime = DateTime.Now;
                while (true)
                {
                    System.Threading.Thread.Sleep(200);
                    if (dfuDeviceArrived == true)
                        break;

                    TimeSpan ts = DateTime.Now.Subtract(startTime);
                    // With 200 ms sleeps the limit comes after about 150 polls. The flag is
                    // checked before the elapsed time, so an arrival in the last interval still
                    // counts.
                    if (ts.TotalSeconds > 30)
                    {
                        MessageBox.Show("Please insert the machine again");
                        return;
                    }
                }

                

                if (usbFilter.DevicePath != null)
                {
                    uSBDevice = new USBDevice(usbFilter);
                }
                DFUUpgrader dfu = new DFUUpgrader(uSBDevice, dFUFile);
                dfu.OnProgress += new DFUUpgrader.ProgressHandler(DFUDownOnProgress);
                dfu.OnError += new DFUUpgrader.ErrorHandler(DFUDownOnError);
                dfu.Upgrade();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// DFUUpgrader calls this with an operation code and a percent. Invoke moves the update to
        /// the UI thread and blocks the caller until the bar has changed.
        /// </summary>
        void DFUDownOnProgress(int status, int percent)
        {
            this.Invoke(new MethodInvoker(delegate
            {
                try
                {
                    if (DFUUpgrader.OPERATION_ERASE == status)
                    {
                        // A finished erase resets the bar so the upgrade phase starts from empty.
                        // An erase at 40 shows 40, and an erase at 100 shows 0.
                        if (percent == 100)
                            progressBar1.Value = 0;
                        else
                            progressBar1.Value = percent;
                    }
                    if ((DFUUpgrader.OPERATION_UPGRADE == status) || (DFUUpgrader.OPERATION_RETURN == status))
                    {

                        progressBar1.Value = percent;
                    }

                    // A return status also passes the block above, so its percent is set twice.
                    // The bar is hidden only after the user closes the message box, because
                    // MessageBox.Show blocks until then.
                    if(DFUUpgrader.OPERATION_RETURN == status)
                    {
                        progressBar1.Value = percent;
                        MessageBox.Show("Please wait, don't disconnect power until program detects DEVICE_RESET !!!");
                        progressBar1.Visible = false;
                    }
                }
                catch (Exception e1)
                {
                    // A percent outside the bar's Minimum to Maximum range makes the Value setter
                    // throw, and the message is shown here.
                    MessageBox.Show(e1.Message);
                }

            }));



        }

        void DFUDownOnError(string message)
        {
            // The upgrader's message appears on a new line after the fixed prompt.
            MessageBox.Show(string.Format("Please insert the machine again{0}", Environment.NewLine + message));

        }

        /// <summary>
        /// Shows the dialog from a background thread, so the caller, such as DownLoad, is not held
        /// until the dialog closes.
        /// </summary>
        private void MessageDialog(object info)
        {
            Thread thread = new Thread(ExecMessageDialog);
            thread.IsBackground = true;
            thread.Start(info);
        }

        void ExecMessageDialog(object info)
        {
            MessageDialog dialog = new MessageDialog(info.ToString());
            // ShowDialog blocks this dialog thread until the dialog closes, and the dialog is then
            // disposed.
            dialog.ShowDialog();
            dialog.Dispose();
        }

        /// <summary>
        /// Lets the user pick a serial port and its settings, opens the port and sends a first
        /// sequence. Only if port.Return is the string "1" does it send two more sequences and
        /// report completion. A failed check and any exception both give the not-identified
        /// message, and the finally block closes the port on every path.
        /// </summary>
        private void button10_Click(object sender, EventArgs e)
        {

            PortControlHelper port = new PortControlHelper();
           


            using (PortSelectionDialog f = new PortSelectionDialog(port.PortNameArr))
            {

                try
                {

                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        port.OpenPort(f._portName, f._boudRate, 8, f._stopBit, 5000);

                        // One ten-byte buffer is reused for all three sends. The count given to
                        // SendData sets how many bytes go out: 8 for the first send and 9 for the
                        // others.
                        byte[] senbuffer1 = new byte[10];
                        senbuffer1[0] = 0x1D;
                        senbuffer1[1] = 0x28;
                        senbuffer1[2] = 0x45;
                        senbuffer1[3] = 0x03;
                        senbuffer1[4] = 0x00;
                        senbuffer1[5] = 0x01;
                        senbuffer1[6] = 0x49;
                        senbuffer1[7] = 0x4E;

                        port.SendData(senbuffer1, 0, 8);


                        System.Threading.Thread.Sleep(10);
                        // The check reads port.Return after a fixed 10 ms sleep. Any other value
                        // ends the click here, and the port is still closed by the finally block.
                        if(port.Return != "1")
                        {
                            MessageBox.Show("Printer was not identified. Please check USB Cable connection is a connected state.");
                            return;
                        }

                        senbuffer1[0] = 0x1D;
                        senbuffer1[1] = 0x28;
                        senbuffer1[2] = 0x45;
                        senbuffer1[3] = 0x03;
                        senbuffer1[4] = 0x00;
                        senbuffer1[5] = 0x0F;
                        senbuffer1[6] = 0x02;
                        senbuffer1[7] = 0x31;
                        senbuffer1[8] = 0x00;

                        port.SendData(senbuffer1, 0, 9);

                        senbuffer1[0] = 0x1D;
                        senbuffer1[1] = 0x28;
                        senbuffer1[2] = 0x45;
                        senbuffer1[3] = 0x04;
                        senbuffer1[4] = 0x00;
                        senbuffer1[5] = 0x02;
                        senbuffer1[6] = 0x4F;
                        senbuffer1[7] = 0x55;
                        senbuffer1[8] = 0x54;

                        port.SendData(senbuffer1, 0, 9);


                        System.Windows.Forms.MessageBox.Show("PORT is Closed.\r\nTransaction completed.");
                    }

                }
                catch (Exception)
                {
                    MessageBox.Show("Printer was not identified. Please check USB Cable connection is a connected state.");

                }
                finally
                {
                    port.ClosePort();
                }

            }
        }

        /// <summary>
        /// Same three-send exchange as button10, but over USB through printerHandle, which is
        /// created here if DownLoad has not made it yet. The second sequence differs from
        /// button10's only in byte 7.
        /// </summary>
        private void button9_Click(object sender, EventArgs e)
        {
            try
            {


                if (printerHandle == null)
                {
                    printerHandle = new PrinterHandle();
                    printerHandle.SetPrinter(new DalnerixCommunication.Ports.UsbObject());

                }



                byte[] senbuffer1 = new byte[10];
                senbuffer1[0] = 0x1D;
                senbuffer1[1] = 0x28;
                senbuffer1[2] = 0x45;
                senbuffer1[3] = 0x03;
                senbuffer1[4] = 0x00;
                senbuffer1[5] = 0x01;
                senbuffer1[6] = 0x49;
                senbuffer1[7] = 0x4E;

                // Take(8).ToArray copies the first 8 bytes of the shared buffer. The later sends
                // copy 9.
                printerHandle.WriteData(senbuffer1.Take(8).ToArray());

                System.Threading.Thread.Sleep(20);
                // ReadData is called once, after 20 ms. An empty reply makes r[0] throw, which
                // lands in the catch with the same message.
                byte[] r = printerHandle.ReadData();
                if (r[0] != 0x31)
                {
                    MessageBox.Show("Printer was not identified. Please check USB Cable connection is a connected state.");
                    return;
                }

                senbuffer1[0] = 0x1D;
                senbuffer1[1] = 0x28;
                senbuffer1[2] = 0x45;
                senbuffer1[3] = 0x03;
                senbuffer1[4] = 0x00;
                senbuffer1[5] = 0x0F;
                senbuffer1[6] = 0x02;
                senbuffer1[7] = 0x30;
                senbuffer1[8] = 0x00;

                printerHandle.WriteData(senbuffer1.Take(9).ToArray());

                senbuffer1[0] = 0x1D;
                senbuffer1[1] = 0x28;
                senbuffer1[2] = 0x45;
                senbuffer1[3] = 0x04;
                senbuffer1[4] = 0x00;
                senbuffer1[5] = 0x02;
                senbuffer1[6] = 0x4F;
                senbuffer1[7] = 0x55;
                senbuffer1[8] = 0x54;

                printerHandle.WriteData(senbuffer1.Take(9).ToArray());


              
                    System.Windows.Forms.MessageBox.Show("PORT is Closed.\r\nTransaction completed.");
                

            }
            catch (Exception)
            {
                MessageBox.Show("Printer was not identified. Please check USB Cable connection is a connected state.");

            }

        }

        /// <summary>
        /// Disposes components only when called through Dispose rather than from a finalizer, then
        /// lets Form release its controls and handle.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and positions every control in a fixed 264 by 281 client area with empty texts,
        /// and wires each button's Click handler and the form's Load and FormClosing events.
        /// SuspendLayout and ResumeLayout(false) keep layout from running while the controls are
        /// added.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.button8 = new System.Windows.Forms.Button();
            this.button6 = new System.Windows.Forms.Button();
            this.button5 = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.button9 = new System.Windows.Forms.Button();
            this.button10 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();

            this.button1.Location = new System.Drawing.Point(136, 38);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(120, 40);
            this.button1.TabIndex = 2;
            this.button1.Text = "";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);

            this.button2.Location = new System.Drawing.Point(6, 38);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(120, 40);
            this.button2.TabIndex = 3;
            this.button2.Text = "";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);

            this.button4.Location = new System.Drawing.Point(136, 88);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(120, 40);
            this.button4.TabIndex = 8;
            this.button4.Text = "";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);

            this.button8.Location = new System.Drawing.Point(6, 88);
            this.button8.Name = "button8";
            this.button8.Size = new System.Drawing.Size(120, 40);
            this.button8.TabIndex = 9;
            this.button8.Text = "";
            this.button8.UseVisualStyleBackColor = true;
            this.button8.Click += new System.EventHandler(this.button8_Click);

            this.button6.Location = new System.Drawing.Point(136, 180);
            this.button6.Name = "button6";
            this.button6.Size = new System.Drawing.Size(120, 40);
            this.button6.TabIndex = 11;
            this.button6.Text = "";
            this.button6.UseVisualStyleBackColor = true;
            this.button6.Click += new System.EventHandler(this.button6_Click);

            this.button5.Location = new System.Drawing.Point(6, 180);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(120, 40);
            this.button5.TabIndex = 12;
            this.button5.Text = "";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new System.EventHandler(this.button5_Click);

            this.progressBar1.Location = new System.Drawing.Point(6, 268);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(250, 10);
            this.progressBar1.TabIndex = 13;

            this.button9.Location = new System.Drawing.Point(6, 226);
            this.button9.Name = "button9";
            this.button9.Size = new System.Drawing.Size(250, 38);
            this.button9.TabIndex = 25;
            this.button9.Text = "";
            this.button9.UseVisualStyleBackColor = true;
            this.button9.Click += new System.EventHandler(this.button9_Click);

            this.button10.Location = new System.Drawing.Point(6, 134);
            this.button10.Name = "button10";
            this.button10.Size = new System.Drawing.Size(250, 40);
            this.button10.TabIndex = 22;
            this.button10.Text = "";
            this.button10.UseVisualStyleBackColor = true;
            this.button10.Click += new System.EventHandler(this.button10_Click);

            this.label1.Location = new System.Drawing.Point(6, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(120, 25);
            this.label1.TabIndex = 28;
            this.label1.Text = "";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            this.label2.Location = new System.Drawing.Point(136, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(120, 25);
            this.label2.TabIndex = 29;
            this.label2.Text = "";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(264, 281);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button9);
            this.Controls.Add(this.button10);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.button5);
            this.Controls.Add(this.button6);
            this.Controls.Add(this.button8);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Font = new System.Drawing.Font("", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "Main";
            this.Text = "";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
            this.Load += new System.EventHandler(this.Main_Load);
            this.ResumeLayout(false);
        }
    }
}
