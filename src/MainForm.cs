/*
 * A borderless Windows Forms window that controls a hub device over a serial port at 115200 baud,
 * using 6-byte frames that begin 0x24 0x06, then a command byte, two data bytes and a checksum
 * byte. Connecting opens the port, loads the seven switch states and three PWM values from the
 * device, reads the sensors once, and then starts a timer that repeats the sensor read every 10
 * seconds. Switch buttons and sliders send a frame as soon as they are used. Sensor reads store
 * voltage, temperature and humidity in fields that the power and dew point calculations use
 * afterwards. All serial traffic and its Thread.Sleep pauses run on the UI thread, so the window
 * stops responding while a request is in progress.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Linq;

namespace SerialControlApp
{
    public class MainForm : Form
    {
        /// <summary>
        /// Stays null until the first Connect click, so EnsureConnected checks for null before
        /// IsOpen.
        /// </summary>
        private SerialPort serialPort;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread and its sensor reads cannot overlap
        /// with button handlers.
        /// </summary>
        private System.Windows.Forms.Timer sensorTimer;
        private double _voltage;
        /// <summary>
        /// Written by both the lens and the ambient temperature reads; the ambient read runs last,
        /// so the dew point uses the ambient value.
        /// </summary>
        private double _temp;
        private double _humi;

        private ComboBox comboBoxPorts;
        private Button buttonConnect;
        private Button buttonSyncSwitches;
        private Button buttonCloseAll;
        private Button buttonOpenAll;
        private Label labelStatus;

        private TrackBar pwmSlider13;
        private TrackBar pwmSlider14;
        private TrackBar pwmSlider15;
        private Label labelPWM13Value;
        private Label labelPWM14Value;
        private Label labelPWM15Value;

        private Button buttonReadSensors;
        private Label labelVoltage;
        private Label labelTemp;
        private Label labelHumi;
        private Label labelDew;
        private Label labelPower;
        private Label labelLensT;

        private Button btnClose;
        private Button btnMinimize;
        private Panel topPanel;
        /// <summary>
        /// Where the cursor was inside the title bar when the drag began, so the window keeps that
        /// point under the cursor.
        /// </summary>
        private Point mouseOffset;
        private bool isMouseDown;

        /// <summary>
        /// Index i belongs to device channel i + 6, so indexes 0..6 cover channels 6..12.
        /// </summary>
        private Button[] dcButtons = new Button[7];
        private bool[] dcStates = new bool[7];

        public MainForm()
        {
            // Must run first, because RefreshSerialPorts fills comboBoxPorts, which
            // InitializeComponent creates.
            InitializeComponent();
            RefreshSerialPorts();

            sensorTimer = new System.Windows.Forms.Timer();
            sensorTimer.Interval = 10000;
            // The timer is only started by a successful connect and stopped on disconnect; a null
            // sender is passed because the handler ignores it.
            sensorTimer.Tick += (s, e) => buttonReadSensors_Click(null, null);
        }

        private void RefreshSerialPorts()
        {
            comboBoxPorts.Items.Clear();
            // The port list is read only here, at construction. With no ports, SelectedIndex stays
            // -1, so a later connect finds SelectedItem null and ends up in its catch.
            comboBoxPorts.Items.AddRange(SerialPort.GetPortNames());
            if (comboBoxPorts.Items.Count > 0)
                comboBoxPorts.SelectedIndex = 0;
        }


        private void buttonConnect_Click(object sender, EventArgs e)
        {
            // The same button toggles: an open port is closed, otherwise a new port is opened.
            if (serialPort != null && serialPort.IsOpen)
            {
                serialPort.Close();
                buttonConnect.Text = "Connect";
                labelStatus.Text = "Not connected";
                sensorTimer.Stop();

                return;
            }

            try
            {
                // Only the baud rate and the read timeout are set. Data bits, parity and stop bits
                // keep the SerialPort defaults of 8, none and one. A device that does not answer
                // makes a read throw after 500 ms instead of blocking the UI for good.
                serialPort = new SerialPort(comboBoxPorts.SelectedItem.ToString(), 115200) { ReadTimeout = 500 };
                serialPort.Open();
                buttonConnect.Text = "CLOSE";
                labelStatus.Text = "Connected";

                // Switch and slider state is loaded before the first sensor read so the controls
                // match the device straight away.
                SyncAllSwitchStates();
                buttonReadSensors_Click(null, null); // 立即读取一次
                sensorTimer.Start(); // 启动定时器，每10秒更新
            }
            catch (Exception ex)
            {
                MessageBox.Show("串口连接失败: " + ex.Message);
            }
        }

        private void buttonSyncSwitches_Click(object sender, EventArgs e)
        {
            if (EnsureConnected())
            {
                SyncAllSwitchStates();
                MessageBox.Show("Switch and PWM status updated from device.");
            }
        }

        private void dcButton_Click(object sender, EventArgs e)
        {
            if (!EnsureConnected()) return;
            if (!(sender is Button btn)) return;

            // Tag holds a string from "6" to "12"; for example "9" gives index 3, the DC4 button.
            int channel = Convert.ToInt32(btn.Tag); // Tag 是 6~12
            int index = channel - 6;                // 映射成 dcStates[0~6]

            // The local state and the button are changed before the write, so if the write fails
            // the button still shows the new state and only the error box reports the failure.
            dcStates[index] = !dcStates[index];
            UpdateDCButtonAppearance(btn, dcStates[index]);
            WriteDCState(channel, dcStates[index]);
        }


        private void UpdateDCButtonAppearance(Button btn, bool state)
        {
            // 移除旧状态再拼接
            string nameOnly = btn.Text.Split(' ')[0];  // 防止重复拼接
            btn.Text = nameOnly + (state ? " ON" : " OFF");
            btn.BackColor = state ? Color.LimeGreen : Color.LightGray;
        }

        private void UpdateButtonState(Button btn, bool state)
        {
            btn.BackColor = state ? Color.Green : Color.LightGray;
            btn.Text = $"DC{Convert.ToInt32(btn.Tag) - 5}\n{(state ? "开" : "关")}";
        }

        private void buttonCloseAll_Click(object sender, EventArgs e)
        {
            if (!EnsureConnected()) return;

            // Each channel waits 50 ms here plus 100 ms inside WriteDCState, so switching all
            // seven channels blocks the window for about 1.05 s.
            for (int i = 0; i < dcButtons.Length; i++)
            {
                int channel = 6 + i; // 通道从 6 开始
                dcStates[i] = false;
                UpdateDCButtonAppearance(dcButtons[i], false);
                WriteDCState(channel, false);
                Thread.Sleep(50); // 避免串口写入过快
            }

            MessageBox.Show("All switches have been turned off");
        }

        private void buttonOpenAll_Click(object sender, EventArgs e)
        {
            if (!EnsureConnected()) return;

            for (int i = 0; i < dcButtons.Length; i++)
            {
                int channel = 6 + i;
                dcStates[i] = true;
                UpdateDCButtonAppearance(dcButtons[i], true);
                WriteDCState(channel, true);
                Thread.Sleep(50);
            }

            MessageBox.Show("All switches have been turned on");
        }

        private void trackBar_Scroll(object sender, EventArgs e)
        {
            // Scroll fires for every step of the slider, so dragging sends one frame for each
            // value passed.
            if (!EnsureConnected()) return;

            var trackBar = sender as TrackBar;
            int channel = Convert.ToInt32(trackBar.Tag);
            int raw = trackBar.Value;

            switch (channel)
            {
                case 13:
                    // Channel 13 is shown as a voltage from 0 to 15.3 V across the slider's range
                    // of 0..253; for example 100 gives 100 * 15.3 / 253 = 6.05 V.
                    labelPWM13Value.Text = $"{raw * 15.3 / 253.0:F2} V";
                    break;
                case 14:
                    labelPWM14Value.Text = raw.ToString();// 显示原始值
                    break;
                case 15:
                    labelPWM15Value.Text = raw.ToString();
                    break;
            }

            WritePWM(channel, raw);
        }


        void WriteDCState(int channel, bool state)
        {
            // Byte 3 carries the channel index 0..6, and byte 2 value 0x01 is the write command
            // that WritePWM also uses.
            byte value = (byte)(channel - 6); // 值即通道序号
            byte[] cmd = new byte[6];
            cmd[0] = 0x24;
            cmd[1] = 0x06;
            cmd[2] = 0x01;
            cmd[3] = value;
            cmd[4] = (byte)(state ? 0xFF : 0x00); // 明确开关状态
            // 0x2B is 0x24 + 0x06 + 0x01 plus the channel index, and the state byte is not added
            // in. For example, channel 8 on gives the frame 24-06-01-02-FF-2D.
            cmd[5] = (byte)(0x2B + (channel - 6)); // CRC = 固定帧和 + 通道号
            try
            {
                serialPort.Write(cmd, 0, 6);
                Console.WriteLine($"[固定指令] DC{channel} {(state ? "开启" : "关闭")} => {BitConverter.ToString(cmd)}");
                Thread.Sleep(100); //避免连续写入过快
            }
            catch (Exception ex)
            {
                MessageBox.Show("串口写入失败: " + ex.Message);
            }
        }
        private void WritePWM(int channel, int raw)
        {
            // Channels 13..15 become indexes 7..9 in byte 3. The slider's maximum of 253 keeps raw
            // within one byte. For example, channel 14 at 200 gives a checksum of 36 + 6 + 1 + 8 +
            // 200 = 251 (0xFB).
            byte[] cmd = new byte[6];
            cmd[0] = 0x24;
            cmd[1] = 0x06;
            cmd[2] = 0x01;
            cmd[3] = (byte)(channel - 6); // 13-6 = 7，14-6=8，15-6=9
            cmd[4] = (byte)raw;
            cmd[5] = CalcChecksum(cmd); // 前五位相加

            try
            {
                serialPort.Write(cmd, 0, 6);
            }
            catch (Exception ex)
            {
                MessageBox.Show("串口写入失败: " + ex.Message);
            }
        }

        private void SyncAllSwitchStates()
        {
            try
            {
                // Command 0x08 asks for the full state; its checksum is 0x24 + 0x06 + 0x08 = 0x32.
                byte[] cmd = new byte[6] { 0x24, 0x06, 0x08, 0x00, 0x00, 0x00 };
                cmd[5] = CalcChecksum(cmd);

                // Bytes left over from earlier traffic are dropped so they cannot be read as the
                // start of this 14-byte reply.
                serialPort.DiscardInBuffer();
                serialPort.Write(cmd, 0, 6);
                Thread.Sleep(50);

                byte[] resp = new byte[14];
                ReadReply(resp);

                // Only the echoed command byte is checked. Bytes 3..9 hold the seven switch
                // states, and bytes 10..12 hold the PWM values for channels 13..15.
                if (resp[2] == 0x08) // 设备返回的是同步帧
                {
                    // 同步 7 个开关状态（索引 3~9）
                    for (int i = 0; i < 7; i++)
                    {
                        bool state = resp[3 + i] != 0;
                        dcStates[i] = state;
                        UpdateDCButtonAppearance(dcButtons[i], state);
                    }

                    // 同步 PWM 值（索引 10 = 通道13，11 = 通道14，12 = 通道15）
                    foreach (TrackBar slider in Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<TrackBar>()).Where(b => b.Tag != null))
                    {
                        int channel = Convert.ToInt32(slider.Tag);
                        // The Tag is a boxed int here, not a string; the range check skips any
                        // TrackBar whose channel does not map to bytes 10..12.
                        int respIndex = channel - 3; // 13 - 3 = 10, 14-3=11, 15-3=12
                        if (respIndex >= 10 && respIndex <= 12)
                        {
                            int value = resp[respIndex];
                            // Setting Value from code does not raise Scroll, so syncing writes
                            // nothing back to the device. Values 254 and 255 are clamped to 253,
                            // but the label shows the unclamped value.
                            slider.Value = Math.Max(slider.Minimum, Math.Min(slider.Maximum, value));
                            switch (channel)
                            {
                                case 13:
                                    labelPWM13Value.Text = $"{value * 15.3 / 253.0:F2} V";
                                    break;
                                case 14:
                                    labelPWM14Value.Text = value.ToString();
                                    break;
                                case 15:
                                    labelPWM15Value.Text = value.ToString();
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show("The status response is abnormal and the device does not return the synchronization data correctly.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Status synchronization failed, please check the device connection.\n" + ex.Message);
            }
        }

        private void buttonReadSensors_Click(object sender, EventArgs e)
        {
            // The order matters: voltage comes before power, ambient temperature is read after
            // lens temperature so it is the value left in _temp, and humidity comes before the dew
            // point.
            if (!EnsureConnected()) return;

            ReadVoltageSensor();
            ReadLensTSensor();
            ReadTemperatureSensor();
            ReadHumiditySensor();
            CalculateAndDisplayDewPoint();
            ReadPowerSensor();
        }


        private void ReadVoltageSensor()
        {
            double voltage = ReadSensorValue(0x03, 0.0, 2);
            labelVoltage.Text = $"VOLTAGE: {voltage:F2} V";
            _voltage = voltage;
        }

        private void ReadLensTSensor()
        {
            // Offset example: a raw value of 28000 gives 280.00 - 255.5 = 24.50 ℃.
            double temp = ReadSensorValue(0x04, -255.5, 2);
            labelLensT.Text = $"LENS TEMP: {temp:F2} ℃";
            _temp = temp;
        }

        private void ReadTemperatureSensor()
        {
            double temp = ReadSensorValue(0x05, -255.5, 2);
            labelTemp.Text = $"TEMP: {temp:F2} ℃";
            _temp = temp;
        }

        private void ReadHumiditySensor()
        {
            // Offset example: a raw value of 30000 gives 300.0 - 254.0 = 46.0 %.
            double humi = ReadSensorValue(0x06, -254.0, 1);
            labelHumi.Text = $"HUMI: {humi:F1} %";
            _humi = humi;
        }

        /// <summary>
        /// Sends a request for sensorId and returns the raw reply, or null if any exception occurs.
        /// If the reply ends early, the unread bytes stay zero.
        /// </summary>
        private byte[] SendAndReceive(byte sensorId, int expectedLength)
        {
            try
            {
                byte[] cmd = new byte[]
                {
            0x24, 0x06, sensorId, 0x00, 0x00, 0x00
                };
                cmd[5] = CalcChecksum(cmd);
                serialPort.DiscardInBuffer();
                serialPort.Write(cmd, 0, 6);
                Thread.Sleep(50);

                byte[] resp = new byte[expectedLength];
                ReadReply(resp);

                return resp;
            }
            catch
            {
                return null;
            }
        }

        private void ReadPowerSensor()
        {
            byte[] resp = SendAndReceive(0x07, 8);

            if (resp != null && resp.Length >= 8 && resp[2] == 0x07)
            {
                byte[] value = new byte[4];
                // Bytes 3..6 arrive most significant first and are reversed to suit BitConverter
                // on a little-endian machine.
                Array.Copy(resp, 3, value, 0, 4);
                Array.Reverse(value);
                int raw = BitConverter.ToInt32(value, 0);

                // 计算功率
                double power = Math.Round((15.57 * (_voltage * raw / 100.0) + 269.39) / 1000.0, 2);

                labelPower.Text = $"POWER: {power:F2} W";
            }
            else
            {
                labelPower.Text = "POWER: 读取失败";
            }
        }

        private void CalculateAndDisplayDewPoint()
        {
            double temp = _temp;
            double humi = _humi;

            // 使用 Magnus 公式计算露点温度
            const double a = 17.62;
            const double b = 243.12;

            // The Magnus form with a = 17.62 and b = 243.12. For example, 25 ℃ at 50 % gives alpha
            // = -0.6931 + 1.6429 = 0.9498 and a dew point of about 13.85 ℃. A humidity of 0 or NaN
            // turns the result into NaN.
            double alpha = Math.Log(humi / 100.0) + (a * temp) / (b + temp);
            double dew = Math.Round((b * alpha) / (a - alpha), 2);
            labelDew.Text = $"DEW: {dew:F2} ℃";
        }

        /// <summary>
        /// Decodes an 8-byte reply whose byte 2 must echo sensorId and whose bytes 3..6 hold a
        /// big-endian integer in hundredths, then adds offset. Returns NaN on a timeout or a
        /// mismatched reply, and the NaN then carries through to the labels and the cached fields.
        /// </summary>
        private double ReadSensorValue(byte sensorId, double offset, int roundDigits)
        {
            try
            {
                byte[] cmd = new byte[] { 0x24, 0x06, sensorId, 0x00, 0x00, 0x00 };
                cmd[5] = CalcChecksum(cmd);

                serialPort.DiscardInBuffer();
                serialPort.Write(cmd, 0, 6);
                Thread.Sleep(50);

                byte[] resp = new byte[8];
                ReadReply(resp);

                if (resp[2] == sensorId)
                {
                    // The reversal is done in place so that BitConverter can read the value
                    // straight from offset 3.
                    Array.Reverse(resp, 3, 4);
                    double value = BitConverter.ToInt32(resp, 3) / 100.0 + offset;
                    return Math.Round(value, roundDigits);
                }
            }
            catch { }

            return double.NaN; // 失败返回 NaN
        }


        private void ReadSensor(byte sensorId, Label targetLabel, string labelPrefix, string unit)
        {
            try
            {
                byte[] cmd = new byte[] { 0x24, 0x06, sensorId, 0x00, 0x00, 0x00 };
                cmd[5] = CalcChecksum(cmd);

                serialPort.DiscardInBuffer();
                serialPort.Write(cmd, 0, 6);
                Thread.Sleep(50);

                byte[] resp = new byte[8];
                ReadReply(resp);

                if (resp[2] == sensorId)
                {
                    Array.Reverse(resp, 3, 4);
                    double value = BitConverter.ToInt32(resp, 3) / 100.0;
                    targetLabel.Text = $"{labelPrefix}: {value:F2} {unit}";
                }
            }
            catch
            {
                targetLabel.Text = labelPrefix + ": 读取失败";
            }
        }

        /// <summary>
        /// A Read that times out throws TimeoutException to the caller, which catches it.
        /// </summary>
        private void ReadReply(byte[] resp)
        {
            // Read returns the bytes that have arrived so far, so it is called until the reply is
            // whole. Under Mono it returns 0 once the device is gone, and that ends the reply.
            int read = 0, count;
            while (read < resp.Length && (count = serialPort.Read(resp, read, resp.Length - read)) > 0)
                read += count;
        }

        // 校验和计算
        private byte CalcChecksum(byte[] cmd)
        {
            int sum = 0;
            for (int i = 0; i < 5; i++) sum += cmd[i];
            if (sum > 255) sum %= 255;
            return (byte)sum;
        }

        /// <summary>
        /// Shows a message box and returns false when no port is open; every handler that does
        /// serial I/O checks this first.
        /// </summary>
        private bool EnsureConnected()
        {
            if (serialPort == null || !serialPort.IsOpen)
            {
                MessageBox.Show("Please connect the serial port first.");
                return false;
            }
            return true;
        }
        private void labelStatus_Click(object sender, EventArgs e)
        {

        }

        private void MainForm_Load(object sender, EventArgs e)
        {

        }

        private void labelVoltage_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds the window by hand and assigns the control fields that the handlers use later.
        /// The form has no border, so the title bar and its close, minimize and drag handling are
        /// made here from a panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();



            // 窗体设置
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.FromArgb(40, 40, 40);
            this.ClientSize = new Size(850, 500);
            this.Load += new System.EventHandler(this.MainForm_Load);

            // 顶栏面板
            topPanel = new Panel
            {
                Size = new Size(850, 40),
                Location = new Point(0, 0),
                BackColor = Color.FromArgb(60, 60, 60)
            };
            topPanel.MouseDown += TopPanel_MouseDown;
            topPanel.MouseMove += TopPanel_MouseMove;
            topPanel.MouseUp += TopPanel_MouseUp;
            Controls.Add(topPanel);

            // 自定义关闭和最小化按钮
            Label lblTitle = new Label
            {
                Text = "ALSAVEL HUB CONTROL V1.4",
                Location = new Point(20, 10),
                AutoSize = true,
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 10, FontStyle.Bold)
            };
            topPanel.Controls.Add(lblTitle);

            btnClose = new Button
            {
                Text = "×",
                Location = new Point(810, 5),
                Size = new Size(30, 30),
                FlatStyle = FlatStyle.Flat,
                ForeColor = Color.Red,
                BackColor = Color.FromArgb(80, 80, 80),
                Font = new Font("Segoe UI", 12)
            };
            btnClose.Click += (s, e) => this.Close();
            topPanel.Controls.Add(btnClose);

            btnMinimize = new Button
            {
                Text = "-",
                Location = new Point(770, 5),
                Size = new Size(30, 30),
                FlatStyle = FlatStyle.Flat,
                ForeColor = Color.White,
                BackColor = Color.FromArgb(80, 80, 80),
                Font = new Font("Segoe UI", 12)
            };
            btnMinimize.Click += (s, e) => this.WindowState = FormWindowState.Minimized;
            topPanel.Controls.Add(btnMinimize);

            // 创建分组面板
            Panel panelSerial = CreateGroupPanel("COM CONNECT", new Point(20, 60), new Size(400, 80));
            comboBoxPorts = new ComboBox { Location = new Point(20, 30), Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
            buttonConnect = new Button
            {
                Location = new Point(150, 28),
                Size = new Size(80, 30),
                Text = "Connect",
                ForeColor = Color.White, // 白色文字
            };
            labelStatus = new Label { Location = new Point(250, 32), Size = new Size(120, 23), Text = "Close", ForeColor = Color.White };
            buttonConnect.Click += new EventHandler(buttonConnect_Click);
            panelSerial.Controls.AddRange(new Control[] { comboBoxPorts, buttonConnect, labelStatus });

            Panel panelPWM = CreateGroupPanel("PWM CONTROL", new Point(20, 150), new Size(400, 170));
            pwmSlider13 = CreateSlider(13, "ADJ OUT", 30, out labelPWM13Value, panelPWM);
            pwmSlider14 = CreateSlider(14, "PWM1", 80, out labelPWM14Value, panelPWM);
            pwmSlider15 = CreateSlider(15, "PWM2", 130, out labelPWM15Value, panelPWM);

            Panel panelDC = CreateGroupPanel("SWITCH CONTROL", new Point(450, 60), new Size(370, 120));
            CreateDCButtons(panelDC);

            Panel panelOps = CreateGroupPanel("OPERATE", new Point(450, 200), new Size(370, 280));
            buttonSyncSwitches = new Button { Text = "UPDATE STATE", Location = new Point(25, 60), Size = new Size(150, 50), ForeColor = Color.White };
            buttonReadSensors = new Button { Text = "UPDATE SENSOR", Location = new Point(200, 60), Size = new Size(150, 50), ForeColor = Color.White };
            buttonCloseAll = new Button { Text = "CLOSE ALL SWITCH", Location = new Point(25, 130), Size = new Size(150, 50), ForeColor = Color.White };
            buttonOpenAll = new Button { Text = "Open ALL SWITCH", Location = new Point(200, 130), Size = new Size(150, 50), ForeColor = Color.White };
            buttonSyncSwitches.Click += buttonSyncSwitches_Click;
            buttonReadSensors.Click += buttonReadSensors_Click;
            buttonCloseAll.Click += buttonCloseAll_Click;
            buttonOpenAll.Click += buttonOpenAll_Click;
            panelOps.Controls.AddRange(new Control[] { buttonSyncSwitches, buttonReadSensors, buttonCloseAll, buttonOpenAll });

            Panel panelSensor = CreateGroupPanel("SENSOR DATA", new Point(20, 330), new Size(400, 150));
            labelVoltage = CreateSensorLabel("VOLTAGE", 40, panelSensor, x: 10);
            labelTemp = CreateSensorLabel("TEMP", 75, panelSensor, x: 10);
            labelHumi = CreateSensorLabel("HUMI", 110, panelSensor, x: 10);
            labelDew = CreateSensorLabel("DEW", 75, panelSensor, x: 230);
            labelPower = CreateSensorLabel("POWER", 40, panelSensor, x: 230);
            labelLensT = CreateSensorLabel("LENS TEMP", 110, panelSensor, x: 230);

            this.ResumeLayout(false);
        }

        // 创建分区样式面板
        private Panel CreateGroupPanel(string title, Point location, Size size)
        {
            Panel panel = new Panel
            {
                Location = location,
                Size = size,
                BackColor = Color.FromArgb(50, 50, 50),
                BorderStyle = BorderStyle.None
            };
            Label label = new Label
            {
                Text = title,
                ForeColor = Color.LightBlue,
                Location = new Point(10, 5),
                AutoSize = true,
                Font = new Font("Segoe UI", 10, FontStyle.Bold)
            };
            panel.Controls.Add(label);
            // The panel goes straight into the form's Controls rather than into another panel,
            // which the slider search in SyncAllSwitchStates relies on.
            Controls.Add(panel);
            return panel;
        }


        private void CreateDCButtons(Panel parent)
        {
            string[] names = new[] { "DC1", "DC2", "DC3", "DC4", "DC5", "USB1-3", "USB4-6" };
            for (int i = 0; i < 7; i++)
            {
                Button btn = new Button
                {
                    Text = names[i] + " OFF",
                    Size = new Size(80, 30),
                    Location = new Point(10 + (i % 4) * 90, 30 + (i / 4) * 40),
                    BackColor = Color.LightGray,
                    Tag = (i + 6).ToString()
                };
                btn.Click += dcButton_Click;
                dcButtons[i] = btn;
                dcStates[i] = false;
                parent.Controls.Add(btn);
            }
        }

        private TrackBar CreateSlider(int channel, string name, int y, out Label valueLabel, Panel parent)
        {
            Label label = new Label
            {
                Text = name,
                Location = new Point(10, y + 5),
                AutoSize = true,
                ForeColor = Color.White
            };

            // The maximum of 253 matches the divisor used for the ADJ OUT voltage. The Tag is the
            // int channel number, which trackBar_Scroll and the sync code both read.
            TrackBar trackBar = new TrackBar
            {
                Minimum = 0,
                Maximum = 253,
                TickFrequency = 25,
                Location = new Point(120, y),
                Size = new Size(200, 30),
                Tag = channel
            };

            // Shows "0" until a sync or a user scroll updates it, whatever value the device
            // actually holds.
            valueLabel = new Label
            {
                Text = "0",
                Location = new Point(330, y + 5),
                AutoSize = true,
                ForeColor = Color.LightGreen
            };

            trackBar.Scroll += trackBar_Scroll;

            parent.Controls.AddRange(new Control[] { label, trackBar, valueLabel });
            return trackBar;
        }



        private Label CreateSensorLabel(string name, int y, Panel parent, int x = 10)
        {
            Label label = new Label
            {
                Text = name + ": -",
                Location = new Point(x, y),
                AutoSize = true,
                ForeColor = Color.White
            };

            parent.Controls.Add(label);
            return label;
        }

        // 顶栏拖拽事件
        private void TopPanel_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                isMouseDown = true;
                // The press position is stored in title bar coordinates; the title bar sits at the
                // form's origin, so these equal the form's client coordinates.
                mouseOffset = new Point(e.X, e.Y);
            }
        }

        private void TopPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseDown)
            {
                // Subtracting the stored offset keeps the grabbed point under the cursor. For
                // example, a grab at (30, 10) with the cursor at screen (500, 300) moves the
                // window to (470, 290).
                Point currentScreenPos = PointToScreen(new Point(e.X, e.Y));
                currentScreenPos.Offset(-mouseOffset.X, -mouseOffset.Y);
                this.Location = currentScreenPos;
            }
        }

        private void TopPanel_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Clearing the flag ends the drag, so later mouse movement over the title bar no
                // longer moves the window.
                isMouseDown = false;
            }
        }
    }
}
