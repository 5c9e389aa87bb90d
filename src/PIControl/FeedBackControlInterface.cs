/*
 * Exposes a device's power feedback, diode VFB and quick start or auto shutdown settings as
 * bindable properties that raise PropertyChanged after each change. The numeric limits and the
 * feedback method are read and written by name through CommandAndControl's stored values, and fall
 * back to -1 or Unknown when that call throws NotImplementedException. Bit-level settings go
 * through StatusWordInterface and DiodeVFBInterface objects. The two enable flags gate the quick
 * start and auto shutdown getters, which return null, -1, false, Idle or empty text while both
 * flags are off. A caller can run QueryChangeables to make bound views re-read the live quick
 * start state.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Common;

namespace PIControl
{
    public class FeedBackControlInterface : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached; the name passed must match a property
        /// name exactly, or bound views will not refresh.
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private StatusWordInterface _feedbackenable = new StatusWordInterface("PowerFeedbackEnable", 0);
        private DiodeVFBInterface _LddVFBInterface1;
        private DiodeVFBInterface _LddVFBInterface2;
        private StatusWordInterface _feedbackcontrol = new StatusWordInterface("PowerFeedbackControl", 0);
        private StatusWordInterface _QuickStartEnable;
        private StatusWordInterface _AutoShutDownEnable;
        private StatusWordInterface _QuickStart = new StatusWordInterface("QuickStart", 0);
        private ValueInterface _QuickStartStep = new ValueInterface("QuickStart");
        private ValueInterface _AutoShutDownStep = new ValueInterface("AutoShutDown");
        private StatusWordInterface _AutoShutDown = new StatusWordInterface("AutoShutDown", 0);
        private ValueInterface _QuickStartStatus = new ValueInterface("QuickStartStatus");
        /// <summary>
        /// QuickStartFaultAlarms returns this text until it first builds a fault list, and keeps
        /// the last list it built when a later read throws NotImplementedException.
        /// </summary>
        private string _QuickStartfaults = "COM ERROR";

        public FeedBackControlInterface()
        {
            _QuickStartEnable = new StatusWordInterface("QuickStartSettings", 0);
            _AutoShutDownEnable = new StatusWordInterface("AutoShutDownSettings", 0);
            // Both VFB wrappers must exist before any LDD selector or VFB-enable property is read,
            // because those getters dereference them straight away.
            _LddVFBInterface1 = new DiodeVFBInterface(1);
            _LddVFBInterface2 = new DiodeVFBInterface(2);
        }
        /// <summary>
        /// Replacing the whole object notifies only VFBInterface1; LDDFBInterface1 and
        /// VFBInterfaceEnabled1, which read through it, are not re-notified.
        /// </summary>
        public DiodeVFBInterface VFBInterface1
        {
            get
            {
                return _LddVFBInterface1;
            }
            set
            {
                _LddVFBInterface1 = value;
                OnPropertyChanged("VFBInterface1");

            }
        }

        public DiodeVFBInterface VFBInterface2
        {
            get
            {
                return _LddVFBInterface2;
            }
            set
            {
                _LddVFBInterface2 = value;
                OnPropertyChanged("VFBInterface2");

            }
        }

        /// <summary>
        /// Packs the two selector bits into 0 to 3 as MSB*2 + LSB, so MSB on and LSB off gives 2.
        /// </summary>
        public int LDDFBInterface1
        {
            get
            {
                return (VFBInterface1.VFBSettings.StatusBitItem("LDD Selector MSB").Status ? 2 : 0) + (VFBInterface1.VFBSettings.StatusBitItem("LDD Selector LSB").Status ? 1 : 0);
            }
            set
            {
                // Splits the number back into bits: 3 sets both, 2 sets only MSB and 1 only LSB.
                // Out-of-range input folds, so 5 sets both and reads back as 3, while -1 clears
                // both because -1 % 2 is -1 in C#.
                VFBInterface1.VFBSettings.StatusBitItem("LDD Selector MSB").Status = value > 1;
                VFBInterface1.VFBSettings.StatusBitItem("LDD Selector LSB").Status = value % 2 == 1;
                OnPropertyChanged("LDDFBInterface1");

            }
        }

        public int LDDFBInterface2
        {
            get
            {
                return (VFBInterface2.VFBSettings.StatusBitItem("LDD Selector MSB").Status ? 2 : 0) + (VFBInterface2.VFBSettings.StatusBitItem("LDD Selector LSB").Status ? 1 : 0);
            }
            set
            {
                // Uses the same two-bit encoding as LDDFBInterface1, applied to the second VFB
                // interface's settings.
                VFBInterface2.VFBSettings.StatusBitItem("LDD Selector MSB").Status = value > 1;
                VFBInterface2.VFBSettings.StatusBitItem("LDD Selector LSB").Status = value % 2 == 1;
                OnPropertyChanged("LDDFBInterface2");

            }
        }

        /// <summary>
        /// Mirrors the "Enable VFB" bit of the first VFB interface's settings word, and the setter
        /// flips that bit directly; VFBInterfaceEnabled2 does the same for the second interface.
        /// </summary>
        public bool VFBInterfaceEnabled1
        {
            get
            {
                return VFBInterface1.VFBSettings.StatusBitItem("Enable VFB").Status;
            }
            set
            {
                VFBInterface1.VFBSettings.StatusBitItem("Enable VFB").Status = value;
                OnPropertyChanged("VFBInterfaceEnabled1");

            }
        }

        public bool VFBInterfaceEnabled2
        {
            get
            {
                return VFBInterface2.VFBSettings.StatusBitItem("Enable VFB").Status;
            }
            set
            {
                VFBInterface2.VFBSettings.StatusBitItem("Enable VFB").Status = value;
                OnPropertyChanged("VFBInterfaceEnabled2");

            }
        }
        
        /// <summary>
        /// Latches to true once either enable getter has read true; nothing in this class sets it
        /// back to false.
        /// </summary>
        bool _quicksetupenablestatus = false;
        /// <summary>
        /// Starts false, which makes QuickStartOrShutDownEnable read the live enable flags.
        /// </summary>
        bool checkedonce = false;
        public bool QuickStartEnable
        {
            
            // Every read ORs the current flag into the latch, so reading the property has a side
            // effect.
            get
            {
                _quicksetupenablestatus = _quicksetupenablestatus || _QuickStartEnable.Status;
                return _QuickStartEnable.Status;
            }
            set
            {
                // Also notifies the combined flag, because it depends on this bit.
                _QuickStartEnable.Status = value;
                OnPropertyChanged("QuickStartEnable");
                OnPropertyChanged("QuickStartOrShutDownEnable");

            }
        }
        
        public bool AutoShutDownEnable
        {
            get
            {
                _quicksetupenablestatus = _quicksetupenablestatus || _AutoShutDownEnable.Status;
                return _AutoShutDownEnable.Status;
            }
            set
            {
                _AutoShutDownEnable.Status = value;
                OnPropertyChanged("AutoShutDownEnable");
                OnPropertyChanged("QuickStartOrShutDownEnable");

            }
        }
        /// <summary>
        /// While checkedonce is false, returns the live OR of both enables; reading them through
        /// their getters also feeds the latch.
        /// </summary>
        public bool QuickStartOrShutDownEnable
        {
            get
            {
                if (!checkedonce)
                {
                    return QuickStartEnable || AutoShutDownEnable;
                }
                else
                {
                    checkedonce = true;
                    return _quicksetupenablestatus;
                }
            }
            set
            {
                // Sets both enables to the same value, so the combined flag's notification fires
                // three times: once from each enable setter and once here.
                QuickStartEnable = value;
                AutoShutDownEnable = value;
                OnPropertyChanged("QuickStartOrShutDownEnable");

            }
        }

        /// <summary>
        /// Every FeedBackControlOptions member, Unknown included, for use in a selection list.
        /// </summary>
        public Array FeedBackOptions
        {
            get
            {
                return Enum.GetValues(typeof(FeedBackControlOptions));
            }
        }

        public FeedBackControlOptions FeedBackMethod
        {
            get
            {
                try
                {
                    // The stored code maps 0 to Current, 1 to Duty, 2 to PEC and any other number
                    // to Unknown. If Convert.ToInt16 cannot convert the stored value it throws,
                    // and only NotImplementedException is caught below.
                    int feedbackcode = Convert.ToInt16(CommandAndControl.GetStoredValue("FeedBackControlOptions"));
                    switch (feedbackcode)
                    {
                        case 0:
                            {
                                return FeedBackControlOptions.Current;
                            }
                        case 1:
                            {
                                return FeedBackControlOptions.Duty;
                            }
                        case 2:
                            {
                                return FeedBackControlOptions.PEC;
                            }
                        default:
                            {
                                return FeedBackControlOptions.Unknown;
                            }
                    }
                }
                catch (NotImplementedException err)
                {
                    // The message is shown only when ShowErrorMessages is on; either way the
                    // getter falls through to Unknown.
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }

                }
                return FeedBackControlOptions.Unknown;
            }
            set
            {
                // 4 marks a value that has no device code, such as Unknown; it is neither written
                // nor notified.
                int feedbackcode = 4;
                switch (value)
                {
                    case FeedBackControlOptions.Current:
                        {
                            feedbackcode = 0;
                            break;
                        }
                    case FeedBackControlOptions.Duty:
                        {
                            feedbackcode = 1;
                            break;
                        }
                    case FeedBackControlOptions.PEC:
                        {
                            feedbackcode = 2;
                            break;
                        }
                    default:
                        {
                            feedbackcode = 4;
                            break;
                        }
                }
                if (feedbackcode < 4)
                {
                    CommandAndControl.WriteStoredValue("FeedBackControlOptions", feedbackcode.ToString());
                    OnPropertyChanged("FeedBackMethod");
                }
            }
        }

        public double FeedBackControlPowerLowLimit
        {
            get
            {
                try
                {
                    return Convert.ToDouble(CommandAndControl.GetStoredValue("FeedBackControlPowerLowLimit"));
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }

                }
                return -1;
            }
            set
            {
                try
                {
                    // The notification comes only after the write returns, so a write that throws
                    // raises none.
                    CommandAndControl.WriteStoredValue("FeedBackControlPowerLowLimit", value.ToString());
                    OnPropertyChanged("FeedBackControlPowerLowLimit");
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }
                }
            }
        }

        /// <summary>
        /// Same pattern as the power low limit, using the stored name
        /// "FeedBackControlPowerHighLimit".
        /// </summary>
        public double FeedBackControlPowerHighLimit
        {
            get
            {
                try
                {
                    return Convert.ToDouble(CommandAndControl.GetStoredValue("FeedBackControlPowerHighLimit"));
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }

                }
                return -1;
            }
            set
            {
                try
                {
                    CommandAndControl.WriteStoredValue("FeedBackControlPowerHighLimit", value.ToString());
                    OnPropertyChanged("FeedBackControlPowerHighLimit");
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }
                }
            }
        }

        /// <summary>
        /// Same pattern, for the current low limit.
        /// </summary>
        public double FeedBackControlCurrentLowLimit
        {
            get
            {
                try
                {
                    return Convert.ToDouble(CommandAndControl.GetStoredValue("FeedBackControlCurrentLowLimit"));
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }

                }
                return -1;
            }
            set
            {
                try
                {
                    CommandAndControl.WriteStoredValue("FeedBackControlCurrentLowLimit", value.ToString());
                    OnPropertyChanged("FeedBackControlCurrentLowLimit");
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }
                }
            }
        }

        /// <summary>
        /// Same pattern, for the current high limit.
        /// </summary>
        public double FeedBackControlCurrentHighLimit
        {
            get
            {
                try
                {
                    return Convert.ToDouble(CommandAndControl.GetStoredValue("FeedBackControlCurrentHighLimit"));
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }

                }
                return -1;
            }
            set
            {
                try
                {
                    CommandAndControl.WriteStoredValue("FeedBackControlCurrentHighLimit", value.ToString());
                    OnPropertyChanged("FeedBackControlCurrentHighLimit");
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }
                }
            }
        }

        /// <summary>
        /// Same pattern, for the duty low limit.
        /// </summary>
        public double FeedBackControlDutyLowLimit
        {
            get
            {
                try
                {
                    return Convert.ToDouble(CommandAndControl.GetStoredValue("FeedBackControlDutyLowLimit"));
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }

                }
                return -1;
            }
            set
            {
                try
                {
                    CommandAndControl.WriteStoredValue("FeedBackControlDutyLowLimit", value.ToString());
                    OnPropertyChanged("FeedBackControlDutyLowLimit");
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }
                }
            }
        }

        /// <summary>
        /// Same pattern, for the duty high limit.
        /// </summary>
        public double FeedBackControlDutyHighLimit
        {
            get
            {
                try
                {
                    return Convert.ToDouble(CommandAndControl.GetStoredValue("FeedBackControlDutyHighLimit"));
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }

                }
                return -1;
            }
            set
            {
                try
                {
                    CommandAndControl.WriteStoredValue("FeedBackControlDutyHighLimit", value.ToString());
                    OnPropertyChanged("FeedBackControlDutyHighLimit");
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }
                }
            }
        }

        /// <summary>
        /// Same pattern, using the stored name "FeedBackControlPKLowLimit".
        /// </summary>
        public double FeedBackControlPKLowLimit
        {
            get
            {
                try
                {
                    return Convert.ToDouble(CommandAndControl.GetStoredValue("FeedBackControlPKLowLimit"));
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }

                }
                return -1;
            }
            set
            {
                try
                {
                    CommandAndControl.WriteStoredValue("FeedBackControlPKLowLimit", value.ToString());
                    OnPropertyChanged("FeedBackControlPKLowLimit");
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }
                }
            }
        }

        /// <summary>
        /// Same pattern, using the stored name "FeedBackControlPKHighLimit".
        /// </summary>
        public double FeedBackControlPKHighLimit
        {
            get
            {
                try
                {
                    return Convert.ToDouble(CommandAndControl.GetStoredValue("FeedBackControlPKHighLimit"));
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }

                }
                return -1;
            }
            set
            {
                try
                {
                    CommandAndControl.WriteStoredValue("FeedBackControlPKHighLimit", value.ToString());
                    OnPropertyChanged("FeedBackControlPKHighLimit");
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }
                }
            }
        }

        /// <summary>
        /// This setter and the FeedBackControl setter swap the whole object and notify; single bits
        /// are changed through the object itself.
        /// </summary>
        public StatusWordInterface FeedBackEnable
        {
            get
            {
                return _feedbackenable;
            }
            set
            {
                _feedbackenable = value;
                OnPropertyChanged("FeedBackEnable");
            }
        }

        public StatusWordInterface FeedBackControl
        {
            get
            {
                return _feedbackcontrol;
            }
            set
            {
                _feedbackcontrol = value;
                OnPropertyChanged("FeedBackControl");
            }
        }

        /// <summary>
        /// Returns null while both enables are off, so callers have to check for null before using
        /// it.
        /// </summary>
        public StatusWordInterface QuickStart
        {
            get
            {
                if (!QuickStartOrShutDownEnable)
                {
                    return null;
                }
                return _QuickStart;
            }
            set
            {
                _QuickStart = value;
                OnPropertyChanged("QuickStart");
            }
        }
        public bool QuickStartRunningState
        {
            get
            {
                try
                {
                    // When QuickStart is null, the resulting NullReferenceException is caught and
                    // false is returned; any other failure also reads as false.
                    return QuickStart.QueryStatus;
                }
                catch { return false; }
            }
            set
            {
                // QuickStart is dereferenced with no check, so this setter needs quick start or
                // auto shutdown to be enabled.
                QuickStart.QueryStatus = value;
                OnPropertyChanged("QuickStartRunningState");
            }
        }
        /// <summary>
        /// -1 means disabled or unreadable; otherwise the queried value is cast to int.
        /// </summary>
        public int QuickStartStep
        {
            get
            {
                if (!QuickStartOrShutDownEnable)
                {
                    return -1;
                }
                try
                {
                    return (int)_QuickStartStep.MyDecimalQueriedValue;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
            set
            {
                // Writes the step even while both enables are off; the gate applies only to
                // reading.
                _QuickStartStep.MyDecimalQueriedValue = value;
                OnPropertyChanged("QuickStartStep");
            }
        }

        /// <summary>
        /// Follows the same -1 convention as QuickStartStep, and its setter likewise writes with no
        /// gate.
        /// </summary>
        public int AutoShutDownStep
        {
            get
            {
                if (!QuickStartOrShutDownEnable)
                {
                    return -1;
                }
                try
                {
                    return (int)_AutoShutDownStep.MyDecimalQueriedValue;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
            set
            {
                _AutoShutDownStep.MyDecimalQueriedValue = value;
                OnPropertyChanged("AutoShutDownStep");
            }
        }

        /// <summary>
        /// Returns null while both enables are off, like QuickStart.
        /// </summary>
        public StatusWordInterface AutoShutDown
        {
            get
            {
                if (!QuickStartOrShutDownEnable)
                {
                    return null;
                }
                return _AutoShutDown;
            }
            set
            {
                _AutoShutDown = value;
                OnPropertyChanged("AutoShutDown");
            }
        }
        public bool AutoShutDownRunningState
        {
            get
            {
                try
                {
                    // The gate is checked first, so the disabled case returns false without
                    // relying on the catch.
                    if (!QuickStartOrShutDownEnable)
                    {
                        return false;
                    }
                    else
                        return AutoShutDown.QueryStatus;
                }
                catch { return false; }
            }
            set
            {
                // Any failure, including a null AutoShutDown while both enables are off, is
                // swallowed, and then no notification is raised.
                try
                {
                    AutoShutDown.QueryStatus = value;
                    OnPropertyChanged("AutoShutDownRunningState");
                }
                catch { }
            }
        }

        /// <summary>
        /// Read-only. The queried number is cast straight to QuickStartStates, and a number with no
        /// named member keeps its value, which QuickStartStatusDescription then shows as digits.
        /// Disabled or failing reads give Idle.
        /// </summary>
        public QuickStartStates QuickStartStatus
        {
            get
            {
                if (!QuickStartOrShutDownEnable)
                {
                    return QuickStartStates.Idle;
                }
                try
                {
                    return (QuickStartStates)(int)_QuickStartStatus.MyDecimalQueriedValue;
                }
                catch { return QuickStartStates.Idle; }
            }
        }
        /// <summary>
        /// Also true while disabled or unreadable, because QuickStartStatus reports Idle in those
        /// cases.
        /// </summary>
        public bool QSIdle
        {
            get
            {
                return (QuickStartStatus == QuickStartStates.Idle);
            }
        }
        public string QuickStartStatusDescription
        {
            get
            {
                return QuickStartStatus.ToString();
            }
        }

        /// <summary>
        /// Builds a newline-separated list of the names of the set error bits and caches it in
        /// _QuickStartfaults.
        /// </summary>
        public string QuickStartFaultAlarms
        {
            get
            {
                if (!QuickStartOrShutDownEnable)
                {
                    return "";
                }
                try
                {
                    string deliverval = "";
                    // Only NotImplementedException is caught; any other failure in this query or
                    // in the loop reaches the caller.
                    StatusWord alarmbits = new StatusWord(CommandAndControl.GetRawValueFromQuery("QuickStartErrorStatus"));
                    // List entry i is paired with bit index Count() - i - 1, so entries run
                    // opposite to bit order: if Count() is 8, entry 0 tests index 7 and entry 7
                    // tests index 0.
                    for (int i = 0; i < alarmbits.binarystatus().Length; i++)
                    {
                        StatusBitLister selectedbit = CommandAndControl.QuickStartErrorIndicatorBits.statuslist()[i];
                        deliverval += (StatusWord.GetBit(alarmbits, (alarmbits.Count() - i - 1)) ? selectedbit.name + "\n" : "");

                    }
                    _QuickStartfaults = deliverval;
                }
                catch (NotImplementedException err)
                {
                    if (MainWindow.myData().ShowErrorMessages) { MainWindow.ConveyMessage(err.Message); }
                }
                return _QuickStartfaults;
            }

            // Ignores the assigned value and only raises the notification, so bound views re-read
            // the getter.
            set
            {
                OnPropertyChanged("QuickStartFaultAlarms");
            }
        }

        /// <summary>
        /// Raises notifications for the live quick start readouts so bound views query them again,
        /// and does nothing while both enables are off. The step properties are not included.
        /// </summary>
        public void QueryChangeables()
        {
            if (QuickStartOrShutDownEnable)
            {
                OnPropertyChanged("QuickStartStatus");
                OnPropertyChanged("QuickStartRunningState");
                OnPropertyChanged("AutoShutDownRunningState");
                OnPropertyChanged("QSIdle");
                OnPropertyChanged("QuickStartStatusDescription");
                OnPropertyChanged("QuickStartFaultAlarms");
            }

        }
    }

}
