/*
 * Sends the rumble mode and the left and right snapback filter strengths to the controller when
 * their controls change, and plots a recorded left-stick snapback trace. Each setting handler
 * ignores events while getStickData is false. It clears the flag for the pause and the send, then
 * sets it again, so the other handlers in this file return early during that window. The plot
 * reads 128 bytes and draws them as a red line on a 256 by 256 bitmap.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace FireBird_Config_Tool
{
    public partial class Form1 : Form
    {
        private void comboBox20_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(!getStickData)
            {
                return;
            }

            fireBirdConfigs.rumble_mode = (byte)(sender as ComboBox).SelectedIndex;
            getStickData = false;

            Thread.Sleep(32);
            fireBirdConfigs.UpdateRumbleMode();

            getStickData = true;
        }

        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }

            fireBirdConfigs.l_snapbackfilter = (byte)(sender as TrackBar).Value;
            getStickData = false;

            Thread.Sleep(32);
            fireBirdConfigs.UpdateLsSnapbackFilter();

            getStickData = true;
        }

        private void button19_Click(object sender, EventArgs e)
        {
            // Each of the first 128 bytes becomes a y pixel with x at twice its index, so index 10
            // holding 200 plots at (20, 200), below the white midline at 127; fewer than 128 bytes
            // would throw.
            byte[] plotData = ConnectionInterface.GetData(FireBirdOption.LsSnapbackRecord);

            Point[] pointsArray = new Point[128];

            Bitmap bitmap = new Bitmap(256, 256);

            Graphics g = Graphics.FromImage(bitmap);

            g.FillRectangle(Brushes.Black, 0, 0, bitmap.Width, bitmap.Height);
            g.DrawLine(Pens.White, 0, 127, 255, 127);
            g.DrawLine(Pens.Green, 0, 104, 255, 104);
            g.DrawLine(Pens.Green, 0, 150, 255, 150);

            for (int loop = 0; loop < 128; loop++)
            {
                pointsArray[loop] = new Point(loop * 2, plotData[loop]);
            }

            g.DrawLines(Pens.Red, pointsArray);

            g.Dispose();

            // The new image is assigned before the old one is disposed, so the picture box never
            // shows a disposed bitmap.
            Image previous = pictureBox2.Image;
            pictureBox2.Image = bitmap;
            previous?.Dispose();
        }

        private void trackBar2_Scroll(object sender, EventArgs e)
        {
            if (!getStickData)
            {
                return;
            }

            fireBirdConfigs.r_snapbackfilter = (byte)(sender as TrackBar).Value;
            getStickData = false;

            Thread.Sleep(32);
            fireBirdConfigs.UpdateRsSnapbackFilter();

            getStickData = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
