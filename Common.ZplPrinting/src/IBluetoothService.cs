/*
 * Supplies a Bluetooth adapter; ZplPrint resolves the implementation through DependencyService.
 */
using Plugin.Bluetooth.Abstractions;

namespace Common.ZplPrinting
{
    public interface IBluetoothService
    {
        IBluetooth GetBluetooth();
    }
}
