/*
 * Drives an RGB light from push-button inputs: a short press toggles the switch output, and in the
 * dimming modes a press held longer than StartDimDelay starts a timed loop that turns the hue of
 * the current colour until the button is released. The Mode and KnxMode parameters decide which
 * button inputs and which colour inputs and outputs exist, and they rebuild them whenever they
 * change. Execute routes button telegrams into ExecuteButtonSwitchOrDimming and copies colour
 * feedback into last_red, last_green and last_blue. The scheduler then runs StartDim and the
 * repeating SendRGBValue, which share the HSL state and scheduler tokens held in fields. Colours
 * travel either as three percent values or as one packed 3-byte KNX number.
 */
using System;
using System.Collections.Generic;
using fenrania.logic.Data;
using LogicModule.Nodes.Helpers;
using LogicModule.ObjectModel;
using LogicModule.ObjectModel.TypeSystem;

namespace fenrania.logic.Selsatia {
    /// <summary>
    /// Ansteuern eines RGB-Dimmers (SELSATIA 5178xx): Schalten und Farbänderung über Taster
    /// </summary>
    public class CPNode : LogicNodeBase {
        private readonly ITypeService _typeService;
        private readonly ISchedulerService _schedulerService;

        /// <summary>
        /// Interval between two hue steps of the colour loop, and also the delay before the first
        /// step after StartDim.
        /// </summary>
        private const double REPEAT_TIME = 400; // in ms

        #region Modi
        /// <summary>
        /// The mode strings serve as the enum values of the Mode parameter and as keys in Localize.
        /// </summary>
        public static string MODE_SINGLE_BUTTON_SWITCHING = "MODE_SINGLE_BUTTON_SWITCHING";
        public static string MODE_SINGLE_BUTTON_DIMMING = "MODE_SINGLE_BUTTON_DIMMING";

        public static string MODE_TWO_BUTTON_DIMMING = "MODE_TWO_BUTTON_DIMMING";

        public static string[] Modes = { MODE_SINGLE_BUTTON_SWITCHING,
                                                 MODE_SINGLE_BUTTON_DIMMING,
                                                 MODE_TWO_BUTTON_DIMMING };
        #endregion

        #region KNX-Modi
        /// <summary>
        /// Selects whether colour is exchanged as three separate percent channels or as one packed
        /// 3-byte value.
        /// </summary>
        public static string KNX_RGB = "KNX_RGB";
        public static string KNX_3BYTE = "KNX_3BYTE";

        public static string[] KNXModes = { KNX_RGB,
                                                 KNX_3BYTE };
        #endregion


        public CPNode(INodeContext context)
        : this(context, context.GetService<ISchedulerService>()) { }

        public CPNode(INodeContext context, ISchedulerService schedulerService) : base(context) {
            context.ThrowIfNull("context");
            schedulerService.ThrowIfNull("schedulerService");

            _typeService = context.GetService<ITypeService>();
            _schedulerService = schedulerService;

            // StartDimDelay gets its 400 ms default here, before Mode exists; UpdateMode right
            // after either drops it (switching mode) or recreates it with the same default.
            StartDimDelay = _typeService.CreateInt("INTEGER", "StartDimDelay", 400, "ms");
            Duration = _typeService.CreateInt("INTEGER", "Duration", 20, "s");
            Duration.MinValue = 10;
            Duration.MaxValue = 30;
            Mode = _typeService.CreateEnum("BINARYDIMMODE", "Mode", modes: Modes, initialValue: MODE_SINGLE_BUTTON_SWITCHING);
            // Rebuilds the button inputs whenever the mode parameter is set; the direct call then
            // applies the initial mode. At that point KnxMode and LightState do not exist yet,
            // which InitInputs tolerates because it checks each input for null.
            Mode.ValueSet += (sender, e) => UpdateMode();
            UpdateMode();
            KnxMode = _typeService.CreateEnum("KNXMODE", "KnxMode", modes: KNXModes, initialValue: KNX_RGB);
            // Same pattern for the colour inputs and outputs: rebuilt on every change of KnxMode
            // and built once now for KNX_RGB.
            KnxMode.ValueSet += (sender, e) => UpdateKnxMode();
            UpdateKnxMode();

            LightState = _typeService.CreateBool("BOOL", "LightState");
            SwitchOnOff = _typeService.CreateBool("BOOL", "SwitchOnOff");
        }

        #region Parameter
        private IntValueObject CreateStartDimDelay() {
            return _typeService.CreateInt("INTEGER", "StartDimDelay", 400, "ms");
        }

        /// <summary>
        /// Each mode keeps only its own button inputs and nulls the others, and Execute picks the
        /// buttons by the same mode value. The switching mode also drops StartDimDelay, since no
        /// press there can reach the dim timer.
        /// </summary>
        private void UpdateMode() {
            if (Mode.HasValue) {
                if(Mode.Value == MODE_SINGLE_BUTTON_SWITCHING) {
                    StartDimDelay = null;
                    ButtonSwitchOnOff = _typeService.CreateBool("BOOL", "ButtonSwitchOnOff");
                    ButtonDimUpDown = null;
                    ButtonDimUp = null;
                    ButtonDimDown = null;
                } else if (Mode.Value == MODE_SINGLE_BUTTON_DIMMING) {
                    StartDimDelay = CreateStartDimDelay();
                    ButtonDimUpDown = _typeService.CreateBool("BOOL", "ButtonDimUpDown");
                    ButtonSwitchOnOff = null;
                    ButtonDimUp = null;
                    ButtonDimDown = null;
                } else if (Mode.Value == MODE_TWO_BUTTON_DIMMING) {
                    StartDimDelay = CreateStartDimDelay();
                    ButtonDimUpDown = null;
                    ButtonSwitchOnOff = null;
                    ButtonDimUp = _typeService.CreateBool("BOOL", "ButtonDimUp");
                    ButtonDimDown = _typeService.CreateBool("BOOL", "ButtonDimDown");
                }
                InitInputs();
            }
        }

        /// <summary>
        /// KNX_RGB creates the three percent channels for feedback and output and nulls the packed
        /// ones; KNX_3BYTE does the reverse. UpdateCurrentRGB and SendRGBValue rely on this pairing
        /// when they read or write the channels chosen by KnxMode.
        /// </summary>
        private void UpdateKnxMode() {
            if (KnxMode.HasValue) {
                if (KnxMode.Value == KNX_RGB) {
                    Red_RM = _typeService.CreateDouble("NUMBER", "Red_RM", 0);
                    Green_RM = _typeService.CreateDouble("NUMBER", "Green_RM", 0);
                    Blue_RM = _typeService.CreateDouble("NUMBER", "Blue_RM", 0);
                    RGB_RM = null;

                    Red = _typeService.CreateDouble("NUMBER", "Red", 0);
                    Green = _typeService.CreateDouble("NUMBER", "Green", 0);
                    Blue = _typeService.CreateDouble("NUMBER", "Blue", 0);
                    RGB = null;
                } else if (KnxMode.Value == KNX_3BYTE) {
                    Red_RM = null;
                    Green_RM = null;
                    Blue_RM = null;
                    RGB_RM = _typeService.CreateDouble("NUMBER", "RGB_RM", 0);

                    Red = null;
                    Green = null;
                    Blue = null;
                    RGB = _typeService.CreateDouble("NUMBER", "RGB", 0);
                }
                InitInputs();
            }
        }

        // Bei jedem Start zurücksetzen auf false und nicht gesetzt
        private void InitInputs() {
            // Every input that exists for the current modes is reset to its default and marked as
            // not set, so the WasSet checks in Execute and ExecuteButtonSwitchOrDimming ignore it
            // until a fresh telegram arrives.
            if(LightState != null) {
                LightState.Value = false;
                LightState.WasSet = false;
            }
            if(Red_RM != null) {
                Red_RM.Value = 0;
                Red_RM.WasSet = false;
            }
            if(Green_RM != null) {
                Green_RM.Value = 0;
                Green_RM.WasSet = false;
            }
            if (Blue_RM != null) {
                Blue_RM.Value = 0;
                Blue_RM.WasSet = false;
            }
            if (RGB_RM != null) {
                RGB_RM.Value = 0;
                RGB_RM.WasSet = false;
            }
            if (ButtonDimDown != null) {
                ButtonDimDown.Value = false;
                ButtonDimDown.WasSet = false;
            }
            if (ButtonDimUp != null) {
                ButtonDimUp.Value = false;
                ButtonDimUp.WasSet = false;
            }
            if (ButtonDimUpDown != null) {
                ButtonDimUpDown.Value = false;
                ButtonDimUpDown.WasSet = false;
            }
        }

        // Inputs auf nicht gesetzt setzen für den Fall dass einer der Bustelegramme beim Reboot falsch angekommen ist
        public override void Startup() {
            // Resetting after the base startup discards any input values that may have arrived
            // wrongly while the device was rebooting.
            base.Startup();
            InitInputs();
        }

        // Betriebsart der Taster
        [ParameterAttribute(IsRequired = true)]
        public EnumValueObject Mode {
            get;
            private set;
        }

        // Art der Ansteuerung
        [ParameterAttribute(IsRequired = true)]
        public EnumValueObject KnxMode {
            get;
            private set;
        }

        [ParameterAttribute(IsRequired = true)]
        // Verzögerung bis von Schalten auf Dimmen umgeschaltet wird
        public IntValueObject StartDimDelay {
            get;
            private set;
        }

        [ParameterAttribute(IsRequired = true)]
        // Zeit für einen Farbdurchlauf
        public IntValueObject Duration {
            get;
            private set;
        }

        // Eingang für Umschalttaste
        [InputAttribute]
        public BoolValueObject ButtonSwitchOnOff {
            get;
            private set;
        }

        // Umschalttaste bzw. Dimmen im oder gegen den Uhrzeigersinn
        [InputAttribute]
        public BoolValueObject ButtonDimUpDown {
            get;
            private set;
        }

        // Taste die zum Dimmen im Uhrzeigersinn gedrückt wird
        [InputAttribute]
        public BoolValueObject ButtonDimUp {
            get;
            private set;
        }

        // Taste die zum Dimmen gegen den Uhrzeigersinn gedrückt wird
        [InputAttribute]
        public BoolValueObject ButtonDimDown {
            get;
            private set;
        }

        // Eingang zum Setzen des Zustandes
        [InputAttribute]
        public BoolValueObject LightState {
            get;
            private set;
        }

        // Ausgang Ein/Aus
        [OutputAttribute]
        public BoolValueObject SwitchOnOff {
            get;
            private set;
        }

        // Eingang Rot als Prozentwert
        [InputAttribute]
        public DoubleValueObject Red_RM {
            get;
            set;
        }

        // Eingang Grün als Prozentwert
        [InputAttribute]
        public DoubleValueObject Green_RM {
            get;
            set;
        }

        // Eingang Blau als Prozentwert
        [InputAttribute]
        public DoubleValueObject Blue_RM {
            get;
            set;
        }

        // Eingang RGB 3-Byte KNX-Wert
        [InputAttribute]
        public DoubleValueObject RGB_RM {
            get;
            set;
        }

        // Ausgang Rot als Prozentwert
        [OutputAttribute]
        public DoubleValueObject Red {
            get;
            set;
        }

        // Ausgang Grün als Prozentwert
        [OutputAttribute]
        public DoubleValueObject Green {
            get;
            set;
        }

        // Ausgang Blau als Prozentwert
        [OutputAttribute]
        public DoubleValueObject Blue {
            get;
            set;
        }

        // Ausgang RGB 3-Byte KNX-Wert
        [OutputAttribute]
        public DoubleValueObject RGB {
            get;
            set;
        }
        #endregion

        #region Logik
        /// <summary>
        /// DateTime.MinValue means no press that can start dimming has been recorded yet; in that
        /// state a button release neither toggles nor stops anything.
        /// </summary>
        private DateTime _lastButtonDown = DateTime.MinValue;

        private enum ButtonState {
            Up,
            Down
        }
        /// <summary>
        /// One stored state per button slot, indexed like the buttons array; two slots cover the
        /// two-button mode. Both start as Up, the enum default.
        /// </summary>
        private ButtonState[] _buttonState = new ButtonState[2];

        /// <summary>
        /// The action of the current mode, stored at the button press and run by StartDim once the
        /// delay has passed.
        /// </summary>
        private Action _startDimAction = null;
        private SchedulerToken _startDimSchedulerToken = null;
        /// <summary>
        /// Token of the next pending SendRGBValue step; it is replaced on every step and removed to
        /// stop the loop.
        /// </summary>
        private SchedulerToken startHueSchedulerToken = null;

        public override void Execute() {
            if (Mode.HasValue) { // Nur im Betrieb immer true
                if (Mode.Value == MODE_SINGLE_BUTTON_SWITCHING) {
                    // A null dim value makes every press a plain toggle, so the empty action is
                    // never run.
                    ExecuteButtonSwitchOrDimming(new BoolValueObject[] { ButtonSwitchOnOff },
                        new bool?[] { null },
                        () => { });
                } else if (Mode.Value == MODE_SINGLE_BUTTON_DIMMING) {
                    // The press passes in the current last_direction unchanged, and the action
                    // flips it when dimming starts. Starting from true, the first long press turns
                    // the hue downward, the next one upward, and so on.
                    ExecuteButtonSwitchOrDimming(new BoolValueObject[] { ButtonDimUpDown }, new bool?[] { last_direction },
                        // Bei Tastendruck Dimmen wird nach der Startdimmzeit Dimmen gestarten (~ Knx Start Bit)
                        () => {
                            last_direction = !last_direction;
                        });
                } else if (Mode.Value == MODE_TWO_BUTTON_DIMMING) {
                    // Each button fixes its own direction (up true, down false), so no action is
                    // needed to change it.
                    ExecuteButtonSwitchOrDimming(new BoolValueObject[] { ButtonDimUp, ButtonDimDown }, new bool?[] { true, false }, 
                        () => {
                    });
                }
            }
            // Percent feedback (0..100) is scaled to 0..255, so 40 % becomes 102. It is taken over
            // only when freshly set, and is kept for the next colour loop.
            if (Red_RM != null && Red_RM.HasValue && Red_RM.WasSet) {
                last_red = Red_RM.Value * 2.55;

            }
            if (Green_RM != null && Green_RM.HasValue && Green_RM.WasSet) {
                last_green = Green_RM.Value * 2.55;

            }
            if (Blue_RM != null && Blue_RM.HasValue && Blue_RM.WasSet) {
                last_blue = Blue_RM.Value * 2.55;
            }
            // A packed 3-byte feedback value is split into its three channel bytes.
            if(RGB_RM != null && RGB_RM.HasValue && RGB_RM.WasSet) {
                last_red = R_From3Byte(RGB_RM.Value);
                last_green = G_From3Byte(RGB_RM.Value);
                last_blue = B_From3Byte(RGB_RM.Value);
            }
        }
        /// <summary>
        /// direction_up is the direction used by the running loop; last_direction is the one chosen
        /// at the last press.
        /// </summary>
        private bool direction_up = true, last_direction = true;
        /// <summary>
        /// Working colour state: RGB in 0..255 and the HSL values derived from it, which
        /// SendRGBValue advances step by step.
        /// </summary>
        private double last_red = 50, last_green = 50, last_blue = 50, last_hue = 0.01, last_saturation = 1, last_brightness = 0.5;
        
        private double hue_diff = 0.01;

        /// <summary>
        /// Number of hue steps sent in the current loop; it sets the step size ramp in
        /// SendRGBValue.
        /// </summary>
        private int counter = 0;

        /// <summary>
        /// Handles each button on its own: a changed press either toggles at once or arms the dim
        /// timer, and a changed release either toggles (short press) or stops the colour loop (long
        /// press). dimValues[i] null marks a toggle-only button; otherwise it gives the direction
        /// for that button.
        /// </summary>
        public void ExecuteButtonSwitchOrDimming(BoolValueObject[] buttons, bool?[] dimValues, Action startDimAction) {
            for (uint i = 0; i < buttons.Length; i++) {
                // Only buttons that received a new telegram in this run are looked at.
                if (!buttons[i].WasSet) continue;

                // A button without a value counts as released.
                ButtonState s = buttons[i].HasValue && buttons[i].Value ? ButtonState.Down : ButtonState.Up;
                // A repeated telegram with the same state is ignored, so two "pressed" telegrams
                // in a row arm only one timer.
                if (s == _buttonState[i]) continue;

                _buttonState[i] = s;

                if (s == ButtonState.Down) {
                    if (dimValues[i].HasValue) {
                        // The press time is kept for the release branch, which uses it to tell a
                        // short press from a long one.
                        _lastButtonDown = _schedulerService.Now;
                        last_direction = dimValues[i].Value;
                            
                        _startDimAction = startDimAction;
                        // If the button is still held after StartDimDelay ms, StartDim runs; a
                        // release before then removes this token.
                        _startDimSchedulerToken = _schedulerService.InvokeIn(TimeSpan.FromMilliseconds(StartDimDelay.Value), StartDim);
                    } else {
                        // Toggles from the last known state; with no state known yet, the light is
                        // switched on.
                        SetSwitch(LightState.HasValue ? !LightState.Value : true);
                    }
                }
                else {
                    // A release cancels a dim start that has not fired yet.
                    if (_startDimSchedulerToken != null) {
                        _schedulerService.Remove(_startDimSchedulerToken);
                        _startDimSchedulerToken = null;
                    }

                    if (_lastButtonDown != DateTime.MinValue) {
                        var now = _schedulerService.Now;
                        // With StartDimDelay 400: a release 250 ms after the press toggles the
                        // light, while a release after 600 ms comes after StartDim has fired, so
                        // it stops the colour loop instead.
                        if ((now - _lastButtonDown).TotalMilliseconds < StartDimDelay.Value) {
                            SetSwitch(LightState.HasValue ? !LightState.Value : true);
                        }
                        else {
                            ModifyRGB(false, last_direction);//Another function so the direction_up in dimming can be changed anywhere
                        }
                    }
                }
            }
        }

        private void SetSwitch(bool state) {
            // LightState is updated locally so that the next toggle inverts the new state even
            // before a status telegram comes back; WasSet is cleared as InitInputs does.
            LightState.Value = state;
            LightState.WasSet = false;
            SwitchOnOff.Value = state;
        }

        private void StartDim() {
            // Runs the mode's action first, so that a flip of last_direction is already in place
            // when the loop starts; the token is cleared because this timer has now fired.
            _startDimAction.Invoke();
            _startDimSchedulerToken = null;
            ModifyRGB(true, last_direction);//Another function so the direction_up in dimming can be changed anywhere
        }

        private void ModifyRGB(bool run, bool direction) {
            // The direction is stored even when stopping, so the next loop continues from here in
            // the same direction.
            direction_up = direction;

            if (run) {
                // The loop starts from the colour most recently reported, and its first step comes
                // REPEAT_TIME ms later.
                UpdateCurrentRGB();
                startHueSchedulerToken = _schedulerService.InvokeIn(TimeSpan.FromMilliseconds(REPEAT_TIME), SendRGBValue);
            } else {
                // Stopping only removes the pending step; the outputs keep the last colour that
                // was sent.
                if (startHueSchedulerToken != null) {
                    _schedulerService.Remove(startHueSchedulerToken);
                    startHueSchedulerToken = null;
                }
            }
        }

        private void UpdateCurrentRGB() {
            // Each loop starts again with the slowest step size.
            hue_diff = 0.01;
            counter = 0;
            // Reads whichever feedback channels KnxMode has created; unset channels keep their
            // previous last_* value.
            if (KnxMode.Value == KNX_RGB) {
                if (Red_RM.HasValue) {
                    last_red = Red_RM.Value * 2.55;
                }
                if (Green_RM.HasValue) {
                    last_green = Green_RM.Value * 2.55;
                }
                if (Blue_RM.HasValue) {
                    last_blue = Blue_RM.Value * 2.55;
                }
            }else if(KnxMode.Value == KNX_3BYTE) {
                if (RGB_RM.HasValue) {
                    last_red = R_From3Byte(RGB_RM.Value);
                    last_green = G_From3Byte(RGB_RM.Value);
                    last_blue = B_From3Byte(RGB_RM.Value);
                }
            }
            // The casts drop any fraction, so 40 % (102.0) and 40.2 % (102.51) both give 102.
            last_hue = ColorRGB.GetHue((int)last_red, (int)last_green, (int)last_blue);
            last_saturation = ColorRGB.GetSaturation((int)last_red, (int)last_green, (int)last_blue);
            last_brightness = ColorRGB.GetBrightness((int)last_red, (int)last_green, (int)last_blue);
            // A colour that is both almost unsaturated and almost dark (for example 0,0,0) would
            // show no visible hue change, so the loop uses full saturation at medium brightness
            // instead.
            if(last_saturation <= 0.1 && last_brightness <= 0.1) {
                last_saturation = 1;
                last_brightness = 0.5;
            }
        }

        private void SendRGBValue() {
            // The step grows in three stages and stays at the last size after 30 steps. With
            // Duration 20 the steps are 0.009, 0.0135 and 0.0225, so one full turn of 1.0 takes
            // about 50 steps of 400 ms, roughly the 20 s set in Duration. 18d forces a
            // floating-point division.
            if (counter < 6) {
                hue_diff = 0.01 * (18d / Duration.Value);
            } else if (counter < 12) {
                hue_diff = 0.015 * (18d / Duration.Value);
            } else if (counter < 30) {
                hue_diff = 0.025 * (18d / Duration.Value);
            }
            counter++;
            // The hue wraps at both ends, so it treats the hue as a fraction of the colour circle
            // and keeps turning around it.
            if (direction_up) {
                last_hue += hue_diff;
                if (last_hue > 1) {
                    last_hue = 0.001;
                }
            } else {
                last_hue -= hue_diff;
                if (last_hue < 0) {
                    last_hue = 0.999;
                }
            }
            // Only the hue changes; saturation and brightness stay as captured by
            // UpdateCurrentRGB.
            ColorRGB c = ColorRGB.FromHSL(last_hue, last_saturation, last_brightness);
            byte red, green, blue;
            if (KnxMode.Value == KNX_RGB) {
                // Channels go back to percent with truncation: 255 gives 100, and 128 gives 50
                // (from 50.19).
                red = (byte)(c.R / 2.55);
                green = (byte)(c.G / 2.55);
                blue = (byte)(c.B / 2.55);
                // An output is written only when its value changes, so unchanged channels are not
                // sent again at every step.
                if (!Red.HasValue || !(Red.Value == red)) {
                    Red.Value = red;
                }
                if (!Green.HasValue || !(Green.Value == green)) {
                    Green.Value = green;
                }
                if (!Blue.HasValue || !(Blue.Value == blue)) {
                    Blue.Value = blue;
                }
            }else if(KnxMode.Value == KNX_3BYTE) {
                red = c.R;
                green = c.G;
                blue = c.B;
                // Packs the 0..255 channels into one number for the RGB output.
                double rgb = To3ByteKNX(red, green, blue);
                if (!RGB.HasValue || !(RGB.Value == rgb)) {
                    RGB.Value = rgb;
                }
            }

            // The step schedules itself again, so the loop runs until ModifyRGB(false) removes
            // this token.
            startHueSchedulerToken = _schedulerService.InvokeIn(TimeSpan.FromMilliseconds(REPEAT_TIME), SendRGBValue);
        }
        #endregion

        #region Hilfsfunktionen

        /// <summary>
        /// Umwandeln von RGB in KNX 3-Byte
        /// </summary>
        private double To3ByteKNX(byte red, byte green, byte blue) {
            // The bytes become int before shifting, so nothing overflows: 255, 128, 0 gives
            // 16744448.
            return (red << 16) + (green << 8) + blue;
        }

        /// <summary>
        /// Umwandeln von KNX 3.Byte in R
        /// </summary>
        private byte R_From3Byte(double rgb) {
            // The value is cast to uint before masking; 16744448 yields 255 here, 128 from
            // G_From3Byte and 0 from B_From3Byte.
            return (byte)(((uint)rgb & 0x00FF0000) >> 16);
        }

        /// <summary>
        /// Umwandeln von KNX 3.Byte in G
        /// </summary>
        private byte G_From3Byte(double rgb) {
            return (byte)(((uint)rgb & 0x0000FF00) >> 8);
        }

        /// <summary>
        /// Umwandeln von KNX 3.Byte in B
        /// </summary>
        private byte B_From3Byte(double rgb) {
            return (byte)((uint)rgb & 0x000000FF);
        }
        #endregion

        public override string Localize(string language, string key) {
            // Mode keys, parameter names and input and output names are all looked up in the same
            // table per language.
            Dictionary<string, Dictionary<string, string>> translations = new Dictionary<string, Dictionary<string, string>> {
                { "de", new Dictionary<string, string>{
                    {MODE_SINGLE_BUTTON_SWITCHING, "Umschalten, 1 Taste" },
                    {MODE_SINGLE_BUTTON_DIMMING, "Umschalten und Farbänderung, 1 Taste" },
                    {MODE_TWO_BUTTON_DIMMING, "Umschalten und Farbänderung, 2 Tasten" },

                    {KNX_RGB, "3x 1Byte (0..100%)" },
                    {KNX_3BYTE, "KNX 3-Byte 3x(0..255)" },
                    {"KnxMode", "Art der Ansteuerung" },

                    {"StartDimDelay", "Zeit zwischen Schalten und Farbänderung" },
                    {"ButtonSwitchOnOff", "Umschalten" },
                    {"ButtonDimUpDown", "Umschalten oder Farbe ändern" },
                    {"ButtonDimUp", "Umschalten oder Farbe ändern im Uhrzeigersinn" }, 
                    {"ButtonDimDown", "Umschalten oder Farbe ändern gegen den Uhrzeigersinn" },
                    {"LightState", "Aktueller Schaltzustand" },
                    {"SwitchOnOff", "Schalten" },
                    {"Red", "Rot" }, 
                    {"Green", "Grün" },
                    {"Blue", "Blau" },
                    {"RGB", "RGB" },
                    {"Red_RM", "Status Rot" },
                    {"Green_RM", "Status Grün" },
                    {"Blue_RM", "Status Blau" },
                    {"RGB_RM", "Status RGB" },
                    {"Duration", "Zeit für einen Durchlauf" },
                    {string.Empty, string.Empty}
                }
                },
                { "en", new Dictionary<string, string>{
                    { MODE_SINGLE_BUTTON_SWITCHING, "Toggle, 1 button"},
                    { MODE_SINGLE_BUTTON_DIMMING, "Toggle and dim, 1 button"},
                    { MODE_TWO_BUTTON_DIMMING, "Toggle and dim, 2 buttons"},
                    { "StartDimDelay", "Time between switching and dimming"},
                    { "DimPercent", "Dim by..."},
                    { "ButtonSwitchOnOff", "Toggle"},
                    { "ButtonDimUpDown", "Toggle or dim"},
                    { "ButtonDimUp", "Toggle or brighter"},
                    { "ButtonDimDown", "Toggle or darker"},
                    { "LightState","Current switch state"},
                    { "SwitchOnOff", "Switch"},
                    { "Dim", "Relative dimming"},
                    { string.Empty, string.Empty}
                }
                },
            };
            // Falls back from the requested language to English and then to the key itself. For
            // example, ("fr", "ButtonDimUp") yields "Toggle or brighter", and ("en", "KnxMode")
            // yields "KnxMode", because the English table has no entry for it.
            if (translations.ContainsKey(language) && translations[language].ContainsKey(key))
                return translations[language][key];
            if (translations["en"].ContainsKey(key))
                return translations["en"][key];

            return key;
        }
    }
}
