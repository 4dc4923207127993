// Plain stand-in for a Modbus TCP device, for runs and tests on 127.0.0.1: 65536 coils and 65536 holding
// registers in memory (discrete inputs read the coils, input registers read the holding registers), function
// codes 1 to 6, 15 and 16 for any unit identifier, one connection after another.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModbusDevice
{
    public sealed class ModbusTcpDevice : IDisposable
    {
        private const int TABLE_SIZE = 65536;
        private readonly bool[] coils = new bool[TABLE_SIZE];
        private readonly ushort[] registers = new ushort[TABLE_SIZE];
        private readonly TcpListener listener;

        public ModbusTcpDevice(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is InvalidOperationException)
                {
                    return; // stopped
                }
                using (client)
                {
                    try
                    {
                        var stream = client.GetStream();
                        while (true)
                        {
                            var header = new byte[7];
                            stream.ReadExactly(header);
                            var request = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(4)) - 1];
                            stream.ReadExactly(request);
                            var response = Answer(request);
                            BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(4), (ushort)(response.Length + 1));
                            stream.Write(header);
                            stream.Write(response);
                        }
                    }
                    catch (IOException)
                    {
                        // the client closed the connection
                    }
                }
            }
        }

        /// <summary>
        ///     The response PDU to a request PDU: function code, starting address, then quantity or value and data.
        /// </summary>
        private byte[] Answer(byte[] request)
        {
            int functionCode = request[0];
            int address = BinaryPrimitives.ReadUInt16BigEndian(request.AsSpan(1));
            int quantity = BinaryPrimitives.ReadUInt16BigEndian(request.AsSpan(3));
            int limit;
            switch (functionCode)
            {
                case 1:
                case 2:
                    limit = 2000;
                    break;
                case 3:
                case 4:
                    limit = 125;
                    break;
                case 15:
                    limit = 1968;
                    break;
                case 16:
                    limit = 123;
                    break;
                case 5:
                case 6:
                    limit = 1;
                    break;
                default:
                    return ExceptionResponse(functionCode, 1);
            }
            var count = functionCode == 5 || functionCode == 6 ? 1 : quantity;
            if (count == 0 || count > limit)
            {
                return ExceptionResponse(functionCode, 3);
            }
            if (address + count > TABLE_SIZE)
            {
                return ExceptionResponse(functionCode, 2);
            }

            switch (functionCode)
            {
                case 1:
                case 2:
                    var bits = new byte[2 + (count + 7) / 8];
                    for (int n = 0; n < count; n++)
                    {
                        bits[2 + n / 8] |= (byte)(coils[address + n] ? 1 << (n % 8) : 0);
                    }
                    return Data(functionCode, bits);
                case 3:
                case 4:
                    var words = new byte[2 + 2 * count];
                    for (int n = 0; n < count; n++)
                    {
                        BinaryPrimitives.WriteUInt16BigEndian(words.AsSpan(2 + 2 * n), registers[address + n]);
                    }
                    return Data(functionCode, words);
                case 5:
                    // Any value other than 0xFF00 switches the coil off. The Modbus standard
                    // accepts only 0xFF00 and 0x0000 for function 5 and answers other values with
                    // exception code 3.
                    coils[address] = quantity == 0xFF00;
                    return request;
                case 6:
                    registers[address] = (ushort)quantity;
                    return request;
                // For functions 15 and 16 the byte count in request[5] is not compared with the
                // quantity. The Modbus standard answers a mismatch with exception code 3.
                case 15:
                    for (int n = 0; n < count; n++)
                    {
                        coils[address + n] = (request[6 + n / 8] >> (n % 8) & 1) == 1;
                    }
                    return request[..5];
                default:
                    for (int n = 0; n < count; n++)
                    {
                        registers[address + n] = BinaryPrimitives.ReadUInt16BigEndian(request.AsSpan(6 + 2 * n));
                    }
                    return request[..5];
            }
        }

        private static byte[] Data(int functionCode, byte[] response)
        {
            response[0] = (byte)functionCode;
            response[1] = (byte)(response.Length - 2);
            return response;
        }

        private static byte[] ExceptionResponse(int functionCode, byte exceptionCode)
        {
            return new[] { (byte)(functionCode | 0x80), exceptionCode };
        }
    }
}
