/*
 * Runs the Main form against a registry made of files and checks which buttons it enables, which
 * port names it keeps and which entries GetOpenedCOM lists; a second test checks that button4
 * starts a program found in the working folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceModels;
using RepairUSBTOCOM;
using Xunit;

// Forms are made on several threads here; Mono's Windows Forms is safer when tests run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class MainTests
    {
        static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "main" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes one USB entry as a key folder holding values.xml, the layout Mono's file-backed
        /// registry reads below LocalMachine\SYSTEM\CurrentControlSet\Enum\USB; a null mfg leaves
        /// the Mfg value out.
        /// </summary>
        static void AddEntry(string registry, string key, string friendlyName, string portName, string mfg)
        {
            string folder = Path.Combine(registry, "LocalMachine", "system", "currentcontrolset", "enum", "usb", key, "0001");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "values.xml"),
                "<values><value name=\"FriendlyName\" type=\"string\">" + friendlyName + "</value>"
                + "<value name=\"PortName\" type=\"string\">" + portName + "</value>"
                + (mfg == null ? "" : "<value name=\"Mfg\" type=\"string\">" + mfg + "</value>") + "</values>");
        }

        /// <summary>
        /// Reads a non-public instance field of that name if there is one, else invokes the
        /// non-public method of that name; Invoke writes out parameters back into args.
        /// </summary>
        internal static object Private(object target, string name, params object[] args)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            FieldInfo field = target.GetType().GetField(name, flags);
            return field != null ? field.GetValue(target) : target.GetType().GetMethod(name, flags).Invoke(target, args);
        }

        [Fact]
        public void ButtonsFollowTheRegistryAndMakersAreSkipped()
        {
            string registry = NewFolder();
            // The entity &quot; reads back as a double quote, so PortName is a quoted program name
            // followed by a word.
            AddEntry(registry, "printer", "Weltedex Printer", "&quot;PrinterTool.exe&quot; USB001", "Weltedex");
            AddEntry(registry, "other", "Dalnerix Printer", "&quot;Other.exe&quot; USB002", "DALNERIX");
            AddEntry(registry, "serial", "USB Serial Port", "USB1", null);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);

            Main main = null;
            // Main gets its own thread and message loop so this thread can keep polling its
            // buttons.
            Thread ui = new Thread(() => { main = new Main(); Application.Run(main); });
            ui.IsBackground = true;
            ui.Start();
            Func<string, bool> enabled = name => ((Button)Private(main, name)).Enabled;
            DateTime end = DateTime.Now.AddSeconds(2.5);
            // Waits up to 2.5 seconds for the form to exist and for both button8 and button4 to
            // turn disabled; the null check runs first, so enabled never sees an unset main.
            while (DateTime.Now < end && (main == null || enabled("button8") || enabled("button4")))
                Thread.Sleep(100);

            Assert.True(enabled("button1"));
            Assert.True(enabled("button2"));
            Assert.False(enabled("button8"));
            Assert.False(enabled("button4"));
            // Only the text between the double quotes is kept.
            Assert.Equal("PrinterTool.exe", Private(main, "printerPortName"));
            // A value that is short, has no "COM" and no double quote is taken as it is.
            Assert.Equal("USB1", Private(main, "serialPortName"));

            object[] args = { null };
            List<DeviceEntry> entries = (List<DeviceEntry>)Private(main, "GetOpenedCOM", args);
            Assert.Null(args[0]);
            // The entry with the second maker is left out; the names are sorted so the check does
            // not depend on the order they are returned in.
            Assert.Equal(new[] { "USB Serial Port", "Weltedex Printer" }, entries.ConvertAll(e => e.GetFriendlyName()).OrderBy(n => n));
        }

        [Fact]
        public void Button4StartsTheDriverToolOfTheWorkingFolder()
        {
            string folder = NewFolder();
            string tool = Path.Combine(folder, "Weltedex Printer.exe");
            // A shell script with the tool's name; when run, it writes a file named ran beside
            // itself, the mark the test waits for.
            File.WriteAllText(tool, "#!/bin/sh\necho started > \"$(dirname \"$0\")/ran\"\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + tool + "\"").WaitForExit();
            string before = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                Private(new Main(), "button4_Click", null, EventArgs.Empty);
            }
            finally
            {
                // The working directory is shared by the whole process, so it is restored even if
                // the click throws.
                Environment.CurrentDirectory = before;
            }
            string ran = Path.Combine(folder, "ran");
            // Polls up to 5 seconds, 50 × 100 ms, for that mark.
            for (int i = 0; i < 50 && !File.Exists(ran); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(ran));
        }
    }
}
