/*
 * STAND-IN: a small replacement for the outside library EasyModbus, which no package registry
 * serves. Written from its one caller (ServerModbusService in LanreTor.Domain): a Modbus TCP server
 * on Port (502 unless set) that answers function 4, read input registers, from inputRegisters,
 * where register address N is inputRegisters[N]. Every other function gets the exception answer
 * "illegal function". Listen starts it on background threads; StopListening closes the listener
 * and every client connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace EasyModbus
{
    public class ModbusServer
    {
        private const byte ReadInputRegisters = 4;
        private const byte IllegalFunction = 1;
        private const byte IllegalDataAddress = 2;
        private const byte IllegalDataValue = 3;
        private const int MaxRegistersPerRead = 125;

        public int Port = 502;

        public short[] inputRegisters = new short[65536];

        private TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public void Listen()
        {
            listener = new TcpListener(IPAddress.Any, Port);
            listener.Start();
            var accepting = listener;
            new Thread(() => AcceptClients(accepting)) { IsBackground = true, Name = "Modbus listener" }.Start();
        }

        public void StopListening()
        {
            listener?.Stop();
            lock (clients)
            {
                foreach (var client in clients)
                    client.Close();
                clients.Clear();
            }
        }

        private void AcceptClients(TcpListener accepting)
        {
            try
            {
                while (true)
                {
                    TcpClient client = accepting.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "Modbus client" }.Start();
                }
            }
            catch (SocketException) { }        // the listener was stopped
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    var header = new byte[7];
                    while (ReadExactly(stream, header))
                    {
                        // MBAP header: transaction id, protocol id, length (unit id + PDU), unit id.
                        int length = (header[4] << 8) | header[5];
                        if (length < 2 || length > 254)
                            return;
                        var pdu = new byte[length - 1];
                        if (!ReadExactly(stream, pdu))
                            return;
                        byte[] answer = Answer(pdu);
                        var response = new byte[7 + answer.Length];
                        Array.Copy(header, response, 4);
                        response[4] = (byte)((answer.Length + 1) >> 8);
                        response[5] = (byte)(answer.Length + 1);
                        response[6] = header[6];
                        Array.Copy(answer, 0, response, 7, answer.Length);
                        stream.Write(response, 0, response.Length);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
            finally
            {
                lock (clients)
                    clients.Remove(client);
            }
        }

        /// <summary>
        /// Only function 4 gets an answer here. Every other function code, including the coil and
        /// holding register reads and the write functions, gets "illegal function", whereas the
        /// EasyModbus server answers those too.
        /// </summary>
        private byte[] Answer(byte[] pdu)
        {
            byte function = pdu[0];
            if (function != ReadInputRegisters)
                return new[] { (byte)(function | 0x80), IllegalFunction };
            if (pdu.Length < 5)
                return new[] { (byte)(function | 0x80), IllegalDataValue };

            int start = (pdu[1] << 8) | pdu[2];
            int quantity = (pdu[3] << 8) | pdu[4];
            if (quantity < 1 || quantity > MaxRegistersPerRead)
                return new[] { (byte)(function | 0x80), IllegalDataValue };
            if (start + quantity > inputRegisters.Length)
                return new[] { (byte)(function | 0x80), IllegalDataAddress };

            var answer = new byte[2 + 2 * quantity];
            answer[0] = function;
            answer[1] = (byte)(2 * quantity);
            for (int i = 0; i < quantity; i++)
            {
                short value = inputRegisters[start + i];
                answer[2 + 2 * i] = (byte)(value >> 8);
                answer[3 + 2 * i] = (byte)value;
            }
            return answer;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int count = stream.Read(buffer, read, buffer.Length - read);
                if (count == 0)
                    return false;
                read += count;
            }
            return true;
        }
    }
}
