/*
 * Controls a tunable-white light from one or two push buttons. In switching mode, each press
 * toggles the SwitchOnOff output at once. In the dimming modes, a press released before
 * StartDimDelay toggles, while a longer hold ramps the TW output between MinValue_Warm and
 * MaxValue_Cold until release. Mode decides, through UpdateMode, which button inputs exist and
 * whether TW and TW_State exist. Execute hands the mode's buttons to ExecuteButtonSwitchOrDimming,
 * which schedules StartDim. StartDim starts a SendTWValue loop that reschedules itself until the
 * release removes its token, keeping the ramp position in last_tw.
 */
using LogicModule.Nodes.Helpers;
using LogicModule.ObjectModel;
using LogicModule.ObjectModel.TypeSystem;
using System;
using System.Collections.Generic;

namespace fenrania.logic.Selsatia
{
    public class TWNode : LogicNodeBase
    {
        private enum ButtonState
        {
            Up,
            Down
        }

        private DateTime _lastButtonDown;
        private ITypeService _typeService;
        private ISchedulerService _schedulerService;

        /// <summary>
        /// Step width of the latest ramp step and the ramp position. last_tw is overwritten from
        /// TW_State when a ramp starts, so its initial 100 stands only if TW_State has no value.
        /// </summary>
        double tw_diff = 100;
        double last_tw = 100;
        /// <summary>
        /// Direction of the current or last ramp, where true moves toward MaxValue_Cold.
        /// </summary>
        bool last_direction = true;
        /// <summary>
        /// Steps sent since the ramp started; while it is below 10 the small early step width is
        /// used.
        /// </summary>
        int counter = 0;
        bool direction_up = true;
        /// <summary>
        /// Last seen state per button position, sized for the two buttons of the two-button mode. A
        /// button is acted on only when its state differs from this.
        /// </summary>
        private ButtonState[] _buttonState = new ButtonState[2];
        Action _startDimAction = null;
        /// <summary>
        /// Pending StartDim call and pending next SendTWValue step. Both are removed on release so
        /// the scheduled work does not run.
        /// </summary>
        private SchedulerToken _startDimSchedulerToken = null;
        SchedulerToken startTWSchedulerToken = null;

        public static string MODE_SINGLE_BUTTON_SWITCHING = "MODE_SINGLE_BUTTON_SWITCHING";
        public static string MODE_SINGLE_BUTTON_DIMMING = "MODE_SINGLE_BUTTON_DIMMING";
        public static string MODE_TWO_BUTTON_DIMMING = "MODE_TWO_BUTTON_DIMMING";
       
        /// <summary>
        /// The mode strings serve both as the Mode enum values and as keys in Localize.
        /// </summary>
        public static string[] Modes = new string[] {
            MODE_SINGLE_BUTTON_SWITCHING,
            MODE_SINGLE_BUTTON_DIMMING,
            MODE_TWO_BUTTON_DIMMING
        };

        #region Constructor

        public TWNode(INodeContext context) : this(context, context.GetService<ISchedulerService>())
        {

        }

        public TWNode(INodeContext context, ISchedulerService schedulerService) : base(context)
        {
            context.ThrowIfNull("context");
            schedulerService.ThrowIfNull("schedulerService");

            _typeService = context.GetService<ITypeService>();
            _schedulerService = schedulerService;

            StartDimDelay = _typeService.CreateInt("INTEGER", "StartDimDelay", 400, "ms");

            Duration = _typeService.CreateInt("INTEGER", "Duration", 10, "s");
            Duration.MinValue = 6;
            Duration.MaxValue = 30;
            Duration.Value = 10;

            MinValue_Warm = _typeService.CreateDouble("NUMBER", "MinValue_Warm", null);
            MinValue_Warm.MinValue = 1000;
            MinValue_Warm.MaxValue = 4000;
            MinValue_Warm.Value = 2700;

            MaxValue_Cold = _typeService.CreateDouble("NUMBER", "MaxValue_Cold", null);
            MaxValue_Cold.MinValue = 3000;
            MaxValue_Cold.MaxValue = 8000;
            MaxValue_Cold.Value = 6000;

            Mode = _typeService.CreateEnum("BINARYDIMMODE", "Mode", Modes, MODE_SINGLE_BUTTON_SWITCHING);
            // UpdateMode runs once now for the default mode and again whenever Mode is set. It
            // replaces the StartDimDelay created above, nulling it in switching mode and
            // recreating it with the default 400 ms otherwise.
            Mode.ValueSet += (sender, e) => { UpdateMode(); };
            UpdateMode();

            LightState = _typeService.CreateBool("BOOL", "LightState");
            SwitchOnOff = _typeService.CreateBool("BOOL", "SwitchOnOff");

        }

        private IntValueObject CreateStartDimDelay()
        {
            return _typeService.CreateInt("INTEGER", "StartDimDelay", 400, "ms");
        }

        /// <summary>
        /// Sets each mode-dependent port either to a new object or to null, so ports of a previous
        /// mode are dropped. An unset or unknown mode leaves them as they are.
        /// </summary>
        private void UpdateMode()
        {
            if (this.Mode.HasValue)
            {
                if (this.Mode.Value == MODE_SINGLE_BUTTON_SWITCHING)
                {
                    StartDimDelay = null;
                    ButtonSwitchOnOff = _typeService.CreateBool("BOOL", "ButtonSwitchOnOff");
                    ButtonDimUpDown = null;
                    ButtonDimUp = null;
                    ButtonDimDown = null;
                    TW = null;
                    TW_State = null;

                }
                else if (this.Mode.Value == MODE_SINGLE_BUTTON_DIMMING)
                {
                    StartDimDelay = CreateStartDimDelay();
                    ButtonDimUpDown = _typeService.CreateBool("BOOL", "ButtonDimUpDown");
                    ButtonSwitchOnOff = null;
                    ButtonDimUp = null;
                    ButtonDimDown = null;
                    TW = _typeService.CreateDouble("NUMBER", "TW", null);
                    TW_State = _typeService.CreateDouble("NUMBER", "TW_State", null);

                }
                else if (this.Mode.Value == MODE_TWO_BUTTON_DIMMING)
                {
                    StartDimDelay = CreateStartDimDelay();
                    ButtonDimUpDown = null;
                    ButtonSwitchOnOff = null;
                    ButtonDimUp = _typeService.CreateBool("BOOL", "ButtonDimUp");
                    ButtonDimDown = _typeService.CreateBool("BOOL", "ButtonDimDown");
                    TW = _typeService.CreateDouble("NUMBER", "TW", null);
                    TW_State = _typeService.CreateDouble("NUMBER", "TW_State", null);

                }
            }
        }

        #endregion

        #region Parameters

       
        [Parameter(IsRequired = true)]
        public EnumValueObject Mode { get; private set; }

        [Parameter(IsRequired = true)]
        public IntValueObject StartDimDelay { get; private set; }

        [Parameter(IsRequired = true)]
        public IntValueObject Duration { get; private set; }

        [Parameter(IsRequired = true)]
        public DoubleValueObject MinValue_Warm { get; private set; }

        [Parameter(IsRequired = true)]
        public DoubleValueObject MaxValue_Cold { get; private set; }

        #endregion

        #region Inputs

        [Input]
        public BoolValueObject ButtonSwitchOnOff { get; private set; }

        [Input]
        public BoolValueObject ButtonDimUpDown { get; private set; }

        [Input]
        public BoolValueObject ButtonDimUp { get; private set; }

        [Input]
        public BoolValueObject ButtonDimDown { get; private set; }

        [Input]
        public BoolValueObject LightState { get; private set; }

        [Output]
        public BoolValueObject SwitchOnOff { get; private set; }

        [Input]
        public DoubleValueObject TW_State { get; private set; }

        [Output]
        public DoubleValueObject TW { get; private set; }

        #endregion


        /// <summary>
        /// Each button is paired with a dim direction: null means the button only toggles, true
        /// ramps toward MaxValue_Cold, false toward MinValue_Warm. In single-button dimming the
        /// start action inverts last_direction. From true, a hold therefore ramps down, and the
        /// next hold ramps up.
        /// </summary>
        public override void Execute()
        {
            if (this.Mode.HasValue)
            {
                if (this.Mode.Value == MODE_SINGLE_BUTTON_SWITCHING)
                {
                    ExecuteButtonSwitchOrDimming(new[] { ButtonSwitchOnOff }, new bool?[] { null }, () => { });

                }
                else if (this.Mode.Value == MODE_SINGLE_BUTTON_DIMMING)
                {
                    ExecuteButtonSwitchOrDimming(new[] { ButtonDimUpDown }, new bool?[] { last_direction }, () => { last_direction = !last_direction; });

                }
                else if (this.Mode.Value == MODE_TWO_BUTTON_DIMMING)
                {
                    ExecuteButtonSwitchOrDimming(new[] { ButtonDimUp, ButtonDimDown }, new bool?[] { true, false }, () => { });

                }
            }
        }

        /// <summary>
        /// Acts only on buttons set in this run, and only on changes against _buttonState. A press
        /// on a dimming button records the time and schedules StartDim after StartDimDelay ms; a
        /// press on a button with no dim value toggles at once. A release cancels a StartDim that
        /// has not fired yet. It then toggles if the hold was shorter than StartDimDelay, or stops
        /// the ramp otherwise. As long as no dimming press has ever been recorded, a release does
        /// nothing.
        /// </summary>
        public void ExecuteButtonSwitchOrDimming(BoolValueObject[] buttons, bool?[] dimValues, Action startDimAction)
        {
            for (uint index = 0; index < buttons.Length; index++)
            {
                if (!buttons[index].WasSet)
                {
                    continue;
                }

                // A set but empty input counts as released.
                var state = buttons[index].HasValue && buttons[index].Value ? ButtonState.Down : ButtonState.Up;

                if (state != _buttonState[index])
                {
                    _buttonState[index] = state;

                    if (state == ButtonState.Down)
                    {
                        if (dimValues[index].HasValue)
                        {
                            _lastButtonDown = _schedulerService.Now;
                            last_direction = dimValues[index].Value;
                            _startDimAction = startDimAction;

                            _startDimSchedulerToken = _schedulerService.InvokeIn(TimeSpan.FromMilliseconds(this.StartDimDelay.Value), StartDim);
                        }
                        else
                        {
                            // Toggling inverts the LightState feedback; with no feedback yet, the
                            // light is switched on.
                            SetSwitch(LightState.HasValue ? !LightState.Value : true);
                        }
                    }
                    else // ButtonState.Up
                    {
                        if (_startDimSchedulerToken != null)
                        {
                            _schedulerService.Remove(_startDimSchedulerToken);
                        }

                        if (_lastButtonDown != DateTime.MinValue)
                        {
                            var now = _schedulerService.Now;
                            // With StartDimDelay 400, a release after 250 ms toggles. A release
                            // after 900 ms comes after StartDim has run, so it stops the ramp
                            // instead.
                            if ((now - _lastButtonDown).TotalMilliseconds < this.StartDimDelay.Value)
                            {
                                SetSwitch(LightState.HasValue ? !LightState.Value : true);
                            }
                            else
                            {
                                ModifyTW(false, last_direction);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Also writes the state into LightState and clears WasSet, so the write is not seen as new
        /// input and the next toggle starts from this state. SwitchOnOff sends the command out.
        /// </summary>
        private void SetSwitch(bool state)
        {
            LightState.Value = state;
            LightState.WasSet = false;
            SwitchOnOff.Value = state;
        }

        /// <summary>
        /// Runs when a button is held past StartDimDelay. It applies the mode's start action and
        /// clears the fired token, so the release finds no pending StartDim, then starts ramping in
        /// last_direction.
        /// </summary>
        private void StartDim()
        {
            _startDimAction();
            _startDimSchedulerToken = null;
            ModifyTW(true, last_direction);
        }

        /// <summary>
        /// Starting resets the step counter, seeds last_tw from TW_State and schedules the first
        /// step one StartDimDelay later. Stopping removes the pending step, which ends the
        /// self-rescheduling loop.
        /// </summary>
        private void ModifyTW(bool run, bool direction)
        {
            this.direction_up = direction;
            if (run)
            {
                UpdateCurrentTW();
                startTWSchedulerToken = _schedulerService.InvokeIn(TimeSpan.FromMilliseconds(this.StartDimDelay.Value), SendTWValue);
            }
            else
            {
                if (startTWSchedulerToken != null)
                {
                    _schedulerService.Remove(startTWSchedulerToken);
                }
            }
           
        }

        private void UpdateCurrentTW()
        {
            counter = 0;
            if (this.TW_State.HasValue)
            {
                last_tw = TW_State.Value;
            }
        }

        /// <summary>
        /// The first nine steps together cover one fifth of the range, and the remaining four
        /// fifths take (Duration - 3) * 3 steps. With 2700 and 6000 and Duration 10, the range is
        /// 3300: early steps are 3300 / 5 / 9 ≈ 73.3, later ones 2640 / 21 ≈ 125.7. At Duration's
        /// minimum of 6 the divisor is 9.
        /// </summary>
        private double CalculateStepWidth(bool atBegin)
        {
            double tw_range = MaxValue_Cold.Value - MinValue_Warm.Value;
            if (atBegin)
            {
                return tw_range / 5 / 9;
            } else
            {
                return tw_range * 4/5 / ((Duration - 3)*3);
            }
        }

        /// <summary>
        /// Moves last_tw by the current step width in direction_up and clamps it to the configured
        /// limits. It then schedules the next step StartDimDelay ms later.
        /// </summary>
        private void SendTWValue()
        {
            counter++;
            bool valueIsAtTheLimit = false;
            if (counter < 10)
            {
                tw_diff = CalculateStepWidth(true);
            } else
            {
                tw_diff = CalculateStepWidth(false);
            }

            if (direction_up)
            {
                last_tw = last_tw + tw_diff;
                if (last_tw > MaxValue_Cold.Value)
                {
                    last_tw = MaxValue_Cold.Value;
                    valueIsAtTheLimit = true;
                }
            }
            else
            {
                last_tw = last_tw - tw_diff;
                if (last_tw < MinValue_Warm.Value)
                {
                    last_tw = MinValue_Warm.Value;
                    valueIsAtTheLimit = true;
                }
            }
            // At a limit the clamped value repeats, so this check keeps TW from being rewritten
            // while the loop runs on until the release.
            if (!TW.HasValue || TW.Value != last_tw)
            {
                TW.Value = last_tw;
            }

            startTWSchedulerToken = _schedulerService.InvokeIn(TimeSpan.FromMilliseconds(this.StartDimDelay.Value), SendTWValue);

        }

        /// <summary>
        /// Looks the key up in the requested language, then in English, and otherwise returns the
        /// key itself. The table is rebuilt on every call.
        /// </summary>
        public override string Localize(string language, string key)
        {
            Dictionary<string, Dictionary<string, string>> resources = new Dictionary<string, Dictionary<string, string>>()
            {
                {
                    "de",
                    new Dictionary<string, string>()
                    {
                        {MODE_SINGLE_BUTTON_SWITCHING, "Umschalten, 1 Taste"},
                        {MODE_SINGLE_BUTTON_DIMMING, "Umschalten und Farbänderung, 1 Taste"},
                        {MODE_TWO_BUTTON_DIMMING, "Umschalten und Farbänderung, 2 Tasten"},
                        {"StartDimDelay", "Zeit zwischen Schalten und Farbänderung"},
                        {"ButtonSwitchOnOff", "Umschalten"},
                        {"ButtonDimUpDown", "Umschalten oder Farbänderung"},
                        {"ButtonDimUp", "Umschalten oder Wärmer"},
                        {"ButtonDimDown", "Umschalten oder Kälter"},
                        {"LightState", "Aktueller Schaltzustand"},
                        {"SwitchOnOff", "Schalten"},
                        {"Duration", "Zeit für einen Durchlauf"},
                        {"MinValue_Warm", "Farbtemperatur Warmweiß"},
                        {"MaxValue_Cold", "Farbtemperatur Kaltweiß"},
                        {"TW_State", "Farbtemperatur Status"},
                        {"TW", "Farbtemperatur"},
                        {string.Empty, string.Empty}
                    }
                },
                {
                    "en",
                    new Dictionary<string, string>()
                    {
                        {MODE_SINGLE_BUTTON_SWITCHING, "Toggle, 1 button"},
                        {MODE_SINGLE_BUTTON_DIMMING, "Toggle and dim, 1 button"},
                        {MODE_TWO_BUTTON_DIMMING, "Toggle and dim, 2 buttons"},
                        {"StartDimDelay", "Time between switching and dimming"},
                        {"ButtonSwitchOnOff", "Toggle"},
                        {"ButtonDimUpDown", "Toggle or dim"},
                        {"ButtonDimUp", "Toggle or brighter"},
                        {"ButtonDimDown", "Toggle or darker"},
                        {"LightState", "Current switch state"},
                        {"SwitchOnOff", "Switch"},
                        {"Duration", "Time for a run"},
                        {"MinValue_Warm", "Colortemperature warm-white"},
                        {"MaxValue_Cold", "Colortemperature cold-white"},
                        {"TW_State", "Colortemperature state"},
                        {"TW", "Colortemperature"},
                        {string.Empty, string.Empty}
                    }
                }
            };

            if (resources.ContainsKey(language) && resources[language].ContainsKey(key))
            {
                return resources[language][key];
            }
            else if (resources["en"].ContainsKey(key))
            {
                return resources["en"][key];
            }

            return key;

        }

        /// <summary>
        /// Gives the feedback inputs known starting values, TW_State 4000 and LightState off, with
        /// WasSet cleared so they do not count as new input. TW_State is null in switching mode,
        /// hence the checks.
        /// </summary>
        private void InitInputs()
        {
            if (TW_State != null)
            {
                TW_State.Value = 4000;
                TW_State.WasSet = false;
            }
            if (LightState != null)
            {
                LightState.Value = false;
                LightState.WasSet = false;
            }
        }

        public override void Startup()
        {
            base.Startup();
            InitInputs();
        }
    }
}
