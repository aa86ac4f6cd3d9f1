using System;
using System.Drawing;
using System.Windows.Forms;

namespace FireBird_Config_Tool
{
    public partial class Form1
    {
        // Creates the controls declared in Form1.cs. Ranges are set before handlers are wired, so
        // no ValueChanged fires while the form is built.
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            SuspendLayout();

            T Add<T>(Control parent, T c, int x, int y, int w = 0, int h = 0, string text = null) where T : Control
            {
                c.Location = new Point(x, y);
                if (w > 0) c.Width = w;
                if (h > 0) c.Height = h;
                if (text != null) c.Text = text;
                parent.Controls.Add(c);
                return c;
            }
            Label Lbl(Control parent, int x, int y, string text) => Add(parent, new Label { AutoSize = true }, x, y, 0, 0, text);
            NumericUpDown Num(Control parent, int x, int y, decimal min, decimal max, int places, EventHandler changed)
            {
                // Ranges cover every value ConfigComponentInit can assign; an out-of-range value
                // would take its reset path.
                var n = Add(parent, new NumericUpDown { Minimum = min, Maximum = max, DecimalPlaces = places, Increment = places > 0 ? 0.1m : 1m }, x, y, 110);
                n.ValueChanged += changed;
                return n;
            }
            Button Btn(Control parent, int x, int y, int w, int h, string text, EventHandler click, bool enabled = true)
            {
                var b = Add(parent, new Button { Enabled = enabled }, x, y, w, h, text);
                b.Click += click;
                return b;
            }
            // One labelled row of a settings group.
            NumericUpDown Row(Control parent, int row, out Label label, string text, decimal min, decimal max, int places, EventHandler changed)
            {
                label = Lbl(parent, 10, 24 + row * 28, text);
                return Num(parent, 190, 22 + row * 28, min, max, places, changed);
            }
            // Angle-correction slot k (target k * 45 degrees), laid out in two columns of four.
            NumericUpDown Angle(Control parent, int slot, out Label label, EventHandler changed)
            {
                label = Lbl(parent, 10 + slot / 4 * 170, 24 + slot % 4 * 28, (slot * 45) + "°");
                return Num(parent, 55 + slot / 4 * 170, 22 + slot % 4 * 28, -180, 180, 2, changed);
            }
            ComboBox List(Control parent, int x, int y, int w, object[] items, EventHandler changed)
            {
                // DropDownList: typed text would leave SelectedIndex at -1.
                var c = Add(parent, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, x, y, w);
                c.Items.AddRange(items);
                if (changed != null) c.SelectedIndexChanged += changed;
                return c;
            }
            // Key-map entries in list order, each named by the firmware code it sends.
            object[] keyItems = new object[18];
            for (int i = 0; i < keyItems.Length; i++) keyItems[i] = "Key " + ConvertKeyMapOutput(i);
            // comboBox2..19: position in its group, then the button_remap slot it edits.
            ComboBox Key(Control parent, int pos, int rows, out Label label, int slot, EventHandler changed)
            {
                int x = 10 + pos / rows * 235, y = 24 + pos % rows * 30;
                label = Lbl(parent, x, y, "Key " + slot);
                return List(parent, x + 80, y - 3, 130, keyItems, changed);
            }
            // USB and rumble modes are sent as the list index; any byte the device reports has an entry.
            object[] modeItems = new object[256];
            for (int i = 0; i < modeItems.Length; i++) modeItems[i] = i.ToString();

            ComPortListCmb = List(this, 12, 13, 300, new object[0], null);
            ComConnectBtn = Btn(this, 320, 11, 80, 25, "接続", ComConnectBtn_Click);
            ComPortReloadBtn = Btn(this, 406, 11, 80, 25, "再検索", ComPortReloadBtn_Click);
            tabControl1 = Add(this, new TabControl(), 12, 44, 756, 600);
            tabPage1 = new TabPage("スティック");
            tabPage2 = new TabPage("スティック設定");
            tabPage3 = new TabPage("キー設定");
            tabPage4 = new TabPage("LED");
            tabPage5 = new TabPage("その他");
            tabControl1.TabPages.AddRange(new[] { tabPage1, tabPage2, tabPage3, tabPage4, tabPage5 });

            // Stick tab. Both bases share one size (test_base_x/y come from StickLBase); Form1_Load
            // docks the transparent point panels into them.
            StickLBase = Add(tabPage1, new PictureBox { BorderStyle = BorderStyle.FixedSingle }, 100, 10, 160, 160);
            StickRBase = Add(tabPage1, new PictureBox { BorderStyle = BorderStyle.FixedSingle }, 470, 10, 160, 160);
            StickLPoint = Add(tabPage1, new Panel { BackColor = Color.Transparent }, 100, 10, 160, 160);
            StickLPoint.Paint += StickLPoint_Paint;
            StickRPoint = Add(tabPage1, new Panel { BackColor = Color.Transparent }, 470, 10, 160, 160);
            StickRPoint.Paint += StickRPoint_Paint;
            groupBox1 = Add(tabPage1, new GroupBox(), 6, 180, 360, 340, "Lスティック");
            numericUpDown2 = Angle(groupBox1, 0, out label2, numericUpDown2_ValueChanged);
            numericUpDown5 = Angle(groupBox1, 1, out label5, numericUpDown5_ValueChanged);
            numericUpDown3 = Angle(groupBox1, 2, out label3, numericUpDown3_ValueChanged);
            numericUpDown6 = Angle(groupBox1, 3, out label6, numericUpDown6_ValueChanged);
            numericUpDown1 = Angle(groupBox1, 4, out label1, numericUpDown1_ValueChanged);
            numericUpDown7 = Angle(groupBox1, 5, out label7, numericUpDown7_ValueChanged);
            numericUpDown4 = Angle(groupBox1, 6, out label4, numericUpDown4_ValueChanged);
            numericUpDown8 = Angle(groupBox1, 7, out label8, numericUpDown8_ValueChanged);
            button1 = Btn(groupBox1, 10, 140, 220, 28, "スティックキャリブレーション", button1_Click_1);
            button15 = Btn(groupBox1, 240, 140, 100, 28, "キャンセル", button15_Click, false);
            button2 = Btn(groupBox1, 10, 175, 220, 28, "角度補正キャリブレーション", button2_Click_1, false);
            button16 = Btn(groupBox1, 240, 175, 100, 28, "キャンセル", button16_Click, false);
            label9 = Add(groupBox1, new Label(), 10, 215, 340, 110);
            groupBox2 = Add(tabPage1, new GroupBox(), 376, 180, 360, 340, "Rスティック");
            numericUpDown15 = Angle(groupBox2, 0, out label17, numericUpDown15_ValueChanged);
            numericUpDown12 = Angle(groupBox2, 1, out label14, numericUpDown12_ValueChanged);
            numericUpDown14 = Angle(groupBox2, 2, out label16, numericUpDown14_ValueChanged);
            numericUpDown11 = Angle(groupBox2, 3, out label13, numericUpDown11_ValueChanged);
            numericUpDown16 = Angle(groupBox2, 4, out label18, numericUpDown16_ValueChanged);
            numericUpDown10 = Angle(groupBox2, 5, out label12, numericUpDown10_ValueChanged);
            numericUpDown13 = Angle(groupBox2, 6, out label15, numericUpDown13_ValueChanged);
            numericUpDown9 = Angle(groupBox2, 7, out label11, numericUpDown9_ValueChanged);
            button4 = Btn(groupBox2, 10, 140, 220, 28, "スティックキャリブレーション", button4_Click);
            button17 = Btn(groupBox2, 240, 140, 100, 28, "キャンセル", button17_Click, false);
            button3 = Btn(groupBox2, 10, 175, 220, 28, "角度補正キャリブレーション", button3_Click_1, false);
            button18 = Btn(groupBox2, 240, 175, 100, 28, "キャンセル", button18_Click, false);
            label10 = Add(groupBox2, new Label(), 10, 215, 340, 110);

            // Stick settings tab. groupBox10-12 take the place of groupBox5/8 from firmware 0x0107.
            groupBox5 = Add(tabPage2, new GroupBox(), 6, 6, 360, 262, "スティック設定");
            numericUpDown17 = Row(groupBox5, 0, out label24, "Lスムージング", 0, uint.MaxValue, 0, numericUpDown17_ValueChanged);
            label24.Click += label24_Click;
            numericUpDown32 = Row(groupBox5, 1, out label58, "Rスムージング", 0, uint.MaxValue, 0, numericUpDown32_ValueChanged);
            numericUpDown18 = Row(groupBox5, 2, out label25, "Lデッドゾーン", 0, 2047, 0, numericUpDown18_ValueChanged);
            numericUpDown19 = Row(groupBox5, 3, out label26, "Rデッドゾーン", 0, 2047, 0, numericUpDown19_ValueChanged);
            numericUpDown20 = Row(groupBox5, 4, out label27, "LX感度", 0, 255, 0, numericUpDown20_ValueChanged);
            numericUpDown21 = Row(groupBox5, 5, out label28, "LY感度", 0, 255, 0, numericUpDown21_ValueChanged);
            numericUpDown22 = Row(groupBox5, 6, out label29, "RX感度", 0, 255, 0, numericUpDown22_ValueChanged);
            numericUpDown23 = Row(groupBox5, 7, out label30, "RY感度", 0, 255, 0, numericUpDown23_ValueChanged);
            groupBox8 = Add(tabPage2, new GroupBox(), 376, 6, 360, 320, "スナップバック補正");
            // The L and R radio pairs need separate parents to stay independent.
            Panel snapL = Add(groupBox8, new Panel(), 4, 18, 352, 148);
            Panel snapR = Add(groupBox8, new Panel(), 4, 168, 352, 148);
            radioButton2 = Add(snapL, new RadioButton { AutoSize = true }, 10, 2, 0, 0, "L モード0");
            radioButton2.CheckedChanged += radioButton2_CheckedChanged;
            radioButton1 = Add(snapL, new RadioButton { AutoSize = true }, 190, 2, 0, 0, "L モード1");
            radioButton1.CheckedChanged += radioButton1_CheckedChanged;
            numericUpDown24 = Row(snapL, 1, out label50, "角度範囲", 0, 360, 2, numericUpDown24_ValueChanged);
            numericUpDown25 = Row(snapL, 2, out label51, "距離範囲", 0, uint.MaxValue, 0, numericUpDown25_ValueChanged);
            numericUpDown26 = Row(snapL, 3, out label52, "サンプリング数", 0, uint.MaxValue, 0, numericUpDown26_ValueChanged);
            numericUpDown27 = Row(snapL, 4, out label53, "スムージング", 0, uint.MaxValue, 0, numericUpDown27_ValueChanged);
            numericUpDown27.Enabled = false;
            radioButton3 = Add(snapR, new RadioButton { AutoSize = true }, 10, 2, 0, 0, "R モード0");
            radioButton3.CheckedChanged += radioButton3_CheckedChanged;
            radioButton4 = Add(snapR, new RadioButton { AutoSize = true }, 190, 2, 0, 0, "R モード1");
            radioButton4.CheckedChanged += radioButton4_CheckedChanged;
            numericUpDown31 = Row(snapR, 1, out label57, "角度範囲", 0, 360, 2, numericUpDown31_ValueChanged);
            numericUpDown30 = Row(snapR, 2, out label56, "距離範囲", 0, uint.MaxValue, 0, numericUpDown30_ValueChanged);
            numericUpDown29 = Row(snapR, 3, out label55, "サンプリング数", 0, uint.MaxValue, 0, numericUpDown29_ValueChanged);
            numericUpDown28 = Row(snapR, 4, out label54, "スムージング", 0, uint.MaxValue, 0, numericUpDown28_ValueChanged);
            numericUpDown28.Enabled = false;
            groupBox10 = Add(tabPage2, new GroupBox { Visible = false }, 6, 6, 272, 284, "スナップバック記録");
            pictureBox2 = Add(groupBox10, new PictureBox(), 8, 20, 256, 256);
            groupBox11 = Add(tabPage2, new GroupBox { Visible = false }, 376, 6, 360, 90, "Lスナップバックフィルター");
            groupBox12 = Add(tabPage2, new GroupBox { Visible = false }, 376, 102, 360, 90, "Rスナップバックフィルター");
            trackBar1 = Add(groupBox11, new TransparentTrackbar { Minimum = 0, Maximum = 255, TickFrequency = 16 }, 40, 22, 280);
            trackBar1.Scroll += trackBar1_Scroll;
            label63 = Lbl(groupBox11, 10, 30, "0");
            label64 = Lbl(groupBox11, 322, 30, "255");
            trackBar2 = Add(groupBox12, new TransparentTrackbar { Minimum = 0, Maximum = 255, TickFrequency = 16 }, 40, 22, 280);
            trackBar2.Scroll += trackBar2_Scroll;
            label65 = Lbl(groupBox12, 10, 30, "0");
            label66 = Lbl(groupBox12, 322, 30, "255");

            // Key tab: each combo edits the button_remap slot its label names.
            groupBox6 = Add(tabPage3, new GroupBox(), 6, 6, 480, 240, "キー割り当て");
            comboBox2 = Key(groupBox6, 0, 7, out label31, 0, comboBox2_SelectedIndexChanged);
            comboBox3 = Key(groupBox6, 1, 7, out label32, 1, comboBox3_SelectedIndexChanged);
            comboBox4 = Key(groupBox6, 2, 7, out label33, 2, comboBox4_SelectedIndexChanged);
            comboBox5 = Key(groupBox6, 3, 7, out label34, 3, comboBox5_SelectedIndexChanged);
            comboBox6 = Key(groupBox6, 4, 7, out label35, 8, comboBox6_SelectedIndexChanged);
            comboBox7 = Key(groupBox6, 5, 7, out label36, 9, comboBox7_SelectedIndexChanged);
            comboBox8 = Key(groupBox6, 6, 7, out label37, 10, comboBox8_SelectedIndexChanged);
            comboBox9 = Key(groupBox6, 7, 7, out label38, 11, comboBox9_SelectedIndexChanged);
            comboBox10 = Key(groupBox6, 8, 7, out label39, 12, comboBox10_SelectedIndexChanged);
            comboBox11 = Key(groupBox6, 9, 7, out label40, 13, comboBox11_SelectedIndexChanged);
            comboBox12 = Key(groupBox6, 10, 7, out label41, 14, comboBox12_SelectedIndexChanged);
            comboBox13 = Key(groupBox6, 11, 7, out label42, 15, comboBox13_SelectedIndexChanged);
            comboBox14 = Key(groupBox6, 12, 7, out label43, 17, comboBox14_SelectedIndexChanged);
            comboBox15 = Key(groupBox6, 13, 7, out label44, 16, comboBox15_SelectedIndexChanged);
            groupBox7 = Add(tabPage3, new GroupBox(), 6, 252, 480, 90, "キー割り当て");
            comboBox16 = Key(groupBox7, 0, 2, out label45, 4, comboBox16_SelectedIndexChanged);
            comboBox17 = Key(groupBox7, 1, 2, out label46, 5, comboBox17_SelectedIndexChanged);
            comboBox18 = Key(groupBox7, 2, 2, out label47, 6, comboBox18_SelectedIndexChanged);
            comboBox19 = Key(groupBox7, 3, 2, out label48, 7, comboBox19_SelectedIndexChanged);

            // LED tab.
            groupBox9 = Add(tabPage4, new GroupBox(), 6, 6, 360, 150, "LED");
            label59 = Lbl(groupBox9, 10, 30, "LED 1-4");
            button11 = Btn(groupBox9, 100, 24, 40, 28, "", button11_Click);
            button12 = Btn(groupBox9, 150, 24, 40, 28, "", button12_Click);
            button13 = Btn(groupBox9, 200, 24, 40, 28, "", button13_Click);
            button14 = Btn(groupBox9, 250, 24, 40, 28, "", button14_Click);
            label49 = Lbl(groupBox9, 10, 70, "LED 5");
            button9 = Btn(groupBox9, 100, 64, 40, 28, "", button9_Click_1);
            checkBox1 = Add(groupBox9, new CheckBox { AutoSize = true }, 10, 108, 0, 0, "プレイヤーLEDモード0");
            checkBox1.CheckedChanged += checkBox1_CheckedChanged;
            colorDialog1 = new ColorDialog();

            // Other tab: USB mode, Switch colours, rumble and device info.
            groupBox3 = Add(tabPage5, new GroupBox(), 6, 6, 460, 240, "Switch");
            label19 = Lbl(groupBox3, 10, 28, "USBモード");
            comboBox1 = List(groupBox3, 100, 25, 120, modeItems, comboBox1_SelectedIndexChanged);
            label20 = Lbl(groupBox3, 10, 68, "本体");
            button5 = Btn(groupBox3, 100, 62, 60, 28, "", button5_Click);
            label21 = Lbl(groupBox3, 10, 108, "ボタン");
            button6 = Btn(groupBox3, 100, 102, 60, 28, "", button6_Click);
            label22 = Lbl(groupBox3, 10, 148, "Lグリップ");
            button7 = Btn(groupBox3, 100, 142, 60, 28, "", button7_Click);
            label23 = Lbl(groupBox3, 10, 188, "Rグリップ");
            button8 = Btn(groupBox3, 100, 182, 60, 28, "", button8_Click);
            pictureBox1 = Add(groupBox3, new PictureBox(), 235, 60, 211, 150);
            groupBox4 = Add(tabPage5, new GroupBox(), 6, 252, 460, 60, "振動");
            label62 = Lbl(groupBox4, 10, 28, "振動モード");
            comboBox20 = List(groupBox4, 100, 25, 120, modeItems, comboBox20_SelectedIndexChanged);
            label60 = Lbl(tabPage5, 16, 330, "ファームウェア");
            textBox1 = Add(tabPage5, new TextBox { ReadOnly = true }, 110, 327, 120);
            label61 = Lbl(tabPage5, 16, 360, "MAC");
            textBox2 = Add(tabPage5, new TextBox { ReadOnly = true }, 110, 357, 160);
            button10 = Btn(tabPage5, 16, 395, 120, 28, "設定初期化", button10_Click_1);

            ClientSize = new Size(780, 656);
            Text = "FireBird Config Tool";
            Load += Form1_Load;
            FormClosed += Form1_FormClosed;
            ResumeLayout(false);
        }
    }
}
