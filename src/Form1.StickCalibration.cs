/*
 * Runs guided calibration routines for the two analog sticks on background tasks, plus the
 * handlers that write per-direction angle corrections. Full calibration for either stick averages
 * a neutral reading, then learns which raw direction points up-left. It records the axis extremes
 * while the user circles the gate, then bins distances into 32 angular sectors and four diagonals,
 * and writes everything to fireBirdConfigs. Angle calibration zeroes the eight corrections and
 * measures each 45° direction in turn. Every device write clears getStickData, waits 32 ms, calls
 * an Update method and sets the flag again; the numeric handlers return early while it is false.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace FireBird_Config_Tool
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Left-stick full calibration. Disables the calibration buttons, then runs four blocking
        /// stages on a thread-pool task: neutral average, up-left direction, gate extremes, and
        /// sector distances. It reads hallSensorLX/LY directly and reports progress in label9.
        /// Results are written only after every stage finishes, so a cancel part-way leaves
        /// fireBirdConfigs untouched.
        /// </summary>
        private void button1_Click_1(object sender, EventArgs e)//Lスティックキャリブレーション
        {
            // While the task runs, button15 is the only one of these five buttons left enabled;
            // the continuation below reverses this.
            button1.Enabled = false;
            button2.Enabled = false;
            button3.Enabled = false;
            button4.Enabled = false;
            button15.Enabled = true;

            // Only the first overSamples entries are filled and read. The buffers are reused by
            // the up-left stage, which overwrites them.
            uint[] xDatas= new uint[4096];
            uint[] yDatas= new uint[4096];
            // The work sleeps and loops on hallSensorLX/LY, so it runs off the UI thread. Every
            // label change is marshalled back with Invoke.
            Task.Factory.StartNew(() =>
            {
                // Each stage polls lsCancel the same way: show the stopped message and return from
                // the task. The continuation still runs and clears lsCancel.
                if (lsCancel)
                {
                    this.Invoke(new Action(() =>
                    {
                        label9.Text = "キャリブレーションを中断しました。";
                    }));
                    // キャンセル処理
                    return;
                }
                this.Invoke(new Action(() =>
                {
                    label9.Text = "スティックをニュートラルの状態にして待機してください。";
                }));
                // 128 samples at 8 ms apart take roughly one second of neutral readings.
                uint overSamples= 128;
                for (int i = 0; i < overSamples; i++)
                {
                    if (lsCancel)
                    {
                        this.Invoke(new Action(() =>
                        {
                            label9.Text = "キャリブレーションを中断しました。";
                        }));
                        // キャンセル処理
                        return;
                    }
                    xDatas[i] = hallSensorLX;
                    yDatas[i] = hallSensorLY;
                    System.Threading.Thread.Sleep(8);
                }
                // Sums of 128 readings cannot overflow a uint for 12-bit values. For example, 128
                // × 2050 = 262400, divided by 128 gives back 2050.
                uint averageX = 0;
                uint averageY = 0;
                for (int i = 0; i < overSamples; i++)
                {
                    averageX += xDatas[i];
                    averageY += yDatas[i];
                }
                averageX /= overSamples;
                averageY /= overSamples;

                // This is the largest absolute distance of any neutral sample from the average.
                // Max minus Min gives that difference without a negative intermediate, which a
                // uint cannot hold.
                uint deviationX = 0;
                uint deviationY = 0;
                for (int i = 0; i < overSamples; i++)
                {
                    uint x1 = 0;
                    x1 = Math.Max(averageX, xDatas[i]) - Math.Min(averageX, xDatas[i]);
                    if (x1 > deviationX)
                    {
                        deviationX = x1;
                    }
                    x1 = Math.Max(averageY, yDatas[i]) - Math.Min(averageY, yDatas[i]);
                    if (x1 > deviationY)
                    {
                        deviationY = x1;
                    }
                }
                if (lsCancel)
                {
                    this.Invoke(new Action(() =>
                    {
                        label9.Text = "キャリブレーションを中断しました。";
                    }));
                    // キャンセル処理
                    return;
                }
                this.Invoke(new Action(() =>
                {
                    label9.Text = "スティックを左上に軽く倒してください。";
                }));
                // The one-second pause gives the user time to follow the prompt before sampling
                // starts.
                System.Threading.Thread.Sleep(1000);
                // Starting the samples at the average makes the loop condition true, so at least
                // one 128-sample batch is always taken.
                uint sampleX = averageX;
                uint sampleY = averageY;
                // Batches repeat until both averaged axes sit at least 100 counts from neutral.
                // For example, a neutral of 2048 with a sample of 2100 (diff 52) keeps looping,
                // while 1900 (diff 148) passes.
                while (Math.Max(averageX, sampleX) - Math.Min(averageX, sampleX) < 100 || Math.Max(averageY, sampleY) - Math.Min(averageY, sampleY) < 100)
                {
                    sampleX = 0;
                    sampleY = 0;
                    for (int i = 0; i < overSamples; i++)
                    {
                        if (lsCancel)
                        {
                            this.Invoke(new Action(() =>
                            {
                                label9.Text = "キャリブレーションを中断しました。";
                            }));
                            // キャンセル処理
                            return;
                        }
                        xDatas[i] = hallSensorLX;
                        yDatas[i] = hallSensorLY;
                        System.Threading.Thread.Sleep(8);
                    }
                    for (int i = 0; i < overSamples; i++)
                    {
                        sampleX += xDatas[i];
                        sampleY += yDatas[i];
                    }
                    sampleX /= overSamples;
                    sampleY /= overSamples;
                }
                // These flags record whether tilting up-left raises the raw X or Y reading. They
                // decide which extreme goes into threshold slot 0 below.
                bool xUUStick = sampleX > averageX;
                bool yUUStick = sampleY > averageY;

                if (lsCancel)
                {
                    this.Invoke(new Action(() =>
                    {
                        label9.Text = "キャリブレーションを中断しました。";
                    }));
                    // キャンセル処理
                    return;
                }
                this.Invoke(new Action(() =>
                {
                    label9.Text = "スティックを軽めの力でゲートに沿って回してください。";
                }));

                // Minimums start at 4096 and maximums at 0, so the first reading replaces both.
                uint maxX = 0;
                uint minX = 4096;
                uint maxY = 0;
                uint minY = 4096;

                // samplingChapter remembers the last diagonal quadrant seen, and apex counts the
                // crossings between the two opposite diagonals.
                int samplingChapter = 0;
                int apex = 0;
                do
                {
                    if (lsCancel)
                    {
                        this.Invoke(new Action(() =>
                        {
                            label9.Text = "キャリブレーションを中断しました。";
                        }));
                        // キャンセル処理
                        return;
                    }
                    uint judge = 0;
                    // judge is 1 when both axes are at least 100 below neutral and 2 when both are
                    // at least 100 above. Any other position gives 0 and does not change the
                    // chapter.
                    if ((int)averageX - hallSensorLX >= 100 && (int)averageY - hallSensorLY >= 100) judge = 1;
                    else if ((int)averageX - hallSensorLX <= -100 && (int)averageY - hallSensorLY <= -100) judge = 2;
                    else judge = 0;
                    // The chapter is latched from the first reading. If that reading is 0, it
                    // stays 0 and is re-latched on each pass until a diagonal is reached.
                    if (samplingChapter == 0)
                    {
                        samplingChapter = (int)judge;
                    }
                    // A crossing counts only between the two opposite diagonals. The sequence 1 →
                    // 2 → 1 gives apex 2 and ends the loop, meaning the stick travelled around at
                    // least once and came back.
                    if (samplingChapter == 1 && judge == 2)
                    {
                        apex += 1;
                        samplingChapter = 2;
                    }
                    else if (samplingChapter == 2 && judge == 1)
                    {
                        apex += 1;
                        samplingChapter = 1;
                    }
                    // The extremes are tracked on every 8 ms pass of the circling loop, including
                    // passes before the first diagonal.
                    if (maxX < hallSensorLX)
                    {
                        maxX = hallSensorLX;
                    }
                    if (minX > hallSensorLX)
                    {
                        minX = hallSensorLX;
                    }
                    if (maxY < hallSensorLY)
                    {
                        maxY = hallSensorLY;
                    }
                    if (minY > hallSensorLY)
                    {
                        minY = hallSensorLY;
                    }
                    System.Threading.Thread.Sleep(8);
                }
                while (apex < 2);

                // Writes the neutral centres and the extremes to the console output.
                Console.WriteLine(averageX);
                Console.WriteLine(averageY);
                Console.WriteLine(maxX);
                Console.WriteLine(minX);
                Console.WriteLine(maxY);
                Console.WriteLine(minY);

                // The threshold array is laid out as [up-left end, centre, opposite end]. For
                // example, with xUUStick true, maxX 3900 and minX 200, X becomes {3900, avg, 200};
                // with xUUStick false, it becomes {200, avg, 3900}.
                uint[] useLxThreshold = new uint[3] { 0, averageX, 0 };
                if (xUUStick)
                {
                    useLxThreshold[0] = maxX;
                    useLxThreshold[2] = minX;
                }
                else
                {
                    useLxThreshold[2] = maxX;
                    useLxThreshold[0] = minX;
                }

                uint[] useLyThreshold = new uint[3] { 0, averageY, 0 };
                if (yUUStick)
                {
                    useLyThreshold[0] = maxY;
                    useLyThreshold[2] = minY;
                }
                else
                {
                    useLyThreshold[2] = maxY;
                    useLyThreshold[0] = minY;
                }

                // The chapter and apex counters are reused by the sector loop. They are tracked
                // there, but the loop exits only on sector coverage.
                samplingChapter = 0;
                apex = 0;

                // Each of these keeps the largest distance seen within ±2° of one diagonal: L at
                // 45°, Y at 135°, X at 225°, R at 315°.
                uint startingDistancesL = 0;
                uint startingDistancesY = 0;
                uint startingDistancesX = 0;
                uint startingDistancesR = 0;
                // There are 32 sectors of 11.25° each. startingDistances keeps the smallest
                // non-zero distance per sector, and samples counts the accepted readings per
                // sector.
                uint[] startingDistances = new uint[32];
                uint[] samples = new uint[32];

                uint judge2;
                uint tx;
                uint ty;
                uint tDistance;
                double tAngle;
                int samplingCheck;
                do
                {
                    if (lsCancel)
                    {
                        this.Invoke(new Action(() =>
                        {
                            label9.Text = "キャリブレーションを中断しました。";
                        }));
                        // キャンセル処理
                        return;
                    }

                    judge2 = 0;
                    tx = hallSensorLX;
                    ty = hallSensorLY;
                    // Raw readings are mapped through the new thresholds to a scale centred on
                    // 2048. Distance and angle are then measured from that centre, so they reflect
                    // the calibration just computed.
                    tDistance = (uint)Util.CalcDistance(2048, 2048, Util.CalcStick(useLxThreshold, tx), Util.CalcStick(useLyThreshold, ty));
                    tAngle = Util.CalcAngle((int)Util.CalcStick(useLxThreshold, tx) - 2048, (int)Util.CalcStick(useLyThreshold, ty) - 2048);

                    // Readings whose angle lands 5° to 6.25° into a sector, around the sector's
                    // middle, are skipped. For example, 100° gives 100 % 11.25 = 10 and goes to
                    // sector 8, while 50° gives exactly 5 and is dropped.
                    if (tAngle % 11.25 < 5 || tAngle % 11.25 > 6.25)
                    {
                        int s = (int)(tAngle / 11.25);
                        // Zero marks an empty slot, so the first reading always fills it. After
                        // that only a shorter distance replaces it.
                        if (startingDistances[s] == 0 || startingDistances[s] > tDistance)
                        {
                            startingDistances[s] = tDistance;
                        }
                        samples[s]+=1;
                    }


                    // The diagonal windows do not overlap, so at most one branch runs per reading.
                    // judge2 numbers them 1 to 4 in the same order as the distance array.
                    if (Math.Abs(tAngle - 135) < 2)
                    {
                        judge2 = 2;
                        if (startingDistancesY < tDistance)
                        {
                            startingDistancesY = tDistance;
                        }
                    }
                    else if (Math.Abs(tAngle - 315) < 2)
                    {
                        judge2 = 4;
                        if (startingDistancesR < tDistance)
                        {
                            startingDistancesR = tDistance;
                        }
                    }
                    else if (Math.Abs(tAngle - 45) < 2)
                    {
                        judge2 = 1;
                        if (startingDistancesL < tDistance)
                        {
                            startingDistancesL = tDistance;
                        }
                    }
                    else if (Math.Abs(tAngle - 225) < 2)
                    {
                        judge2 = 3;
                        if (startingDistancesX < tDistance)
                        {
                            startingDistancesX = tDistance;
                        }
                    }
                    // The chapter is latched to whichever of 135° or 315° is seen first.
                    // Alternations between the two then bump apex.
                    if (samplingChapter == 0)
                    {
                        if (judge2 == 2 || judge2 == 4)
                        {
                            samplingChapter = (int)judge2;
                        }
                    }
                    if (samplingChapter == 2 && judge2 == 4)
                    {
                        apex += 1;
                        samplingChapter = 4;
                    }
                    else if (samplingChapter == 4 && judge2 == 2)
                    {
                        apex += 1;
                        samplingChapter = 2;
                    }
                    System.Threading.Thread.Sleep(8);



                    // samplingCheck reaches 32 only if no sector has fewer than 3 accepted
                    // readings. The loop keeps sampling until the user has covered the whole
                    // circle.
                    samplingCheck = 0;
                    for (samplingCheck = 0; samplingCheck < 32; samplingCheck++)
                    {
                        if (samples[samplingCheck] < 3) break;
                    }
                } while (samplingCheck < 32);
                // The order L, Y, X, R matches diagonals at 45°, 135°, 225° and 315°.
                uint[] useLsStartingDistances = new uint[4]{
                    startingDistancesL,
                    startingDistancesY,
                    startingDistancesX,
                    startingDistancesR
                };

                // getStickData is cleared and 32 ms pass before the writes. The numeric handlers
                // below ignore changes until it is set again.
                getStickData = false;
                System.Threading.Thread.Sleep(32);

                // The in-memory config is updated first; each Update call then sends its field to
                // the device.
                fireBirdConfigs.lx_threshold = useLxThreshold;
                fireBirdConfigs.ly_threshold = useLyThreshold;

                fireBirdConfigs.l_stanting_distances = useLsStartingDistances;
                fireBirdConfigs.l_stanting_distances_2 = startingDistances;

                fireBirdConfigs.UpdateLxThreshold();
                fireBirdConfigs.UpdateLyThreshold();

                fireBirdConfigs.UpdateLsStantingDistances();
                // The 32-sector distance table is sent only when firmware_version is 263 or
                // higher. With older firmware only the four diagonal distances are written.
                if (fireBirdConfigs.firmware_version >= 263)
                {
                    fireBirdConfigs.UpdateLsStantingDistances2();
                }
                getStickData = true;

                this.Invoke(new Action(() =>
                {
                    label9.Text = "キャリブレーションが完了しました。";
                }));
            }).ContinueWith(b =>
            {
                // ContinueWith runs after completion, cancel or an exception alike. It restores
                // the buttons on the UI thread. button2 and button3 are enabled only when the
                // matching threshold slot 0 is not 65535.
                this.Invoke(new Action(() =>
                {
                    button1.Enabled = true;
                    button2.Enabled = fireBirdConfigs.lx_threshold[0] == 65535 ? false : true;
                    button3.Enabled = fireBirdConfigs.rx_threshold[0] == 65535 ? false : true;
                    button4.Enabled = true;
                    button15.Enabled = false;
                }));
                // A write that threw may have left getStickData clear.
                getStickData = true;
                lsCancel = false;
            });
        }
        /// <summary>
        /// Right-stick full calibration. It follows the same stages and write order as the left
        /// one, but uses hallSensorRX/RY, rsCancel, label10, button17 and the r_/Rx/Ry/Rs config
        /// members.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)//Rスティックキャリブレーション
        {
            button1.Enabled = false;
            button2.Enabled = false;
            button3.Enabled = false;
            button4.Enabled = false;
            button17.Enabled = true;
            uint[] xDatas = new uint[4096];
            uint[] yDatas = new uint[4096];
            Task.Factory.StartNew(() =>
            {
                if (rsCancel)
                {
                    this.Invoke(new Action(() =>
                    {
                        label10.Text = "キャリブレーションを中断しました。";
                    }));
                    // キャンセル処理
                    return;
                }
                this.Invoke(new Action(() =>
                {
                    label10.Text = "スティックをニュートラルの状態にして待機してください。";
                }));
                uint overSamples = 128;
                for (int i = 0; i < overSamples; i++)
                {
                    if (rsCancel)
                    {
                        this.Invoke(new Action(() =>
                        {
                            label10.Text = "キャリブレーションを中断しました。";
                        }));
                        // キャンセル処理
                        return;
                    }
                    xDatas[i] = hallSensorRX;
                    yDatas[i] = hallSensorRY;
                    System.Threading.Thread.Sleep(8);
                }
                uint averageX = 0;
                uint averageY = 0;
                for (int i = 0; i < overSamples; i++)
                {
                    averageX += xDatas[i];
                    averageY += yDatas[i];
                }
                averageX /= overSamples;
                averageY /= overSamples;

                uint deviationX = 0;
                uint deviationY = 0;
                for (int i = 0; i < overSamples; i++)
                {
                    uint x1 = 0;
                    x1 = Math.Max(averageX, xDatas[i]) - Math.Min(averageX, xDatas[i]);
                    if (x1 > deviationX)
                    {
                        deviationX = x1;
                    }
                    x1 = Math.Max(averageY, yDatas[i]) - Math.Min(averageY, yDatas[i]);
                    if (x1 > deviationY)
                    {
                        deviationY = x1;
                    }
                }
                if (rsCancel)
                {
                    this.Invoke(new Action(() =>
                    {
                        label10.Text = "キャリブレーションを中断しました。";
                    }));
                    // キャンセル処理
                    return;
                }
                this.Invoke(new Action(() =>
                {
                    label10.Text = "スティックを左上に軽く倒してください。";
                }));
                System.Threading.Thread.Sleep(1000);
                uint sampleX = averageX;
                uint sampleY = averageY;
                // Unlike the left routine, this up-left stage checks rsCancel once per 128-sample
                // batch rather than once per sample. A cancel can therefore wait about one second
                // to take effect.
                while (Math.Max(averageX, sampleX) - Math.Min(averageX, sampleX) < 100 || Math.Max(averageY, sampleY) - Math.Min(averageY, sampleY) < 100)
                {
                    if (rsCancel)
                    {
                        this.Invoke(new Action(() =>
                        {
                            label10.Text = "キャリブレーションを中断しました。";
                        }));
                        // キャンセル処理
                        return;
                    }
                    sampleX = 0;
                    sampleY = 0;
                    for (int i = 0; i < overSamples; i++)
                    {
                        xDatas[i] = hallSensorRX;
                        yDatas[i] = hallSensorRY;
                        System.Threading.Thread.Sleep(8);
                    }
                    for (int i = 0; i < overSamples; i++)
                    {
                        sampleX += xDatas[i];
                        sampleY += yDatas[i];
                    }
                    sampleX /= overSamples;
                    sampleY /= overSamples;
                }
                bool xUUStick = sampleX > averageX;
                bool yUUStick = sampleY > averageY;

                if (rsCancel)
                {
                    this.Invoke(new Action(() =>
                    {
                        label10.Text = "キャリブレーションを中断しました。";
                    }));
                    // キャンセル処理
                    return;
                }
                this.Invoke(new Action(() =>
                {
                    label10.Text = "スティックを軽めの力でゲートに沿って回してください。";
                }));

                uint maxX = 0;
                uint minX = 4096;
                uint maxY = 0;
                uint minY = 4096;

                int samplingChapter = 0;
                int apex = 0;
                do
                {
                    if (rsCancel)
                    {
                        this.Invoke(new Action(() =>
                        {
                            label10.Text = "キャリブレーションを中断しました。";
                        }));
                        // キャンセル処理
                        return;
                    }
                    uint judge = 0;
                    if ((int)averageX - hallSensorRX >= 100 && (int)averageY - hallSensorRY >= 100) judge = 1;
                    else if ((int)averageX - hallSensorRX <= -100 && (int)averageY - hallSensorRY <= -100) judge = 2;
                    else judge = 0;
                    if (samplingChapter == 0)
                    {
                        samplingChapter = (int)judge;
                    }
                    if (samplingChapter == 1 && judge == 2)
                    {
                        apex += 1;
                        samplingChapter = 2;
                    }
                    else if (samplingChapter == 2 && judge == 1)
                    {
                        apex += 1;
                        samplingChapter = 1;
                    }
                    if (maxX < hallSensorRX)
                    {
                        maxX = hallSensorRX;
                    }
                    if (minX > hallSensorRX)
                    {
                        minX = hallSensorRX;
                    }
                    if (maxY < hallSensorRY)
                    {
                        maxY = hallSensorRY;
                    }
                    if (minY > hallSensorRY)
                    {
                        minY = hallSensorRY;
                    }
                    System.Threading.Thread.Sleep(8);
                }
                while (apex < 2);

                Console.WriteLine(averageX);
                Console.WriteLine(averageY);
                Console.WriteLine(maxX);
                Console.WriteLine(minX);
                Console.WriteLine(maxY);
                Console.WriteLine(minY);

                // The same slot layout as the left stick: slot 0 holds the extreme reached when
                // tilting up-left, chosen by xUUStick and yUUStick.
                uint[] useRxThreshold = new uint[3] { 0, averageX, 0 };
                if (xUUStick)
                {
                    useRxThreshold[0] = maxX;
                    useRxThreshold[2] = minX;
                }
                else
                {
                    useRxThreshold[2] = maxX;
                    useRxThreshold[0] = minX;
                }

                uint[] useRyThreshold = new uint[3] { 0, averageY, 0 };
                if (yUUStick)
                {
                    useRyThreshold[0] = maxY;
                    useRyThreshold[2] = minY;
                }
                else
                {
                    useRyThreshold[2] = maxY;
                    useRyThreshold[0] = minY;
                }

                samplingChapter = 0;
                apex = 0;

                uint startingDistancesL = 0;
                uint startingDistancesY = 0;
                uint startingDistancesX = 0;
                uint startingDistancesR = 0;
                uint[] startingDistances = new uint[32];
                uint[] samples = new uint[32];

                uint judge2;
                uint tx;
                uint ty;
                uint tDistance;
                double tAngle;
                int samplingCheck;
                do
                {
                    if (rsCancel)
                    {
                        this.Invoke(new Action(() =>
                        {
                            label10.Text = "キャリブレーションを中断しました。";
                        }));
                        // キャンセル処理
                        return;
                    }

                    judge2 = 0;
                    tx = hallSensorRX;
                    ty = hallSensorRY;
                    // The sector and diagonal binning match the left routine, with readings mapped
                    // through the right-stick thresholds.
                    tDistance = (uint)Util.CalcDistance(2048, 2048, Util.CalcStick(useRxThreshold, tx), Util.CalcStick(useRyThreshold, ty));
                    tAngle = Util.CalcAngle((int)Util.CalcStick(useRxThreshold, tx) - 2048, (int)Util.CalcStick(useRyThreshold, ty) - 2048);

                    if (tAngle % 11.25 < 5 || tAngle % 11.25 > 6.25)
                    {
                        int s = (int)(tAngle / 11.25);
                        if (startingDistances[s] == 0 || startingDistances[s] > tDistance)
                        {
                            startingDistances[s] = tDistance;
                        }
                        samples[s] += 1;
                    }


                    if (Math.Abs(tAngle - 135) < 2)
                    {
                        judge2 = 2;
                        if (startingDistancesY < tDistance)
                        {
                            startingDistancesY = tDistance;
                        }
                    }
                    else if (Math.Abs(tAngle - 315) < 2)
                    {
                        judge2 = 4;
                        if (startingDistancesR < tDistance)
                        {
                            startingDistancesR = tDistance;
                        }
                    }
                    else if (Math.Abs(tAngle - 45) < 2)
                    {
                        judge2 = 1;
                        if (startingDistancesL < tDistance)
                        {
                            startingDistancesL = tDistance;
                        }
                    }
                    else if (Math.Abs(tAngle - 225) < 2)
                    {
                        judge2 = 3;
                        if (startingDistancesX < tDistance)
                        {
                            startingDistancesX = tDistance;
                        }
                    }
                    if (samplingChapter == 0)
                    {
                        if (judge2 == 2 || judge2 == 4)
                        {
                            samplingChapter = (int)judge2;
                        }
                    }
                    if (samplingChapter == 2 && judge2 == 4)
                    {
                        apex += 1;
                        samplingChapter = 4;
                    }
                    else if (samplingChapter == 4 && judge2 == 2)
                    {
                        apex += 1;
                        samplingChapter = 2;
                    }
                    System.Threading.Thread.Sleep(8);



                    samplingCheck = 0;
                    for (samplingCheck = 0; samplingCheck < 32; samplingCheck++)
                    {
                        if (samples[samplingCheck] < 3) break;
                    }
                } while (samplingCheck < 32);
                uint[] useRsStartingDistances = new uint[4]{
                    startingDistancesL,
                    startingDistancesY,
                    startingDistancesX,
                    startingDistancesR
                };

                // The write sequence matches the left routine. The 32-sector table is again gated
                // on firmware_version 263.
                getStickData = false;
                System.Threading.Thread.Sleep(32);

                fireBirdConfigs.rx_threshold = useRxThreshold;
                fireBirdConfigs.ry_threshold = useRyThreshold;

                fireBirdConfigs.r_stanting_distances = useRsStartingDistances;
                fireBirdConfigs.r_stanting_distances_2 = startingDistances;

                fireBirdConfigs.UpdateRxThreshold();
                fireBirdConfigs.UpdateRyThreshold();

                fireBirdConfigs.UpdateRsStantingDistances();
                if (fireBirdConfigs.firmware_version >= 263)
                {
                    fireBirdConfigs.UpdateRsStantingDistances2();
                }
                getStickData = true;

                this.Invoke(new Action(() =>
                {
                    label10.Text = "キャリブレーションが完了しました。";
                }));
            }).ContinueWith(b =>
            {
                // The button restore is identical to the left routine, except that button17 is
                // disabled and rsCancel is cleared.
                this.Invoke(new Action(() =>
                {
                    button1.Enabled = true;
                    button2.Enabled = fireBirdConfigs.lx_threshold[0] == 65535 ? false : true;
                    button3.Enabled = fireBirdConfigs.rx_threshold[0] == 65535 ? false : true;
                    button4.Enabled = true;
                    button17.Enabled = false;
                }));
                // A write that threw may have left getStickData clear.
                getStickData = true;
                rsCancel = false;
            });
        }

        /// <summary>
        /// Maps a 0–4096 stick value onto 140 pixels and mirrors it. For example, lsX 2048 gives x
        /// = 70, so the 16 px marker sits at test_base_x. A value of 0 shifts it 70 px one way and
        /// 4096 shifts it 70 px the other.
        /// </summary>
        private void StickLPoint_Paint(object sender, PaintEventArgs e)
        {
            float x = lsX / (4096.0f / 140.0f);
            float y = lsY / (4096.0f / 140.0f);
            e.Graphics.DrawImage(Properties.Resources.StickPoint, test_base_x - x + 70, test_base_y - y + 70, 16, 16);
        }

        /// <summary>
        /// The right-stick marker uses the same mapping with rsX/rsY and the same test_base
        /// offsets.
        /// </summary>
        private void StickRPoint_Paint(object sender, PaintEventArgs e)
        {
            float x = rsX / (4096.0f / 140.0f);
            float y = rsY / (4096.0f / 140.0f);
            e.Graphics.DrawImage(Properties.Resources.StickPoint, test_base_x - x + 70, test_base_y - y + 70, 16, 16);
        }

        /// <summary>
        /// Left-stick angle calibration. It clears all eight corrections, then, for each direction
        /// i × 45°, waits for a steady, well-tilted reading and stores the offset between the
        /// target and measured angle. It uses lsX/lsY rather than the raw hall sensor fields. Each
        /// correction is written as soon as it is found.
        /// </summary>
        private void button2_Click_1(object sender, EventArgs e)//Lスティック必要キャリブレーション
        {
            button1.Enabled = false;
            button2.Enabled = false;
            button3.Enabled = false;
            button4.Enabled = false;
            button16.Enabled = true;

            // Holds the averaged measured angle per direction. Earlier entries are used to reject
            // a new direction that lies too close to one already measured.
            double[] angleList = new double[8];
            Task.Factory.StartNew(() =>
            {
                if (lsCancel)
                {
                    this.Invoke(new Action(() =>
                    {
                        label9.Text = "キャリブレーションを中断しました。";
                    }));
                    // キャンセル処理
                    return;
                }
                uint overSamples = 128;
                // Zeroing and writing the corrections first means the measurements are not skewed
                // by old correction values.
                for (int i = 0; i < 8; i++) fireBirdConfigs.l_angle_corrections[i] = 0.0f;
                getStickData = false;
                System.Threading.Thread.Sleep(32);
                fireBirdConfigs.UpdateLsAngleCorrections();
                // ConfigComponentInit runs while getStickData is still false. Any ValueChanged
                // handler below that fires during it returns at once instead of writing.
                this.Invoke(new Action(() =>
                {
                    ConfigComponentInit(false);
                }));
                getStickData = true;
                // The directions are visited in order 0°, 45° and so on up to 315°.
                for (int i = 0; i < 8; i++)
                {
                    double fianalAngleStart=0;
                    double fianalAngleEnd = 0;
                    double fianal;
                    uint distance;
                    double angle;
                    int j;
                    if (lsCancel)
                    {
                        this.Invoke(new Action(() =>
                        {
                            label9.Text = "キャリブレーションを中断しました。";
                        }));
                        // キャンセル処理
                        return;
                    }
                    this.Invoke(new Action(() =>
                    {
                        label9.Text = string.Format("スティックを{0}°の方向に倒してください。", i * 45);
                    }));
                    System.Threading.Thread.Sleep(1000);
                    while (true)
                    {
                        if (lsCancel)
                        {
                            this.Invoke(new Action(() =>
                            {
                                label9.Text = "キャリブレーションを中断しました。";
                            }));
                            // キャンセル処理
                            return;
                        }
                        // Each attempt starts with its accumulators reset. A failed attempt
                        // retries after 100 ms until it succeeds or is cancelled.
                        System.Threading.Thread.Sleep(100);
                        fianalAngleStart = 360;
                        fianalAngleEnd = -360;
                        distance = 0;
                        fianal = 0;
                        angleList[i] = 0;

                        for (j = 0; j < overSamples; j++)
                        {
                            if (lsCancel)
                            {
                                this.Invoke(new Action(() =>
                                {
                                    label9.Text = "キャリブレーションを中断しました。";
                                }));
                                // キャンセル処理
                                return;
                            }
                            // An attempt is abandoned once the stick is inside 2048 × 3.5 / 4 =
                            // 1792 from centre, so only readings near the rim count.
                            distance = (uint)Util.CalcDistance(2048, 2048, lsX, lsY);
                            if (distance < 2048 * 3.5 / 4) break;
                            angle = Util.CalcAngle((int)lsX - 2048, (int)lsY - 2048);
                            // At 0°, angles above 180 are shifted negative so readings either side
                            // of zero average correctly. For example, 359 and 1 become -1 and 1,
                            // averaging 0.
                            if (i == 0 && angle > 180) angle -= 360;
                            angleList[i] += angle;
                            // Relative to the target, the angle is folded into (-180, 180]. The
                            // spread between the lowest and highest reading is then measured, and
                            // an attempt stops once that spread exceeds 4°.
                            angle = angle - i * 45;
                            if (angle > 180) angle -= 360;
                            if (angle < fianalAngleStart) fianalAngleStart = angle;
                            if (angle > fianalAngleEnd) fianalAngleEnd = angle;
                            fianal = fianalAngleEnd - fianalAngleStart;
                            if (fianal > 180) fianal = Math.Abs(fianal - 360);
                            if (fianal > 4.0) break;
                            System.Threading.Thread.Sleep(8);
                        }
                        // Success requires all 128 samples to have stayed at the rim with a spread
                        // of 4° or less. Only then is the sum divided by 128.
                        if (distance >= 2048 * 3.5 / 4 && !(fianal > 4.0))
                        {
                            angleList[i] /= overSamples;
                            // The new direction must lie at least 22° (with wraparound) from every
                            // earlier one. A match below 22° breaks out with fianal still small,
                            // so the attempt repeats.
                            for (int l = 0; l < i; l++)
                            {
                                fianal = Math.Abs(angleList[i] - angleList[l]);
                                if (fianal > 180) fianal = Math.Abs(fianal - 360);
                                if (fianal < 22)
                                {
                                    break;
                                }
                            }
                            if (i == 0 || fianal >= 22)
                            {
                                break;
                            }
                        }
                    }
                    // The correction is the target minus the measured angle, wrapped to within
                    // ±180. For example, a target of 90 and a measurement of 87.5 store 2.5; a
                    // target of 0 and a measurement of 359 give -359, which becomes 1.
                    fianal = i * 45 - angleList[i];
                    if (fianal > 180) fianal -= 360;
                    if (fianal < -180) fianal += 360;
                    fireBirdConfigs.l_angle_corrections[i] = (float)fianal;
                    // Each correction is written under the same getStickData pause, and the
                    // controls are refreshed before the flag is set again.
                    getStickData = false;
                    System.Threading.Thread.Sleep(32);
                    Console.WriteLine(fianal);
                    fireBirdConfigs.UpdateLsAngleCorrections();
                    this.Invoke(new Action(() =>
                    {
                        ConfigComponentInit(false);
                    }));
                    getStickData = true;
                }
                this.Invoke(new Action(() =>
                {
                    label9.Text = "キャリブレーションが完了しました。";
                }));
            }).ContinueWith(b =>
            {
                // The button restore matches the full calibrations, with button16 disabled and
                // lsCancel cleared.
                this.Invoke(new Action(() =>
                {
                    button1.Enabled = true;
                    button2.Enabled = fireBirdConfigs.lx_threshold[0] == 65535 ? false : true;
                    button3.Enabled = fireBirdConfigs.rx_threshold[0] == 65535 ? false : true;
                    button4.Enabled = true;
                    button16.Enabled = false;
                }));
                // A write that threw may have left getStickData clear.
                getStickData = true;
                lsCancel = false;
            });
        }

        /// <summary>
        /// Each numeric handler writes one correction slot. It returns at once while getStickData
        /// is false, which both blocks re-entry and skips changes made by ConfigComponentInit
        /// during calibration writes. This one sets left slot 0 and sends all eight left
        /// corrections.
        /// </summary>
        private void numericUpDown2_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.l_angle_corrections[0] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateLsAngleCorrections();
            getStickData = true;
        }

        /// <summary>
        /// Left slot 1 uses the same pause-write-resume pattern.
        /// </summary>
        private void numericUpDown5_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.l_angle_corrections[1] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateLsAngleCorrections();
            getStickData = true;
        }

        /// <summary>
        /// Left slot 2; the whole left correction array is sent, not just this entry.
        /// </summary>
        private void numericUpDown3_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.l_angle_corrections[2] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateLsAngleCorrections();
            getStickData = true;
        }

        /// <summary>
        /// Left slot 3 uses the same guard and pause.
        /// </summary>
        private void numericUpDown6_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.l_angle_corrections[3] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateLsAngleCorrections();
            getStickData = true;
        }

        /// <summary>
        /// Left slot 4; the control number does not follow the slot order.
        /// </summary>
        private void numericUpDown1_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.l_angle_corrections[4] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateLsAngleCorrections();
            getStickData = true;
        }

        /// <summary>
        /// Left slot 5 uses the same pattern.
        /// </summary>
        private void numericUpDown7_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.l_angle_corrections[5] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateLsAngleCorrections();
            getStickData = true;
        }

        /// <summary>
        /// Left slot 6 uses the same pattern.
        /// </summary>
        private void numericUpDown4_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.l_angle_corrections[6] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateLsAngleCorrections();
            getStickData = true;
        }

        /// <summary>
        /// Left slot 7, the last left direction.
        /// </summary>
        private void numericUpDown8_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.l_angle_corrections[7] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateLsAngleCorrections();
            getStickData = true;
        }

        /// <summary>
        /// The right-stick handlers mirror the left ones, writing r_angle_corrections and sending
        /// them with UpdateRsAngleCorrections. This one sets slot 0.
        /// </summary>
        private void numericUpDown15_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.r_angle_corrections[0] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateRsAngleCorrections();
            getStickData = true;
        }

        /// <summary>
        /// Right slot 1 uses the same pattern.
        /// </summary>
        private void numericUpDown12_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.r_angle_corrections[1] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateRsAngleCorrections();
            getStickData = true;
        }
        /// <summary>
        /// Right slot 2 uses the same pattern.
        /// </summary>
        private void numericUpDown14_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.r_angle_corrections[2] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateRsAngleCorrections();
            getStickData = true;
        }
        /// <summary>
        /// Right slot 3 uses the same pattern.
        /// </summary>
        private void numericUpDown11_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.r_angle_corrections[3] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateRsAngleCorrections();
            getStickData = true;
        }
        /// <summary>
        /// Right slot 4 uses the same pattern.
        /// </summary>
        private void numericUpDown16_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.r_angle_corrections[4] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateRsAngleCorrections();
            getStickData = true;
        }
        /// <summary>
        /// Right slot 5 uses the same pattern.
        /// </summary>
        private void numericUpDown10_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.r_angle_corrections[5] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateRsAngleCorrections();
            getStickData = true;
        }
        /// <summary>
        /// Right slot 6 uses the same pattern.
        /// </summary>
        private void numericUpDown13_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.r_angle_corrections[6] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateRsAngleCorrections();
            getStickData = true;
        }
        /// <summary>
        /// Right slot 7, the last right direction.
        /// </summary>
        private void numericUpDown9_ValueChanged(object sender, EventArgs e)
        {
            if (!getStickData) return;
            getStickData = false;
            fireBirdConfigs.r_angle_corrections[7] = (float)((NumericUpDown)sender).Value;
            System.Threading.Thread.Sleep(32);
            fireBirdConfigs.UpdateRsAngleCorrections();
            getStickData = true;
        }
    }
}
