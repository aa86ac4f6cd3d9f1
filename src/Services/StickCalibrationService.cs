/*
 * Connects stick-calibration settings to the device configuration in
 * GlobalVar.Main.MWVM.FireBirdConfigs, and runs the interactive routines that measure those
 * settings. The angle, deadzone, flip and neutral-correction properties read from that
 * configuration and write back to it. While GlobalVar.EnabledConfigUpdate is set, each write also
 * calls the matching Update method, and every write raises PropertyChanged. LsCalibration,
 * RsCalibration, LsAngleCorrection and RsAngleCorrection each run on a background task. They
 * sample stick readings that are pulled by reflection from private fields of MWVM, and they store
 * their results in the same configuration object. Each routine keeps going while its Running flag
 * stays true, so the matching Cancel method only clears that flag, and the loop returns at its
 * next check.
 */
using FireBird_Config_Tool.Models;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Implementation of stick calibration service
    /// </summary>
    public class StickCalibrationService : IStickCalibrationService, INotifyPropertyChanged
    {
        // Properties for stick angle corrections
        public decimal LsAngle0
        {
            // Returns 0 when any link from GlobalVar.Main down to l_angle_corrections is null, or
            // when the array has no entry at index 0. A binding that reads this before a
            // configuration is loaded therefore gets 0 rather than an exception. The stored float
            // is widened to decimal on the way out.
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 1 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[0] : 0;
            set
            {
                // The setter repeats the getter's null and length guard. If the guard fails, the
                // value is dropped silently and no PropertyChanged is raised, so reading the
                // property afterwards still returns 0.
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 1)
                {
                    // The decimal is narrowed to float, so digits beyond float precision are lost;
                    // for example, 1.23456789 is stored as roughly 1.2345679.
                    GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[0] = (float)value;
                    // The in-memory array is always updated, but UpdateLsAngleCorrections runs
                    // only while GlobalVar.EnabledConfigUpdate is true. When the flag is false,
                    // the new value stays in FireBirdConfigs until some later call pushes the
                    // array.
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLsAngleCorrections();
                    // The notification names only this property, even though
                    // UpdateLsAngleCorrections is handed the whole left correction array.
                    OnPropertyChanged(nameof(LsAngle0));
                }
            }
        }

        /// <summary>
        /// LsAngle45 through LsAngle315 repeat the LsAngle0 pattern on indices 1 to 7 of
        /// l_angle_corrections, and each length check is its index plus one. With an array of
        /// length 4, for example, LsAngle0 to LsAngle135 work normally, while LsAngle180 to
        /// LsAngle315 read 0 and ignore writes.
        /// </summary>
        public decimal LsAngle45
        {
            // Index 1 holds the 45-degree entry; the length must be at least 2 before it is read.
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 2 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[1] : 0;
            set 
            { 
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 2)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[1] = (float)value; 
                    if (GlobalVar.EnabledConfigUpdate) GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLsAngleCorrections(); 
                    OnPropertyChanged(nameof(LsAngle45)); 
                }
            }
        }

        /// <summary>
        /// Index 2 holds the 90-degree slot, which LsAngleCorrection fills with its third measured
        /// direction (n = 2).
        /// </summary>
        public decimal LsAngle90
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 3 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[2] : 0;
            set 
            { 
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 3)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[2] = (float)value; 
                    if (GlobalVar.EnabledConfigUpdate) GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLsAngleCorrections(); 
                    OnPropertyChanged(nameof(LsAngle90)); 
                }
            }
        }

        /// <summary>
        /// Index 3 pairs with n = 3 in LsAngleCorrection, whose target there is 3 * 45 = 135.
        /// </summary>
        public decimal LsAngle135
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 4 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[3] : 0;
            set 
            { 
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 4)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[3] = (float)value; 
                    if (GlobalVar.EnabledConfigUpdate) GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLsAngleCorrections(); 
                    OnPropertyChanged(nameof(LsAngle135)); 
                }
            }
        }

        /// <summary>
        /// Index 4 pairs with the 180-degree target in LsAngleCorrection.
        /// </summary>
        public decimal LsAngle180
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 5 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[4] : 0;
            set 
            { 
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 5)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[4] = (float)value; 
                    if (GlobalVar.EnabledConfigUpdate) GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLsAngleCorrections(); 
                    OnPropertyChanged(nameof(LsAngle180)); 
                }
            }
        }

        /// <summary>
        /// Index 5 pairs with the 225-degree target in LsAngleCorrection.
        /// </summary>
        public decimal LsAngle225
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 6 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[5] : 0;
            set 
            { 
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 6)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[5] = (float)value; 
                    if (GlobalVar.EnabledConfigUpdate) GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLsAngleCorrections(); 
                    OnPropertyChanged(nameof(LsAngle225)); 
                }
            }
        }

        /// <summary>
        /// Index 6 pairs with the 270-degree target in LsAngleCorrection.
        /// </summary>
        public decimal LsAngle270
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 7 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[6] : 0;
            set 
            { 
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 7)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[6] = (float)value; 
                    if (GlobalVar.EnabledConfigUpdate) GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLsAngleCorrections(); 
                    OnPropertyChanged(nameof(LsAngle270)); 
                }
            }
        }

        /// <summary>
        /// Index 7 is the last slot. Together the eight slots cover 0 to 315 degrees in 45-degree
        /// steps, the same order LsAngleCorrection writes them in.
        /// </summary>
        public decimal LsAngle315
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 8 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[7] : 0;
            set 
            { 
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections.Length >= 8)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[7] = (float)value; 
                    if (GlobalVar.EnabledConfigUpdate) GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLsAngleCorrections(); 
                    OnPropertyChanged(nameof(LsAngle315)); 
                }
            }
        }

        /// <summary>
        /// RsAngle0 through RsAngle315 mirror the left-stick properties on r_angle_corrections.
        /// They use the same index-plus-one length checks and push through UpdateRsAngleCorrections
        /// when GlobalVar.EnabledConfigUpdate is set.
        /// </summary>
        public decimal RsAngle0
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 1 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[0] : 0;
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 1)
                {
                    // The same decimal-to-float narrowing as the left-stick setters applies here.
                    GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[0] = (float)value;
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRsAngleCorrections();
                    OnPropertyChanged(nameof(RsAngle0));
                }
            }
        }

        /// <summary>
        /// Right-stick index 1, filled by RsAngleCorrection for its 45-degree target.
        /// </summary>
        public decimal RsAngle45
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 2 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[1] : 0;
            set 
            { 
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 2)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[1] = (float)value; 
                    if (GlobalVar.EnabledConfigUpdate) GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRsAngleCorrections(); 
                    OnPropertyChanged(nameof(RsAngle45)); 
                }
            }
        }

        public decimal RsAngle90
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 3 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[2] : 0;
            set 
            { 
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 3)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[2] = (float)value; 
                    if (GlobalVar.EnabledConfigUpdate) GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRsAngleCorrections(); 
                    OnPropertyChanged(nameof(RsAngle90)); 
                }
            }
        }

        public decimal RsAngle135
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 4 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[3] : 0;
            set 
            { 
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 4)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[3] = (float)value; 
                    if (GlobalVar.EnabledConfigUpdate) GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRsAngleCorrections(); 
                    OnPropertyChanged(nameof(RsAngle135)); 
                }
            }
        }

        public decimal RsAngle180
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 5 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[4] : 0;
            set 
            { 
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 5)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[4] = (float)value; 
                    if (GlobalVar.EnabledConfigUpdate) GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRsAngleCorrections(); 
                    OnPropertyChanged(nameof(RsAngle180)); 
                }
            }
        }

        public decimal RsAngle225
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 6 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[5] : 0;
            set 
            { 
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 6)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[5] = (float)value; 
                    if (GlobalVar.EnabledConfigUpdate) GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRsAngleCorrections(); 
                    OnPropertyChanged(nameof(RsAngle225)); 
                }
            }
        }

        public decimal RsAngle270
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 7 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[6] : 0;
            set 
            { 
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 7)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[6] = (float)value; 
                    if (GlobalVar.EnabledConfigUpdate) GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRsAngleCorrections(); 
                    OnPropertyChanged(nameof(RsAngle270)); 
                }
            }
        }

        /// <summary>
        /// Right-stick index 7, filled last by RsAngleCorrection for its 315-degree target.
        /// </summary>
        public decimal RsAngle315
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 8 
                ? (decimal)GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[7] : 0;
            set 
            { 
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_angle_corrections != null && GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections.Length >= 8)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[7] = (float)value; 
                    if (GlobalVar.EnabledConfigUpdate) GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRsAngleCorrections(); 
                    OnPropertyChanged(nameof(RsAngle315)); 
                }
            }
        }

        // Properties for deadzones
        public int LxInnerDeadzone
        {
            // The null-conditional index returns null, and therefore 0, when FireBirdConfigs or
            // l_deadzone is null. Otherwise the stored unsigned value is cast to int.
            get => (int)(GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_deadzone?[0] ?? 0);
            set
            {
                // This guard stops only when FireBirdConfigs is missing. The write below indexes
                // l_deadzone directly, so the array must already exist with room for the index
                // being written.
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    // In the default unchecked context, a negative int wraps when cast to uint.
                    // For example, -1 is stored as 4294967295, and the getter's cast back to int
                    // returns -1 again.
                    GlobalVar.Main.MWVM.FireBirdConfigs.l_deadzone[0] = (uint)value;
                    // All four left deadzone properties, inner and outer, call the same
                    // UpdateLsDeadZone, whichever entry changed.
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLsDeadZone();
                    OnPropertyChanged(nameof(LxInnerDeadzone));
                }
            }
        }

        /// <summary>
        /// The layout of l_deadzone used by these properties is: [0] X inner, [1] Y inner, [2] X
        /// outer, [3] Y outer. r_deadzone uses the same layout.
        /// </summary>
        public int LyInnerDeadzone
        {
            get => (int)(GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_deadzone?[1] ?? 0);
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.l_deadzone[1] = (uint)value;
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLsDeadZone();
                    OnPropertyChanged(nameof(LyInnerDeadzone));
                }
            }
        }

        /// <summary>
        /// Right-stick X inner deadzone, at r_deadzone[0]. All four right deadzone properties push
        /// through UpdateRsDeadZone.
        /// </summary>
        public int RxInnerDeadzone
        {
            get => (int)(GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_deadzone?[0] ?? 0);
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.r_deadzone[0] = (uint)value;
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRsDeadZone();
                    OnPropertyChanged(nameof(RxInnerDeadzone));
                }
            }
        }

        /// <summary>
        /// Right-stick Y inner deadzone, at r_deadzone[1].
        /// </summary>
        public int RyInnerDeadzone
        {
            get => (int)(GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_deadzone?[1] ?? 0);
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.r_deadzone[1] = (uint)value;
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRsDeadZone();
                    OnPropertyChanged(nameof(RyInnerDeadzone));
                }
            }
        }

        /// <summary>
        /// Outer deadzones sit at index 2 for X and index 3 for Y, so l_deadzone needs at least
        /// four entries before LxOuterDeadzone or LyOuterDeadzone is written.
        /// </summary>
        public int LxOuterDeadzone
        {
            get => (int)(GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_deadzone?[2] ?? 0);
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.l_deadzone[2] = (uint)value;
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLsDeadZone();
                    OnPropertyChanged(nameof(LxOuterDeadzone));
                }
            }
        }

        /// <summary>
        /// Left Y outer deadzone, at l_deadzone[3], the highest index these properties touch.
        /// </summary>
        public int LyOuterDeadzone
        {
            get => (int)(GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_deadzone?[3] ?? 0);
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.l_deadzone[3] = (uint)value;
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLsDeadZone();
                    OnPropertyChanged(nameof(LyOuterDeadzone));
                }
            }
        }

        /// <summary>
        /// Right X outer deadzone, at r_deadzone[2].
        /// </summary>
        public int RxOuterDeadzone
        {
            get => (int)(GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_deadzone?[2] ?? 0);
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.r_deadzone[2] = (uint)value;
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRsDeadZone();
                    OnPropertyChanged(nameof(RxOuterDeadzone));
                }
            }
        }

        /// <summary>
        /// Right Y outer deadzone, at r_deadzone[3].
        /// </summary>
        public int RyOuterDeadzone
        {
            get => (int)(GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_deadzone?[3] ?? 0);
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.r_deadzone[3] = (uint)value;
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRsDeadZone();
                    OnPropertyChanged(nameof(RyOuterDeadzone));
                }
            }
        }

        // Properties for stick flips
        public bool LxFlip
        {
            // Any nonzero byte reads as true, so a stored 2 would also show as flipped. A missing
            // configuration reads as false.
            get => (GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_x_flip ?? 0) != 0;
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    // The setter only ever stores 1 or 0, then pushes the single left-X flag
                    // through UpdateLxFlip.
                    GlobalVar.Main.MWVM.FireBirdConfigs.l_x_flip = (byte)(value ? 1 : 0);
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLxFlip();
                    OnPropertyChanged(nameof(LxFlip));
                }
            }
        }

        /// <summary>
        /// The left Y flip uses l_y_flip and UpdateLyFlip, with the same 0/1 encoding.
        /// </summary>
        public bool LyFlip
        {
            get => (GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_y_flip ?? 0) != 0;
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.l_y_flip = (byte)(value ? 1 : 0);
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLyFlip();
                    OnPropertyChanged(nameof(LyFlip));
                }
            }
        }

        /// <summary>
        /// The right X flip uses r_x_flip and UpdateRxFlip.
        /// </summary>
        public bool RxFlip
        {
            get => (GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_x_flip ?? 0) != 0;
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.r_x_flip = (byte)(value ? 1 : 0);
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRxFlip();
                    OnPropertyChanged(nameof(RxFlip));
                }
            }
        }

        /// <summary>
        /// The right Y flip uses r_y_flip and UpdateRyFlip.
        /// </summary>
        public bool RyFlip
        {
            get => (GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_y_flip ?? 0) != 0;
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.r_y_flip = (byte)(value ? 1 : 0);
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRyFlip();
                    OnPropertyChanged(nameof(RyFlip));
                }
            }
        }

        /// <summary>
        /// The stored correction is returned as int. With no configuration loaded, it reads 0.
        /// </summary>
        public int LxNeutralCorrection
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_x_neutral_correction ?? 0;
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    // The incoming int is clamped to the short range before it is stored. For
                    // example, 40000 becomes 32767, -40000 becomes -32768, and 150 stays 150.
                    short newVal = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, value));
                    // The comparison happens after clamping, so writing 40000 when 32767 is
                    // already stored returns here. Nothing is pushed to the device and no
                    // PropertyChanged is raised; that makes repeated equal writes free, unlike the
                    // other setters in this class.
                    if (GlobalVar.Main.MWVM.FireBirdConfigs.l_x_neutral_correction == newVal) return;

                    GlobalVar.Main.MWVM.FireBirdConfigs.l_x_neutral_correction = newVal;
                    // Only a real change reaches UpdateLxNeutralCorrection, and only while
                    // GlobalVar.EnabledConfigUpdate is set.
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLxNeutralCorrection();
                    OnPropertyChanged(nameof(LxNeutralCorrection));
                }
            }
        }

        /// <summary>
        /// Left Y neutral correction, with the same clamp, equality short-circuit and conditional
        /// push.
        /// </summary>
        public int LyNeutralCorrection
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.l_y_neutral_correction ?? 0;
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    short newVal = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, value));
                    if (GlobalVar.Main.MWVM.FireBirdConfigs.l_y_neutral_correction == newVal) return;

                    GlobalVar.Main.MWVM.FireBirdConfigs.l_y_neutral_correction = newVal;
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLyNeutralCorrection();
                    OnPropertyChanged(nameof(LyNeutralCorrection));
                }
            }
        }

        /// <summary>
        /// Right X neutral correction, pushed with UpdateRxNeutralCorrection.
        /// </summary>
        public int RxNeutralCorrection
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_x_neutral_correction ?? 0;
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    short newVal = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, value));
                    if (GlobalVar.Main.MWVM.FireBirdConfigs.r_x_neutral_correction == newVal) return;

                    GlobalVar.Main.MWVM.FireBirdConfigs.r_x_neutral_correction = newVal;
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRxNeutralCorrection();
                    OnPropertyChanged(nameof(RxNeutralCorrection));
                }
            }
        }

        /// <summary>
        /// Right Y neutral correction, pushed with UpdateRyNeutralCorrection.
        /// </summary>
        public int RyNeutralCorrection
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs?.r_y_neutral_correction ?? 0;
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    short newVal = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, value));
                    if (GlobalVar.Main.MWVM.FireBirdConfigs.r_y_neutral_correction == newVal) return;

                    GlobalVar.Main.MWVM.FireBirdConfigs.r_y_neutral_correction = newVal;
                    if (GlobalVar.EnabledConfigUpdate)
                        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRyNeutralCorrection();
                    OnPropertyChanged(nameof(RyNeutralCorrection));
                }
            }
        }

        /// <summary>
        /// These sensitivity points are plain auto-properties. They live only on this object, never
        /// touch FireBirdConfigs, and raise no PropertyChanged when they change.
        /// </summary>
        public int LsCalibrationSensitivityP1x { get; set; }
        public int LsCalibrationSensitivityP1y { get; set; }
        public int LsCalibrationSensitivityP2x { get; set; }
        public int LsCalibrationSensitivityP2y { get; set; }
        public int RsCalibrationSensitivityP1x { get; set; }
        public int RsCalibrationSensitivityP1y { get; set; }
        public int RsCalibrationSensitivityP2x { get; set; }
        public int RsCalibrationSensitivityP2y { get; set; }

        /// <summary>
        /// The curve indexes and filter values are likewise plain storage, with no device push and
        /// no notification.
        /// </summary>
        public int LsCurveIndex { get; set; }
        public int RsCurveIndex { get; set; }
        public int LsRcFilter { get; set; }
        public int RsRcFilter { get; set; }

        /// <summary>
        /// The scaling factors are unsigned, so they cannot hold negative values. Like the
        /// neighbouring auto-properties, they are stored only here.
        /// </summary>
        public uint LxScalingSharpeningFactor { get; set; }
        public uint LyScalingSharpeningFactor { get; set; }
        public uint RxScalingSharpeningFactor { get; set; }
        public uint RyScalingSharpeningFactor { get; set; }

        /// <summary>
        /// The minus-deadzone values are stored only on this object; nothing in this class reads
        /// them.
        /// </summary>
        public int LxMinusDeadzone { get; set; }
        public int LyMinusDeadzone { get; set; }
        public int RxMinusDeadzone { get; set; }
        public int RyMinusDeadzone { get; set; }

        /// <summary>
        /// The Running flags are the only cancellation signal. The start methods set them to true,
        /// the Cancel methods and the normal end of each routine set them to false, and the worker
        /// loops poll them. Each assignment raises PropertyChanged even when the value does not
        /// change, on whichever thread made the assignment, including the background task.
        /// </summary>
        public bool LsCalibrationRunning { get => _lsCalibrationRunning; set { _lsCalibrationRunning = value; OnPropertyChanged(nameof(LsCalibrationRunning)); } }
        public bool RsCalibrationRunning { get => _rsCalibrationRunning; set { _rsCalibrationRunning = value; OnPropertyChanged(nameof(RsCalibrationRunning)); } }
        public bool LsAngleCorrectionRunning { get => _lsAngleCorrectionRunning; set { _lsAngleCorrectionRunning = value; OnPropertyChanged(nameof(LsAngleCorrectionRunning)); } }
        public bool RsAngleCorrectionRunning { get => _rsAngleCorrectionRunning; set { _rsAngleCorrectionRunning = value; OnPropertyChanged(nameof(RsAngleCorrectionRunning)); } }
        /// <summary>
        /// The message properties report progress. LsAngleCorrection writes LsCalibrationMessage,
        /// and RsAngleCorrection writes RsCalibrationMessage, so each stick's stick calibration and
        /// angle correction share one message.
        /// </summary>
        public string LsCalibrationMessage { get => _lsCalibrationMessage; set { _lsCalibrationMessage = value; OnPropertyChanged(nameof(LsCalibrationMessage)); } }
        public string RsCalibrationMessage { get => _rsCalibrationMessage; set { _rsCalibrationMessage = value; OnPropertyChanged(nameof(RsCalibrationMessage)); } }

        /// <summary>
        /// The messages start as empty strings, and no routine is running before its start method
        /// is called.
        /// </summary>
        private string _lsCalibrationMessage = "";
        private string _rsCalibrationMessage = "";
        private bool _lsCalibrationRunning = false;
        private bool _rsCalibrationRunning = false;
        private bool _lsAngleCorrectionRunning = false;
        private bool _rsAngleCorrectionRunning = false;

        // Get reflection values from MWVM for hall sensors
        private uint HallSensorLX 
        { 
            get 
            {
                // HallSensorLX reads the raw left-X value on every call. That happens at least
                // once per 8 ms sampling step during stick calibration, so each read repeats the
                // reflection lookup.
                var mwvm = GlobalVar.Main?.MWVM;
                if (mwvm != null)
                {
                    // GetField with NonPublic | Instance searches the runtime type that GetType
                    // returns. Private fields declared only on a base class are not returned, so
                    // the field must be declared on MWVM's own type.
                    var field = mwvm.GetType().GetField("_hallSensorLX", BindingFlags.NonPublic | BindingFlags.Instance);
                    // The cast unboxes the field value, so the field must hold a uint. When MWVM
                    // is missing or the field cannot be found, the reading falls back to 0x800,
                    // the same point the calibration code uses as the centre in its distance and
                    // angle calls.
                    return field != null ? (uint)field.GetValue(mwvm) : 0x800;
                }
                return 0x800;
            }
        }

        /// <summary>
        /// HallSensorLY uses the same reflection lookup on _hallSensorLY, with the same 0x800
        /// fallback.
        /// </summary>
        private uint HallSensorLY 
        { 
            get 
            {
                var mwvm = GlobalVar.Main?.MWVM;
                if (mwvm != null)
                {
                    var field = mwvm.GetType().GetField("_hallSensorLY", BindingFlags.NonPublic | BindingFlags.Instance);
                    return field != null ? (uint)field.GetValue(mwvm) : 0x800;
                }
                return 0x800;
            }
        }

        /// <summary>
        /// HallSensorRX serves RsCalibration the way HallSensorLX serves LsCalibration.
        /// </summary>
        private uint HallSensorRX 
        { 
            get 
            {
                var mwvm = GlobalVar.Main?.MWVM;
                if (mwvm != null)
                {
                    var field = mwvm.GetType().GetField("_hallSensorRX", BindingFlags.NonPublic | BindingFlags.Instance);
                    return field != null ? (uint)field.GetValue(mwvm) : 0x800;
                }
                return 0x800;
            }
        }

        /// <summary>
        /// HallSensorRY is the right-stick Y counterpart, read from _hallSensorRY.
        /// </summary>
        private uint HallSensorRY 
        { 
            get 
            {
                var mwvm = GlobalVar.Main?.MWVM;
                if (mwvm != null)
                {
                    var field = mwvm.GetType().GetField("_hallSensorRY", BindingFlags.NonPublic | BindingFlags.Instance);
                    return field != null ? (uint)field.GetValue(mwvm) : 0x800;
                }
                return 0x800;
            }
        }

        // Stick Calibration
        public async Task LsCalibration()
        {
            // The flag is set on the caller's thread before the task starts. A cancel that arrives
            // before the worker begins is therefore seen by the check further down.
            LsCalibrationRunning = true;

            // The buffers hold 4096 entries, but only the first `samples` (256) entries are
            // written and read.
            uint[] xDatas = new uint[4096];
            uint[] yDatas = new uint[4096];

            // StartNew runs the routine on a worker thread, so each Thread.Sleep below blocks that
            // thread and not the caller. The returned task completes when the routine finishes,
            // returns on cancel, or throws.
            await Task.Factory.StartNew(() =>
            {
                // No one cancelled in this case, so the routine clears its own Running flag.
                // Without that, the flag would stay true after the task ended.
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs == null)
                {
                    LsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                    LsCalibrationRunning = false;
                    return;
                }

                // The configuration is captured once. Every later write in this run goes to this
                // instance, even if MWVM.FireBirdConfigs is replaced in the meantime.
                FireBirdConfigs fwc = GlobalVar.Main.MWVM.FireBirdConfigs;

                // Cancel paths do not clear the flag themselves, because the Cancel method already
                // set it to false.
                if (!LsCalibrationRunning)
                {
                    LsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                    return;
                }

                // Step 1 samples the stick at rest to establish the neutral point.
                LsCalibrationMessage = Models.SystemMessage.CALIBRATION_STEP1;

                // 256 samples taken 8 ms apart make this phase last at least about 2 seconds, plus
                // the time spent on reflection reads.
                uint samples = 256;
                ulong xSums = 0, ySums = 0;
                uint tentativeNeutralDiffX = 0, tentativeNeutralDiffY = 0;

                for (int n = 0; n < samples; n++)
                {
                    // The flag is checked before every sample, so a cancel takes effect within
                    // roughly one sampling interval.
                    if (!LsCalibrationRunning)
                    {
                        LsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                        return;
                    }

                    xDatas[n] = HallSensorLX;
                    yDatas[n] = HallSensorLY;

                    Thread.Sleep(8);
                }

                // The sums are zeroed again, so the mean below comes only from this set of
                // samples.
                xSums = 0;
                ySums = 0;

                // The sum is kept in a ulong, so it has ample headroom for 256 readings.
                for (int n = 0; n < samples; n++)
                {
                    xSums += xDatas[n];
                    ySums += yDatas[n];
                }

                // Integer division gives the neutral mean. For example, 128 readings of 2040 and
                // 128 of 2056 sum to 524288, which divides to 2048.
                xSums /= samples;
                ySums /= samples;

                // For each sample, Max minus Min gives the absolute distance from the mean without
                // unsigned underflow. For example, a mean of 2048 and a reading of 2041 give 7.
                for (int n = 0; n < samples; n++)
                {
                    uint tmp = 0;

                    tmp = Math.Max((uint)xSums, xDatas[n]) - Math.Min((uint)xSums, xDatas[n]);
                    if (tmp > tentativeNeutralDiffX)
                        tentativeNeutralDiffX = tmp;

                    tmp = Math.Max((uint)ySums, yDatas[n]) - Math.Min((uint)ySums, yDatas[n]);
                    if (tmp > tentativeNeutralDiffY)
                        tentativeNeutralDiffY = tmp;
                }

                // A cancel during the averaging steps is caught here, before the step 2 message is
                // shown.
                if (!LsCalibrationRunning)
                {
                    LsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                    return;
                }

                // Step 2 waits for the stick to be held away from neutral, so the code can learn
                // which direction raises each axis.
                LsCalibrationMessage = Models.SystemMessage.CALIBRATION_STEP2;

                // A one-second pause comes before the loop starts measuring the held position.
                Thread.Sleep(1000);

                // Starting xSum2 and ySum2 at the neutral mean makes both differences 0, so the
                // loop below always takes at least one fresh 256-sample average.
                uint xSum2 = (uint)xSums;
                uint ySum2 = (uint)ySums;
                ulong xNeutralDiff = Math.Max((uint)xSums, xSum2) - Math.Min((uint)xSums, xSum2);
                ulong yNeutralDiff = Math.Max((uint)ySums, ySum2) - Math.Min((uint)ySums, ySum2);

                // The loop repeats until both axes' averages are at least 100 away from neutral at
                // the same time; moving only one axis never ends it. For example, with neutral at
                // 2048, averages of 2200 for X and 1900 for Y give differences of 152 and 148, and
                // the loop exits.
                while (xNeutralDiff < 100 || yNeutralDiff < 100)
                {
                    // The uint accumulators restart for each pass. 256 readings in this range fit
                    // easily.
                    xSum2 = 0;
                    ySum2 = 0;

                    for (int n = 0; n < samples; n++)
                    {
                        // Cancellation is checked on every held sample too, because this loop has
                        // no other exit besides reaching the 100 threshold.
                        if (!LsCalibrationRunning)
                        {
                            LsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                            return;
                        }

                        xDatas[n] = HallSensorLX;
                        yDatas[n] = HallSensorLY;

                        Thread.Sleep(8);
                    }

                    for (int n = 0; n < samples; n++)
                    {
                        xSum2 += xDatas[n];
                        ySum2 += yDatas[n];
                    }

                    // Integer division again, so each held average is truncated toward zero.
                    xSum2 /= samples;
                    ySum2 /= samples;

                    // Each difference is measured against the step 1 neutral mean, not against the
                    // previous pass.
                    xNeutralDiff = Math.Max((uint)xSums, xSum2) - Math.Min((uint)xSums, xSum2);
                    yNeutralDiff = Math.Max((uint)ySums, ySum2) - Math.Min((uint)ySums, ySum2);
                }

                // The direction flags record whether the held position averaged above neutral.
                // With the numbers above, X at 2200 against 2048 gives isXUp = true, and Y at 1900
                // gives isYUp = false.
                bool isXUp = xSum2 > xSums;
                bool isYUp = ySum2 > ySums;

                // A cancel that arrives during the held-position wait is caught before step 3
                // starts.
                if (!LsCalibrationRunning)
                {
                    LsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                    return;
                }

                // Step 3 sweeps the stick. Depending on firmware, either the controller does the
                // work or the code below builds the thresholds itself.
                LsCalibrationMessage = Models.SystemMessage.CALIBRATION_STEP3;

                // The minimum starts at 4096, so any reading below 4096 replaces it; the maximum
                // starts at 0.
                uint maxX = 0, maxY = 0;
                uint minX = 4096, minY = 4096;

                int state = 0, state2 = 0;
                // When firmware_version is 528 or higher, the measured direction and neutral are
                // handed to the controller, which then runs the sweep. Older firmware goes to the
                // else branch, where the thresholds are computed here.
                if (fwc.firmware_version >= 528)
                {
                    // Each correction byte is 0 when the axis went up and 1 otherwise. Index 0
                    // comes from Y and index 1 from X, which is the reverse of the neutral array's
                    // order just below.
                    fwc.lsCalibrationCorrection[0] = (byte)(isYUp ? 0 : 1);
                    fwc.lsCalibrationCorrection[1] = (byte)(isXUp ? 0 : 1);
                    fwc.UpdateLsCalibrationCorrection();

                    // The neutral array stores X at index 0 and Y at index 1, each truncated to
                    // uint.
                    fwc.lsCalibrationNeutral[0] = (uint)xSums;
                    fwc.lsCalibrationNeutral[1] = (uint)ySums;
                    fwc.UpdateLsCalibrationNeutral();

                    // The left stick sends CalibrationCommand 0x01; RsCalibration sends 0x02.
                    ConnectionInterface.SetData(FireBirdOption.CalibrationCommand, 0x01);

                    // Polling starts one second after the command is sent.
                    Thread.Sleep(1000);

                    // The loop polls every 100 ms and has no timeout. It ends only when bit 0x01
                    // of byte 3 of ControllerOptionData is set, or when the run is cancelled.
                    while (true)
                    {
                        if (!LsCalibrationRunning)
                        {
                            // On cancel, 0x04 is sent to the controller before the routine
                            // returns.
                            ConnectionInterface.SetData(FireBirdOption.CalibrationCommand, 0x04);
                            LsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                            return;
                        }

                        // When the bit is seen, the same 0x01 command is sent again, and the
                        // branch then falls through to the end message.
                        if ((ConnectionInterface.GetData(FireBirdOption.ControllerOptionData)[3] & 0x01) != 0)
                        {
                            ConnectionInterface.SetData(FireBirdOption.CalibrationCommand, 0x01);
                            break;
                        }

                        Thread.Sleep(100);
                    }
                }
                else
                {
                    // Each threshold array has three entries: [0] is the extreme on the side the
                    // stick moved toward in step 2, [1] is the neutral mean, and [2] is the
                    // opposite extreme.
                    uint[] xThreshold = new uint[3];
                    uint[] yThreshold = new uint[3];

                    // 32 buckets of 11.25 degrees each cover the full 360-degree circle.
                    uint[] distances = new uint[32];
                    uint[] distanceCounts = new uint[32];

                    // u1dTmp to u4dTmp keep the largest distance seen near 45, 135, 225 and 315
                    // degrees.
                    uint u1dTmp = 0, u2dTmp = 0, u3dTmp = 0, u4dTmp = 0;

                    int currentState;
                    uint x, y;
                    double angle;
                    int i;
                    // The first sweep records the min and max of each axis. It ends once the stick
                    // has moved between the two diagonal states enough times.
                    do
                    {
                        if (!LsCalibrationRunning)
                        {
                            LsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                            return;
                        }

                        currentState = 0;
                        // Each difference is neutral minus reading, so a positive value means the
                        // reading is below neutral. The sensors are read here independently of the
                        // min/max reads further down.
                        int xDiff = (int)xSums - (int)HallSensorLX;
                        int yDiff = (int)ySums - (int)HallSensorLY;

                        // State 1 requires both axes to be at least 100 below neutral. For
                        // example, with neutral at 2048, readings of X 1900 and Y 1920 give
                        // differences of 148 and 128, which is state 1.
                        if (xDiff >= 100 && yDiff >= 100)
                        {
                            currentState = 1;
                        }

                        // State 2 requires both axes to be at least 100 above neutral. Readings
                        // that meet neither condition leave currentState at 0, which never counts
                        // as a transition.
                        if (xDiff <= -100 && yDiff <= -100)
                        {
                            currentState = 2;
                        }

                        // The first nonzero reading fixes the starting state. Until then, state
                        // simply copies the 0.
                        if (state == 0)
                        {
                            state = currentState;
                        }

                        // Each swap between states 1 and 2 increments state2. The loop exits when
                        // state2 reaches 2, that is, after going to the opposite diagonal and back
                        // (1→2→1 or 2→1→2).
                        if (state == 1 && currentState == 2)
                        {
                            ++state2;
                            state = 2;
                        }
                        else if (state == 2 && currentState == 1)
                        {
                            ++state2;
                            state = 1;
                        }

                        // The extremes use a separate pair of reads taken after the state check,
                        // so they include readings between the diagonals as well.
                        x = HallSensorLX;
                        y = HallSensorLY;

                        if (maxX < x)
                            maxX = x;
                        if (minX > x)
                            minX = x;
                        if (maxY < y)
                            maxY = y;
                        if (minY > y)
                            minY = y;

                        Thread.Sleep(8);

                    } while (state2 <= 1);

                    // The neutral mean goes in the middle slot. The extreme reached while moving
                    // in the step 2 direction goes first; for example, if isXUp is true, maxX goes
                    // to [0] and minX to [2].
                    xThreshold[1] = (uint)xSums;
                    if (isXUp)
                    {
                        xThreshold[0] = maxX;
                        xThreshold[2] = minX;
                    }
                    else
                    {
                        xThreshold[2] = maxX;
                        xThreshold[0] = minX;
                    }

                    // The Y thresholds use the same ordering as X, driven by isYUp.
                    yThreshold[1] = (uint)ySums;
                    if (isYUp)
                    {
                        yThreshold[0] = maxY;
                        yThreshold[2] = minY;
                    }
                    else
                    {
                        yThreshold[2] = maxY;
                        yThreshold[0] = minY;
                    }

                    // The state counters and diagonal maxima are reset before the second sweep
                    // reuses them.
                    state2 = 0;
                    state = 0;

                    u1dTmp = 0;
                    u2dTmp = 0;
                    u3dTmp = 0;
                    u4dTmp = 0;

                    // Fresh bucket arrays are created so the second sweep starts with zero counts.
                    distances = new uint[32];
                    distanceCounts = new uint[32];

                    // The second sweep maps each reading through the new thresholds and fills the
                    // distance buckets.
                    do
                    {
                        if (!LsCalibrationRunning)
                        {
                            LsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                            return;
                        }
                        currentState = 0;

                        // The raw readings here are mapped with Util.CalcStick and the thresholds
                        // just built, so the distance and angle below are taken in that mapped
                        // space.
                        x = HallSensorLX;
                        y = HallSensorLY;
                        // v is the distance from (0x800, 0x800) to the mapped point. The angle
                        // below uses offsets from 0x800, and the checks that follow treat it in
                        // degrees.
                        uint v = (uint)Util.CalcDistance(0x800, 0x800, Util.CalcStick(xThreshold, x), Util.CalcStick(yThreshold, y));
                        angle = Util.CalcAngle((int)Util.CalcStick(xThreshold, x) - 0x800, (int)Util.CalcStick(yThreshold, y) - 0x800);

                        // Inside each 11.25-degree bucket, readings whose remainder is between 5
                        // and 6.25 are skipped; only readings clear of each bucket's centre are
                        // counted. For example, 100 degrees leaves a remainder of 10 and is
                        // counted, while 95 leaves 5 and is skipped.
                        if ((angle % 11.25) < 5 || (angle % 11.25) > 6.25)
                        {
                            // The bucket index is the truncated quotient, so angles from 0 up to
                            // but not including 360 map to buckets 0 to 31. For example, 100 /
                            // 11.25 = 8.9, which gives bucket 8.
                            i = (int)(angle / 11.25);
                            // Each bucket keeps its smallest distance seen. A stored 0 counts as
                            // not yet set and is always replaced.
                            if (distances[i] == 0 || distances[i] > v)
                                distances[i] = v;
                            distanceCounts[i]++;
                        }

                        // Each diagonal window is ±2 degrees, and each keeps the largest distance
                        // seen in it. The windows do not overlap, so at most one branch applies
                        // per reading.
                        if (Math.Abs(angle - 135) < 2)
                        {
                            currentState = 2;
                            if (u2dTmp < v)
                                u2dTmp = v;
                        }
                        else if (Math.Abs(angle - 315) < 2)
                        {
                            currentState = 4;
                            if (u4dTmp < v)
                                u4dTmp = v;
                        }
                        else if (Math.Abs(angle - 45) < 2)
                        {
                            currentState = 1;
                            if (u1dTmp < v)
                                u1dTmp = v;
                        }
                        else if (Math.Abs(angle - 225) < 2)
                        {
                            currentState = 3;
                            if (u3dTmp < v)
                                u3dTmp = v;
                        }

                        // Only the 135-degree and 315-degree windows can set the starting state,
                        // and state2 then counts swaps between them. The loop's exit condition
                        // does not read either value.
                        if (state == 0)
                        {
                            if (currentState == 2 || currentState == 4)
                            {
                                state = currentState;
                            }
                        }

                        if (state == 2 && currentState == 4)
                        {
                            ++state2;
                            state = 4;
                        }
                        else if (state == 4 && currentState == 2)
                        {
                            ++state2;
                            state = 2;
                        }

                        Thread.Sleep(8);

                        // After each reading, i stops at the first bucket with fewer than 3
                        // samples, or reaches 32 when every bucket has at least 3. So the loop
                        // ends only after the stick has swept the whole circle, with each bucket
                        // receiving three counted readings.
                        for (i = 0; i < 32; ++i)
                        {
                            if (distanceCounts[i] < 3)
                            {
                                break;
                            }
                        }
                    } while (i != 32);

                    // The distanceThreshold order is [0] near 45, [1] near 135, [2] near 225, [3]
                    // near 315 degrees.
                    uint[] distanceThreshold = new uint[4];
                    distanceThreshold[0] = u1dTmp;
                    distanceThreshold[1] = u2dTmp;
                    distanceThreshold[2] = u3dTmp;
                    distanceThreshold[3] = u4dTmp;

                    // The arrays are assigned into the configuration and then pushed
                    // unconditionally, without checking GlobalVar.EnabledConfigUpdate.
                    fwc.lx_threshold = xThreshold;
                    fwc.ly_threshold = yThreshold;

                    fwc.l_stanting_distances = distanceThreshold;
                    fwc.l_stanting_distances_2 = distances;

                    fwc.UpdateLxThreshold();
                    fwc.UpdateLyThreshold();
                    fwc.UpdateLsStantingDistances();
                    // When firmware_version is 263 or higher, the 32 per-bucket minimum distances
                    // are also sent through UpdateLsStantingDistances2.
                    if (fwc.firmware_version >= 263)
                    {
                        fwc.UpdateLsStantingDistances2();
                    }
                }

                // Both firmware branches reach this line. Clearing the flag here, rather than in
                // Cancel, marks a normal finish.
                LsCalibrationMessage = Models.SystemMessage.CALIBRATION_END;
                LsCalibrationRunning = false;
            });
        }

        /// <summary>
        /// RsCalibration mirrors LsCalibration for the right stick. It uses HallSensorRX/RY, the
        /// rs/rx/ry/r_ fields of FireBirdConfigs, CalibrationCommand 0x02, and status bit 0x02, and
        /// it reports through RsCalibrationMessage and RsCalibrationRunning.
        /// </summary>
        public async Task RsCalibration()
        {
            RsCalibrationRunning = true;

            uint[] xDatas = new uint[4096];
            uint[] yDatas = new uint[4096];

            await Task.Factory.StartNew(() =>
            {
                // As on the left stick, a missing configuration clears the flag itself, because no
                // Cancel call did it.
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs == null)
                {
                    RsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                    RsCalibrationRunning = false;
                    return;
                }

                FireBirdConfigs fwc = GlobalVar.Main.MWVM.FireBirdConfigs;

                if (!RsCalibrationRunning)
                {
                    RsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                    return;
                }

                RsCalibrationMessage = Models.SystemMessage.CALIBRATION_STEP1;

                // The right stick uses the same 256-sample neutral average, 8 ms apart.
                uint samples = 256;
                ulong xSums = 0, ySums = 0;
                uint tentativeNeutralDiffX = 0, tentativeNeutralDiffY = 0;

                for (int n = 0; n < samples; n++)
                {
                    if (!RsCalibrationRunning)
                    {
                        RsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                        return;
                    }

                    xDatas[n] = HallSensorRX;
                    yDatas[n] = HallSensorRY;

                    Thread.Sleep(8);
                }

                xSums = 0;
                ySums = 0;

                for (int n = 0; n < samples; n++)
                {
                    xSums += xDatas[n];
                    ySums += yDatas[n];
                }

                xSums /= samples;
                ySums /= samples;

                for (int n = 0; n < samples; n++)
                {
                    uint tmp = 0;

                    tmp = Math.Max((uint)xSums, xDatas[n]) - Math.Min((uint)xSums, xDatas[n]);
                    if (tmp > tentativeNeutralDiffX)
                        tentativeNeutralDiffX = tmp;

                    tmp = Math.Max((uint)ySums, yDatas[n]) - Math.Min((uint)ySums, yDatas[n]);
                    if (tmp > tentativeNeutralDiffY)
                        tentativeNeutralDiffY = tmp;
                }

                if (!RsCalibrationRunning)
                {
                    RsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                    return;
                }

                RsCalibrationMessage = Models.SystemMessage.CALIBRATION_STEP2;

                Thread.Sleep(1000);

                uint xSum2 = (uint)xSums;
                uint ySum2 = (uint)ySums;
                ulong xNeutralDiff = Math.Max((uint)xSums, xSum2) - Math.Min((uint)xSums, xSum2);
                ulong yNeutralDiff = Math.Max((uint)ySums, ySum2) - Math.Min((uint)ySums, ySum2);

                // This is the same held-position loop as on the left stick: both right-stick axes
                // must average at least 100 away from neutral.
                while (xNeutralDiff < 100 || yNeutralDiff < 100)
                {
                    xSum2 = 0;
                    ySum2 = 0;

                    for (int n = 0; n < samples; n++)
                    {
                        if (!RsCalibrationRunning)
                        {
                            RsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                            return;
                        }

                        xDatas[n] = HallSensorRX;
                        yDatas[n] = HallSensorRY;

                        Thread.Sleep(8);
                    }

                    for (int n = 0; n < samples; n++)
                    {
                        xSum2 += xDatas[n];
                        ySum2 += yDatas[n];
                    }

                    xSum2 /= samples;
                    ySum2 /= samples;

                    xNeutralDiff = Math.Max((uint)xSums, xSum2) - Math.Min((uint)xSums, xSum2);
                    yNeutralDiff = Math.Max((uint)ySums, ySum2) - Math.Min((uint)ySums, ySum2);
                }

                // isXUp and isYUp compare the held averages with the neutral means, exactly as on
                // the left stick.
                bool isXUp = xSum2 > xSums;
                bool isYUp = ySum2 > ySums;

                if (!RsCalibrationRunning)
                {
                    RsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                    return;
                }

                RsCalibrationMessage = Models.SystemMessage.CALIBRATION_STEP3;

                uint maxX = 0, maxY = 0;
                uint minX = 4096, minY = 4096;

                int state = 0, state2 = 0;
                // On firmware 528 or higher, the controller runs the right-stick sweep.
                if (fwc.firmware_version >= 528)
                {
                    // As on the left stick, the correction bytes are stored Y first and X second,
                    // each 0 for up and 1 otherwise.
                    fwc.rsCalibrationCorrection[0] = (byte)(isYUp ? 0 : 1);
                    fwc.rsCalibrationCorrection[1] = (byte)(isXUp ? 0 : 1);
                    fwc.UpdateRsCalibrationCorrection();

                    fwc.rsCalibrationNeutral[0] = (uint)xSums;
                    fwc.rsCalibrationNeutral[1] = (uint)ySums;
                    fwc.UpdateRsCalibrationNeutral();

                    // Command 0x02 starts the right-stick calibration; 0x01 is used only for the
                    // left stick.
                    ConnectionInterface.SetData(FireBirdOption.CalibrationCommand, 0x02);

                    Thread.Sleep(1000);

                    while (true)
                    {
                        if (!RsCalibrationRunning)
                        {
                            // The same 0x04 command is sent on cancel as in LsCalibration.
                            ConnectionInterface.SetData(FireBirdOption.CalibrationCommand, 0x04);
                            RsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                            return;
                        }

                        // The right stick waits on bit 0x02 of the same status byte, then sends
                        // 0x02 again.
                        if ((ConnectionInterface.GetData(FireBirdOption.ControllerOptionData)[3] & 0x02) != 0)
                        {
                            ConnectionInterface.SetData(FireBirdOption.CalibrationCommand, 0x02);
                            break;
                        }

                        Thread.Sleep(100);
                    }
                }
                else
                {
                    uint[] xThreshold = new uint[3];
                    uint[] yThreshold = new uint[3];

                    uint[] distances = new uint[32];
                    uint[] distanceCounts = new uint[32];

                    uint u1dTmp = 0, u2dTmp = 0, u3dTmp = 0, u4dTmp = 0;

                    int currentState;
                    uint x, y;
                    double angle;
                    int i;
                    do
                    {
                        if (!RsCalibrationRunning)
                        {
                            RsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                            return;
                        }

                        currentState = 0;
                        int xDiff = (int)xSums - (int)HallSensorRX;
                        int yDiff = (int)ySums - (int)HallSensorRY;

                        // The same diagonal states as on the left stick: 1 when both axes are at
                        // least 100 below neutral, 2 when both are at least 100 above.
                        if (xDiff >= 100 && yDiff >= 100)
                        {
                            currentState = 1;
                        }

                        if (xDiff <= -100 && yDiff <= -100)
                        {
                            currentState = 2;
                        }

                        if (state == 0)
                        {
                            state = currentState;
                        }

                        if (state == 1 && currentState == 2)
                        {
                            ++state2;
                            state = 2;
                        }
                        else if (state == 2 && currentState == 1)
                        {
                            ++state2;
                            state = 1;
                        }

                        x = HallSensorRX;
                        y = HallSensorRY;

                        if (maxX < x)
                            maxX = x;
                        if (minX > x)
                            minX = x;
                        if (maxY < y)
                            maxY = y;
                        if (minY > y)
                            minY = y;

                        Thread.Sleep(8);
                    } while (state2 <= 1);

                    // Right-stick thresholds use the same three-slot ordering, driven by this
                    // stick's isXUp and isYUp.
                    xThreshold[1] = (uint)xSums;
                    if (isXUp)
                    {
                        xThreshold[0] = maxX;
                        xThreshold[2] = minX;
                    }
                    else
                    {
                        xThreshold[2] = maxX;
                        xThreshold[0] = minX;
                    }

                    yThreshold[1] = (uint)ySums;
                    if (isYUp)
                    {
                        yThreshold[0] = maxY;
                        yThreshold[2] = minY;
                    }
                    else
                    {
                        yThreshold[2] = maxY;
                        yThreshold[0] = minY;
                    }

                    state2 = 0;
                    state = 0;

                    u1dTmp = 0;
                    u2dTmp = 0;
                    u3dTmp = 0;
                    u4dTmp = 0;

                    distances = new uint[32];
                    distanceCounts = new uint[32];

                    do
                    {
                        if (!RsCalibrationRunning)
                        {
                            RsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                            return;
                        }
                        currentState = 0;

                        x = HallSensorRX;
                        y = HallSensorRY;
                        // The right-stick distance and angle are computed against the rx and ry
                        // thresholds just built.
                        uint v = (uint)Util.CalcDistance(0x800, 0x800, Util.CalcStick(xThreshold, x), Util.CalcStick(yThreshold, y));
                        angle = Util.CalcAngle((int)Util.CalcStick(xThreshold, x) - 0x800, (int)Util.CalcStick(yThreshold, y) - 0x800);

                        if ((angle % 11.25) < 5 || (angle % 11.25) > 6.25)
                        {
                            i = (int)(angle / 11.25);
                            if (distances[i] == 0 || distances[i] > v)
                                distances[i] = v;
                            distanceCounts[i]++;
                        }

                        if (Math.Abs(angle - 135) < 2)
                        {
                            currentState = 2;
                            if (u2dTmp < v)
                                u2dTmp = v;
                        }
                        else if (Math.Abs(angle - 315) < 2)
                        {
                            currentState = 4;
                            if (u4dTmp < v)
                                u4dTmp = v;
                        }
                        else if (Math.Abs(angle - 45) < 2)
                        {
                            currentState = 1;
                            if (u1dTmp < v)
                                u1dTmp = v;
                        }
                        else if (Math.Abs(angle - 225) < 2)
                        {
                            currentState = 3;
                            if (u3dTmp < v)
                                u3dTmp = v;
                        }

                        if (state == 0)
                        {
                            if (currentState == 2 || currentState == 4)
                            {
                                state = currentState;
                            }
                        }

                        if (state == 2 && currentState == 4)
                        {
                            ++state2;
                            state = 4;
                        }
                        else if (state == 4 && currentState == 2)
                        {
                            ++state2;
                            state = 2;
                        }

                        Thread.Sleep(8);

                        // Right-stick completion uses the same test: every one of the 32 buckets
                        // needs at least 3 counted readings.
                        for (i = 0; i < 32; ++i)
                        {
                            if (distanceCounts[i] < 3)
                            {
                                break;
                            }
                        }
                    } while (i != 32);

                    uint[] distanceThreshold = new uint[4];
                    distanceThreshold[0] = u1dTmp;
                    distanceThreshold[1] = u2dTmp;
                    distanceThreshold[2] = u3dTmp;
                    distanceThreshold[3] = u4dTmp;

                    // The right-stick results go to rx_threshold, ry_threshold,
                    // r_stanting_distances and r_stanting_distances_2, and are pushed
                    // unconditionally.
                    fwc.rx_threshold = xThreshold;
                    fwc.ry_threshold = yThreshold;

                    fwc.r_stanting_distances = distanceThreshold;
                    fwc.r_stanting_distances_2 = distances;

                    fwc.UpdateRxThreshold();
                    fwc.UpdateRyThreshold();
                    fwc.UpdateRsStantingDistances();
                    // The same firmware 263 gate decides whether the per-bucket distances are
                    // pushed for the right stick.
                    if (fwc.firmware_version >= 263)
                    {
                        fwc.UpdateRsStantingDistances2();
                    }
                }

                RsCalibrationMessage = Models.SystemMessage.CALIBRATION_END;
                RsCalibrationRunning = false;
            });
        }

        // Angle Correction
        public async Task LsAngleCorrection()
        {
            // Angle correction measures the stick's reported angle while it is held at each of
            // eight targets, 0, 45, …, 315 degrees. It then stores target minus measured as that
            // slot's correction.
            LsAngleCorrectionRunning = true;

            // angleList[n] first accumulates the angle sum for direction n and, once a batch is
            // accepted, holds its average.
            double[] angleList = new double[8];

            await Task.Factory.StartNew(() =>
            {
                // Progress and cancel messages go to LsCalibrationMessage, the same message that
                // LsCalibration uses.
                if (!LsAngleCorrectionRunning)
                {
                    LsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                    return;
                }

                // Each batch is 128 samples. A batch is accepted only if all 128 pass the distance
                // and spread checks.
                uint samples = 128;

                // All eight left corrections are zeroed and pushed before measuring, regardless of
                // GlobalVar.EnabledConfigUpdate. If FireBirdConfigs is present,
                // l_angle_corrections must have at least 8 entries.
                for (int n = 0; n < 8; n++)
                {
                    if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                        GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[n] = 0;
                }
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                    GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLsAngleCorrections();

                // These notifications use string literals, which must match the LsAngle property
                // names exactly so bindings refresh to the zeroed values.
                OnPropertyChanged("LsAngle0");
                OnPropertyChanged("LsAngle45");
                OnPropertyChanged("LsAngle90");
                OnPropertyChanged("LsAngle135");
                OnPropertyChanged("LsAngle180");
                OnPropertyChanged("LsAngle225");
                OnPropertyChanged("LsAngle270");
                OnPropertyChanged("LsAngle315");

                // The directions are measured strictly in order. Direction n is compared only with
                // the directions before it.
                for (int n = 0; n < 8; n++)
                {
                    if (!LsAngleCorrectionRunning)
                    {
                        LsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                        return;
                    }

                    // The message carries the target angle n * 45, for example 90 when n = 2.
                    LsCalibrationMessage = Models.SystemMessage.ANGLE_CALIBRATION(n * 45);

                    // A one-second pause comes before each direction, and a 100 ms pause before
                    // every batch attempt.
                    Thread.Sleep(1000);

                    // This loop retries batches until one is accepted, or until the run is
                    // cancelled.
                    for (;;)
                    {
                        if (!LsAngleCorrectionRunning)
                        {
                            LsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                            return;
                        }
                        Thread.Sleep(100);

                        // The names are reversed relative to their use: max tracks the smallest
                        // offset seen and min the largest. Starting at 360 and -360 means the
                        // first sample sets both.
                        double max = 360, min = -360;
                        uint distance = 0;
                        double angleDiff = 0;

                        // The sum is reset on every attempt, so a rejected batch leaves nothing in
                        // angleList[n].
                        angleList[n] = 0;

                        for (int i = 0; i < samples; i++)
                        {
                            if (!LsAngleCorrectionRunning)
                            {
                                LsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                                return;
                            }

                            // Angle correction reads _lX and _lY through GetLX and GetLY, not the
                            // hall-sensor fields that stick calibration reads.
                            uint curX = GetLX();
                            uint curY = GetLY();
                            // distance is measured from (0x800, 0x800) to the raw position.
                            distance = (uint)Util.CalcDistance(0x800, 0x800, curX, curY);

                            // If the stick is less than 0x700 from the centre, the batch ends
                            // early and is rejected, so the stick has to be held well out toward
                            // the edge.
                            if (distance < 0x700)
                            {
                                break;
                            }

                            double angle = Util.CalcAngle((int)curX - 0x800, (int)curY - 0x800);

                            // For the 0-degree target, angles above 180 are moved into negative
                            // values so that averaging near 0 does not wrap. For example, readings
                            // of 359 and 1 become -1 and 1, which average to 0 rather than 180.
                            if (n == 0 && angle > 180)
                            {
                                angle -= 360;
                            }

                            // The sum uses the angle before the target is subtracted, so
                            // angleList[n] ends up as an absolute average angle.
                            angleList[n] += angle;

                            // Subtracting the target gives the offset. For example, a target of 90
                            // and a reading of 92.5 give 2.5.
                            angle -= (n * 45);

                            // Large offsets are folded. For example, a target of 45 and a reading
                            // of 300 give 255, which becomes -105.
                            if (angle > 180)
                                angle -= 360;

                            if (angle < max)
                                max = angle;
                            if (angle > min)
                                min = angle;

                            // angleDiff is the spread between the largest and smallest offsets so
                            // far. Values above 180 are folded back around the circle.
                            angleDiff = min - max;
                            if (angleDiff > 180)
                                angleDiff = Math.Abs(angleDiff - 360);

                            // A spread above 4 degrees means the stick moved too much, so the
                            // batch ends and is rejected.
                            if (angleDiff > 4)
                            {
                                break;
                            }
                            Thread.Sleep(8);
                        }

                        // Only a batch that ran all 128 samples can satisfy both checks, so
                        // dividing by samples gives a true average.
                        if (distance >= 0x700 && angleDiff <= 4)
                        {
                            angleList[n] /= samples;

                            // The new average is compared with each earlier direction's average. A
                            // match within 22 degrees breaks out with angleDiff below 22, and the
                            // batch is retried. For example, measuring the 90-degree target while
                            // the stick is still at 45 gives an average near angleList[1], and the
                            // batch is rejected.
                            for (int i = 0; i < n; i++)
                            {
                                angleDiff = Math.Abs(angleList[n] - angleList[i]);
                                if (angleDiff > 180)
                                    angleDiff = Math.Abs(angleDiff - 360);

                                if (angleDiff < 22)
                                {
                                    break;
                                }
                            }

                            // The first direction is accepted without comparison. For later
                            // directions, angleDiff holds the last comparison made, which is at
                            // least 22 only when no earlier average was that close.
                            if (n == 0 || angleDiff >= 22)
                            {
                                break;
                            }
                        }
                    }
                    {
                        // The correction is target minus measured average, wrapped into -180 to
                        // 180. For example, a target of 90 and an average of 86.5 give 3.5, and an
                        // average of -1.2 at target 0 gives 1.2.
                        double normalMax = n * 45 - angleList[n];
                        if (normalMax > 180)
                            normalMax -= 360;
                        if (normalMax < -180)
                            normalMax += 360;

                        if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                        {
                            // The correction is written to slot n, logged to the console, and
                            // pushed immediately, without waiting for
                            // GlobalVar.EnabledConfigUpdate.
                            GlobalVar.Main.MWVM.FireBirdConfigs.l_angle_corrections[n] = (float)normalMax;
                            Console.WriteLine(normalMax);
                            GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLsAngleCorrections();
                        }

                        // All eight properties are re-notified after each direction, although only
                        // slot n changed.
                        OnPropertyChanged("LsAngle0");
                        OnPropertyChanged("LsAngle45");
                        OnPropertyChanged("LsAngle90");
                        OnPropertyChanged("LsAngle135");
                        OnPropertyChanged("LsAngle180");
                        OnPropertyChanged("LsAngle225");
                        OnPropertyChanged("LsAngle270");
                        OnPropertyChanged("LsAngle315");
                    }
                }

                // The end message and flag reset happen only after all eight directions are
                // accepted. Every cancel path returns earlier, leaving the corrections measured so
                // far in place.
                LsCalibrationMessage = Models.SystemMessage.CALIBRATION_END;
                LsAngleCorrectionRunning = false;
            });
        }

        /// <summary>
        /// RsAngleCorrection mirrors LsAngleCorrection for the right stick. It reads GetRX and
        /// GetRY, writes r_angle_corrections, pushes with UpdateRsAngleCorrections, and reports
        /// through RsCalibrationMessage.
        /// </summary>
        public async Task RsAngleCorrection()
        {
            RsAngleCorrectionRunning = true;

            double[] angleList = new double[8];

            await Task.Factory.StartNew(() =>
            {
                if (!RsAngleCorrectionRunning)
                {
                    RsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                    return;
                }

                uint samples = 128;

                // The right corrections are zeroed and pushed first, so r_angle_corrections also
                // needs at least 8 entries.
                for (int n = 0; n < 8; n++)
                {
                    if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                        GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[n] = 0;
                }
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                    GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRsAngleCorrections();

                OnPropertyChanged("RsAngle0");
                OnPropertyChanged("RsAngle45");
                OnPropertyChanged("RsAngle90");
                OnPropertyChanged("RsAngle135");
                OnPropertyChanged("RsAngle180");
                OnPropertyChanged("RsAngle225");
                OnPropertyChanged("RsAngle270");
                OnPropertyChanged("RsAngle315");

                for (int n = 0; n < 8; n++)
                {
                    if (!RsAngleCorrectionRunning)
                    {
                        RsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                        return;
                    }

                    RsCalibrationMessage = Models.SystemMessage.ANGLE_CALIBRATION(n * 45);

                    Thread.Sleep(1000);

                    for (;;)
                    {
                        if (!RsAngleCorrectionRunning)
                        {
                            RsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                            return;
                        }
                        Thread.Sleep(100);

                        double max = 360, min = -360;
                        uint distance = 0;
                        double angleDiff = 0;

                        angleList[n] = 0;

                        for (int i = 0; i < samples; i++)
                        {
                            if (!RsAngleCorrectionRunning)
                            {
                                RsCalibrationMessage = Models.SystemMessage.CANCEL_CALIBRATION;
                                return;
                            }

                            // Right-stick batches apply the same 0x700 distance and 4-degree
                            // spread checks.
                            uint curX = GetRX();
                            uint curY = GetRY();
                            distance = (uint)Util.CalcDistance(0x800, 0x800, curX, curY);

                            if (distance < 0x700)
                            {
                                break;
                            }

                            double angle = Util.CalcAngle((int)curX - 0x800, (int)curY - 0x800);

                            if (n == 0 && angle > 180)
                            {
                                angle -= 360;
                            }

                            angleList[n] += angle;

                            angle -= (n * 45);

                            if (angle > 180)
                                angle -= 360;

                            if (angle < max)
                                max = angle;
                            if (angle > min)
                                min = angle;

                            angleDiff = min - max;
                            if (angleDiff > 180)
                                angleDiff = Math.Abs(angleDiff - 360);

                            if (angleDiff > 4)
                            {
                                break;
                            }
                            Thread.Sleep(8);
                        }

                        if (distance >= 0x700 && angleDiff <= 4)
                        {
                            angleList[n] /= samples;

                            // The same 22-degree rule keeps each right-stick direction from
                            // repeating an earlier one.
                            for (int i = 0; i < n; i++)
                            {
                                angleDiff = Math.Abs(angleList[n] - angleList[i]);
                                if (angleDiff > 180)
                                    angleDiff = Math.Abs(angleDiff - 360);

                                if (angleDiff < 22)
                                {
                                    break;
                                }
                            }

                            if (n == 0 || angleDiff >= 22)
                            {
                                break;
                            }
                        }
                    }
                    {
                        // The right-stick correction uses the same formula, target minus average
                        // wrapped to ±180.
                        double normalMax = n * 45 - angleList[n];
                        if (normalMax > 180)
                            normalMax -= 360;
                        if (normalMax < -180)
                            normalMax += 360;

                        if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                        {
                            GlobalVar.Main.MWVM.FireBirdConfigs.r_angle_corrections[n] = (float)normalMax;
                            Console.WriteLine(normalMax);
                            GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRsAngleCorrections();
                        }

                        OnPropertyChanged("RsAngle0");
                        OnPropertyChanged("RsAngle45");
                        OnPropertyChanged("RsAngle90");
                        OnPropertyChanged("RsAngle135");
                        OnPropertyChanged("RsAngle180");
                        OnPropertyChanged("RsAngle225");
                        OnPropertyChanged("RsAngle270");
                        OnPropertyChanged("RsAngle315");
                    }
                }

                // A normal finish ends with the end message and clears RsAngleCorrectionRunning.
                RsCalibrationMessage = Models.SystemMessage.CALIBRATION_END;
                RsAngleCorrectionRunning = false;
            });
        }

        /// <summary>
        /// The Cancel methods only clear the Running flag. The worker notices at its next check,
        /// sets the cancel message and returns, and the task awaited by the start method then
        /// completes.
        /// </summary>
        public void LsCalibrationCancel()
        {
            LsCalibrationRunning = false;
        }

        /// <summary>
        /// Clears only RsCalibrationRunning, so a right-stick angle correction keeps running.
        /// </summary>
        public void RsCalibrationCancel()
        {
            RsCalibrationRunning = false;
        }

        /// <summary>
        /// Stops LsAngleCorrection. LsCalibration uses a separate flag and is unaffected.
        /// </summary>
        public void LsAngleCorrectionCancel()
        {
            LsAngleCorrectionRunning = false;
        }

        /// <summary>
        /// Stops RsAngleCorrection through its own flag.
        /// </summary>
        public void RsAngleCorrectionCancel()
        {
            RsAngleCorrectionRunning = false;
        }

        // Read current stick positions from MWVM
        private uint GetLX()
        {
            // GetLX reads MWVM's private _lX field by reflection, with the same 0x800 fallback and
            // uint unboxing rule as the hall-sensor properties.
            var mwvm = GlobalVar.Main?.MWVM;
            if (mwvm != null)
            {
                var field = mwvm.GetType().GetField("_lX", BindingFlags.NonPublic | BindingFlags.Instance);
                return field != null ? (uint)field.GetValue(mwvm) : 0x800;
            }
            return 0x800;
        }

        /// <summary>
        /// GetLY reads _lY, the Y partner used with GetLX in LsAngleCorrection.
        /// </summary>
        private uint GetLY()
        {
            var mwvm = GlobalVar.Main?.MWVM;
            if (mwvm != null)
            {
                var field = mwvm.GetType().GetField("_lY", BindingFlags.NonPublic | BindingFlags.Instance);
                return field != null ? (uint)field.GetValue(mwvm) : 0x800;
            }
            return 0x800;
        }

        /// <summary>
        /// GetRX reads _rX for RsAngleCorrection.
        /// </summary>
        private uint GetRX()
        {
            var mwvm = GlobalVar.Main?.MWVM;
            if (mwvm != null)
            {
                var field = mwvm.GetType().GetField("_rX", BindingFlags.NonPublic | BindingFlags.Instance);
                return field != null ? (uint)field.GetValue(mwvm) : 0x800;
            }
            return 0x800;
        }

        /// <summary>
        /// GetRY reads _rY and falls back to 0x800 like the others.
        /// </summary>
        private uint GetRY()
        {
            var mwvm = GlobalVar.Main?.MWVM;
            if (mwvm != null)
            {
                var field = mwvm.GetType().GetField("_rY", BindingFlags.NonPublic | BindingFlags.Instance);
                return field != null ? (uint)field.GetValue(mwvm) : 0x800;
            }
            return 0x800;
        }

        /// <summary>
        /// Subscribers receive every notification raised by the property setters and by the
        /// background routines.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised on the calling thread. During the calibration tasks, that is a
        /// worker thread, not the thread that started the routine.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
