// Replaces the EasyModbus client (the EasyModbusTCP package is not served here): class ModbusClient with just
// the members that ModbusNode calls, speaking Modbus TCP over a socket, and failing with the messages that
// ModbusNode maps to its error codes.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net.Sockets;

namespace EasyModbus
{
    public class ModbusClient
    {
        private const int TIMEOUT = 1000; // in ms
        private TcpClient tcpClient;
        private NetworkStream stream;
        private ushort transactionIdentifier;

        public byte UnitIdentifier { get; set; } = 1;

        public bool Connected
        {
            get { return tcpClient != null && tcpClient.Connected; }
        }

        public void Connect(string ipAddress, int port)
        {
            Disconnect();
            tcpClient = new TcpClient();
            // A connect that times out throws TimeoutException here and a failed one throws
            // IOException. EasyModbus throws its own ConnectionException for both, so in this stub
            // only the message and the type set by this code tell the cases apart.
            try
            {
                if (!tcpClient.ConnectAsync(ipAddress, port).Wait(TIMEOUT))
                {
                    throw new TimeoutException("connection timed out");
                }
            }
            catch (AggregateException)
            {
                throw new IOException("connection error");
            }
            stream = tcpClient.GetStream();
            stream.ReadTimeout = TIMEOUT;
        }

        public void Disconnect()
        {
            tcpClient?.Close();
            tcpClient = null;
        }

        public bool[] ReadCoils(int startingAddress, int quantity)
        {
            return ReadBits(1, startingAddress, quantity);
        }

        public bool[] ReadDiscreteInputs(int startingAddress, int quantity)
        {
            return ReadBits(2, startingAddress, quantity);
        }

        public int[] ReadHoldingRegisters(int startingAddress, int quantity)
        {
            return ReadRegisters(3, startingAddress, quantity);
        }

        public int[] ReadInputRegisters(int startingAddress, int quantity)
        {
            return ReadRegisters(4, startingAddress, quantity);
        }

        public void WriteSingleCoil(int startingAddress, bool value)
        {
            Request(5, startingAddress, 1, 1, Words(value ? 0xFF00 : 0));
        }

        public void WriteSingleRegister(int startingAddress, int value)
        {
            Request(6, startingAddress, 1, 1, Words(value));
        }

        public void WriteMultipleCoils(int startingAddress, bool[] values)
        {
            var data = new byte[3 + (values.Length + 7) / 8];
            BinaryPrimitives.WriteUInt16BigEndian(data, (ushort)values.Length);
            data[2] = (byte)(data.Length - 3);
            for (int n = 0; n < values.Length; n++)
            {
                if (values[n])
                {
                    data[3 + n / 8] |= (byte)(1 << (n % 8));
                }
            }
            Request(15, startingAddress, values.Length, 1968, data);
        }

        public void WriteMultipleRegisters(int startingAddress, int[] values)
        {
            var registers = Words(values);
            var data = new byte[3 + registers.Length];
            BinaryPrimitives.WriteUInt16BigEndian(data, (ushort)values.Length);
            data[2] = (byte)registers.Length;
            registers.CopyTo(data, 3);
            Request(16, startingAddress, values.Length, 123, data);
        }

        private bool[] ReadBits(byte functionCode, int startingAddress, int quantity)
        {
            var response = Request(functionCode, startingAddress, quantity, 2000, Words(quantity));
            var bits = new bool[quantity];
            for (int n = 0; n < quantity; n++)
            {
                bits[n] = (response[2 + n / 8] >> (n % 8) & 1) == 1;
            }
            return bits;
        }

        private int[] ReadRegisters(byte functionCode, int startingAddress, int quantity)
        {
            var response = Request(functionCode, startingAddress, quantity, 125, Words(quantity));
            var registers = new int[quantity];
            for (int n = 0; n < quantity; n++)
            {
                registers[n] = BinaryPrimitives.ReadInt16BigEndian(response.AsSpan(2 + 2 * n));
            }
            return registers;
        }

        private static byte[] Words(params int[] values)
        {
            var words = new byte[2 * values.Length];
            for (int n = 0; n < values.Length; n++)
            {
                BinaryPrimitives.WriteUInt16BigEndian(words.AsSpan(2 * n), (ushort)values[n]);
            }
            return words;
        }

        /// <summary>
        ///     Sends one request (MBAP header, function code, starting address, data) and returns the response's PDU.
        /// </summary>
        private byte[] Request(byte functionCode, int startingAddress, int quantity, int maxQuantity, byte[] data)
        {
            if (startingAddress < 0 || startingAddress > 65535 || quantity < 0 || quantity > maxQuantity)
            {
                throw new ArgumentException("Starting address must be 0 - 65535; quantity must be 0 - 2000");
            }
            var frame = new byte[10 + data.Length];
            BinaryPrimitives.WriteUInt16BigEndian(frame, ++transactionIdentifier);
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(4), (ushort)(4 + data.Length));
            frame[6] = UnitIdentifier;
            frame[7] = functionCode;
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(8), (ushort)startingAddress);
            data.CopyTo(frame, 10);
            stream.Write(frame);

            var header = Receive(7);
            var response = Receive(BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(4)) - 1);
            if (response[0] == (functionCode | 0x80))
            {
                // A Modbus exception response surfaces here as a plain IOException carrying
                // EasyModbus's message text. EasyModbus throws its own types for these, such as
                // FunctionCodeNotSupportedException and QuantityInvalidException.
                throw new IOException(ExceptionMessage(response[1]));
            }
            return response;
        }

        private byte[] Receive(int length)
        {
            var buffer = new byte[length];
            try
            {
                stream.ReadExactly(buffer);
            }
            catch (IOException)
            {
                throw new IOException("No Response from Modbus Slave");
            }
            return buffer;
        }

        private static string ExceptionMessage(byte exceptionCode)
        {
            switch (exceptionCode)
            {
                case 1:
                    return "Function code not supported by master";
                case 2:
                    return "Starting address invalid or starting address + quantity invalid";
                case 3:
                    return "quantity invalid";
                default:
                    return "error reading";
            }
        }
    }
}
