  /*
   * Runs an alarm clock as a cloud extension. A user sets an hour and minute and starts the alarm,
   * and a one-shot System.Timers.Timer raises AlarmExpired at the next time that clock time comes
   * round. Hours, minutes, the enabled flag and the active flag are stored through SaveSetting and
   * read back in Connect, which re-arms an alarm that was saved as active. UI commands and
   * property writes come in through DoCommand and SetDriverPropertyValue and pass to the same
   * programmable operations that logic can call, and those operations check the license and
   * enabled state. Most state changes end in onUpdate, which rebuilds every display property from
   * the private fields and commits them.
   */
  using System;
using System.Collections.Generic;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Newtonsoft.Json.Linq;
using Timer = System.Timers.Timer;

namespace SOLNOTEC.Extensions
{
    public class TestExtension : SOLNOTECExtensionCloud
    {
        private const string extensionName = "AlarmClock";
        private const string extensionId = "ac";
        private const bool enableLogging = false;
        public TestExtension()
            : base(extensionId, extensionName, enableLogging)
        {
            try
            {
                onConsole("AlarmClock Constructor");
                establishAttributes();
                establishProperties();
            }
            catch (Exception e)
            {
                // Exceptions during setup are reported, not rethrown, so the object is still built
                // even if the attribute or property setup stops partway.
                onException($"{extensionName} Constructor", e);
            }
        }

        void establishAttributes()
        {
            establishAttributesLicense("https://licensing.example/product/logic-and/");
            establishAttributesScreen(false, true);

            // The "show24" setting arrives later as a boolean through onBools, which copies it
            // into _show24. Its default of false starts the display in 12-hour mode with AM/PM
            // buttons.
            AddUserAttribute(UserAttributeType.Boolean, "show24", "Show as Military Time", "Show as Military Time", true, UserAttributeRequiredForConnectionType.Setup, UserAttributeDataType.List, "false");

            _onClick = true;
            _onlyTile = false;

        }
        void establishProperties()
        {
            establishPropertiesMain();
            // The ranges follow the fields they mirror: 0–23 for _hours, 0–11 for _hours12 (noon
            // and midnight both show as 0), and 0–59 for _minutes.
            _properties["hour24Value"] = CreateProperty<int>(new PropertyDefinition("hour24Value", "", DevicePropertyType.Number, 0, 23, 1));
            _properties["hour12Value"] = CreateProperty<int>(new PropertyDefinition("hour12Value", "", DevicePropertyType.Number, 0, 11, 1));
            _properties["minuteValue"] = CreateProperty<int>(new PropertyDefinition("minuteValue", "", DevicePropertyType.Number, 0, 59, 1));
            _properties["visible24"] = CreateProperty<bool>(new PropertyDefinition("visible24", "", DevicePropertyType.Boolean));
            _properties["visible12"] = CreateProperty<bool>(new PropertyDefinition("visible12", "", DevicePropertyType.Boolean));
            _properties["showButtons"] = CreateProperty<bool>(new PropertyDefinition("showButtons", "", DevicePropertyType.Boolean));

            // These icon and enable properties drive the AM/PM and start/stop buttons. onUpdate
            // writes them as pairs that are always opposite to each other.
            _properties["amIcon"] = CreateProperty<string>(new PropertyDefinition("amIcon", "", DevicePropertyType.SimpleString));
            _properties["pmIcon"] = CreateProperty<string>(new PropertyDefinition("pmIcon", "", DevicePropertyType.SimpleString));
            _properties["amEnable"] = CreateProperty<bool>(new PropertyDefinition("amEnable", "", DevicePropertyType.Boolean));
            _properties["pmEnable"] = CreateProperty<bool>(new PropertyDefinition("pmEnable", "", DevicePropertyType.Boolean));
            _properties["showAmPm"] = CreateProperty<bool>(new PropertyDefinition("showAmPm", "", DevicePropertyType.Boolean));
            _properties["startIcon"] = CreateProperty<string>(new PropertyDefinition("startIcon", "", DevicePropertyType.SimpleString));
            _properties["stopIcon"] = CreateProperty<string>(new PropertyDefinition("stopIcon", "", DevicePropertyType.SimpleString));
            _properties["startEnable"] = CreateProperty<bool>(new PropertyDefinition("startEnable", "", DevicePropertyType.Boolean));
            _properties["stopEnable"] = CreateProperty<bool>(new PropertyDefinition("stopEnable", "", DevicePropertyType.Boolean));

        }
        private ushort _currentEntry {
            get;
            set;
        }

        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole(string.Format("{0} DoCommand {1}  L:{2}", extensionName, command, _license.isLicensed));
            // The body runs when licensed, or when the extension is disabled. The operations it
            // calls still check license and enabled state themselves. The method returns Success
            // for unknown commands and for caught exceptions.
            if (_license.isLicensed || !_isEnabled)
            {
                try
                {
                    switch (command)
                    {
                        case "am":
                            // "am" keeps the 12-hour value and moves the 24-hour time to the
                            // morning, e.g. _hours12 = 6 gives SetHours(6). "pm" adds 12, so 6
                            // gives 18. SetHours then works out _isAM again from the result.
                            _isAM = true;
                            SetHours(_hours12);
                            onUpdate();
                            break;
                        case "pm":
                            _isAM = false;
                            SetHours(_hours12 + 12);
                            onUpdate();
                            break;
                        case "start":
                            AlarmStart();
                            break;
                        case "stop":
                            AlarmStop();
                            break;
                        case "toggle":
                            // The toggle picks the operation from the current _isActive flag, so
                            // repeated toggles alternate between starting and stopping the timer.
                            if (_isActive)
                                AlarmStop();
                            else
                                AlarmStart();
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception e)
                {
                    onException("DOCommand", e);
                }
            }
            return new OperationResult(OperationResultCode.Success);
        }
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole(string.Format("{0} SDPV  {1}:{2}  L:{3}", extensionName, propertyKey, value, _license.isLicensed));
            if (_license.isLicensed || !_isEnabled)
            {
                // The incoming value is converted to ushort before dispatch. For hour12Value the
                // current AM/PM choice picks the half of the day, e.g. 7 while PM is selected
                // gives SetHours(19).
                ushort number = Convert.ToUInt16(value);
                switch (propertyKey)
                {
                    case "hour24Value":
                        SetHours(number);
                        break;
                    case "hour12Value":
                        SetHours(_isAM ? number : number + 12);
                        break;
                    case "minuteValue":
                        SetMinutes(number);
                        break;
                    default:
                        break;
                }
            }
            return new OperationResult(OperationResultCode.Success);
        }
        protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
        {
            // Per-object property writes are accepted and ignored.
            return new OperationResult(OperationResultCode.Success);
        }

        #region Events
        /// <summary>
        /// These events are raised only from the operations below and from the timer callback.
        /// Handlers attached by logic run on whatever thread calls the operation.
        /// </summary>
        [ProgrammableEvent("Alarm Enabled")]
        public event Action AlarmEnabled;
        [ProgrammableEvent("Alarm Disabled")]
        public event Action AlarmDisabled;
        [ProgrammableEvent("Alarm Started")]
        public event Action AlarmStarted;
        [ProgrammableEvent("Alarm Expired")]
        public event Action AlarmExpired;
        [ProgrammableEvent("Alarm Stopped")]
        public event Action AlarmStopped;
        #endregion

        #region commands
        [ProgrammableOperation("Alarm Enable")]
        public void Enable()
        {
            onConsole(string.Format("{0} Enable E:{1} L:{2}", extensionName, _isEnabled, _license.isLicensed));
            // Enabling is persisted so that Connect restores the same state. When unlicensed the
            // call only logs, and no event fires.
            if (_license.isLicensed)
            {
                _isEnabled = true;
                SaveSetting("isEnabled", _isEnabled);
                onUpdate();
                AlarmEnabled?.Invoke();
            }
        }
        [ProgrammableOperation("Alarm Disable")]
        public void Disable()
        {
            onConsole(string.Format("{0} Disable E:{1} L:{2}", extensionName, _isEnabled, _license.isLicensed));
            if (_license.isLicensed)
            {
                // The alarm is stopped while _isEnabled is still true, because AlarmStop clears
                // _isActive and raises AlarmStopped only when enabled. Reversing the order would
                // leave the alarm marked active.
                AlarmStop();
                _isEnabled = false;
                onUpdate();
                SaveSetting("isEnabled", _isEnabled);
                AlarmDisabled?.Invoke();
            }
        }
        [ProgrammableOperation("Set Hours")]
        public void SetHours([Display("Hour"), Unit(Unit.Hour), Default(6), Min(0), Max(23)] int hours)
        {
            onConsole(string.Format("{0} SetHours {1} E:{2} L:{3}", extensionName, hours, _isEnabled, _license.isLicensed));
            // The cast does not clamp the value. The 0–23 range comes only from the Min/Max
            // attributes on the parameter. Changing the hour does not re-arm a running timer; the
            // new time is used at the next AlarmStart.
            if (_license.isLicensed && _isEnabled)
            {
                _hours = (ushort)hours;
                // Keeps the 12-hour view and the AM/PM choice in step with the 24-hour value.
                // Example: 18 gives 6 PM, 0 gives 0 AM.
                _hours12 = (ushort)(_hours < 12 ? _hours : _hours - 12);
                _isAM = _hours < 12;
                // Persisted so that Connect can restore the hour. When nothing is stored, Connect
                // falls back to the current hour.
                SaveSetting("hours", _hours);
                onUpdate();
            }
        }
        [ProgrammableOperation("Set Minutes")]
        public void SetMinutes([Display("Minutes"), Unit(Unit.Minute), Default(30), Min(0), Max(59)] int minutes)
        {
            onConsole(string.Format("{0} SetMinutes {1} E:{2}  L:{3}", extensionName, minutes, _isEnabled, _license.isLicensed));
            // Like SetHours, this updates the stored time only. A timer that is already armed
            // keeps its original due time.
            if (_license.isLicensed && _isEnabled)
            {
                _minutes = (ushort)minutes;
                SaveSetting("minutes", _minutes);
                onUpdate();
            }
        }
        [ProgrammableOperation("Alarm Start")]
        public void AlarmStart()
        {
            onConsole(string.Format("{0} Alarm Start A:{1} L:{2}", extensionName, _isActive, _license.isLicensed));
            // The !_isActive check stops a second start from creating a second timer while one is
            // pending.
            if (!_isActive && _license.isLicensed && _isEnabled)
            {
                _isActive = true;
                SaveSetting("isActive", _isActive);
                // establishTimer(true) works out the next occurrence of _hours:_minutes and arms
                // the one-shot timer that later raises AlarmExpired.
                establishTimer(true);
                onUpdate();
                AlarmStarted?.Invoke();
            }
        }
        [ProgrammableOperation("Alarm Stop")]
        public void AlarmStop()
        {
            onConsole(string.Format("{0} Alarm Stop  A:{1} L:{2}", extensionName, _isActive, _license.isLicensed));
            // The timer is halted before the state checks, so a pending alarm is silenced even
            // when the flags then block the state change. The null-conditional covers an alarm
            // that was never started.
            _acTimer?.Stop();
            if (_isActive && _license.isLicensed && _isEnabled)
            {
                _isActive = false;
                SaveSetting("isActive", _isActive);
                onUpdate();
                AlarmStopped?.Invoke();
            }
        }
        #endregion

        #region variables
        /// <summary>
        /// True between a successful AlarmStart and the matching AlarmStop. It is saved as
        /// "isActive" and drives the Running status and the start/stop buttons.
        /// </summary>
        private bool _isActive
        {
            get;
            set;
        }
        /// <summary>
        /// Replaced by a new instance on each AlarmStart. It stays null until the first start.
        /// </summary>
        private Timer _acTimer { get; set; }
        private bool _show24
        {
            get;
            set;
        }
        /// <summary>
        /// True when _hours is below 12. SetHours and Connect recalculate it, and the "am"/"pm"
        /// commands set it before calling SetHours.
        /// </summary>
        private bool _isAM { get; set; }
        #endregion

        void establishTimer(bool startTimer = false)
        {
            onConsole(string.Format("{0} establishTimer {1}:{2}", extensionName, _hours, _minutes));

            DateTime now = DateTime.Now;
            // Builds today's date at the stored time. If that moment has already passed, it moves
            // to tomorrow. Example: at 22:10 with an alarm at 06:30, the result is tomorrow 06:30,
            // which is 8 h 20 min or 30,000,000 ms away.
            _alarmTime = new DateTime(now.Year, now.Month, now.Day, _hours, _minutes, 0);
            if (_alarmTime < now)
                _alarmTime = _alarmTime.AddDays(1);

            onConsole(string.Format("{0} d:{1:G}", extensionName, _alarmTime));

            // Without startTimer only _alarmTime is updated, and no timer is created.
            if (!startTimer)
                return;

            TimeSpan delta = _alarmTime - now;

            onConsole(string.Format("{0} delta: H:{1} M:{2} MIL:{3}", extensionName, delta.TotalHours, delta.TotalMinutes, delta.TotalMilliseconds));

            _acTimer = new Timer(delta.TotalMilliseconds);
            // AutoReset false makes the timer fire once. The Elapsed handler runs on a thread-pool
            // thread and not on the caller's thread.
            _acTimer.AutoReset = false;
            _acTimer.Enabled = true;
            _acTimer.Elapsed += (o, a) =>
            {
                onConsole("timerElapsed");
                AlarmExpired?.Invoke();
                // Stopping after the expiry event clears _isActive, saves it and refreshes the
                // display, so the tile goes back to NotRunning after the alarm fires.
                AlarmStop();
            };
            _acTimer.Start();
        }
        protected override void onBools(string key, bool value)
        {
            // The base class handles the key first, and then the show24 value is copied for
            // onUpdate to use for the 24/12-hour display choice.
            base.onBools(key, value);
            switch (key)
            {
                case "show24":
                    _show24 = value;
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Together these fields hold the alarm time. _hours (0–23) is the source value, and
        /// _hours12 is derived from it, e.g. 15 gives 3.
        /// </summary>
        private ushort _hours { get; set; }
        private ushort _minutes { get; set; }
        private ushort _hours12 { get; set; }
        private DateTime _alarmTime { get; set; }
        /// <summary>
        /// Standard connect method that will typically establish communication with a device.
        /// </summary>
        public override void Connect()
        {
            onConsole("AlarmClock Connect");
            try
            {
                // _initializing is cleared before the restore steps below, because onUpdate
                // returns early while it is true and the Enable/Disable and AlarmStart calls need
                // their updates to run.
                Connected = true;
                _initializing = false;
                _isInitialized = true;

                { //establish intialiazation voodo
                    // The license is linked before anything else, because every operation called
                    // below checks _license.isLicensed.
                    _license.Link(_licenseKey);
                    DateTime now = DateTime.Now;

                    // Stored values win. On a first connect the alarm defaults to the current hour
                    // and minute.
                    _hours = getSetting<ushort>("hours", (ushort)now.Hour);
                    _minutes = getSetting<ushort>("minutes", (ushort)now.Minute);
                    _isAM = _hours < 12;
                    _hours12 = (ushort)(_isAM ? _hours : _hours - 12);
                    onConsole(string.Format("{0} H:{1} M:{2} H12:{3} AM:{4}", extensionName, _hours, _minutes, _hours12, _isAM));
                    (_properties["hour24Value"] as PropertyValue<int>).Value = _hours;
                    (_properties["minuteValue"] as PropertyValue<int>).Value = _minutes;

                    // The stored flag is replayed through Enable or Disable. When licensed, this
                    // saves the flag again and raises AlarmEnabled or AlarmDisabled on every
                    // connect.
                    _isEnabled = getSetting<bool>("isEnabled", true);
                    onConsole(string.Format("isEnabled {0}", _isEnabled));
                    if (_isEnabled)
                        Enable();
                    else
                        Disable();

                    bool isActive = getSetting<bool>("isActive", false);
                    onConsole(string.Format("{0} isActive {1}", extensionName, isActive));
                    // A restored active alarm is re-armed from the current time, so an alarm
                    // missed while offline moves to its next occurrence instead of firing late.
                    // The stored value only picks the call; _isActive is left to AlarmStart and
                    // AlarmStop.
                    if (isActive)
                        AlarmStart();
                    else
                        AlarmStop();

                    // This final refresh publishes all properties once more after the restore
                    // steps, which covers the case where the guarded operations changed nothing.
                    onUpdate();
                }
            }
            catch (Exception e)
            {
                onException("AlarmClock Connect", e);
            }
        }
        /// <summary>
        /// Hides the clock controls and the AM/PM row. onUpdate shows them again on its next
        /// successful run.
        /// </summary>
        protected override void onClear()
        {
            (_properties["showAmPm"] as PropertyValue<bool>).Value = false;
            (_properties["visible24"] as PropertyValue<bool>).Value = false;
            (_properties["visible12"] as PropertyValue<bool>).Value = false;
            (_properties["showButtons"] as PropertyValue<bool>).Value = false;
        }

        /// <summary>
        /// Rebuilds every display property from the fields and commits them in one batch. Callers
        /// only change fields and then call this method.
        /// </summary>
        protected override void onUpdate()
        {
            try
            {
                onConsole(string.Format("{0} onUpdate A:{1} S:{2} H:{3} M:{4} HE:{5}", extensionName, _isActive, _show24, _hours, _minutes, _hasError));
                // Nothing is published during initialization or while the base reports an error,
                // so the tile keeps its previous values.
                if (_initializing || _hasError)
                    return;
                (_properties["mainIcon"] as PropertyValue<string>).Value = _isActive ? "icSpinner" : "icTimeRegular";
                (_properties["secIcon"] as PropertyValue<string>).Value = _isEnabled ? "" : "icRemoteButtonYellow";
                (_properties["mainStatus"] as PropertyValue<string>).Value = !_isEnabled ? "^Disabled" : _isActive ? "^Running" : "^NotRunning";
                (_properties["visible24"] as PropertyValue<bool>).Value = _show24;
                (_properties["visible12"] as PropertyValue<bool>).Value = !_show24;
                (_properties["hour24Value"] as PropertyValue<int>).Value = _hours;
                (_properties["hour12Value"] as PropertyValue<int>).Value = _hours12;
                (_properties["minuteValue"] as PropertyValue<int>).Value = _minutes;
                (_properties["showButtons"] as PropertyValue<bool>).Value = true;

                (_properties["amIcon"] as PropertyValue<string>).Value = _isAM ? "icCheckboxOn" : "icCheckboxOff";
                (_properties["pmIcon"] as PropertyValue<string>).Value = !_isAM ? "icCheckboxOn" : "icCheckboxOff";
                (_properties["amEnable"] as PropertyValue<bool>).Value = !_isAM;
                (_properties["pmEnable"] as PropertyValue<bool>).Value = _isAM;
                (_properties["showAmPm"] as PropertyValue<bool>).Value = !_show24;

                (_properties["startIcon"] as PropertyValue<string>).Value = _isActive ? "icCheckboxOn" : "icCheckboxOff";
                (_properties["stopIcon"] as PropertyValue<string>).Value = !_isActive ? "icCheckboxOn" : "icCheckboxOff";
                (_properties["startEnable"] as PropertyValue<bool>).Value = !_isActive;
                (_properties["stopEnable"] as PropertyValue<bool>).Value = _isActive;

                // Property values set above are sent out together here. A change made without
                // reaching Commit is not shown.
                Commit();
            }
            catch (Exception e)
            {
                // Failures while building properties are reported and not rethrown, so callers
                // such as the timer callback are not broken by display errors.
                onException("onUpdate", e);
            }
        }

    }
}
