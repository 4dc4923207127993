/*
 * Runs a Modbus TCP client as a logic node: the FunctionMode setting picks a read or write
 * function code, and its change handler rebuilds the mode-dependent ports (RegisterMode,
 * SingedMode, the bit and register lists, Trigger). Startup clears the inputs and creates the
 * ModbusClient, so it must run before Execute. On each Execute, read codes and FC15/FC16 run only
 * on a rising Trigger that is true. FC5 and FC6 have no Trigger and write each list element that
 * was just set. Each operation connects, transfers and disconnects, and library exception messages
 * are mapped onto the ErrorCode output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using EasyModbus;
using LogicModule.ObjectModel.TypeSystem;
using LogicModule.Nodes.Helpers;
using LogicModule.ObjectModel;

namespace fenrania.logic.Selsatia
{
public class ModbusNode : LogicNodeBase
{
    /// <summary>
    /// Values written to ErrorCode; 0 means the last operation raised no mapped error, and
    /// HandleException chooses among the others.
    /// </summary>
    private const Int32 NO_ERROR = 0;
    private const Int32 ERROR_ILLEGAL_FUNCTION = 1;
    private const Int32 ERROR_ILLEGAL_DATA_ADDRESS = 2;
    private const Int32 ERROR_ILLEGAL_DATA_VALUE = 3;
    private const Int32 ERROR_SLAVE_DEVICE_FAILURE = 4;
    private const Int32 ERROR_READING = 5;
    private const Int32 ERROR_CRC_CHECK = 6;
    private const Int32 ERROR_START_ADDRESS_OR_COUNT = 10;
    private const Int32 ERROR_EXCEPTION = 11;
    private const Int32 ERROR_CONNECTION = 12;
    private const Int32 ERROR_CONNECTION_TIMEOUT = 13;
    private const Int32 ERROR_PORT_NOT_OPEN = 14;
    public static string FC1 = "FC1 Read Coils";
    public static string FC2 = "FC2 Read Discrete Inputs";
    public static string FC3 = "FC3 Read Holding Register";
    public static string FC4 = "FC4 Read Input Register";
    public static string FC5 = "FC5 Write Single Coils";
    public static string FC6 = "FC6 Write Single Register";
    public static string FC15 = "FC15 Write Multiple Coils";
    public static string FC16 = "FC16 Write Multiple Registers";
    /// <summary>
    /// The order here is the order the FunctionMode enum is offered in, and its entries are the
    /// exact strings Execute compares against.
    /// </summary>
    public static string [] allowedValuesForFunctionMode = { FC1, FC2, FC3, FC4, FC5, FC6, FC15, FC16 };
    public static string BIT16 = "16 Bit";
    public static string BIT32 = "32 Bit";
    public static string [] allowedValuesForRegisterMode = { BIT16, BIT32 };
    public static string UNSIGNED = "unsigned";
    public static string SIGNED = "signed";
    public static string [] allowedValuesForSignedMode = { UNSIGNED, SIGNED };
    public static string REGISTER = "Register";
    public static string COIL = "Bit";

    private ModbusClient mClient;
    /// <summary>
    /// Looks up localized texts in resources named after this type's full name, within the same
    /// assembly.
    /// </summary>
    private readonly ResourceManager resourceManager = new ResourceManager(typeof(ModbusNode).FullName, typeof(ModbusNode).Assembly);
    private ITypeService typeService;

    public ModbusNode(INodeContext context)
    {
		// The type service builds every port object below, and the handlers and list setters reuse
		// it later to build replacements.
		typeService = context.GetService<ITypeService>();

        IPAddress = typeService.CreateString("String", "IPAddress");
        Port = typeService.CreateInt("INTEGER", "Port");
        // 502 is the default Modbus TCP port.
        Port.Value = 502;

        ClientID = typeService.CreateInt("INTEGER", "UnitID", 1);
        // Execute casts the unit id to byte, and the 1 to 255 range keeps that cast from wrapping.
        ClientID.MinValue = 1;
        ClientID.MaxValue = 255;
        ClientID.Value = 1;

        Start = typeService.CreateInt("INTEGER", "Start", 1);
        // Start is 1-based here; Execute subtracts 1, so the top value 65536 becomes protocol
        // address 65535.
        Start.MinValue = 1;
        Start.MaxValue = 65536;
        Start.Value = 1;

        Count = typeService.CreateInt("INTEGER", "Count", 1);
        Count.MinValue = 1;
        // In 32-bit register modes Execute moves twice Count registers, so at most 32 registers
        // travel in one request.
        Count.MaxValue = 16;

		Trigger = typeService.CreateBool("bool", "Trigger");

        FunctionMode = typeService.CreateEnum("ReadModeType", "FunctionMode", allowedValuesForFunctionMode, FC1);
        // Rebuilds the mode-dependent ports whenever the function code changes. Each port is
        // either created fresh or set to null, so Execute can use a null check to tell which mode
        // is active.
        FunctionMode.ValueSet += delegate(object sender, ValueChangedEventArgs args)
        {
            if(args.NewValue != args.OldValue)
            {
                // Only the register codes FC3, FC4, FC6 and FC16 get a word-size and a sign
                // setting; bit codes leave both null.
                RegisterMode = ((args.NewValue.Equals(FC3) || args.NewValue.Equals(FC4) || args.NewValue.Equals(FC6) || args.NewValue.Equals(FC16)) ? CreateRegisterMode() : null);
                SingedMode = ((args.NewValue.Equals(FC3) || args.NewValue.Equals(FC4) || args.NewValue.Equals(FC6) || args.NewValue.Equals(FC16)) ?
                               typeService.CreateEnum("Vorzeichen", "SingedMode", allowedValuesForSignedMode, UNSIGNED) : null);
                Bits = (args.NewValue.Equals(FC1) || args.NewValue.Equals(FC2)) ? new List<BoolValueObject>() : null;
                Registers = (args.NewValue.Equals(FC3) || args.NewValue.Equals(FC4)) ? new List<AnyValueObject>() : null;
                BitsW = (args.NewValue.Equals(FC5) || args.NewValue.Equals(FC15)) ? new List<BoolValueObject>() : null;
                RegistersW =  (args.NewValue.Equals(FC6) || args.NewValue.Equals(FC16)) ? new List<AnyValueObject>() : null;
                if(args.NewValue.Equals(FC5) || args.NewValue.Equals(FC6))
                {
                    // FC5 and FC6 write per element as soon as that element is set, so they need
                    // no Trigger; with Trigger null, Execute takes its else path.
                    Trigger = null;
                }
                else
                {
                    Trigger = typeService.CreateBool("bool", "Trigger");
                }
                // A new RegisterMode starts at BIT16, so any word-order setting left over from a
                // 32-bit mode is dropped to match it.
                if(HighWordFirst != null)
                    HighWordFirst = null;
            }
		};

        ErrorCode = typeService.CreateInt("INTEGER", "ErrorCode");
        ErrorCode.Value = NO_ERROR;
    }

    private EnumValueObject CreateRegisterMode()
    {
        // Starts at BIT16. Switching to BIT32 adds a HighWordFirst setting that defaults to true,
        // and switching back removes it.
        EnumValueObject e = typeService.CreateEnum("RegisterModeType", "RegisterMode", allowedValuesForRegisterMode, BIT16);
        e.ValueSet += delegate(object sender, ValueChangedEventArgs args)
        {
            if(args.NewValue != args.OldValue)
            {
                HighWordFirst = args.NewValue.Equals(BIT32) ? typeService.CreateBool("BOOL", "HighWordFirst", true) : null;
            }
        };
        return e;
    }

    #region Parameter
        [Parameter(IsDefaultShown = true)]
        public EnumValueObject FunctionMode { get; set; }
        [Input(IsInput = false)]
        public StringValueObject IPAddress { get; set; }
        [Input(IsInput = false)]
        public IntValueObject Port { get; set; }
        [Parameter(IsDefaultShown = true)]
        public EnumValueObject RegisterMode { get; set; } // Optional
        [Parameter(IsDefaultShown = false)]
        public BoolValueObject HighWordFirst { get; set; }
        [Parameter(IsDefaultShown = false)]
        public EnumValueObject SingedMode { get; set; }

        [Input(IsInput = false)]
        public IntValueObject Start { get; set; }
        [Parameter(IsDefaultShown = false)]
        public IntValueObject ClientID { get; set; }
        [Parameter(IsDefaultShown = false)]
        public IntValueObject Count { get; set; }
        [Input]
        public BoolValueObject Trigger { get; set; }    // Optional
        /// <summary>
        /// Set to a list by the FunctionMode handler only for FC5 and FC15, and null otherwise.
        /// </summary>
        private List<BoolValueObject> bitsW;    // Optional
        [Input]
        public List<BoolValueObject> BitsW
        {
            get
            {
                return bitsW;
            }
            set
            {
                bitsW = value;
                if (bitsW != null)
                {
                    // Passes the new list to OwnListHelpers.ConnectListToCounter together with
                    // Count and an element creator for bool objects labelled with the COIL prefix
                    // and a space.
                    OwnListHelpers.ConnectListToCounter<BoolValueObject>(BitsW, Count, OwnListHelpers.GetValueObjectCreator(typeService, "bool", COIL + " ", default(bool?)), null, null);
                }
            }
        }
        /// <summary>
        /// Non-null only for FC6 and FC16, and holds one value per Count entry in both 16-bit and
        /// 32-bit modes.
        /// </summary>
        private List<AnyValueObject> registersW;    // Optional
        [Input]
        public List<AnyValueObject> RegistersW
        {
            get
            {
                return registersW;
            }
            set
            {
                registersW = value;
                if(value != null)
                {
                    // Elements are ANY-typed, so Execute reads them back through ToString and
                    // Double.TryParse.
                    OwnListHelpers.ConnectListToCounter<AnyValueObject>(RegistersW, Count, OwnListHelpers.GetValueObjectCreator(typeService, "ANY", REGISTER + " ", default(bool?)), null, null);
                }
            }
        }
        /// <summary>
        /// Output list for FC1 and FC2. Execute indexes it up to Count, so it must hold at least
        /// Count elements.
        /// </summary>
        private List<BoolValueObject> bits;         // Optional
        [Output]
        public List<BoolValueObject> Bits
        {
            get
            {
                return bits;
            }
            set
            {
                bits = value;
                if (value != null)
                {
                    OwnListHelpers.ConnectListToCounter<BoolValueObject>(Bits, Count, OwnListHelpers.GetValueObjectCreator(typeService, "bool", COIL + " ", default(bool?)), null, null);
                }
            }
        }
        /// <summary>
        /// Output list for FC3 and FC4, with one element per logical value: in 32-bit mode one
        /// element covers two registers.
        /// </summary>
        private List<AnyValueObject> registers;     // Optional
        [Output]
        public List<AnyValueObject> Registers
        {
            get
            {
                return registers;
            }
            set
            {
                registers = value;
                if (value != null)
                {
                    OwnListHelpers.ConnectListToCounter<AnyValueObject>(Registers, Count, OwnListHelpers.GetValueObjectCreator(typeService, "ANY", REGISTER + " ", default(bool?)), null, null);
                }
            }
        }
        [Output]
        public IntValueObject ErrorCode { get; set; }
        #endregion
    /// <summary>
    /// Reports whether value fits the width and sign chosen by the two flags. For example, with
    /// is32 false and isSigned true, 40000 exceeds Int16.MaxValue (32767) and gives false, while
    /// -32768 gives true.
    /// </summary>
    private bool CheckRange(bool is32, bool isSigned, long value)
    {
        if(is32 & isSigned)
        {
            if(value > Int32.MaxValue)
                return false;
            else if(value < Int32.MinValue)
                return false;
        }
        else if(is32 & !isSigned)
        {
            if(value > UInt32.MaxValue)
                return false;
            else if(value < 0)
                return false;
        }
        else if(!is32 & isSigned)
        {
            if(value > Int16.MaxValue)
                return false;
            else if(value < Int16.MinValue)
                return false;
        }
        else
        {
            if(value > UInt16.MaxValue)
                return false;
            else if(value < 0)
                return false;
        }
        return true;
    }

    private Int32 Unsigned32To16_High(UInt32 val)
    {
        // Takes the upper 16 bits. For 0x12345678 this gives 0x1234, and the UInt16 cast keeps the
        // result in the range 0 to 65535.
        UInt32 res = (UInt16)(val >> 16);
        res &= 0xFFFF;
        return (Int32)res;
    }

    private Int32 Unsigned32To16_Low(UInt32 val)
    {
        // Keeps the lower 16 bits; for 0x12345678 this gives 0x5678.
        UInt32 res = val & 0xFFFF;
        return (Int32)res;
    }

    private Int32 Signed32To16_High(Int32 val)
    {
        // The shift of a negative Int32 is arithmetic, so for -2 (0xFFFFFFFE) it gives -1, and the
        // UInt16 cast then turns that into 0xFFFF = 65535.
        UInt32 res = (UInt16)(val >> 16);
        res &= 0xFFFF;
        return (Int32)res;
    }

    private Int32 Signed32To16_Low(Int32 val)
    {
        // Masking works on the two's-complement bits, so for -2 this gives 0xFFFE = 65534.
        UInt32 res = (UInt32)(val & 0xFFFF);
        return (Int32)res;
    }

    /// <summary>
    /// Dispatches on the function code. The Trigger branch does one bulk read or write per rising
    /// Trigger. The else branch, used when Trigger is null, writes single elements. Any exception
    /// from the client ends the run and is turned into an ErrorCode.
    /// </summary>
    public override void Execute()
    {
        // Declared outside the branches so that every conversion shares it. Double.TryParse sets
        // it to 0 when the text does not parse, so a value that cannot be read is written as 0.
        double d = 0;
        try
        {
            mClient.UnitIdentifier = (byte)ClientID.Value;
            Int32 w32first = 0;
            if(HighWordFirst != null)
            {
                // Used as an index offset. With 0 the low word comes first in each register pair;
                // with 1 the high word comes first.
                w32first = HighWordFirst.Value ? 1 : 0;
            }

            if(Trigger != null)
            {
                // Acts only when Trigger was set in this cycle and is true, so a Trigger that
                // simply stays true does not repeat the request.
                if(Trigger.HasValue && Trigger.WasSet)
                {
                    if(Trigger.Value)
                    {
                        if(ErrorCode.Value != NO_ERROR)
                        {
                            // Clears the error from an earlier run before a new attempt. A later
                            // failure sets it again.
                            ErrorCode.Value = NO_ERROR;
                        }
                        mClient.Connect(IPAddress.Value, Port.Value);
                        if(mClient.Connected)
                        {
                            if(FunctionMode.Value == FC1)
                            {
                                // The library takes 0-based addresses, hence Start - 1. If Count
                                // is larger than Bits, indexing Bits throws, and the error ends up
                                // in ErrorCode as ERROR_EXCEPTION.
                                bool[] ds = mClient.ReadCoils(Start.Value - 1, Count.Value);
                                for(int n = 0; n < Count.Value; n++)
                                {
                                    Bits[n].Value = ds[n];
                                }
                            }
                            else if(FunctionMode.Value == FC2)
                            {
                                bool[] ds = mClient.ReadDiscreteInputs(Start.Value - 1, Count.Value);
                                for(int n = 0; n < Count.Value; n++)
                                {
                                    Bits[n].Value = ds[n];
                                }
                            }
                            else if(FunctionMode.Value == FC3 || FunctionMode.Value == FC4)
                            {
                                bool is32 = RegisterMode.Value == BIT32;
                                // Each 32-bit value spans two registers. Count 3 in BIT32 reads 6
                                // registers.
                                int iRegsCount = is32 ? Count.Value * 2 : Count.Value;
                                Int32[] iRegs;
                                if(FunctionMode.Value == FC3)
                                    iRegs = mClient.ReadHoldingRegisters(Start.Value - 1, iRegsCount);
                                else
                                    iRegs = mClient.ReadInputRegisters(Start.Value - 1, iRegsCount);
                                if(is32)
                                {
                                    // n moves through register pairs and n/2 is the output index.
                                    // With HighWordFirst false (w32first 0), the high word is
                                    // iRegs[n+1]; with true, it is iRegs[n]. For example, true
                                    // with {1, 2} gives 0x00010002 = 65538.
                                    for(int n = 0; n < (Count.Value * 2); n += 2)
                                    {
                                        if(SingedMode.Value == SIGNED)
                                        {
                                            UInt32 w32;
                                            w32 = (UInt16)iRegs[n + 1 - w32first];
                                            w32 <<= 16;
                                            w32 += (UInt16)iRegs[n + w32first];
                                            // The int cast reinterprets the 32 bits, so 0xFFFFFFFE
                                            // is reported as -2, while the unsigned branch below
                                            // keeps 4294967294.
                                            Registers[n/2].Value = (int)w32;
                                        }
                                        else
	                                    {
                                            UInt32 w32;
                                            w32 = (UInt16)iRegs[n + 1 - w32first];
                                            w32 <<= 16;
                                            w32 += (UInt16)iRegs[n + w32first];
                                            Registers[n/2].Value = w32;
	                                    }
                                    }
                                }
                                else
                                {
                                    for(int n = 0; n < Count.Value; n++)
                                    {
                                        if(SingedMode.Value == UNSIGNED)
                                        {
                                            // The UInt16 cast maps a register read as -1 to 65535,
                                            // so unsigned mode only ever outputs values from 0 to
                                            // 65535.
                                            Registers[n].Value = (UInt16)iRegs[n];
                                        }
                                        else
	                                    {
                                            Registers[n].Value = iRegs[n];
	                                    }
                                    }
                                }
                            }
                            else if(FunctionMode.Value == FC15)
                            {
                                // Writes nothing unless every element has a value, so there are no
                                // partial writes. In that case ErrorCode is left unchanged.
                                bool allHaveValue = true;
                                for(int n = 0; n < BitsW.Count; n++)
                                {
                                    BoolValueObject o = BitsW[n];
                                    if(!o.HasValue)
                                        allHaveValue = false;
                                }
                                if(allHaveValue)
                                {
                                    // The array length follows BitsW.Count rather than Count, so
                                    // the request holds exactly one coil per list element.
                                    bool[] ds = new Boolean[BitsW.Count];
                                    for(int n = 0; n < BitsW.Count; n++)
                                    {
                                        ds[n] = BitsW[n].Value;
                                    }
                                    mClient.WriteMultipleCoils(Start.Value - 1, ds);
                                }
                            }
                            else if(FunctionMode.Value == FC16)
                            {
                                bool is32 = RegisterMode.Value == BIT32;
                                bool isSigned = SingedMode.Value == SIGNED;
                                bool allHaveValue = true;
                                for(int n = 0; n < RegistersW.Count; n++)
                                {
                                    AnyValueObject o = RegistersW[n];
                                    if(!o.HasValue)
                                    {
                                        allHaveValue = false;
                                    }
                                }
                                if(allHaveValue)
                                {
                                    // Builds the register image in the same word order that the
                                    // FC3/FC4 read uses, so writing a value and reading it back
                                    // with the same settings gives the same value.
                                    int iRegsCount = is32 ? Count.Value * 2 : Count.Value;
                                    Int32[] iRegs = new Int32[iRegsCount];
                                    if(is32)
                                    {
                                        for(int n = 0; n < (Count.Value * 2); n += 2)
                                        {
                                            if(isSigned)
                                            {
                                                Double.TryParse(RegistersW[n/2].Value.ToString(), out d);
                                                // The (Int32) cast truncates toward zero, so 3.9 is
                                                // written as 3. The value is then split into two
                                                // 16-bit halves: -2 becomes 65534 (low) and 65535
                                                // (high).
                                                iRegs[n + w32first] = Signed32To16_Low((Int32)d);
                                                iRegs[n + 1 - w32first] = Signed32To16_High((Int32)d);
                                            }
                                            else
	                                        {
                                                Double.TryParse(RegistersW[n/2].Value.ToString(), out d);
                                                // 70000 (0x00011170) splits into low 0x1170 = 4464
                                                // and high 1. With w32first 0, iRegs[n] gets 4464
                                                // and iRegs[n+1] gets 1.
                                                iRegs[n + w32first] = Unsigned32To16_Low((UInt32)d);
                                                iRegs[n + 1 - w32first] = Unsigned32To16_High((UInt32)d);
	                                        }
                                        }
                                    }
                                    else
                                    {
                                        for(int n = 0; n < Count.Value; n++)
                                        {
                                            Double.TryParse(RegistersW[n].Value.ToString(), out d);
                                            // In 16-bit mode the value is truncated to an Int32
                                            // and passed through without splitting.
                                            iRegs[n] = (Int32)d;
                                        }
                                    }
                                    mClient.WriteMultipleRegisters(Start.Value - 1, iRegs);
                                }
                            }
                            // Reached after each function code on a successful connect, including
                            // those with no branch here, so every connection opened in this branch
                            // is closed.
                            mClient.Disconnect();
                        }
                        else
                        {
                            ErrorCode.Value = ERROR_CONNECTION;
                        }
                    }
                }
            }
            else
            {
                // Each FC5 coil that was set in this cycle gets its own connect, write and
                // disconnect at address Start - 1 + n. A failed connect here leaves ErrorCode
                // unchanged.
                if((BitsW != null) && (FunctionMode.Value == FC5))
                {
                    for(int n = 0; n < BitsW.Count; n++)
                    {
                        BoolValueObject ob = BitsW[n];
                        if(ob.HasValue && ob.WasSet)
                        {
                            mClient.Connect(IPAddress.Value, Port.Value);
                            if(mClient.Connected)
                            {
                                if(ErrorCode.Value != NO_ERROR)
                                {
                                    ErrorCode.Value = NO_ERROR;
                                }
                                mClient.WriteSingleCoil(Start.Value - 1 + n, ob.Value);
                            }
                            mClient.Disconnect();
                        }
                    }
                }
                // The FunctionMode handler makes RegistersW non-null only for FC6 and FC16, and
                // FC16 also gets a Trigger, so this branch runs for FC6.
                if(RegistersW != null)
                {
                    bool is32Bool = RegisterMode.Value == BIT32;
                    bool isSignedBool = SingedMode.Value == SIGNED;

                    for(int n = 0; n < RegistersW.Count; n++)
                    {
                        AnyValueObject ob = RegistersW[n];
                        if(ob.HasValue && ob.WasSet)
                        {
                            mClient.Connect(IPAddress.Value, Port.Value);
                            if(mClient.Connected)
                            {
                                if(ErrorCode.Value != NO_ERROR)
                                {
                                    ErrorCode.Value = NO_ERROR;
                                }
                                Double.TryParse(ob.Value.ToString(), out d);
                                if(is32Bool)
                                {
                                    Int32[] iRegs = new Int32[2];
                                    if(isSignedBool)
                                    {
                                        iRegs[w32first] = Signed32To16_Low((Int32)d);
                                        iRegs[1 - w32first] = Signed32To16_High((Int32)d);
                                        // In 32-bit mode element n occupies registers 2n and 2n+1
                                        // above the start. With Start 1 and n 2, the pair is
                                        // written at address 4.
                                        mClient.WriteMultipleRegisters(Start.Value - 1 + (n * 2), iRegs);
                                    }
                                    else
                                    {
                                        iRegs[w32first] = Unsigned32To16_Low((UInt32)d);
                                        iRegs[1 - w32first] = Unsigned32To16_High((UInt32)d);
                                        mClient.WriteMultipleRegisters(Start.Value - 1 + (n * 2), iRegs);
                                    }
                                }
                                else
                                {
                                    // In 16-bit mode each element maps to one register at Start -
                                    // 1 + n, written with a single-register request.
                                    mClient.WriteSingleRegister(Start.Value - 1 + n, (Int32)d);
                                }
                                mClient.Disconnect();
                            }
                            else
                            {
                                ErrorCode.Value = ERROR_CONNECTION;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception exc)
        {
            // Only the message text decides the error code, so it must match one of the strings in
            // HandleException exactly.
            HandleException(exc.Message);
        }
    }
    private void HandleException(String msg)
    {
        // Matches exact, case-sensitive message strings. Any other text, including an index error
        // from a list that is too short, becomes ERROR_EXCEPTION (11).
        switch(msg)
        {
            case "serial port not opened":
                ErrorCode.Value = ERROR_PORT_NOT_OPEN;
                break;
            case "connection timed out":
                ErrorCode.Value = ERROR_CONNECTION_TIMEOUT;
                break;
            case "connection error":
                ErrorCode.Value = ERROR_CONNECTION;
                break;
            case "Starting address must be 0 - 65535; quantity must be 0 - 2000" :
                ErrorCode.Value = ERROR_ILLEGAL_DATA_ADDRESS;
                break;
            case "quantity invalid":
                ErrorCode.Value = ERROR_ILLEGAL_DATA_VALUE;
                break;
            case "error reading":
                ErrorCode.Value = ERROR_READING;
                break;
            case "Response CRC check failed":
                ErrorCode.Value = ERROR_CRC_CHECK;
                break;
            case "No Response from Modbus Slave" :
                ErrorCode.Value = ERROR_SLAVE_DEVICE_FAILURE;
                break;
            case "Function code not supported by master" :
                ErrorCode.Value = ERROR_ILLEGAL_FUNCTION;
                break;
            case "Starting address invalid or starting address + quantity invalid" :
                ErrorCode.Value = ERROR_START_ADDRESS_OR_COUNT;
                break;
            default :
                ErrorCode.Value = ERROR_EXCEPTION;
                break;
        }
    }
    public override string Localize(string language, string key)
    {
        CultureInfo cultureInfo;
        try {
            // An unknown culture name falls back to null, and ResourceManager then uses the
            // current UI culture.
            cultureInfo = CultureInfo.GetCultureInfo(language);
        } catch (CultureNotFoundException) {
            cultureInfo = null;
        }
        string result = resourceManager.GetString(key, cultureInfo);
        // When the key has no resource, it is returned unchanged, so the caller always gets a
        // non-null string.
        return result ?? key;
    }
    private void InitInput(BoolValueObject obj, bool value)
    {
        if (obj != null)
        {
            obj.Value = value;
            // Clearing WasSet keeps Execute from treating these startup values as fresh writes or
            // as a trigger edge.
            obj.WasSet = false;
        }
    }

    private void InitInput(IntValueObject obj, Int32 value)
    {
        if (obj != null)
        {
            obj.Value = value;
            obj.WasSet = false;
        }
    }
    
    private void InitInput(DoubleValueObject obj, Int32 value)
    {
        if (obj != null)
        {
            obj.Value = value;
            obj.WasSet = false;
        }
    }

    private void InitInput(AnyValueObject obj, Int32 value)
    {
        if (obj != null)
        {
            obj.Value = value;
            obj.WasSet = false;
        }
    }

    /// <summary>
    /// Gives Trigger and each write element a defined value (false or 0) that is not yet marked as
    /// set. Null ports are skipped, since the current mode decides which ones exist.
    /// </summary>
    private void InitInputs()
    {
        InitInput(Trigger, false);
        if(BitsW != null)
        {
            foreach(BoolValueObject ob in BitsW)
            {
                InitInput(ob, false);
            }
        }
        if(RegistersW != null)
        {
            foreach(AnyValueObject ob in RegistersW)
            {
                InitInput(ob, 0);
            }
        }
    }
    public override void Startup()
    {
        base.Startup();
        InitInputs();
        // Execute uses mClient without a null check, so this must run before the first Execute.
        this.mClient = new ModbusClient();
    }
}
}
namespace fenrania.logic.Data
{
    public enum RGB_COLOR
    {
        /// <summary>
        /// The numeric values are explicit, so stored or compared integers keep their meaning even
        /// if the members are reordered.
        /// </summary>
        RED = 0,
        GREEN = 1,
        BLUE = 2,
        RED_GREEN = 3,
        RED_BLUE = 4,
        GREEN_BLUE = 5,
        RED_GREEN_BLUE = 6
    }
    public enum RGB_RANGE
    {
        R_100 = 0,
        R_255 = 1
    }

    public enum ColorSpace
    {
        HSB = 0,   // Hue, Saturation, Brightness
        HSV = 1     // Hue, Saturation, Value
    }
}

namespace fenrania.logic.Selsatia
{
    public static class TimeoutMode
    {
        /// <summary>
        /// Because these are const, their string values are copied into the code that uses them
        /// when that code is compiled.
        /// </summary>
        public const string Continue = "Continue";
        public const string Discontinue = "Discontinue";
        public const string Fallback = "Fallback";
    }
}
