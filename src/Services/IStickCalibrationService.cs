/*
 * Contract for analog tuning of the Ls/Lx/Ly and Rs/Rx/Ry groups. It covers eight decimal angle
 * values named 0 through 315 in steps of 45, inner, outer and minus deadzones, flips, neutral
 * corrections, two-point sensitivity settings with a curve index, RC lowpass filters, and unsigned
 * scaling factors. Calibration and angle correction run as async Tasks, and each has its own
 * Cancel method, a Running flag and, for calibration, a message string. It extends
 * INotifyPropertyChanged so that views can bind the running state and the messages.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace FireBird_Config_Tool.Services
{
    public interface IStickCalibrationService : INotifyPropertyChanged
    {
        // Angle Correction LS
        decimal LsAngle0 { get; set; }
        decimal LsAngle45 { get; set; }
        decimal LsAngle90 { get; set; }
        decimal LsAngle135 { get; set; }
        decimal LsAngle180 { get; set; }
        decimal LsAngle225 { get; set; }
        decimal LsAngle270 { get; set; }
        decimal LsAngle315 { get; set; }

        // Angle Correction RS
        decimal RsAngle0 { get; set; }
        decimal RsAngle45 { get; set; }
        decimal RsAngle90 { get; set; }
        decimal RsAngle135 { get; set; }
        decimal RsAngle180 { get; set; }
        decimal RsAngle225 { get; set; }
        decimal RsAngle270 { get; set; }
        decimal RsAngle315 { get; set; }

        // Deadzone LS
        int LxInnerDeadzone { get; set; }
        int LyInnerDeadzone { get; set; }
        int RxInnerDeadzone { get; set; }
        int RyInnerDeadzone { get; set; }

        // Outer Deadzone
        int LxOuterDeadzone { get; set; }
        int LyOuterDeadzone { get; set; }
        int RxOuterDeadzone { get; set; }
        int RyOuterDeadzone { get; set; }

        // Flip
        bool LxFlip { get; set; }
        bool LyFlip { get; set; }
        bool RxFlip { get; set; }
        bool RyFlip { get; set; }

        // Neutral Correction
        int LxNeutralCorrection { get; set; }
        int LyNeutralCorrection { get; set; }
        int RxNeutralCorrection { get; set; }
        int RyNeutralCorrection { get; set; }

        // Sensitivity Correction LS
        int LsCalibrationSensitivityP1x { get; set; }
        int LsCalibrationSensitivityP1y { get; set; }
        int LsCalibrationSensitivityP2x { get; set; }
        int LsCalibrationSensitivityP2y { get; set; }

        // Sensitivity Correction RS
        int RsCalibrationSensitivityP1x { get; set; }
        int RsCalibrationSensitivityP1y { get; set; }
        int RsCalibrationSensitivityP2x { get; set; }
        int RsCalibrationSensitivityP2y { get; set; }

        // Curve Index
        int LsCurveIndex { get; set; }
        int RsCurveIndex { get; set; }

        // Lowpass-filter
        int LsRcFilter { get; set; }
        int RsRcFilter { get; set; }

        // Scaling
        uint LxScalingSharpeningFactor { get; set; }
        uint LyScalingSharpeningFactor { get; set; }
        uint RxScalingSharpeningFactor { get; set; }
        uint RyScalingSharpeningFactor { get; set; }

        // MinusDeadzone
        int LxMinusDeadzone { get; set; }
        int LyMinusDeadzone { get; set; }
        int RxMinusDeadzone { get; set; }
        int RyMinusDeadzone { get; set; }

        // Calibration State
        bool LsCalibrationRunning { get; set; }
        bool RsCalibrationRunning { get; set; }
        bool LsAngleCorrectionRunning { get; set; }
        bool RsAngleCorrectionRunning { get; set; }
        string LsCalibrationMessage { get; set; }
        string RsCalibrationMessage { get; set; }

        // Calibration Methods
        Task LsCalibration();
        Task RsCalibration();
        Task LsAngleCorrection();
        Task RsAngleCorrection();
        /// <summary>
        /// The Cancel methods are synchronous and return nothing to await.
        /// </summary>
        void LsCalibrationCancel();
        void RsCalibrationCancel();
        void LsAngleCorrectionCancel();
        void RsAngleCorrectionCancel();
    }
}
