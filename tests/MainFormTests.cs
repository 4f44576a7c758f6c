using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SerialControlApp.Tests
{
    /// <summary>
    /// Runs stubs/hub_device.py on its own port for the whole run, or on another port for one
    /// test, and collects the frames that it prints.
    /// </summary>
    public class Hub : IDisposable
    {
        public const string Port = "/dev/ttyUSB9";
        private readonly Process process;
        /// <summary>
        /// Filled from the process's output thread and drained on the test thread.
        /// </summary>
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public Hub() : this(Port) { }

        internal Hub(string port, string options = "")
        {
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/hub_device.py");
            process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.GetFullPath(script)}\" --port {port} {options}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            // Waits up to 10 s for the first line, which must be the port name.
            Assert.True(lines.TryTake(out string started, 10000) && started == port, "the hub stand-in did not start");
        }

        /// <summary>The frames received since the last call, once the stand-in has been quiet for 0.5 s.</summary>
        public List<string> Received()
        {
            var frames = new List<string>();
            // Stops at the first gap of 500 ms with no line, so a burst of frames is returned
            // together and later frames wait for the next call.
            while (lines.TryTake(out string line, 500))
                frames.Add(line);
            return frames;
        }

        /// <summary>Sends the stand-in a signal: STOP and CONT pause and resume it as a device that stops answering.</summary>
        public void Signal(string name) => Process.Start("kill", $"-{name} {process.Id}").WaitForExit();

        public void Dispose()
        {
            if (!process.HasExited)
                Signal("TERM");
            process.WaitForExit(5000);
        }
    }

    /// <summary>
    /// xUnit builds one Hub for all tests here but a new MainFormTests per test, so Dispose must
    /// leave the shared hub idle.
    /// </summary>
    public class MainFormTests : IClassFixture<Hub>, IDisposable
    {
        private const string OtherPort = "/dev/ttyUSB8";
        /// <summary>
        /// Switch captions are these names followed by " ON" or " OFF".
        /// </summary>
        private static readonly string[] Switches = { "DC1", "DC2", "DC3", "DC4", "DC5", "USB1-3", "USB4-6" };
        private static readonly string[] SensorRequests =
        {
            "24 06 03 00 00 2D", "24 06 04 00 00 2E", "24 06 05 00 00 2F", "24 06 06 00 00 30", "24 06 07 00 00 31"
        };

        private readonly Hub hub;
        private readonly List<MainForm> forms = new List<MainForm>();

        public MainFormTests(Hub hub)
        {
            this.hub = hub;
        }

        public void Dispose()
        {
            // Forms already closed, as in the minimise test, are skipped.
            foreach (MainForm form in forms.Where(f => !f.IsDisposed))
            {
                // CLOSE exists only while connected; clicking it disconnects before the window
                // goes away.
                if (Button(form, "CLOSE") is Button connect)
                    Click(connect);
                form.Close();
            }
            // Drains frames sent during cleanup so they do not show up in the next test's
            // assertions.
            hub.Received();
        }

        private MainForm Open(bool connect = true, string port = Hub.Port)
        {
            var form = new MainForm();
            forms.Add(form);
            form.Show();
            // Assumes the form has exactly one combo box; the port must be one of its items.
            Single<ComboBox>(form, c => true).SelectedItem = port;
            if (connect)
            {
                Click(Button(form, "Connect"));
                // Discards the connect frames so a test sees only the frames its own actions
                // cause.
                hub.Received();
            }
            return form;
        }

        /// <summary>
        /// Depth-first, each control before its children.
        /// </summary>
        private static IEnumerable<Control> All(Control root) =>
            root.Controls.Cast<Control>().SelectMany(c => All(c).Prepend(c));

        /// <summary>
        /// Returns null when nothing matches and throws when more than one control matches.
        /// </summary>
        private static T Single<T>(Control root, Func<T, bool> match) where T : Control =>
            All(root).OfType<T>().SingleOrDefault(match);

        /// <summary>
        /// Exact match, so "CLOSE" does not also pick "CLOSE ALL SWITCH".
        /// </summary>
        private static Button Button(Control root, string text) => Single<Button>(root, b => b.Text == text);

        private static Button Switch(Control root, string name) => Single<Button>(root, b => b.Text.StartsWith(name + " "));

        private static string LabelText(Control root, string prefix) =>
            Single<Label>(root, l => l.Text.StartsWith(prefix + ":")).Text;

        /// <summary>
        /// Each slider keeps its channel number as an int in Tag.
        /// </summary>
        private static TrackBar Slider(Control root, int channel) => Single<TrackBar>(root, t => (int)t.Tag == channel);

        /// <summary>The label beside a slider that shows its value.</summary>
        private static string SliderText(TrackBar slider) =>
            slider.Parent.Controls[slider.Parent.Controls.GetChildIndex(slider) + 1].Text;

        /// <summary>Moves a slider as a drag does: a new Value, then its Scroll event.</summary>
        private static void Drag(TrackBar slider, int value, int boxes = 0) => Expect(() =>
        {
            slider.Value = value;
            // Setting Value in code does not raise Scroll, so the protected OnScroll is called by
            // reflection to run the form's drag handler.
            typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(slider, new object[] { EventArgs.Empty });
        }, boxes);

        private static void Click(Button button, int boxes = 0) => Expect(button.PerformClick, boxes);

        /// <summary>
        /// Runs the action, closes each message box that it shows (a box is a Form in OpenForms under
        /// Mono, closed by a timer that ticks in its modal loop) and asserts how many there were.
        /// </summary>
        private static void Expect(Action action, int boxes)
        {
            int shown = 0;
            // A Windows Forms timer ticks on this thread, so it fires only while a modal box pumps
            // messages inside action.
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    // Every open form other than a MainForm is taken for a box; ToList avoids
                    // changing OpenForms while walking it.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !(f is MainForm)).ToList())
                    {
                        box.Close();
                        shown++;
                    }
                };
                timer.Start();
                action();
            }
            // A box that action never showed leaves shown at zero; an extra or missing box fails
            // here.
            Assert.Equal(boxes, shown);
        }

        [Fact]
        public void StartListsTheHubPort()
        {
            var form = Open(connect: false);
            Assert.Contains(Hub.Port, Single<ComboBox>(form, c => true).Items.Cast<string>());
        }

        [Fact]
        public void ConnectSyncsAndReadsSensorsThenDisconnects()
        {
            var form = Open(connect: false);
            Click(Button(form, "Connect"));
            Assert.NotNull(Button(form, "CLOSE"));
            Assert.NotNull(Single<Label>(form, l => l.Text == "Connected"));
            // One frame on connecting, then the five sensor requests in order.
            Assert.Equal(new[] { "24 06 08 00 00 32" }.Concat(SensorRequests), hub.Received());

            Click(Button(form, "CLOSE"));
            Assert.NotNull(Button(form, "Connect"));
            Assert.NotNull(Single<Label>(form, l => l.Text == "Not connected"));
        }

        [Fact]
        public void ConnectWithNoPortChosenShowsTheFailure()
        {
            var form = Open(connect: false);
            // Clears the choice Open made, so Connect has no port.
            Single<ComboBox>(form, c => true).SelectedIndex = -1;
            Click(Button(form, "Connect"), boxes: 1);
            Assert.NotNull(Button(form, "Connect"));
            // The failure must not reach the hub.
            Assert.Empty(hub.Received());
        }

        [Fact]
        public void ConnectToAHubThatDoesNotAnswerShowsTheFailure()
        {
            using (var mute = new Hub(OtherPort))
            {
                var form = Open(connect: false, port: OtherPort);
                mute.Signal("STOP");
                // The resume after 5 s keeps the test from hanging forever if Connect waits
                // without timing out.
                var resume = new System.Threading.Thread(() => { System.Threading.Thread.Sleep(5000); mute.Signal("CONT"); });
                // Without a read timeout, Connect waits for the reply until the stand-in resumes, and shows no box.
                resume.Start();
                Click(Button(form, "Connect"), boxes: 1);
                // Ensures CONT has been sent before the using block ends and Dispose signals TERM.
                resume.Join();
            }
        }

        [Fact]
        public void SwitchTogglesOneOutput()
        {
            var form = Open();
            Click(Switch(form, "DC3"));
            Assert.Equal(new[] { "24 06 01 02 FF 2D" }, hub.Received());
            Assert.Equal("DC3 ON", Switch(form, "DC3").Text);

            Click(Switch(form, "DC3"));
            Assert.Equal(new[] { "24 06 01 02 00 2D" }, hub.Received());
            Assert.Equal("DC3 OFF", Switch(form, "DC3").Text);
        }

        [Fact]
        public void OpenAllAndCloseAllSwitchEveryOutput()
        {
            var form = Open();
            Click(Button(form, "Open ALL SWITCH"), boxes: 1);
            // Seven frames, one per switch in order; the last byte is 0x2B plus the index, so
            // index 2 (DC3) gives 2D, as in the single-switch test.
            Assert.Equal(Enumerable.Range(0, 7).Select(i => $"24 06 01 {i:X2} FF {0x2B + i:X2}"), hub.Received());
            Assert.All(Switches, name => Assert.Equal(name + " ON", Switch(form, name).Text));

            Click(Button(form, "CLOSE ALL SWITCH"), boxes: 1);
            Assert.Equal(Enumerable.Range(0, 7).Select(i => $"24 06 01 {i:X2} 00 {0x2B + i:X2}"), hub.Received());
            Assert.All(Switches, name => Assert.Equal(name + " OFF", Switch(form, name).Text));
        }

        [Fact]
        public void SlidersSetThePwmOutputs()
        {
            var form = Open();
            Drag(Slider(form, 13), 253);
            Assert.Equal(new[] { "24 06 01 07 FD 30" }, hub.Received());
            // The value label for channel 13 is shown in volts, while channel 14 shows the raw
            // number.
            Assert.Equal("15.30 V", SliderText(Slider(form, 13)));

            Drag(Slider(form, 14), 100);
            Assert.Equal(new[] { "24 06 01 08 64 97" }, hub.Received());
            Assert.Equal("100", SliderText(Slider(form, 14)));
        }

        [Fact]
        public void SliderOnAnUnpluggedHubShowsTheFailure()
        {
            using (var unplugged = new Hub(OtherPort))
            {
                var form = Open(port: OtherPort);
                unplugged.Dispose();
                Drag(Slider(form, 13), 100, boxes: 1);
            }
        }

        [Fact]
        public void UpdateStateShowsTheDeviceState()
        {
            // Two forms on the one hub: changes made by writer reach the device but not reader's
            // controls.
            var reader = Open();
            var writer = Open();
            Click(Switch(writer, "DC5"));
            Drag(Slider(writer, 15), 77);
            // Reader still shows its own stale state until it asks the device.
            Assert.Equal("DC5 OFF", Switch(reader, "DC5").Text);

            // UPDATE STATE shows one box and then loads switch and slider values from the device.
            Click(Button(reader, "UPDATE STATE"), boxes: 1);
            Assert.Equal("DC5 ON", Switch(reader, "DC5").Text);
            Assert.Equal(77, Slider(reader, 15).Value);
            Assert.Equal("77", SliderText(Slider(reader, 15)));
        }

        [Fact]
        public void UpdateSensorShowsTheReadings()
        {
            var form = Open();
            Click(Button(form, "UPDATE SENSOR"));
            // UPDATE SENSOR sends the same five requests as connecting does.
            Assert.Equal(SensorRequests, hub.Received());
            Assert.Equal("VOLTAGE: 12.00 V", LabelText(form, "VOLTAGE"));
            Assert.Equal("LENS TEMP: 25.00 ℃", LabelText(form, "LENS TEMP"));
            Assert.Equal("TEMP: 20.00 ℃", LabelText(form, "TEMP"));
            Assert.Equal("HUMI: 50.0 %", LabelText(form, "HUMI"));
            Assert.Equal("DEW: 9.26 ℃", LabelText(form, "DEW"));
            Assert.Equal("POWER: 0.46 W", LabelText(form, "POWER"));
        }

        [Fact]
        public void UpdateSensorReadsSlowRepliesWhole()
        {
            using (new Hub(OtherPort, "--reply-delay 0.2"))
            {
                var form = Open(port: OtherPort);
                Click(Button(form, "UPDATE SENSOR"));
                // Same values as on the shared hub, so a delayed reply must still be read in full.
                Assert.Equal("VOLTAGE: 12.00 V", LabelText(form, "VOLTAGE"));
                Assert.Equal("POWER: 0.46 W", LabelText(form, "POWER"));
            }
        }

        [Fact]
        public void ActionsBeforeConnectAreRefused()
        {
            var form = Open(connect: false);
            // Each refused action shows exactly one box.
            Click(Button(form, "UPDATE SENSOR"), boxes: 1);
            Click(Switch(form, "DC1"), boxes: 1);
            Assert.Empty(hub.Received());
            // Labels keep their placeholder and the switch its OFF caption.
            Assert.Equal("VOLTAGE: -", LabelText(form, "VOLTAGE"));
            Assert.Equal("DC1 OFF", Switch(form, "DC1").Text);
        }

        [Fact]
        public void WindowMinimisesAndCloses()
        {
            var form = Open(connect: false);
            Click(Button(form, "-"));
            // The window manager answers the request with X events, which reach the form as it pumps them.
            for (int i = 0; i < 40 && form.WindowState != FormWindowState.Minimized; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            Assert.Equal(FormWindowState.Minimized, form.WindowState);
            Click(Button(form, "×"));
            // The close button disposes the form, not just hides it.
            Assert.True(form.IsDisposed);
        }
    }
}
