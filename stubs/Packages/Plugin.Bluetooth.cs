// Stand-in: Plugin.Bluetooth (the device's Bluetooth adapter; paired devices are DeviceSeam.Printers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Bluetooth.Abstractions;
using Stubs;

namespace Plugin.Bluetooth.Abstractions
{
    public interface IBluetooth : IDisposable
    {
        bool IsAvailable { get; }
        bool IsTurnedOn { get; }
        Task<IEnumerable<IBluetoothDevice>> GetPairedDevices();
    }

    public interface IBluetoothDevice
    {
        string Address { get; }
        bool IsConnected { get; }
        Task Connect();
    }
}

namespace Plugin.Bluetooth
{
    /// <summary>The adapter that the platform's IBluetoothService hands out.</summary>
    public static class CrossBluetooth
    {
        public static IBluetooth Current => new DeviceBluetooth();

        class DeviceBluetooth : IBluetooth
        {
            /// <summary>
            /// This is always true here, unlike the real plugin, which reports false on a device
            /// without a Bluetooth adapter.
            /// </summary>
            public bool IsAvailable => true;
            public bool IsTurnedOn => DeviceSeam.BluetoothOn;

            public Task<IEnumerable<IBluetoothDevice>> GetPairedDevices()
            {
                lock (DeviceSeam.Printers)
                {
                    return Task.FromResult<IEnumerable<IBluetoothDevice>>(DeviceSeam.Printers.Select(p => new PairedDevice(p.Address)).ToList());
                }
            }

            public void Dispose()
            {
            }
        }

        class PairedDevice : IBluetoothDevice
        {
            public PairedDevice(string address)
            {
                Address = address;
            }

            public string Address { get; }
            public bool IsConnected { get; private set; }

            /// <summary>Connects while Bluetooth is on and the printer is still paired.</summary>
            public Task Connect()
            {
                IsConnected = DeviceSeam.BluetoothOn && FindPrinter(Address) != null;
                return Task.CompletedTask;
            }
        }

        internal static DevicePrinter FindPrinter(string address)
        {
            lock (DeviceSeam.Printers)
            {
                return DeviceSeam.Printers.FirstOrDefault(p => string.Equals(Normalize(p.Address), Normalize(address), StringComparison.OrdinalIgnoreCase));
            }
        }

        static string Normalize(string address) => (address ?? string.Empty).Replace("-", ":").Trim();
    }
}
