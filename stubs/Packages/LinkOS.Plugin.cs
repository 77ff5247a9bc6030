// Stand-in: LinkOS.Plugin (printer connections: a Bluetooth MAC reaches the device's printer, an IP address a real TCP socket).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using LinkOS.Plugin.Abstractions;
using Plugin.Bluetooth;
using Stubs;

namespace LinkOS.Plugin.Abstractions
{
    public interface IConnection
    {
        bool IsConnected { get; }
        int MaxTimeoutForRead { get; set; }
        void Open();
        void Close();
        void Write(byte[] data);

        /// <summary>Writes the data and returns what comes back: the first bytes within initialTimeout ms, later ones within subsequentTimeout ms each.</summary>
        byte[] SendAndWaitForResponse(byte[] data, int initialTimeout, int subsequentTimeout, string terminator);
    }
}

namespace LinkOS.Plugin
{
    public class ConnectionBuilder
    {
        static readonly Regex Mac = new Regex("^([0-9A-Fa-f]{2}[:-]){5}[0-9A-Fa-f]{2}$");

        public static ConnectionBuilder Current { get; } = new ConnectionBuilder();

        /// <summary>"BT:" + MAC or a bare MAC is Bluetooth; "TCP:" + host[:port] or host[:port] is TCP (port 9100 by default).</summary>
        public IConnection Build(string address)
        {
            address = (address ?? string.Empty).Trim();
            if (address.StartsWith("BT:", StringComparison.OrdinalIgnoreCase))
                return new BluetoothConnection(address.Substring(3));
            if (address.StartsWith("TCP:", StringComparison.OrdinalIgnoreCase))
                return new TcpConnection(address.Substring(4));
            if (Mac.IsMatch(address))
                return new BluetoothConnection(address);
            return new TcpConnection(address);
        }

        class BluetoothConnection : IConnection
        {
            readonly string address;
            DevicePrinter printer;

            public BluetoothConnection(string address)
            {
                this.address = address;
            }

            public bool IsConnected => printer != null;
            /// <summary>
            /// The value is stored but never read, unlike Link-OS, where it limits how long a read
            /// waits for data.
            /// </summary>
            public int MaxTimeoutForRead { get; set; }

            /// <summary>
            /// Open never throws here: if Bluetooth is off or no paired printer has this address,
            /// the connection simply stays closed, and the first Write then throws an IOException.
            /// In Link-OS, by contrast, Open itself throws a ConnectionException when it cannot
            /// connect.
            /// </summary>
            public void Open()
            {
                printer = DeviceSeam.BluetoothOn ? CrossBluetooth.FindPrinter(address) : null;
            }

            public void Close()
            {
                printer = null;
            }

            public void Write(byte[] data)
            {
                Connected().Receive(data);
            }

            /// <summary>
            /// The two timeouts and the terminator are ignored. The printer's reply comes back at
            /// once, or an empty array if it gives none, unlike Link-OS, which reads until the
            /// timeouts run out or the terminator arrives.
            /// </summary>
            public byte[] SendAndWaitForResponse(byte[] data, int initialTimeout, int subsequentTimeout, string terminator)
            {
                return Connected().Reply(data) ?? new byte[0];
            }

            DevicePrinter Connected() => printer ?? throw new IOException("The printer " + address + " is not connected.");
        }

        class TcpConnection : IConnection
        {
            readonly string host;
            readonly int port = 9100;
            TcpClient client;

            public TcpConnection(string address)
            {
                var colon = address.LastIndexOf(':');
                if (colon > 0 && int.TryParse(address.Substring(colon + 1), out var p))
                {
                    host = address.Substring(0, colon);
                    port = p;
                }
                else
                {
                    host = address;
                }
            }

            public bool IsConnected => client != null && client.Connected;
            public int MaxTimeoutForRead { get; set; }

            public void Open()
            {
                Close();
                var c = new TcpClient();
                try
                {
                    c.Connect(host, port);
                }
                catch
                {
                    c.Dispose();
                    throw;
                }
                client = c;
            }

            public void Close()
            {
                client?.Dispose();
                client = null;
            }

            public void Write(byte[] data)
            {
                Stream().Write(data, 0, data.Length);
            }

            public byte[] SendAndWaitForResponse(byte[] data, int initialTimeout, int subsequentTimeout, string terminator)
            {
                var stream = Stream();
                stream.Write(data, 0, data.Length);
                var reply = new List<byte>();
                var buffer = new byte[4096];
                stream.ReadTimeout = Math.Max(1, initialTimeout);
                try
                {
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < read; i++)
                            reply.Add(buffer[i]);
                        if (!string.IsNullOrEmpty(terminator) && DeviceSeam.Decode(reply.ToArray()).Contains(terminator))
                            break;
                        stream.ReadTimeout = Math.Max(1, subsequentTimeout);
                    }
                }
                catch (IOException)
                {
                    // The timeout ends the reply.
                }
                return reply.ToArray();
            }

            NetworkStream Stream() => client?.GetStream() ?? throw new IOException("The printer " + host + ":" + port + " is not connected.");
        }
    }
}
