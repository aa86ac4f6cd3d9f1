/*
 * Pushes edits made on the form's colour buttons, combo boxes, numeric boxes, check box and radio
 * buttons into fireBirdConfigs with one device update call per edit, and runs the right-stick
 * angle calibration on a background task. Nearly every handler follows the same protocol around
 * the shared getStickData flag: return at once if it is clear, store the new value, clear the
 * flag, wait 32 ms, call the matching Update method, then set the flag again. Because of that
 * early return, controls that change while the flag is down (for example when ConfigComponentInit
 * refreshes the form during calibration) do not write back to the device. The cancel buttons only
 * raise lsCancel or rsCancel, which the calibration task polls, and the four controller colour
 * edits also redraw the preview image.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;

namespace FireBird_Config_Tool
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Sets the controller body colour. The dialog opens on the button's current colour, and
        /// the colour it holds afterwards becomes both the button's BackColor and entries 0, 1 and
        /// 2 (R, G, B) of switch_controller_color. BackColor has to be set before
        /// ProconPreviewUpdate runs, because the preview takes its tints from button5 through
        /// button8 and not from fireBirdConfigs.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            // While getStickData is clear, as it is during every write in this file, the click
            // does nothing at all, not even opening the dialog.
            if (!getStickData)
            {
                return;
            }
            colorDialog1.Color = ((Button)sender).BackColor;
            colorDialog1.ShowDialog();
            ((Button)sender).BackColor = colorDialog1.Color;
            fireBirdConfigs.switch_controller_color[0] = colorDialog1.Color.R;
            fireBirdConfigs.switch_controller_color[1] = colorDialog1.Color.G;
            fireBirdConfigs.switch_controller_color[2] = colorDialog1.Color.B;
            // This is the write order every setter here uses: flag down, 32 ms pause, one Update
            // call, flag up. If the Update call throws, the flag stays clear and every guarded
            // handler in this file keeps returning early.
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateSwProPadColor();
            getStickData = true;
            ProconPreviewUpdate();
        }

        /// <summary>
        /// Same flow as button5_Click for the face-button colour. The colour is stored in
        /// switch_button_color and sent with UpdateSwProButtonColor, and the preview tints its
        /// button layer from button6.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            colorDialog1.Color = ((Button)sender).BackColor;
            colorDialog1.ShowDialog();
            ((Button)sender).BackColor = colorDialog1.Color;
            fireBirdConfigs.switch_button_color[0] = colorDialog1.Color.R;
            fireBirdConfigs.switch_button_color[1] = colorDialog1.Color.G;
            fireBirdConfigs.switch_button_color[2] = colorDialog1.Color.B;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateSwProButtonColor();
            getStickData = true;
            ProconPreviewUpdate();
        }

        /// <summary>
        /// Left grip colour, stored in switch_l_grip_color. The preview draws it on the left grip
        /// layer at x = 4.
        /// </summary>
        private void button7_Click(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            colorDialog1.Color = ((Button)sender).BackColor;
            colorDialog1.ShowDialog();
            ((Button)sender).BackColor = colorDialog1.Color;
            fireBirdConfigs.switch_l_grip_color[0] = colorDialog1.Color.R;
            fireBirdConfigs.switch_l_grip_color[1] = colorDialog1.Color.G;
            fireBirdConfigs.switch_l_grip_color[2] = colorDialog1.Color.B;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateSwProLGripColor();
            getStickData = true;
            ProconPreviewUpdate();
        }

        /// <summary>
        /// Right grip colour, stored in switch_r_grip_color. The preview draws it on the right grip
        /// layer at x = 152.
        /// </summary>
        private void button8_Click(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            colorDialog1.Color = ((Button)sender).BackColor;
            colorDialog1.ShowDialog();
            ((Button)sender).BackColor = colorDialog1.Color;
            fireBirdConfigs.switch_r_grip_color[0] = colorDialog1.Color.R;
            fireBirdConfigs.switch_r_grip_color[1] = colorDialog1.Color.G;
            fireBirdConfigs.switch_r_grip_color[2] = colorDialog1.Color.B;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateSwProRGripColor();
            getStickData = true;
            ProconPreviewUpdate();
        }

        /// <summary>
        /// The list position itself is the usb_mode value, so the first entry stores 0 and the
        /// third stores 2. A SelectedIndex of -1 (nothing selected) wraps to 255 under C#'s default
        /// unchecked int-to-byte cast.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.usb_mode = (byte)((ComboBox)sender).SelectedIndex;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateUsbMode();
            getStickData = true;
        }

        /// <summary>
        /// Starts the right-stick angle calibration. The four action buttons are disabled and
        /// button18, which raises rsCancel, is enabled. A task then measures the stick's real angle
        /// at each of eight 45° targets and stores one correction per target in
        /// r_angle_corrections. The handler itself returns at once: every wait and device write
        /// happens on the task, and label and form updates are sent back to the UI thread with
        /// Invoke.
        /// </summary>
        private void button3_Click_1(object sender, EventArgs e)
        {
            button1.Enabled = false;
            button2.Enabled = false;
            button3.Enabled = false;
            button4.Enabled = false;
            button18.Enabled = true;
            // angleList[i] ends up holding the mean measured angle, in degrees, for target i * 45.
            double[] angleList = new double[8];
            Task.Factory.StartNew(() =>
            {
                // Catches a cancel that arrived between the click and the task starting. rsCancel
                // is cleared again only in the continuation below.
                if (rsCancel)
                {
                    this.Invoke(new Action(() =>
                    {
                        label10.Text = "キャリブレーションを中断しました。";
                    }));
                    return;
                }
                // Each accepted direction needs this many good samples in a row, 8 ms apart, so
                // the stick must be held for at least about one second.
                uint dataSampleCnt = 128;
                // All eight corrections are zeroed and sent before anything is measured. The form
                // is then refreshed from them while the flag is still clear, so the refresh cannot
                // fire the setters above.
                for (int i = 0; i < 8; i++)
                {
                    fireBirdConfigs.r_angle_corrections[i] = 0;
                }
                getStickData = false;
                Thread.Sleep(32);
                fireBirdConfigs.UpdateRsAngleCorrections();
                this.Invoke(new Action(() =>
                {
                    ConfigComponentInit(false);
                }));
                getStickData = true;
                // Targets run 0°, 45°, … 315° in order. Each one is retried until a batch is
                // accepted, and its correction is written before the next prompt.
                for (int i = 0; i < 8; i++)
                {
                    if (rsCancel)
                    {
                        this.Invoke(new Action(() =>
                        {
                            label10.Text = "キャリブレーションを中断しました。";
                        }));
                        return;
                    }
                    this.Invoke(new Action(() =>
                    {
                        label10.Text = string.Format("スティックを{0}°の方向に倒してください。", i * 45);
                    }));
                    // Gives one second after the prompt to move the stick before sampling starts.
                    Thread.Sleep(1000);
                    double diff = 0;
                    // Retry loop: each pass takes one batch of samples and either accepts it
                    // (break) or starts over (continue). Only a cancel leaves it any other way.
                    for (; ; )
                    {
                        if (rsCancel)
                        {
                            this.Invoke(new Action(() =>
                            {
                                label10.Text = "キャリブレーションを中断しました。";
                            }));
                            return;
                        }
                        Thread.Sleep(100);
                        // The spread bounds are reset on every attempt. Starting them at 360 and
                        // -360 lets the first sample set both.
                        double angleMinimum = 360;
                        double angleMaximum = -360;
                        uint distance = 0;
                        diff = 0;
                        angleList[i] = 0;
                        for (int j = 0; j < dataSampleCnt; j++)
                        {
                            if (rsCancel)
                            {
                                this.Invoke(new Action(() =>
                                {
                                    label10.Text = "キャリブレーションを中断しました。";
                                }));
                                return;
                            }
                            // Distance from the centre point (2048, 2048). A sample closer than
                            // 1792 means the stick is not pushed far enough out, and the whole
                            // batch is thrown away.
                            distance = (uint)Util.CalcDistance(2048, 2048, rsX, rsY);
                            if (distance < 1792)
                            {
                                break;
                            }
                            double angleNow = Util.CalcAngle(((int)rsX - 2048), ((int)rsY - 2048));
                            // For the 0° target, readings above 180 are moved to negative values,
                            // so a mix such as 359° and 1° averages to 0° instead of 180°.
                            if (i == 0 && angleNow > 180)
                            {
                                angleNow = angleNow - 360;
                            }
                            // The sum keeps the absolute angle. The offset from the target worked
                            // out next is used only to measure wobble.
                            angleList[i] += angleNow;
                            // Offset from the target, folded so that values above 180 become
                            // negative. At target 45°, a reading of 44 gives -1 and a reading of
                            // 300 gives 255 - 360 = -105.
                            angleNow = angleNow - i * 45;
                            if (angleNow > 180)
                            {
                                angleNow = angleNow - 360;
                            }
                            if (angleNow < angleMinimum)
                            {
                                angleMinimum = angleNow;
                            }
                            if (angleNow > angleMaximum)
                            {
                                angleMaximum = angleNow;
                            }
                            // Spread of the offsets seen so far in this batch. A spread above 180
                            // is folded (358 becomes 2) to handle offsets that straddle the ±180
                            // boundary, and more than 4° of wobble rejects the batch.
                            diff = angleMaximum - angleMinimum;
                            if (diff > 180)
                            {
                                diff = Math.Abs(diff - 360);
                            }
                            if (diff > 4)
                            {
                                break;
                            }
                            Thread.Sleep(8);
                        }
                        // The code below these two checks is reached only when all 128 samples
                        // passed, which is why the sum is divided by the full count.
                        if (distance < 1792)
                        {
                            continue;
                        }
                        if (diff > 4)
                        {
                            continue;
                        }

                        angleList[i] = angleList[i] / dataSampleCnt;
                        // Rejects a batch whose mean lies within 22° of any earlier target's mean,
                        // counting wraparound: 10° and 350° are 20° apart. This turns away a stick
                        // still resting in an earlier direction.
                        for (int j = 0; j < i; j++)
                        {
                            diff = Math.Abs(angleList[i] - angleList[j]);
                            if (diff > 180)
                            {
                                diff = Math.Abs(diff - 360);
                            }
                            if (diff < 22)
                            {
                                break;
                            }
                        }
                        // The first target has nothing to compare against, so it is accepted once
                        // it passes the wobble test. For later targets, diff still holds the last
                        // comparison when no earlier mean was close.
                        if (i == 0)
                        {
                            break;
                        }
                        if (diff < 22)
                        {
                            continue;
                        }

                        break;
                    }

                    // The correction is target minus measured mean, wrapped into -180..180. For
                    // example, at target 90° a mean of 87.5° gives +2.5, and at target 315° a mean
                    // of 318° gives -3.
                    diff = i * 45 - angleList[i];
                    if (diff > 180)
                    {
                        diff = diff - 360;
                    }
                    if (diff < -180)
                    {
                        diff = diff + 360;
                    }
                    fireBirdConfigs.r_angle_corrections[i] = (float)diff;
                    // Each correction is sent as soon as it is known. The form refresh happens
                    // inside the same flag-down window used when the corrections were zeroed.
                    getStickData = false;
                    Thread.Sleep(32);
                    Console.WriteLine(Util.CalcAngle(((int)rsX - 2048), ((int)rsY - 2048)));
                    Console.WriteLine(diff);
                    fireBirdConfigs.UpdateRsAngleCorrections();
                    this.Invoke(new Action(() =>
                    {
                        ConfigComponentInit(false);
                    }));
                    getStickData = true;
                }

                // Reached only after all eight targets are accepted. Every early return leaves the
                // abort message in label10 instead.
                this.Invoke(new Action(() =>
                {
                    label10.Text = "キャリブレーションが完了しました。";
                }));
            }).ContinueWith((b) =>
            {
                // Runs after the task however it ended, including a cancel return or an exception.
                // button2 and button3 come back only when the first entry of their threshold array
                // is not 0xFFFF, and button18 is disabled again.
                this.Invoke(new Action(() =>
                {
                    button1.Enabled = true;
                    button2.Enabled = fireBirdConfigs.lx_threshold[0] != 0xFFFF ? true : false;
                    button3.Enabled = fireBirdConfigs.rx_threshold[0] != 0xFFFF ? true : false;
                    button4.Enabled = true;
                    button18.Enabled = false;
                }));
                // A write that threw may have left the flag clear.
                getStickData = true;
                // Clearing rsCancel here lets the next calibration start. If it stayed set, the
                // next run would stop at its first check.
                rsCancel = false;
            });
        }

        private void button10_Click(object sender, EventArgs e)
        {
            Console.WriteLine(Math.Sin(0));
            Console.WriteLine(Math.Cos(0));
            Console.WriteLine(Math.Sin(Math.PI / 4));
            Console.WriteLine(Math.Cos(Math.PI / 4));
            Console.WriteLine(Math.Sin(Math.PI / 2));
            Console.WriteLine(Math.Cos(Math.Round(Math.PI / 2, 3)));
            Console.WriteLine(Math.Sin(Math.Round(Math.PI * 3 / 4, 3)));
            Console.WriteLine(Math.Cos(Math.Round(Math.PI * 3 / 4, 3)));
        }

        private void label24_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The uint cast truncates any fraction in the box's decimal toward zero, and a negative
        /// value would throw OverflowException.
        /// </summary>
        private void numericUpDown17_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.l_smoothing = (uint)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateLsSmoothing();
            getStickData = true;
        }

        /// <summary>
        /// Only the first entry of l_deadzone is written here.
        /// </summary>
        private void numericUpDown18_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.l_deadzone[0] = (uint)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateLsDeadZone();
            getStickData = true;
        }

        /// <summary>
        /// Right-stick counterpart of the dead-zone handler above. It likewise writes only
        /// r_deadzone[0].
        /// </summary>
        private void numericUpDown19_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.r_deadzone[0] = (uint)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateRsDeadZone();
            getStickData = true;
        }

        /// <summary>
        /// The byte cast drops any fraction, and a value outside 0 to 255 throws OverflowException
        /// from the decimal conversion.
        /// </summary>
        private void numericUpDown20_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.lx_sensitivity = (byte)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateLxSensitivity();
            getStickData = true;
        }

        /// <summary>
        /// Y-axis counterpart for the left stick, using the same byte cast.
        /// </summary>
        private void numericUpDown21_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.ly_sensitivity = (byte)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateLySensitivity();
            getStickData = true;
        }

        /// <summary>
        /// Right-stick X sensitivity, using the same byte cast and its limits.
        /// </summary>
        private void numericUpDown22_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.rx_sensitivity = (byte)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateRxSensitivity();
            getStickData = true;
        }

        /// <summary>
        /// Right-stick Y sensitivity, the last of the four sensitivity setters.
        /// </summary>
        private void numericUpDown23_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.ry_sensitivity = (byte)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateRySensitivity();
            getStickData = true;
        }

        /// <summary>
        /// Builds a 211 × 150 preview of the controller from five resource bitmaps. Four layers are
        /// recoloured to the colours currently on button5 through button8. Then the shadow, body,
        /// buttons and both grips are drawn in that order, so later layers cover earlier ones.
        /// </summary>
        private void ProconPreviewUpdate()
        {
            Bitmap bmp = new Bitmap(211, 150);
            Graphics g = Graphics.FromImage(bmp);
            Bitmap pbase = Properties.Resources.procon;
            Bitmap pbutton = Properties.Resources.procon_button;
            Bitmap plg = Properties.Resources.procon_lg;
            Bitmap prg = Properties.Resources.procon_rg;
            Bitmap pshadow = Properties.Resources.procon_shadow;
            Color c1 = button5.BackColor;
            Color c2 = button6.BackColor;
            Color c3 = button7.BackColor;
            Color c4 = button8.BackColor;
            Console.WriteLine(pbase.Width);
            // Each pixel keeps its own alpha but takes the button colour's RGB. The layer's shape
            // and soft edges survive, while its shading becomes a flat tint.
            for (int i = 0; i < pbase.Width; i++)
            {
                for (int j = 0; j < pbase.Height; j++)
                {
                    Color pix = pbase.GetPixel(i, j);
                    Color cd = Color.FromArgb(pix.A, c1);
                    pbase.SetPixel(i, j, cd);
                }
            }
            for (int i = 0; i < pbutton.Width; i++)
            {
                for (int j = 0; j < pbutton.Height; j++)
                {
                    Color pix = pbutton.GetPixel(i, j);
                    Color cd = Color.FromArgb(pix.A, c2);
                    pbutton.SetPixel(i, j, cd);
                }
            }
            for (int i = 0; i < plg.Width; i++)
            {
                for (int j = 0; j < plg.Height; j++)
                {
                    Color pix = plg.GetPixel(i, j);
                    Color cd = Color.FromArgb(pix.A, c3);
                    plg.SetPixel(i, j, cd);
                }
            }
            for (int i = 0; i < prg.Width; i++)
            {
                for (int j = 0; j < prg.Height; j++)
                {
                    Color pix = prg.GetPixel(i, j);
                    Color cd = Color.FromArgb(pix.A, c4);
                    prg.SetPixel(i, j, cd);
                }
            }
            // The shadow goes at the origin. The body is centred horizontally (x = 105 - width / 2
            // on the 211-wide canvas) at y = 4, and the buttons and grips go at fixed offsets.
            g.DrawImage(pshadow, 0, 0, pshadow.Width, pshadow.Height);
            g.DrawImage(pbase, bmp.Width / 2 - pbase.Width / 2, 4, pbase.Width, pbase.Height);
            g.DrawImage(pbutton, 36, 23, pbutton.Width, pbutton.Height);
            g.DrawImage(plg, 4, 47, plg.Width, plg.Height);
            g.DrawImage(prg, 152, 47, prg.Width, prg.Height);
            g.Dispose();
            // Each resource read above is a fresh copy, so all of them are released here.
            pbase.Dispose();
            pbutton.Dispose();
            plg.Dispose();
            prg.Dispose();
            pshadow.Dispose();
            // The old image is disposed only after the picture box holds the new one, so the
            // control never points at a disposed image.
            Image previous = pictureBox1.Image;
            pictureBox1.Image = bmp;
            previous?.Dispose();
        }

        /// <summary>
        /// Maps the list position through ConvertKeyMapOutput and stores it in button_remap slot 0.
        /// Combo box numbers do not follow slot numbers: comboBox2–5 fill slots 0–3, comboBox16–19
        /// fill 4–7, comboBox6–9 fill 8–11, comboBox10–13 fill 12–15, comboBox15 fills 16 and
        /// comboBox14 fills 17.
        /// </summary>
        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            // Every remap handler ends in the same UpdateKeyMaps call; only the slot index
            // differs.
            fireBirdConfigs.button_remap[0] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 1 of button_remap.
        /// </summary>
        private void comboBox3_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[1] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 2 of button_remap.
        /// </summary>
        private void comboBox4_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[2] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 3, the last slot set by the first group of combo boxes.
        /// </summary>
        private void comboBox5_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[3] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 8: the comboBox6–9 group starts here, after the four slots handled by
        /// comboBox16–19.
        /// </summary>
        private void comboBox6_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[8] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 9.
        /// </summary>
        private void comboBox7_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[9] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 10.
        /// </summary>
        private void comboBox8_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[10] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 11.
        /// </summary>
        private void comboBox9_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[11] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 16. Note that comboBox15 comes before comboBox14 in slot order.
        /// </summary>
        private void comboBox15_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[16] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 17, the highest slot written in this file.
        /// </summary>
        private void comboBox14_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[17] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 12, the first of the comboBox10–13 group.
        /// </summary>
        private void comboBox10_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[12] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 13.
        /// </summary>
        private void comboBox11_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[13] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 14.
        /// </summary>
        private void comboBox12_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[14] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 15.
        /// </summary>
        private void comboBox13_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[15] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 4, filling the gap between the comboBox2–5 and comboBox6–9 groups.
        /// </summary>
        private void comboBox16_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[4] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 5.
        /// </summary>
        private void comboBox17_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[5] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 6.
        /// </summary>
        private void comboBox18_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[6] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// Slot 7.
        /// </summary>
        private void comboBox19_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.button_remap[7] = (byte)ConvertKeyMapOutput(((ComboBox)sender).SelectedIndex);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateKeyMaps();
            getStickData = true;
        }

        /// <summary>
        /// LED entry 4 is converted with GetGRBFromColor, while entries 0 to 3 in the next four
        /// handlers use GetGRBFromColor2. The preview is not redrawn for LED colours.
        /// </summary>
        private void button9_Click_1(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            colorDialog1.Color = ((Button)sender).BackColor;
            colorDialog1.ShowDialog();
            ((Button)sender).BackColor = colorDialog1.Color;
            fireBirdConfigs.led_color[4] = GetGRBFromColor(colorDialog1.Color);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateLedColors();
            getStickData = true;
        }

        /// <summary>
        /// LED entry 0. Each LED change sends the same UpdateLedColors call, whichever entry
        /// changed.
        /// </summary>
        private void button11_Click(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            colorDialog1.Color = ((Button)sender).BackColor;
            colorDialog1.ShowDialog();
            ((Button)sender).BackColor = colorDialog1.Color;
            fireBirdConfigs.led_color[0] = GetGRBFromColor2(colorDialog1.Color);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateLedColors();
            getStickData = true;
        }

        /// <summary>
        /// LED entry 1.
        /// </summary>
        private void button12_Click(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            colorDialog1.Color = ((Button)sender).BackColor;
            colorDialog1.ShowDialog();
            ((Button)sender).BackColor = colorDialog1.Color;
            fireBirdConfigs.led_color[1] = GetGRBFromColor2(colorDialog1.Color);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateLedColors();
            getStickData = true;
        }

        /// <summary>
        /// LED entry 2.
        /// </summary>
        private void button13_Click(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            colorDialog1.Color = ((Button)sender).BackColor;
            colorDialog1.ShowDialog();
            ((Button)sender).BackColor = colorDialog1.Color;
            fireBirdConfigs.led_color[2] = GetGRBFromColor2(colorDialog1.Color);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateLedColors();
            getStickData = true;
        }

        /// <summary>
        /// LED entry 3.
        /// </summary>
        private void button14_Click(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            colorDialog1.Color = ((Button)sender).BackColor;
            colorDialog1.ShowDialog();
            ((Button)sender).BackColor = colorDialog1.Color;
            fireBirdConfigs.led_color[3] = GetGRBFromColor2(colorDialog1.Color);
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateLedColors();
            getStickData = true;
        }

        /// <summary>
        /// The mapping is inverted: checked stores 0 and unchecked stores 1.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.player_led_mode = ((CheckBox)sender).Checked ? (byte)0 : (byte)1;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdatePlayerLedMode();
            getStickData = true;
        }

        /// <summary>
        /// Right-stick counterpart of numericUpDown17, truncated by the same uint cast.
        /// </summary>
        private void numericUpDown32_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.r_smoothing = (uint)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateRsSmoothing();
            getStickData = true;
        }

        /// <summary>
        /// Stored as a float, so a fractional value from the box is kept, unlike the uint fields.
        /// </summary>
        private void numericUpDown24_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.l_snapbackfix_angle_range = (float)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateLsSnapBackFixAngleRange();
            getStickData = true;
        }

        /// <summary>
        /// The uint cast drops any fraction of the distance range.
        /// </summary>
        private void numericUpDown25_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.l_snapbackfix_distance_range = (uint)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateLsSnapBackFixDistanceRange();
            getStickData = true;
        }

        /// <summary>
        /// The value goes into l_snapbackfix_sampling_count but is sent with
        /// UpdateLsSnapBackFixSamplingRate.
        /// </summary>
        private void numericUpDown26_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.l_snapbackfix_sampling_count = (uint)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateLsSnapBackFixSamplingRate();
            getStickData = true;
        }

        /// <summary>
        /// CheckedChanged fires both when this button gains its check and when it loses it. Either
        /// way the mode follows this button: checked gives 0 and unchecked gives 1.
        /// </summary>
        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.l_snapbackfix_mode = ((RadioButton)sender).Checked ? (byte)0 : (byte)1;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateLsSnapBackFixMode();
            getStickData = true;
        }

        /// <summary>
        /// Its box can be edited only while radioButton1 is checked (see
        /// radioButton1_CheckedChanged).
        /// </summary>
        private void numericUpDown27_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.l_snapbackfix_smoothing = (uint)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateLsSnapBackFixSmoothing();
            getStickData = true;
        }

        /// <summary>
        /// Right-stick angle range, kept as a float like the left one.
        /// </summary>
        private void numericUpDown31_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.r_snapbackfix_angle_range = (float)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateRsSnapBackFixAngleRange();
            getStickData = true;
        }

        /// <summary>
        /// Right-stick distance range, truncated by the uint cast.
        /// </summary>
        private void numericUpDown30_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.r_snapbackfix_distance_range = (uint)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateRsSnapBackFixDistanceRange();
            getStickData = true;
        }

        /// <summary>
        /// Right-stick sampling count, sent with UpdateRsSnapBackFixSamplingRate.
        /// </summary>
        private void numericUpDown29_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.r_snapbackfix_sampling_count = (uint)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateRsSnapBackFixSamplingRate();
            getStickData = true;
        }

        /// <summary>
        /// Same inverted checked-to-mode mapping as radioButton2, for the right stick.
        /// </summary>
        private void radioButton3_CheckedChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.r_snapbackfix_mode = ((RadioButton)sender).Checked ? (byte)0 : (byte)1;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateRsSnapBackFixMode();
            getStickData = true;
        }

        /// <summary>
        /// Its box is enabled only while radioButton4 is checked.
        /// </summary>
        private void numericUpDown28_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            fireBirdConfigs.r_snapbackfix_smoothing = (uint)((NumericUpDown)sender).Value;
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.UpdateRsSnapBackFixSmoothing();
            getStickData = true;
        }

        /// <summary>
        /// Runs ResetConfigs, waits 500 ms, then calls Reload, all with the flag down. The form is
        /// refreshed from fireBirdConfigs last.
        /// </summary>
        private void button10_Click_1(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }
            getStickData = false;
            Thread.Sleep(32);
            fireBirdConfigs.ResetConfigs();
            Thread.Sleep(500);
            fireBirdConfigs.Reload();
            getStickData = true;
            ConfigComponentInit(false);
        }

        /// <summary>
        /// Enables the left snap-back smoothing box only while this button is checked. No device
        /// write happens here, so there is no flag check.
        /// </summary>
        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            numericUpDown27.Enabled = ((RadioButton)sender).Checked;
        }

        /// <summary>
        /// Right-stick counterpart: it gates numericUpDown28.
        /// </summary>
        private void radioButton4_CheckedChanged(object sender, EventArgs e)
        {
            numericUpDown28.Enabled = ((RadioButton)sender).Checked;
        }

        /// <summary>
        /// Only raises lsCancel and disables itself. Nothing here waits for the calibration to
        /// stop.
        /// </summary>
        private void button15_Click(object sender, EventArgs e)
        {
            lsCancel = true;
            button15.Enabled = false;
        }

        /// <summary>
        /// Raises the same lsCancel flag as button15.
        /// </summary>
        private void button16_Click(object sender, EventArgs e)
        {
            lsCancel = true;
            button16.Enabled = false;
        }

        /// <summary>
        /// Raises rsCancel, the flag button18 also sets. The right-stick task checks it before each
        /// target, each batch and each sample.
        /// </summary>
        private void button17_Click(object sender, EventArgs e)
        {
            rsCancel = true;
            button17.Enabled = false;
        }

        /// <summary>
        /// Enabled by button3_Click_1 when calibration starts and disabled again by that method's
        /// continuation.
        /// </summary>
        private void button18_Click(object sender, EventArgs e)
        {
            rsCancel = true;
            button18.Enabled = false;
        }
    }
}
