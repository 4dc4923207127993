/*
 * Tests the Modbus TCP node against a ModbusTcpDevice created for each test. A value written by
 * one node configuration is read back by another that uses a different function code, so the
 * device's storage links the two. StartModbus puts the function mode and the device's address and
 * port ahead of each configuration. Trigger starts reads and the multi-register or multi-coil
 * writes, while the single-register and single-coil modes write when a value changes. The
 * successful cases here emit no ErrorCode, and the failures emit their code.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Resources;
using ModbusDevice;
using Xunit;

namespace fenrania.logic.Selsatia.Tests
{
    public sealed class ModbusNodeTests : IDisposable
    {
        /// <summary>
        /// The device is created with 0 and then read through its Port property. xUnit builds a new
        /// instance of this class for each test and calls Dispose after it, so every test gets its
        /// own device.
        /// </summary>
        private readonly ModbusTcpDevice device = new ModbusTcpDevice(0);

        public void Dispose()
        {
            device.Dispose();
        }

        private NodeRun StartModbus(string functionMode, params string[] configuration)
        {
            // FunctionMode comes before every configuration entry, so a later Count meets the
            // chosen mode.
            var connection = new[] { "FunctionMode=" + functionMode, "IPAddress=127.0.0.1", "Port=" + device.Port };
            return new NodeRun("ModbusNode", connection.Concat(configuration).ToArray());
        }

        [Fact]
        public void FC16Writes32BitSignedRegistersOnTriggerAndFC3ReadsThemBack()
        {
            // In 32-bit mode, Count=2 means two values spread over four 16-bit registers, 10 to
            // 13. The 16-bit read with Count=4 below lists them word by word.
            var configuration = new[] { "Start=10", "Count=2", "RegisterMode=32 Bit", "HighWordFirst=true", "SingedMode=signed" };
            var write = StartModbus("FC16 Write Multiple Registers", configuration);

            // Setting the register inputs produces no output; the FC16 write happens on Trigger.
            Assert.Empty(write.Send("Register 1=-70000", "Register 2=123456"));
            Assert.Empty(write.Send("Trigger=true"));

            var read = StartModbus("FC3 Read Holding Register", configuration);
            Assert.Equal(new[] { "Register 1=-70000", "Register 2=123456" }, read.Send("Trigger=true"));
            // -70000 is 0xFFFE_EE90, its high word first; 123456 is 0x0001_E240
            var words = StartModbus("FC3 Read Holding Register", "Start=10", "Count=4");
            Assert.Equal(new[] { "Register 1=65534", "Register 2=61072", "Register 3=1", "Register 4=57920" }, words.Send("Trigger=true"));
        }

        [Fact]
        public void FC6Writes16BitUnsignedRegistersOnChangeAndFC4ReadsThemBack()
        {
            var write = StartModbus("FC6 Write Single Register", "Start=20", "Count=2");
            // Changing Register 2 writes address 21 without any trigger, and FC4 reads the same
            // value back. Read as signed, 40000 − 65536 = −25536. Without a Count, only one
            // register is read.
            Assert.Empty(write.Send("Register 2=40000"));

            var read = StartModbus("FC4 Read Input Register", "Start=20", "Count=2");
            Assert.Equal(new[] { "Register 1=0", "Register 2=40000" }, read.Send("Trigger=true"));
            var signed = StartModbus("FC4 Read Input Register", "Start=21", "SingedMode=signed");
            Assert.Equal(new[] { "Register 1=-25536" }, signed.Send("Trigger=true"));
        }

        [Fact]
        public void FC5WritesACoilOnChangeAndFC1AndFC2ReadItBack()
        {
            var write = StartModbus("FC5 Write Single Coils", "Start=30", "Count=2");
            // Bit 2 is address 31, and both the coil read and the discrete-input read return it.
            Assert.Empty(write.Send("Bit 2=true"));

            Assert.Equal(new[] { "Bit 1=False", "Bit 2=True" }, StartModbus("FC1 Read Coils", "Start=30", "Count=2").Send("Trigger=true"));
            Assert.Equal(new[] { "Bit 1=False", "Bit 2=True" }, StartModbus("FC2 Read Discrete Inputs", "Start=30", "Count=2").Send("Trigger=true"));
        }

        [Fact]
        public void FC15WritesAllCoilsOnTrigger()
        {
            var write = StartModbus("FC15 Write Multiple Coils", "Start=40", "Count=3");
            // Unlike FC5, setting bits here writes nothing, so the first read shows all False.
            // Trigger then writes all three bits, including Bit 2 as False. The reading node gets
            // Trigger=false before true, so its second read starts from a fresh trigger.
            write.Send("Bit 1=true", "Bit 3=true");

            var read = StartModbus("FC1 Read Coils", "Start=40", "Count=3");
            Assert.Equal(new[] { "Bit 1=False", "Bit 2=False", "Bit 3=False" }, read.Send("Trigger=true"));
            write.Send("Trigger=true");
            Assert.Equal(new[] { "Bit 1=True", "Bit 2=False", "Bit 3=True" }, read.Send("Trigger=false", "Trigger=true"));
        }

        [Fact]
        public void CountGrowsAndShrinksTheBitAndRegisterLists()
        {
            // Calling Set after Start rebuilds the register list to the new Count. After the
            // switch to FC15, the list of written bits takes its place and Registers becomes null.
            var host = StartModbus("FC3 Read Holding Register", "Count=3").Host;
            var node = (ModbusNode)host.Node;
            Assert.Equal(new[] { "Register 1", "Register 2", "Register 3" }, node.Registers.Select(register => register.Name));

            host.Set("Count", "1");
            Assert.Equal("Register 1", Assert.Single(node.Registers).Name);

            host.Set("FunctionMode", ModbusNode.FC15);
            host.Set("Count", "2");
            Assert.Equal(new[] { "Bit 1", "Bit 2" }, node.BitsW.Select(bit => bit.Name));
            Assert.Null(node.Registers);
        }

        [Fact]
        public void FailuresGiveTheirErrorCode()
        {
            // A start of 65536 lies past the 16-bit Modbus address range of 0–65535. The 32-bit
            // read there gives ErrorCode=10, and an FC6 write at 65537 gives ErrorCode=2. Once the
            // device is disposed, a read gives ErrorCode=12.
            var outside = StartModbus("FC3 Read Holding Register", "Start=65536", "RegisterMode=32 Bit");
            Assert.Equal(new[] { "ErrorCode=10" }, outside.Send("Trigger=true"));
            // the next trigger clears the error code, and the connection that the failure left open does not block
            Assert.Equal(new[] { "ErrorCode=0", "ErrorCode=10" }, outside.Send("Trigger=false", "Trigger=true"));

            var singleWrites = StartModbus("FC6 Write Single Register", "Start=65536", "Count=2");
            Assert.Equal(new[] { "ErrorCode=2" }, singleWrites.Send("Register 2=1"));

            var refused = StartModbus("FC1 Read Coils");
            device.Dispose();
            Assert.Equal(new[] { "ErrorCode=12" }, refused.Send("Trigger=true"));
        }

        [Fact]
        public void LocalizeReadsTheResourcesOfTheLanguageAndFallsBackToTheKey()
        {
            // German labels come from the node's resources, including the FC16 mode name. "en"
            // returns "Count" as it is but "Start address" for Start. "Register 1" has no entry
            // and comes back unchanged.
            var node = new NodeRun("ModbusNode").Host.Node;

            Assert.Equal("Anzahl", node.Localize("de", "Count"));
            Assert.Equal("FC16 Mehrere Register schreiben", node.Localize("de", ModbusNode.FC16));
            Assert.Equal("Count", node.Localize("en", "Count"));
            Assert.Equal("Start address", node.Localize("en", "Start"));
            Assert.Equal("Register 1", node.Localize("de", "Register 1"));
        }

        [Fact]
        public void LocalizePrefixLabelsAKeyByTheResourceOfItsPrefix()
        {
            // LocalizePrefix is an extension on ResourceManager, here over the resources named by
            // ModbusNode's full name in its assembly. "Count2" with prefix "Count" gives the
            // German label, a space and the rest of the key. A key without the prefix gives null,
            // and so does prefix "Bit" for "Bit2".
            var resources = new ResourceManager(typeof(ModbusNode).FullName, typeof(ModbusNode).Assembly);
            var german = CultureInfo.GetCultureInfo("de");

            Assert.Equal("Anzahl 2", resources.LocalizePrefix(german, "Count", "Count2"));
            Assert.Null(resources.LocalizePrefix(german, "Count", "Start2"));
            Assert.Null(resources.LocalizePrefix(german, "Bit", "Bit2"));
        }
    }
}
