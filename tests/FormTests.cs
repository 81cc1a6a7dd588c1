/*
 * Drives Form1 against devices files written by Devices. Each test shows the form, runs Windows
 * Forms messages through Pump until the controls reach the expected state, and reads the form's
 * non-public fields by name through Field. ErrorShown is the common path for runs that end on the
 * error panel. One test rewrites the devices file mid-run to change the keyboard. Another starts
 * the built program under mono and watches its standard output. WriteToFile is called directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CD34_Update_Tool.Tests
{
    /// <summary>
    /// The jobs that Form1 shows: it is shown as the program shows it, and its messages run here.
    /// </summary>
    public class FormTests
    {
        /// <summary>
        /// Reads a non-public instance field by name. A wrong name makes GetField return null, so
        /// GetValue throws NullReferenceException; a wrong T throws InvalidCastException.
        /// </summary>
        static T Field<T>(Form1 form, string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Processes pending messages and sleeps 10 ms per round until the condition holds or the
        /// time is up, so the default 15 seconds allows at most about 1500 rounds. The condition is
        /// checked once more at the end, so a state reached in the last round still counts.
        /// </summary>
        static bool Pump(Func<bool> until, int seconds = 15)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return until();
        }

        /// <summary>
        /// Shows the form and waits for the error panel, whose text it gives.
        /// </summary>
        static string ErrorShown(Form1 form)
        {
            form.Show();
            // The main panel must also be hidden, so this waits until the form has switched from
            // the main panel to the error panel.
            Assert.True(Pump(() => !Field<Panel>(form, "panel_Main").Visible && Field<Panel>(form, "panel_Error").Visible));
            return Field<Label>(form, "label_Error").Text;
        }

        [Fact]
        public void StartShowsTheDetectingPanelWithMovingDots()
        {
            Devices.Write(Devices.Line());
            using (Form1 form = new Form1())
            {
                form.Show();
                Label detect = Field<Label>(form, "label_Detect");
                // The text must reach exactly two dots within 5 seconds, and the main panel must
                // still be showing at that point.
                Assert.True(Pump(() => detect.Text == "Detecting..", 5));
                Assert.True(Field<Panel>(form, "panel_Main").Visible);
            }
        }

        [Theory]
        [InlineData("No device found.", false, false)]
        [InlineData("Multiple devices found.\r\nPlease disconnect devices that do not need to be upgraded.", true, true)]
        public void DetectCountsConnectedMatchingDevicesOnly(string message, bool firstConnected, bool secondConnected)
        {
            // The comment line is skipped. "Other Keyboard" is connected but is never counted,
            // since both false gives "No device found". With both true, two devices are counted,
            // so the lower-case name with a suffix also matches.
            Devices.Write("# a comment", Devices.Line(connected: firstConnected), Devices.Line(name: "Other Keyboard"),
                Devices.Line(connected: secondConnected, name: "galvorio ultrathin keyboard 2"));
            using (Form1 form = new Form1())
            {
                Assert.Equal(message, ErrorShown(form));
            }
        }

        [Theory]
        [InlineData("CD34 1.0.0.150", "CD34 1.0.0.160")]
        [InlineData("CD34 2.0.0.100", "CD34 2.0.0.160")]
        public void ConnectReadsTheDeviceAndOffersTheUpdate(string software, string update)
        {
            Devices.Write(Devices.Line(software));
            using (Form1 form = new Form1())
            {
                form.Show();
                Assert.True(Pump(() => Field<Label>(form, "label_Prompt").Text == "New version found"));
                Assert.True(Field<Panel>(form, "panel_Progress").Visible && Field<Button>(form, "button_Update").Enabled);
                Assert.Equal("Firmware ver: " + software, Field<Label>(form, "label_CurVer").Text);
                Assert.Equal("Update ver: " + update, Field<Label>(form, "label_LatestVer").Text);
                Assert.False(Field<Panel>(form, "panel_Error").Visible);
            }
        }

        [Fact]
        public void AKeyboardDisconnectedAfterDetectionFailsToConnect()
        {
            string path = Devices.Write(Devices.Line());
            using (Form1 form = new Form1())
            {
                form.Show();
                // Waits until detection has filled listDevice, then marks the keyboard
                // disconnected in the file. The stub reads the file again when the device is
                // opened, so the connect step finds it disconnected.
                Assert.True(Pump(() => Field<List<string>>(form, "listDevice") != null));
                File.WriteAllLines(path, new[] { Devices.Line(connected: false) });
                Assert.Equal("Connect Failed, please reconnect the device.", ErrorShown(form));
            }
        }

        [Fact]
        public void AKeyboardWithoutABatteryServiceLeavesTheProgramRunning()
        {
            // Runs the program itself: the test host outlives an unhandled exception, a program does not.
            Devices.Write(Devices.Line(battery: null));
            // Runs the built assembly under mono with standard output redirected, so the program's
            // console lines can be read here.
            ProcessStartInfo start = new ProcessStartInfo("mono", new Uri(typeof(Form1).Assembly.CodeBase).LocalPath) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process program = Process.Start(start))
            {
                string line;
                // Reads lines until "Notify True" appears or output ends; if output ends, line is
                // null and the first assertion fails.
                while ((line = program.StandardOutput.ReadLine()) != null && line != "Notify True")
                {
                }
                // The program must still be running two seconds after that line; if it is, it is
                // killed so it is not left behind.
                bool exited = program.WaitForExit(2000);
                if (!exited)
                {
                    program.Kill();
                }
                Assert.Equal("Notify True", line);
                Assert.False(exited);
            }
        }

        [Theory]
        [InlineData("CD34 3.0.0.1")]
        [InlineData("CD34 1.1.1.170")]
        [InlineData("CD34 1.0.0.160")]
        [InlineData("CD34 1.0.1.100")]
        public void AKeyboardWithNothingNewerIsUpToDate(string software)
        {
            Devices.Write(Devices.Line(software));
            using (Form1 form = new Form1())
            {
                Assert.Equal("Your keyboard is up to date.", ErrorShown(form));
            }
        }

        [Fact]
        public void WriteToFileCreatesThenAppends()
        {
            // A new name in the temp folder, so the first call finds no file and must create it.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            Form1.WriteToFile(path, "first ");
            Form1.WriteToFile(path, "second");
            Assert.Equal("first second", File.ReadAllText(path));
        }
    }
}
