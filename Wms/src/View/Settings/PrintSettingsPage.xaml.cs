/*
 * Lets the user switch between automatic and manual printer settings, pick a print type and enter
 * a printer address, and keeps a Bluetooth toolbar button in step with those choices. The
 * constructor fills the picker, restores the saved state, then attaches handlers that pass the
 * picker index and address to the view model before adding or removing the button. The handlers
 * add the button only when the manual switch is on, the stored print type is "BT" and an address
 * is present. Clicking it finds a device, caches it in _activeDevice and connects it if needed.
 */
using Acr.UserDialogs;
using Common.Core.Tools;
using Common.Core.ViewModel;
using Common.ZplPrinting.Helpers;
using Plugin.Bluetooth.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Wms.Resources;
using Wms.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Text = System.Text;

namespace Wms.View.Settings
{
	/// <summary>
	/// A non-generic subclass that closes BaseContentPage over SettingsViewModel, so the partial
	/// page below has a concrete base type.
	/// </summary>
	public class PrintSettingsPageXaml : BaseContentPage<SettingsViewModel>
	{}

	/// <summary>
	/// Страница для работы настройками печати этикетки
	/// </summary>
	public partial class PrintSettingsPage : PrintSettingsPageXaml
	{
		/// <summary>
		/// Активированное bluetooth устройство
		/// </summary>
		private IBluetoothDevice _activeDevice = Common.ZplPrinting.Helpers.Settings.ActiveBlueToothDevice;

		/// <summary>
		/// Инициализация страницы выбора настроек печати
		/// </summary>
		public PrintSettingsPage()
		{
			InitializeComponent();

			var isBluetoothType = Helpers.Settings.PrintType.CompareEx("BT");

			if (PrintTypeSwitch.On && isBluetoothType)
			{
				var blueToothButtonIsExist = ToolbarItems.Any(toolbarItem => toolbarItem.Name.CompareEx(WmsResources.Bluetooth));
				var hasPrintAddress = !string.IsNullOrWhiteSpace(Helpers.Settings.PrintAddress);
				if (!blueToothButtonIsExist && hasPrintAddress)
				{
					createBluetoothButton();
				}
			}

			// Must run before setupPrintTypeFields, because that method sets SelectedIndex from an
			// index into PrinterOptions, which needs the picker items to exist.
			loadPrinterOptions();

			var settingsPrintTypeSwitch = Helpers.Settings.CustomPrintType;
			PrintTypeSwitch.On = settingsPrintTypeSwitch;

			setupPrintTypeFields();

			// Attached only after setupPrintTypeFields, so its programmatic changes to
			// SelectedIndex and Text do not run these handlers.
			PrintTypePicker.SelectedIndexChanged += (sender, arguments) =>
			{
				var printAddress = PrintAddress.Text;
				ViewModel.SelectNewPrintType(PrintTypePicker.SelectedIndex, printAddress);
				setAddressPlaceHolder();

				if (PrintTypeSwitch.On && Helpers.Settings.PrintType.CompareEx("BT"))
				{
					var blueToothButtonIsExist = ToolbarItems.Any(toolbarItem => toolbarItem.Name.CompareEx(WmsResources.Bluetooth));
					var printAddressIsNotNull = !string.IsNullOrWhiteSpace(Helpers.Settings.PrintAddress);
					if (!blueToothButtonIsExist && printAddressIsNotNull)
					{
						createBluetoothButton();
						return;
					}
				}

				deleteBluetoothButton();
			};

			PrintAddress.TextChanged += (sender, args) =>
			{
				var printAddress = PrintAddress.Text;
				ViewModel.SelectNewPrintType(PrintTypePicker.SelectedIndex, printAddress);

				var blueToothButtonIsExist = ToolbarItems.Any(toolbarItem => toolbarItem.Name.CompareEx(WmsResources.Bluetooth));
				if (!blueToothButtonIsExist && PrintTypeSwitch.On && Helpers.Settings.PrintType.CompareEx("BT") && !string.IsNullOrWhiteSpace(PrintAddress.Text))
				{
					createBluetoothButton();
					return;
				}

				// A non-empty address that fails the test above leaves the toolbar as it is; only
				// an empty address removes the button.
				if (string.IsNullOrWhiteSpace(PrintAddress.Text))
				{
					deleteBluetoothButton();
				}
			};
		}

		/// <summary>
		/// Настриваем поля окна печати
		/// </summary>
		private void setupPrintTypeFields()
		{
			if (Helpers.Settings.CustomPrintType)
			{
				var currentPrintType = Helpers.Settings.PrintType;
				// Throws if the stored print type is not a key of the dictionary; an option
				// missing from PrinterOptions gives index -1, leaving the picker unselected.
				var printType = ViewModel.PrintTypesDictionary[currentPrintType];
				PrintTypePicker.SelectedIndex = ViewModel.PrinterOptions.IndexOf(printType);
				PrintAddress.Text = Common.ZplPrinting.Helpers.Settings.PrintAddress;
			}

			var onPrintType = PrintTypeSwitch.On;
			// Persists the switch state; turning it off also clears the stored printing address
			// below.
			Helpers.Settings.CustomPrintType = onPrintType;
			PrintTypeSwitch.Text = PrintTypeSwitch.On ? WmsResources.PreferencesSetManually : WmsResources.SetPreferencesManually;
			PrintAddress.IsEnabled = PrintTypePicker.IsEnabled = onPrintType;
			if (!onPrintType)
			{
				Common.ZplPrinting.Helpers.Settings.PrintAddress = string.Empty;
			}
		}

		/// <summary>
		/// Подгружаем типы печати
		/// </summary>
		private void loadPrinterOptions()
		{
			ViewModel.LoadPrinterOptions();
			foreach (var option in ViewModel.PrinterOptions)
			{
				PrintTypePicker.Items.Add(option);
			}
		}

		private void onChangedSwitchCell(object sender, ToggledEventArgs e)
		{
			// Switch and field text change size when toggled, so the layout is measured again.
			InvalidateMeasure();
			setupPrintTypeFields();
			setAddressPlaceHolder();

			var isBluetoothType = Helpers.Settings.PrintType.CompareEx("BT");

			if (e.Value)
			{
				
				
				var blueToothButtonIsExist = ToolbarItems.Any(toolbarItem => toolbarItem.Name.CompareEx(WmsResources.Bluetooth)); ;
				var hasPrintAddress = !string.IsNullOrWhiteSpace(PrintAddress.Text);
				if (!blueToothButtonIsExist && isBluetoothType && hasPrintAddress)
				{
					createBluetoothButton();
					return;
				}
			}
			deleteBluetoothButton();
		}

		private void createBluetoothButton()
		{
			var item = new ToolbarItem
			{
				Text = WmsResources.Bluetooth,
				Icon = "bluetooth.png"
			};

			item.Clicked += async (sender, args) =>
			{
				Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.Toast(WmsResources.FindBluetoothDevice));
				// Waits 200 ms after queuing the toast before the device lookup starts.
				await Task.Delay(200);
				await getBluetoothDevice();
				// _activeDevice is still null here when the lookup found no device, so nothing is
				// connected.
				if (_activeDevice != null && !_activeDevice.IsConnected)
				{
					await _activeDevice.Connect();
				}
			};
			
			ToolbarItems.Add(item);
		}

		private void deleteBluetoothButton()
		{
			// Matches toolbar items by Name, the same test used everywhere else before adding a
			// button.
			var blueToothButtonIsExist = ToolbarItems.Any(a => a.Name.CompareEx(WmsResources.Bluetooth));
			if (blueToothButtonIsExist)
			{
				var item = ToolbarItems.Where(a => a.Name.CompareEx(WmsResources.Bluetooth));
				ToolbarItems.Remove(item.FirstOrDefault());
			}
		}

		private void setAddressPlaceHolder()
		{
			var settingPrintType = Wms.Helpers.Settings.PrintType;
			// Print types other than these four leave the placeholder and the toolbar unchanged.
			switch (settingPrintType)
			{
				case ("BT"):
					PrintAddress.Placeholder = "BT:01:23:45:67:89";
					deleteBluetoothButton();
					break;
				case ("SR"):
					PrintAddress.Placeholder = "192.168.0.1:0123";
					// Only the "SR" type copies the typed address into the settings and keeps any
					// Bluetooth button; the other three remove it.
					Wms.Helpers.Settings.PrintAddress = PrintAddress.Text;
					break;
				case ("WF"):
					PrintAddress.Placeholder = "192.168.0.1";
					deleteBluetoothButton();
					break;
				case ("LP"):
					PrintAddress.Placeholder = WmsResources.LocalPrinter;
					deleteBluetoothButton();
					break;
			}
		}

		private async Task getBluetoothDevice()
		{
			var print = new Common.ZplPrinting.ZplPrint();
			// Reuses the cached device and asks ZplPrint only when nothing is cached yet.
			var sourceDev = _activeDevice ?? await print.GetActiveBlueToothDevice(true);
			if (sourceDev == null)
			{
				// On failure the toast is queued on the main thread and _activeDevice stays null.
				Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.Toast(WmsResources.CheckBluetooth));
				return;
			}
			_activeDevice = sourceDev;
		}
	}
}
