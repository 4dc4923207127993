// Plain stand-in for a Modbus TCP device: dotnet run --project stubs/ModbusDevice -- <port> (0 takes a free one).
using System;
using System.Threading;
using ModbusDevice;

var device = new ModbusTcpDevice(int.Parse(args[0]));
Console.WriteLine("Modbus device stand-in listening on 127.0.0.1:" + device.Port);
Thread.Sleep(Timeout.Infinite);
