/*
 * Each text is a property that is evaluated on every read, choosing Japanese or English through
 * Util.IsJp at that moment, so nothing is cached.
 */
namespace FireBird_Config_Tool.Models
{
    // Calibration prompts shown by StickCalibrationService, in the UI language like the rest of the tool.
    public static class SystemMessage
    {
        public static string CANCEL_CALIBRATION => Util.IsJp() ? "キャリブレーションを中断しました。" : "Calibration was cancelled.";
        public static string CALIBRATION_STEP1 => Util.IsJp() ? "スティックをニュートラルの状態にして待機してください。" : "Leave the stick in neutral and wait.";
        public static string CALIBRATION_STEP2 => Util.IsJp() ? "スティックを左上に軽く倒してください。" : "Tilt the stick lightly to the upper left.";
        public static string CALIBRATION_STEP3 => Util.IsJp() ? "スティックを軽めの力でゲートに沿って回してください。" : "Rotate the stick gently along the gate.";
        public static string CALIBRATION_END => Util.IsJp() ? "キャリブレーションが完了しました。" : "Calibration completed.";

        /// <summary>
        /// Fills the target angle into the chosen sentence. For example, 90 in English gives "Tilt
        /// the stick toward 90°."
        /// </summary>
        public static string ANGLE_CALIBRATION(int degrees) =>
            string.Format(Util.IsJp() ? "スティックを{0}°の方向に倒してください。" : "Tilt the stick toward {0}°.", degrees);
    }
}
