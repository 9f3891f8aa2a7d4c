using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using MixFirmware;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MixFirmware.Tests
{
    /// <summary>
    /// Archives, instrument files and a log for the tests, and the host's part of a dialog.
    /// </summary>
    static class Fixtures
    {
        public const string Index = "<Firmware version=\"1\"><Fpga><Rev>09.0000.1024</Rev><File>system.exo</File></Fpga>"
            + "<Sys><Rev>00000000.1024</Rev><File>idax.txt</File></Sys><AMX><File>amx.hex</File></AMX>"
            + "<CRB><File>crb.hex</File></CRB><Update>{0}</Update></Firmware>";
        public const string MergeEntry = "<CalData><Serial min=\"100\" max=\"200\"/><Merge>0.xml</Merge></CalData>";
        public const string Calibration = "<Calibration><N n=\"System\"><V n=\"SerialNr\">150</V><V n=\"Gain\">1.0</V></N></Calibration>";

        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "MixFirmware.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The stand-in instrument on a port: its calibration file port + ".xml".
        /// </summary>
        public static string Port(string dir, string calibration = Calibration)
        {
            string port = Path.Combine(dir, "COM3");
            File.WriteAllText(port + ".xml", calibration);
            return port;
        }

        /// <summary>
        /// An archive with all four images, the given calibration entries and their files
        /// (name, content pairs).
        /// </summary>
        public static string Archive(string dir, string update = MergeEntry, params string[] files)
        {
            string path = Path.Combine(dir, "delta.bin");
            Zip(path, new[] { "index.xml", String.Format(Index, update), "system.exo", SRec("09.0000.1024"),
                "idax.txt", SRec("00000000.1024"), "amx.hex", SRec("AMX 3.2"), "crb.hex", SRec("CRB 1.7"),
                "0.xml", "<Calibration><N n=\"System\"><V n=\"Gain\">2.5</V><V n=\"Added\">yes</V></N></Calibration>" }
                .Concat(files).ToArray());
            return path;
        }

        public static void Zip(string path, params string[] files)
        {
            using (ZipFile zip = new ZipFile())
            {
                for (int ii = 0; ii < files.Length; ii += 2)
                    zip.AddEntry(files[ii], files[ii + 1]);
                zip.Save(path);
            }
        }

        /// <summary>
        /// Motorola S-records: an S0 header, 32 data bytes and an S9 end, with valid checksums.
        /// </summary>
        public static string SRec(string header)
        {
            return String.Join("\n", Record(0, 0, Encoding.ASCII.GetBytes(header)), Record(1, 0, new byte[16]),
                Record(1, 16, Enumerable.Range(16, 16).Select(b => (byte)b).ToArray()), Record(9, 0, new byte[0])) + "\n";
        }

        static string Record(int type, int address, byte[] data)
        {
            List<byte> bytes = new List<byte> { (byte)(data.Length + 3), (byte)(address >> 8), (byte)address };
            bytes.AddRange(data);
            bytes.Add((byte)~bytes.Sum(b => b));
            return "S" + type + String.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// A log whose callback adds each line to lines. Mono hands back the managed delegate behind
        /// a function pointer, so the callback is made as the log's own delegate type.
        /// </summary>
        public static FirmwareLog Log(List<string> lines)
        {
            Type type = typeof(FirmwareConsole).GetNestedType("LogDelegate", BindingFlags.NonPublic);
            Delegate callback = Delegate.CreateDelegate(type, new LogSink { Lines = lines }, "Add");
            FirmwareLog log = new FirmwareLog();
            log.SetCallback(Marshal.GetFunctionPointerForDelegate(callback), IntPtr.Zero);
            return log;
        }

        class LogSink
        {
            public List<string> Lines;

            public void Add(string line, IntPtr thisCall) { Lines.Add(line); }
        }

        /// <summary>
        /// Runs show as the host does, with boxes answered and the wizard closed when it may be.
        /// </summary>
        public static T Modal<T>(Func<T> show)
        {
            UiThread();
            using (Answer(true))
                return show();
        }

        /// <summary>
        /// Makes this thread a UI thread as in a host: xunit's own synchronization context would
        /// run the workers' completions on the thread pool.
        /// </summary>
        public static void UiThread()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        /// <summary>
        /// Handles the UI thread's messages until the condition holds, with boxes answered.
        /// </summary>
        public static void Pump(Func<bool> until)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            using (Answer(false))
            {
                while (!until())
                {
                    Assert.True(DateTime.Now < end, "timed out");
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Answers the file type form with OK and closes any other box at once; with closeWizard,
        /// closes the wizard too once its Cancel button has turned into Finish or Close, and ends
        /// one that is still open after 30 seconds.
        /// </summary>
        static System.Windows.Forms.Timer Answer(bool closeWizard)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            DateTime end = DateTime.Now.AddSeconds(30);
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    Button cancel = form.CancelButton as Button;
                    if (form is FirmwareFileTypeForm)
                        form.DialogResult = DialogResult.OK;
                    else if (!(form is Wizard) || closeWizard && cancel.Enabled && cancel.Text != "Cancel")
                        form.Close();
                    else if (closeWizard && DateTime.Now > end)
                        form.Dispose();
                }
            };
            timer.Start();
            return timer;
        }
    }
}
