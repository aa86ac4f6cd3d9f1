/*
 * Provides a Windows Forms window that finds serial ports matching three device ID pairs and opens
 * one through ConnectionInterface. It then copies the controller settings held in fireBirdConfigs
 * into numeric, combo, radio, trackbar and colour controls. Form1_Load sets up the stick preview
 * panels, searches for ports, reloads the settings and fills the controls. It then starts a
 * background task that polls the device for processed and raw stick values and, on firmware 0x0107
 * or later, for a snapback record that it draws as a graph. The task and the UI thread share the
 * getStickData flag, which ConfigComponentInit clears while it fills the controls. While no device
 * is open, the task repeats the port search, reload and fill about once a second.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace FireBird_Config_Tool
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Port names matched to the device, kept in the same order as the entries of
        /// ComPortListCmb so that a combo index picks the port to open. It is empty whenever the
        /// combo shows only its placeholder entry.
        /// </summary>
        private List<string> comPortStr = new List<string>();

        /// <summary>
        /// Processed stick positions written by the polling task on a scale centred at 0x800. They
        /// hold that centre until the first successful poll.
        /// </summary>
        private uint lsX = 0x800;
        private uint lsY = 0x800;
        private uint rsX = 0x800;
        private uint rsY = 0x800;
        /// <summary>
        /// Raw axis values from the ControllerRawData response, stored by the polling task without
        /// the deadzone or angle processing applied to lsX and the others.
        /// </summary>
        private uint hallSensorLX = 0x800;
        private uint hallSensorLY = 0x800;
        private uint hallSensorRX = 0x800;
        private uint hallSensorRY = 0x800;
        /// <summary>
        /// Centre offsets for the left preview point, set in Form1_Load to half the base control's
        /// size less 8. The button2 loop moves StickLPoint around this centre.
        /// </summary>
        private int test_base_x;
        private int test_base_y;
        /// <summary>
        /// Settings object filled by Reload. ConfigComponentInit copies it into the controls, and
        /// the polling task reads its deadzones and firmware version on every pass.
        /// </summary>
        private FireBirdConfigs fireBirdConfigs = new FireBirdConfigs();
        /// <summary>
        /// Shared between the UI thread and the polling task. While it is false the task skips
        /// polling, so ConfigComponentInit clears it during filling and sets it again when it
        /// finishes or gives up.
        /// </summary>
        private bool getStickData = true;
        private bool lsCancel;
        private bool rsCancel;

        /// <summary>
        /// The numbered NumericUpDown and ComboBox fields below don't follow the order of the
        /// config arrays they display, so ConfigComponentInit is the only place that fixes which
        /// control shows which entry.
        /// </summary>
        private IContainer components;
        private ComboBox ComPortListCmb;
        private Button ComConnectBtn;
        private Button ComPortReloadBtn;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage3;
        private TabPage tabPage2;
        private PictureBox StickLBase;
        private GroupBox groupBox1;
        private Label label8;
        private NumericUpDown numericUpDown8;
        private Label label7;
        private NumericUpDown numericUpDown7;
        private Label label6;
        private NumericUpDown numericUpDown6;
        private Label label5;
        private NumericUpDown numericUpDown5;
        private Label label4;
        private NumericUpDown numericUpDown4;
        private Label label3;
        private NumericUpDown numericUpDown3;
        private Label label2;
        private Label label1;
        private NumericUpDown numericUpDown2;
        private NumericUpDown numericUpDown1;
        private Button button2;
        private Button button1;
        private Label label9;
        private GroupBox groupBox2;
        private Label label10;
        private Button button3;
        private Button button4;
        private Label label11;
        private NumericUpDown numericUpDown9;
        private Label label12;
        private NumericUpDown numericUpDown10;
        private Label label13;
        private NumericUpDown numericUpDown11;
        private Label label14;
        private NumericUpDown numericUpDown12;
        private Label label15;
        private NumericUpDown numericUpDown13;
        private Label label16;
        private NumericUpDown numericUpDown14;
        private Label label17;
        private Label label18;
        private NumericUpDown numericUpDown15;
        private NumericUpDown numericUpDown16;
        private PictureBox StickRBase;
        private Panel StickLPoint;
        private Panel StickRPoint;
        private NumericUpDown numericUpDown17;
        private GroupBox groupBox5;
        private Label label24;
        private NumericUpDown numericUpDown19;
        private Label label26;
        private NumericUpDown numericUpDown18;
        private Label label25;
        private NumericUpDown numericUpDown23;
        private Label label30;
        private NumericUpDown numericUpDown22;
        private Label label29;
        private NumericUpDown numericUpDown21;
        private Label label28;
        private NumericUpDown numericUpDown20;
        private Label label27;
        private ComboBox comboBox2;
        private Label label31;
        private GroupBox groupBox7;
        private Label label45;
        private ComboBox comboBox16;
        private ComboBox comboBox17;
        private Label label46;
        private ComboBox comboBox18;
        private Label label47;
        private ComboBox comboBox19;
        private Label label48;
        private GroupBox groupBox6;
        private Label label43;
        private ComboBox comboBox14;
        private ComboBox comboBox3;
        private Label label44;
        private Label label32;
        private ComboBox comboBox15;
        private ComboBox comboBox4;
        private Label label42;
        private Label label33;
        private ComboBox comboBox13;
        private ComboBox comboBox5;
        private Label label41;
        private Label label34;
        private ComboBox comboBox12;
        private ComboBox comboBox6;
        private Label label40;
        private Label label35;
        private ComboBox comboBox11;
        private ComboBox comboBox7;
        private Label label39;
        private Label label36;
        private ComboBox comboBox10;
        private ComboBox comboBox8;
        private Label label38;
        private Label label37;
        private ComboBox comboBox9;
        private ColorDialog colorDialog1;
        private GroupBox groupBox8;
        private Label label54;
        private NumericUpDown numericUpDown28;
        private Label label55;
        private NumericUpDown numericUpDown29;
        private Label label56;
        private NumericUpDown numericUpDown30;
        private Label label57;
        private NumericUpDown numericUpDown31;
        private RadioButton radioButton3;
        private RadioButton radioButton4;
        private Label label58;
        private NumericUpDown numericUpDown32;
        private Label label53;
        private NumericUpDown numericUpDown27;
        private Label label52;
        private NumericUpDown numericUpDown26;
        private Label label51;
        private NumericUpDown numericUpDown25;
        private Label label50;
        private NumericUpDown numericUpDown24;
        private RadioButton radioButton2;
        private RadioButton radioButton1;
        private Button button10;
        private Button button18;
        private Button button17;
        private Button button16;
        private Button button15;
        private Label label60;
        private TextBox textBox1;
        private Label label61;
        private TextBox textBox2;
        private TabPage tabPage4;
        private GroupBox groupBox9;
        private CheckBox checkBox1;
        private Button button14;
        private Button button13;
        private Button button12;
        private Button button11;
        private Label label59;
        private Button button9;
        private Label label49;
        private TabPage tabPage5;
        private GroupBox groupBox4;
        private Label label62;
        private ComboBox comboBox20;
        private GroupBox groupBox3;
        private Label label23;
        private PictureBox pictureBox1;
        private Button button8;
        private Label label22;
        private Button button7;
        private Button button6;
        private Label label21;
        private Button button5;
        private Label label20;
        private Label label19;
        private ComboBox comboBox1;
        private TransparentTrackbar trackBar1;
        private GroupBox groupBox10;
        private PictureBox pictureBox2;
        private GroupBox groupBox11;
        private GroupBox groupBox12;
        private TransparentTrackbar trackBar2;
        private Label label65;
        private Label label66;
        private Label label64;
        private Label label63;

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies every setting from fireBirdConfigs into its control, shows or hides panels by
        /// firmware version, and re-enables the tab control. The optional error flag marks the
        /// single retry made after a failed fill.
        /// </summary>
        private void ConfigComponentInit(bool error = false)
        {
            // Nothing is filled when no device is open. In that case getStickData is left
            // unchanged.
            if (!ConnectionInterface.Connected()) return;
            try
            {
                // Pauses the polling task so that it doesn't send requests while the controls are
                // being set.
                getStickData = false;
                // Each of these buttons is enabled only when the first entry of the matching
                // threshold array is not 0xFFFF.
                button2.Enabled = fireBirdConfigs.lx_threshold[0] != 0xFFFF;
                button3.Enabled = fireBirdConfigs.rx_threshold[0] != 0xFFFF;
                // The firmware version is shown as four hex digits, for example 0x0107 becomes
                // "0x0107". The MAC bytes appear as dash-separated hex pairs.
                textBox1.Text = "0x" + fireBirdConfigs.firmware_version.ToString("X4");
                textBox2.Text = BitConverter.ToString(fireBirdConfigs.mac_address);
                Console.WriteLine(fireBirdConfigs.rumbleFixed);
                // Angle corrections are cast to decimal. A value outside a control's
                // Minimum–Maximum range throws ArgumentOutOfRangeException and sends the method to
                // its catch block.
                numericUpDown2.Value = (decimal) fireBirdConfigs.l_angle_corrections[0];
                numericUpDown5.Value = (decimal) fireBirdConfigs.l_angle_corrections[1];
                numericUpDown3.Value = (decimal) fireBirdConfigs.l_angle_corrections[2];
                numericUpDown6.Value = (decimal) fireBirdConfigs.l_angle_corrections[3];
                numericUpDown1.Value = (decimal) fireBirdConfigs.l_angle_corrections[4];
                numericUpDown7.Value = (decimal) fireBirdConfigs.l_angle_corrections[5];
                numericUpDown4.Value = (decimal) fireBirdConfigs.l_angle_corrections[6];
                numericUpDown8.Value = (decimal) fireBirdConfigs.l_angle_corrections[7];
                numericUpDown15.Value = (decimal) fireBirdConfigs.r_angle_corrections[0];
                numericUpDown12.Value = (decimal) fireBirdConfigs.r_angle_corrections[1];
                numericUpDown14.Value = (decimal) fireBirdConfigs.r_angle_corrections[2];
                numericUpDown11.Value = (decimal) fireBirdConfigs.r_angle_corrections[3];
                numericUpDown16.Value = (decimal) fireBirdConfigs.r_angle_corrections[4];
                numericUpDown10.Value = (decimal) fireBirdConfigs.r_angle_corrections[5];
                numericUpDown13.Value = (decimal) fireBirdConfigs.r_angle_corrections[6];
                numericUpDown9.Value = (decimal) fireBirdConfigs.r_angle_corrections[7];
                // Only the first entry of each deadzone array is shown.
                numericUpDown18.Value = fireBirdConfigs.l_deadzone[0];
                numericUpDown19.Value = fireBirdConfigs.r_deadzone[0];
                numericUpDown20.Value = fireBirdConfigs.lx_sensitivity;
                numericUpDown21.Value = fireBirdConfigs.ly_sensitivity;
                numericUpDown22.Value = fireBirdConfigs.rx_sensitivity;
                numericUpDown23.Value = fireBirdConfigs.ry_sensitivity;
                numericUpDown17.Value = fireBirdConfigs.l_smoothing;
                numericUpDown24.Value = (decimal) fireBirdConfigs.l_snapbackfix_angle_range;
                numericUpDown25.Value = fireBirdConfigs.l_snapbackfix_distance_range;
                numericUpDown26.Value = fireBirdConfigs.l_snapbackfix_sampling_count;
                // Mode 0 checks radioButton2, and any other mode value checks radioButton1. The
                // right stick uses radioButton3 and radioButton4 in the same way.
                radioButton2.Checked = fireBirdConfigs.l_snapbackfix_mode == 0;
                radioButton1.Checked = fireBirdConfigs.l_snapbackfix_mode != 0;
                numericUpDown27.Value = fireBirdConfigs.l_snapbackfix_smoothing;
                numericUpDown32.Value = fireBirdConfigs.r_smoothing;
                numericUpDown31.Value = (decimal) fireBirdConfigs.r_snapbackfix_angle_range;
                numericUpDown30.Value = fireBirdConfigs.r_snapbackfix_distance_range;
                numericUpDown29.Value = fireBirdConfigs.r_snapbackfix_sampling_count;
                radioButton3.Checked = fireBirdConfigs.r_snapbackfix_mode == 0;
                radioButton4.Checked = fireBirdConfigs.r_snapbackfix_mode != 0;
                numericUpDown28.Value = fireBirdConfigs.r_snapbackfix_smoothing;
                // usb_mode is used directly as a list index, so a value past the combo's item
                // count throws and takes the catch path.
                comboBox1.SelectedIndex = fireBirdConfigs.usb_mode;
                // Each Switch colour is stored as three bytes in red, green, blue order.
                button5.BackColor = Color.FromArgb(fireBirdConfigs.switch_controller_color[0], fireBirdConfigs.switch_controller_color[1], fireBirdConfigs.switch_controller_color[2]);
                button6.BackColor = Color.FromArgb(fireBirdConfigs.switch_button_color[0], fireBirdConfigs.switch_button_color[1], fireBirdConfigs.switch_button_color[2]);
                button7.BackColor = Color.FromArgb(fireBirdConfigs.switch_l_grip_color[0], fireBirdConfigs.switch_l_grip_color[1], fireBirdConfigs.switch_l_grip_color[2]);
                button8.BackColor = Color.FromArgb(fireBirdConfigs.switch_r_grip_color[0], fireBirdConfigs.switch_r_grip_color[1], fireBirdConfigs.switch_r_grip_color[2]);
                Console.WriteLine(fireBirdConfigs.led_color[4]);
                button11.BackColor = GetColorFromGRB(fireBirdConfigs.led_color[0]);
                button12.BackColor = GetColorFromGRB(fireBirdConfigs.led_color[0]);
                button13.BackColor = GetColorFromGRB(fireBirdConfigs.led_color[0]);
                button14.BackColor = GetColorFromGRB(fireBirdConfigs.led_color[0]);
                // button9 shows led_color[4] using the ×4 channel scaling of GetColorFromGRB.
                button9.BackColor = GetColorFromGRB(fireBirdConfigs.led_color[4]);
                // The four player LED buttons end up with led_color[0..3] decoded by
                // GetColorFromGRB2, which scales each channel by 8.
                button11.BackColor = GetColorFromGRB2(fireBirdConfigs.led_color[0]);
                button12.BackColor = GetColorFromGRB2(fireBirdConfigs.led_color[1]);
                button13.BackColor = GetColorFromGRB2(fireBirdConfigs.led_color[2]);
                button14.BackColor = GetColorFromGRB2(fireBirdConfigs.led_color[3]);
                // The check box is ticked only when player_led_mode is 0.
                checkBox1.Checked = fireBirdConfigs.player_led_mode == 0;
                // Device remap codes are turned into combo indexes by ConvertKeyMapInput. An
                // unknown code shows as index 0.
                comboBox2.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[0]);
                comboBox3.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[1]);
                comboBox4.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[2]);
                comboBox5.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[3]);
                comboBox16.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[4]);
                comboBox17.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[5]);
                comboBox18.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[6]);
                comboBox19.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[7]);
                comboBox6.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[8]);
                comboBox7.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[9]);
                comboBox8.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[10]);
                comboBox9.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[11]);
                comboBox10.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[12]);
                comboBox11.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[13]);
                comboBox12.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[14]);
                comboBox13.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[15]);
                comboBox15.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[16]);
                comboBox14.SelectedIndex = ConvertKeyMapInput(fireBirdConfigs.button_remap[17]);
                // Rumble settings exist only from firmware 0x0105. On older firmware the group is
                // disabled and the combo is set to its first entry.
                groupBox4.Enabled = fireBirdConfigs.firmware_version >= 0x0105;
                if (fireBirdConfigs.firmware_version >= 0x0105)
                {
                    comboBox20.SelectedIndex = fireBirdConfigs.rumble_mode;
                }
                else
                {
                    comboBox20.SelectedIndex = 0;
                }
                // From firmware 0x0107 the snapback filter trackbars and graph groups replace the
                // older deadzone/sensitivity and snapback groups. The two sets are always shown
                // exclusively.
                if (fireBirdConfigs.firmware_version >= 0x0107)
                {
                    groupBox5.Visible = groupBox8.Visible = false;
                    groupBox10.Visible = groupBox11.Visible = groupBox12.Visible = true;
                    trackBar1.Value = fireBirdConfigs.l_snapbackfilter;
                    trackBar2.Value = fireBirdConfigs.r_snapbackfilter;
                }
                else
                {
                    groupBox10.Visible = groupBox11.Visible = groupBox12.Visible = false;
                    groupBox5.Visible = groupBox8.Visible = true;
                }
                ProconPreviewUpdate();

                // The tab control is enabled and polling resumed only after every control has been
                // filled without error.
                tabControl1.Enabled = true;
                getStickData = true;
            } catch (Exception)
            {
                // On the first failure the settings are reset with ResetConfigs and filling is
                // retried once with error set. If that retry also fails, the tab control is
                // disabled and polling resumed, so there are never more than two attempts.
                if(error)
                {
                    tabControl1.Enabled = false;
                    getStickData = true;
                    return;
                }
                fireBirdConfigs.ResetConfigs();
                ConfigComponentInit(true);
            }
        }

        /// <summary>
        /// Unpacks a value laid out as G in bits 16–23, R in bits 8–15 and B in bits 0–7,
        /// multiplies each channel by 4 and clamps it at 255. For example, 0x203F10 gives R 252, G
        /// 128 and B 64.
        /// </summary>
        private Color GetColorFromGRB(uint grb)
        {
            return Color.FromArgb(Math.Min((int) ((grb >> 8 & 0xFF) * 4), 255), Math.Min((int) ((grb >> 16 & 0xFF) * 4), 255), Math.Min((int) ((grb & 0xFF) * 4), 255));
        }

        /// <summary>
        /// Reverse of GetColorFromGRB: each channel is divided by 4 and packed in G, R, B order.
        /// The low two bits are lost, so R 253 packs to 63 and reads back as 252.
        /// </summary>
        private uint GetGRBFromColor(Color rgb)
        {
            return (uint) ((rgb.B / 4) | (rgb.R / 4 << 8) | (rgb.G / 4 << 16));
        }

        /// <summary>
        /// Same unpacking as GetColorFromGRB but with ×8 scaling. For example, a channel of 0x20
        /// gives 256, which is clamped to 255.
        /// </summary>
        private Color GetColorFromGRB2(uint grb)
        {
            return Color.FromArgb(Math.Min((int) ((grb >> 8 & 0xFF) * 8), 255), Math.Min((int) ((grb >> 16 & 0xFF) * 8), 255), Math.Min((int) ((grb & 0xFF) * 8), 255));
        }

        /// <summary>
        /// Reverse of GetColorFromGRB2: channels are divided by 8, so 255 packs to 31 and reads
        /// back as 248.
        /// </summary>
        private uint GetGRBFromColor2(Color rgb)
        {
            return (uint) ((rgb.B / 8) | (rgb.R / 8 << 8) | (rgb.G / 8 << 16));
        }

        /// <summary>
        /// Converts a device button code (0–17) to the combo box index that shows it. The two
        /// functions are inverses over that range, for example code 8 maps to index 4 and
        /// ConvertKeyMapOutput(4) gives 8 again.
        /// </summary>
        private int ConvertKeyMapInput(int index)
        {
            switch (index)
            {
                case 0 : return 0;
                case 1 : return 1;
                case 2 : return 2;
                case 3 : return 3;
                case 8 : return 4;
                case 9 : return 5;
                case 10 : return 6;
                case 11 : return 7;
                case 16 : return 8;
                case 17 : return 9;
                case 12 : return 10;
                case 13 : return 11;
                case 14 : return 12;
                case 15 : return 13;
                case 4 : return 14;
                case 5 : return 15;
                case 6 : return 16;
                case 7 : return 17;
            }
            // Any code outside 0–17 falls back to index 0.
            return 0;
        }

        /// <summary>
        /// Converts a combo box index back to the device button code, following the exact reverse
        /// of ConvertKeyMapInput's table.
        /// </summary>
        private int ConvertKeyMapOutput(int index)
        {
            switch (index)
            {
                case 0 : return 0;
                case 1 : return 1;
                case 2 : return 2;
                case 3 : return 3;
                case 4 : return 8;
                case 5 : return 9;
                case 6 : return 10;
                case 7 : return 11;
                case 8 : return 16;
                case 9 : return 17;
                case 10 : return 12;
                case 11 : return 13;
                case 12 : return 14;
                case 13 : return 15;
                case 14 : return 4;
                case 15 : return 5;
                case 16 : return 6;
                case 17 : return 7;
            }
            // An index outside 0–17 produces 255.
            return 255;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // The port list holds COM names only, so Form1 talks over the CDC transport.
            ConnectionInterface.ConnectionMethod = ConnectionMethod.CDC;
            // Each point panel is placed inside its base picture box and fills it, so the point's
            // drawing sits on top of the base image.
            StickLPoint.Parent = StickLBase;
            StickLPoint.Dock = DockStyle.Fill;
            Util.EnableDoubleBuffering(StickLPoint);
            StickRPoint.Parent = StickRBase;
            StickRPoint.Dock = DockStyle.Fill;
            Util.EnableDoubleBuffering(StickRPoint);
            // Both centre offsets come from the left base, 8 pixels short of its centre.
            test_base_x = (StickLBase.Width / 2) - 8;
            test_base_y = (StickLBase.Height / 2) - 8;
            Util.EnableDoubleBuffering(tabControl1);
            Util.EnableDoubleBuffering(tabPage1);
            Util.EnableDoubleBuffering(tabPage2);
            Util.EnableDoubleBuffering(tabPage3);
            Util.EnableDoubleBuffering(groupBox6);
            Util.EnableDoubleBuffering(groupBox7);
            // The port search may open a device, and the reload and fill that follow depend on it
            // being open.
            comDeviceSearch();
            fireBirdConfigs.Reload();
            ConfigComponentInit();
            // スティック無段階評価
            Task.Factory.StartNew(() =>
            {
                // Set to uint.MaxValue so the first snapback count read almost always differs and
                // triggers the first graph.
                uint lastSnapbackCnt = uint.MaxValue;
                // The polling loop runs for the life of the process and sleeps 8 ms between
                // passes.
                while (true)
                {
                    try
                    {
                        if (ConnectionInterface.Connected())
                        {
                            if (getStickData)
                            {
                                // スティック無段階評価
                                byte[] resp = ConnectionInterface.GetData(FireBirdOption.ControllerData);
                                // Each axis is a little-endian 16-bit value at offsets 0x12–0x19,
                                // low byte first. For example, bytes 0x00 and 0x08 give 0x800.
                                uint l_x = (uint) (resp[0x12] | (resp[0x13] << 8));
                                uint l_y = (uint) (resp[0x14] | (resp[0x15] << 8));
                                uint r_x = (uint) (resp[0x16] | (resp[0x17] << 8));
                                uint r_y = (uint) (resp[0x18] | (resp[0x19] << 8));
                                // calc distance
                                uint lDist = (uint) Util.CalcDistance(0x800, 0x800, l_x, l_y);
                                uint rDist = (uint) Util.CalcDistance(0x800, 0x800, r_x, r_y); 
                                // calc angle
                                double lNaturalAngle = Util.CalcAngle((int) l_x - 0x800, (int) l_y - 0x800);
                                double rNaturalAngle = Util.CalcAngle((int) r_x - 0x800, (int) r_y - 0x800);
                                // calc deadzone
                                if (lDist < fireBirdConfigs.l_deadzone[0])
                                {
                                    lDist = 0;
                                }
                                else
                                {
                                    lDist = ((lDist - fireBirdConfigs.l_deadzone[0]) * 2048) / (2048 - fireBirdConfigs.l_deadzone[0]);
                                }
                                if (rDist < fireBirdConfigs.r_deadzone[0])
                                {
                                    rDist = 0;
                                }
                                else
                                {
                                    rDist = ((rDist - fireBirdConfigs.r_deadzone[0]) * 2048) / (2048 - fireBirdConfigs.r_deadzone[0]);
                                }
                                // update coordinate
                                lsX = (uint) (0x800 - (int) (Math.Sin(((lNaturalAngle) * (Math.PI / 180.0))) * lDist));
                                lsY = (uint) (0x800 + (int) (Math.Cos(((lNaturalAngle) * (Math.PI / 180.0))) * lDist));
                                rsX = (uint) (0x800 - (int) (Math.Sin((rNaturalAngle) * (Math.PI / 180.0)) * rDist));
                                rsY = (uint) (0x800 + (int) (Math.Cos((rNaturalAngle) * (Math.PI / 180.0)) * rDist));
                                // ホールセンサーの状態
                                resp = ConnectionInterface.GetData(FireBirdOption.ControllerRawData);
                                hallSensorLX = (uint) (resp[0x12] | (resp[0x13] << 8));
                                hallSensorLY = (uint) (resp[0x14] | (resp[0x15] << 8));
                                hallSensorRX = (uint) (resp[0x16] | (resp[0x17] << 8));
                                hallSensorRY = (uint) (resp[0x18] | (resp[0x19] << 8));
                                // Snapbackグラフ生成
                                if (fireBirdConfigs.firmware_version >= 0x0107)
                                {
                                    fireBirdConfigs.snapback_record_exe_cnt_l = ConnectionInterface.GetDataUInt32(FireBirdOption.LsSnapbackCount)[0];
                                    // The record is fetched and redrawn only when the count from
                                    // LsSnapbackCount changes. Otherwise each pass costs just the
                                    // count request.
                                    if (lastSnapbackCnt != fireBirdConfigs.snapback_record_exe_cnt_l)
                                    {
                                        byte[] resp2 = ConnectionInterface.GetData(FireBirdOption.LsSnapbackRecord);
                                        // Plots 128 record bytes on a 256×256 black bitmap, one
                                        // sample every 2 pixels across, with each byte used
                                        // directly as the pixel row (0 at the top, 255 at the
                                        // bottom). A white line marks row 127 and green lines mark
                                        // rows 0x68 and 0x96. A response shorter than 128 bytes
                                        // throws, and the outer catch drops that pass.
                                        Point[] points = new Point[0x80];
                                        Bitmap bitmap = new Bitmap(256, 256);
                                        Graphics g = Graphics.FromImage(bitmap);
                                        g.FillRectangle(Brushes.Black, 0, 0, bitmap.Width, bitmap.Height);
                                        g.DrawLine(Pens.White, 0, 127, 255, 127);
                                        g.DrawLine(Pens.Green, 0, 0x68, 255, 0x68);
                                        g.DrawLine(Pens.Green, 0, 0x96, 255, 0x96);
                                        for (int i = 0; i < 128; i++)
                                        {
                                            points[i] = new Point(i * 2, resp2[i]);
                                        }
                                        g.DrawLines(Pens.Red, points);
                                        g.Dispose();
                                        // The bitmap is swapped in on the UI thread, and the old
                                        // image is disposed only after it has been replaced.
                                        // Invoke blocks the task until this runs.
                                        Invoke(new System.Action(() =>
                                        {
                                            Image previous = pictureBox2.Image;
                                            pictureBox2.Image = bitmap;
                                            previous?.Dispose();
                                        }));
                                    }
                                    // Updated on every pass so that only a later change in the
                                    // count triggers another redraw.
                                    lastSnapbackCnt = fireBirdConfigs.snapback_record_exe_cnt_l;
                                }
                                // After the shared fields are written, both preview panels are
                                // asked to repaint on the UI thread.
                                Invoke(new System.Action(() =>
                                {
                                    StickLPoint.Invalidate();
                                    StickRPoint.Invalidate();
                                }));
                            }
                        }
                        else
                        {
                            // While no device is open, the port search runs on the UI thread
                            // because it changes ComPortListCmb. Reload then runs on the task and
                            // the fill runs back on the UI thread. Errors are ignored, and the
                            // task waits a second before checking again.
                            if(!Disposing)
                            {
                                try
                                {
                                    Invoke(new System.Action(() =>
                                    {
                                        comDeviceSearch();
                                    }));
                                    fireBirdConfigs.Reload();
                                    Invoke(new System.Action(() =>
                                    {
                                        ConfigComponentInit();
                                    }));
                                }
                                catch { }
                                Thread.Sleep(1000);
                            }
                        }
                        
                    } catch (Exception) { }
                    // An exception anywhere in a pass, such as a short response, is swallowed and
                    // the loop carries on.
                    Thread.Sleep(8);
                }
            });
        }

        /// <summary>
        /// Rebuilds the port list and, when exactly one matching device is found, opens it. The
        /// existing connection is closed first, so after this call a device is open only in that
        /// single-match case.
        /// </summary>
        private void comDeviceSearch()
        {
            ConnectionInterface.Close();
            // The name list and the combo entries are cleared together to keep their indexes
            // aligned.
            comPortStr.Clear();
            ComPortListCmb.Items.Clear();
            ComPortListCmb.BeginUpdate();
            // Only ports that both match an ID pair and appear in SerialPort.GetPortNames are
            // listed. Each of the three pairs gets its own label prefix in the combo.
            List<string> arrayComPortName = SerialPort.GetPortNames().ToList();
            List<string> comDeviceArray = ConnectionInterface.ComPortNames("057E", "2009");
            foreach (var comDeviceName in comDeviceArray)
            {
                if (arrayComPortName.Contains(comDeviceName))
                {
                    ComPortListCmb.Items.Add("Proコントローラー(" + comDeviceName + ")");
                    comPortStr.Add(comDeviceName);
                }
            }
            List<string> comDeviceArray2 = ConnectionInterface.ComPortNames("057E", "0337");
            foreach (var comDeviceName in comDeviceArray2)
            {
                if (arrayComPortName.Contains(comDeviceName))
                {
                    ComPortListCmb.Items.Add("コントローラ接続タップ(" + comDeviceName + ")");
                    comPortStr.Add(comDeviceName);
                }
            }
            List<string> comDeviceArray3 = ConnectionInterface.ComPortNames("20D6", "A713");
            foreach (var comDeviceName in comDeviceArray3)
            {
                if (arrayComPortName.Contains(comDeviceName))
                {
                    ComPortListCmb.Items.Add("有線ゲームコントローラー(" + comDeviceName + ")");
                    comPortStr.Add(comDeviceName);
                }
            }
            ComPortListCmb.EndUpdate();
            try
            {
                // With one match the port is opened at once and selection is locked. With several,
                // the user picks one and presses ComConnectBtn.
                if (ComPortListCmb.Items.Count == 1)
                {
                    ComPortListCmb.SelectedIndex = 0;
                    ComPortListCmb.Enabled = false;
                    ComConnectBtn.Enabled = false;
                    ConnectionInterface.Open(comPortStr[0]);
                }
                else if (ComPortListCmb.Items.Count > 1)
                {
                    ComPortListCmb.SelectedIndex = 0;
                    ComPortListCmb.Enabled = true;
                    ComConnectBtn.Enabled = true;
                }
                else
                {
                    // With no match a placeholder entry is shown and both controls are disabled,
                    // while comPortStr stays empty.
                    ComPortListCmb.Items.Add("なし");
                    ComPortListCmb.SelectedIndex = 0;
                    ComPortListCmb.Enabled = false;
                    ComConnectBtn.Enabled = false;
                }
            } catch(Exception)
            {
                // If opening fails, everything is reset to the same placeholder state as when
                // nothing is found.
                ConnectionInterface.Close();
                comPortStr.Clear();
                ComPortListCmb.Items.Clear();
                ComPortListCmb.Items.Add("なし");
                ComPortListCmb.SelectedIndex = 0;
                ComPortListCmb.Enabled = false;
                ComConnectBtn.Enabled = false;
            }
        }

        /// <summary>
        /// Opens the port named COM21 directly, without using the discovered list.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            ConnectionInterface.Open("COM21");
        }

        /// <summary>
        /// Closes the connection when the window closes.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            ConnectionInterface.Close();
        }

        /// <summary>
        /// Starts a background loop that repeatedly reads the processed left stick and moves
        /// StickLPoint to match.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    byte[] resp = ConnectionInterface.GetData(FireBirdOption.ControllerData);
                    // Each axis is scaled by 70/0x800, so 0x800 becomes 70 and the point lands on
                    // test_base_x. A raw 0 gives 0, which places the point 70 pixels toward the
                    // higher side of the centre.
                    double coordinateX = (uint) (resp[0x12] | (resp[0x13] << 8)) / (0x800 / 70.0);
                    double coordinateY = (uint) (resp[0x14] | (resp[0x15] << 8)) / (0x800 / 70.0);
                    Invoke(new System.Action(() =>
                    {
                        StickLPoint.Left = test_base_x - ((int) coordinateX) + 70;
                        StickLPoint.Top = test_base_y - ((int) coordinateY) + 70;
                    }));
                }
            });
        }

        /// <summary>
        /// Sends 32 LED entries all set to 0x202020, which packs 0x20 into each of the three
        /// channels.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            uint[] leds = new uint[32];
            for (int i = 0; i < 32; i++)
            {
                leds[i] = 0x202020;
            }
            ConnectionInterface.SetData(FireBirdOption.LedColors, leds);
        }

        /// <summary>
        /// Closes any open connection and opens the port at the combo's selected index, relying on
        /// comPortStr and the combo entries sharing indexes. It then locks the selection and
        /// refills the controls. The Count check keeps the placeholder entry from being used as an
        /// index.
        /// </summary>
        private void ComConnectBtn_Click(object sender, EventArgs e)
        {
            if (comPortStr.Count > 0)
            {
                ConnectionInterface.Close();
                ConnectionInterface.Open(comPortStr[ComPortListCmb.SelectedIndex]);
                ComPortListCmb.Enabled = false;
                ComConnectBtn.Enabled = false;
                ConfigComponentInit();
            }
        }

        /// <summary>
        /// The search closes the connection first, so the fill that follows shows values only if
        /// the search opened a single matching device.
        /// </summary>
        private void ComPortReloadBtn_Click(object sender, EventArgs e)
        {
            comDeviceSearch();
            ConfigComponentInit();
        }
    }
}
