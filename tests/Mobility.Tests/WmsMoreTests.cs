/*
 * Covers Wms settings, the list filter, multi-select methods and the new-data push in Mobility,
 * each test starting from a signed-in main page on its own server and phone. Steps go through
 * screen lines found with Line, and results are checked in the server store, the app's static
 * settings, the phone's notices and log, and the screen text. menu and waitFor add the pauses the
 * app needs: the half-second window in which taps are ignored, and the moment a pushed message
 * takes to arrive.
 */
namespace Mobility.Tests
{
    using System.Linq;
    using Wms.Resources;
    using Xunit;

    /// <summary>Wms in Mobility: settings, the filter, multi-select and the new-data push.</summary>
    [Collection("phone")]
    public class WmsMoreTests : PhoneTest
    {
        /// <summary>Taps a side-menu item, half a second after opening the menu.</summary>
        string menu(string item)
        {
            // Opens the side menu, then waits 600 ms so the item tap does not fall within the
            // half-second window in which taps are ignored.
            Phone.Menu();
            System.Threading.Thread.Sleep(600);
            return Phone.Tap(Line(item));
        }

        [Fact]
        public void W22_Settings_MainPrintAndScanTabs()
        {
            SignInToMobility();
            var screen = menu(WmsResources.Settings);
            Assert.Contains(WmsResources.MainSettings, screen);
            // The picker's current choice is shown after "= ", here Russian.
            Assert.Contains("= " + WmsResources.Russian, screen);
            // Picking English changes the culture setting at once and shows a notice asking for a
            // reload.
            Phone.Pick(Line("picker: " + WmsResources.ChooseLanguage), WmsResources.English);
            Assert.Equal("en-US", Common.Core.Helpers.Settings.Culture);
            Assert.Contains(Phone.Notices, n => n.Contains(WmsResources.NeedReloadApp));

            screen = Phone.Tab(WmsResources.PrintSettings);
            Assert.Contains(WmsResources.ChoosePrintType, screen);
            screen = Phone.Tab(WmsResources.ScanSettings);
            Assert.Contains(WmsResources.SoundOnScan, screen);
        }

        [Fact]
        public void W22_C15_ScanSettings_TheScannerReadsTheAllowedFormatsAndBeepsWithSound()
        {
            SignInToMobility();
            // With default settings a scan beeps.
            Phone.Tap("(barcode.png)");
            Phone.Scan("R-0001");
            Assert.Contains("beep", Phone.Notices);
            // Goes back from the opened document to the list.
            Phone.Up();

            menu(WmsResources.Settings);
            Phone.Tab(WmsResources.ScanSettings);
            // Each Line call finds the first switch that is on after the given label and turns it
            // off: sound, all formats, then QR codes.
            Phone.Tap(Line("switch: on", WmsResources.SoundOnScan));
            Phone.Tap(Line("switch: on", WmsResources.AvailableAllBarcodeFormats));
            Phone.Tap(Line("switch: on", WmsResources.QrCodeAvailable));
            Phone.Up();
            Phone.Tap("(barcode.png)");
            // With only the narrowed formats allowed, the code in the scan's default format is no
            // longer read, while the same code as CODE_128 opens R-0002's Lines.
            Assert.Contains("scan: no open scanner reads it", Phone.Scan("R-0002"));
            Assert.Contains("tabs: [Lines]", Phone.Scan("R-0002", ZXing.BarcodeFormat.CODE_128));
            // Exactly one beep in the whole log, the first scan's, so the later scans made no
            // sound.
            Assert.Single(Phone.Log, l => l == "beep");
        }

        [Fact]
        public void W22_PrintSettings_BluetoothWithNoDeviceSaysCheckBluetooth()
        {
            SignInToMobility();
            menu(WmsResources.Settings);
            Phone.Tab(WmsResources.PrintSettings);
            Phone.Tap(Line("switch: "));
            Phone.Pick(Line("picker: " + WmsResources.ChoosePrintType), WmsResources.Bluetooth);
            Phone.Type(Line("entry:"), "AA:BB:CC:DD:EE:FF");
            // Start empties the phone's printers, so no paired device matches the typed address
            // and the app asks to check Bluetooth, while PrintType is still saved as BT.
            Phone.Tap(WmsResources.Bluetooth);
            Phone.WaitIdle();
            Assert.Equal("BT", Common.ZplPrinting.Helpers.Settings.PrintType);
            Assert.Contains(Phone.Notices, n => n.Contains(WmsResources.CheckBluetooth));
        }

        [Fact]
        public void W10_Filter_NarrowsTheList()
        {
            SignInToMobility();
            Phone.Tap(WmsResources.Filter);
            // The date-only Date field's comparison shows its own bound, not the next field's controls.
            var screen = Phone.Pick(Line("picker:", "Date"), WmsResources.More);
            Assert.Single(screen.Split('\n'), l => l.Contains("date:"));
            Assert.Contains("label: Total", screen);
            // Date goes back to no comparison, so only "Total more than 350" filters.
            Phone.Pick(Line("picker:", "Date"), WmsResources.NoComparison);
            Phone.Pick(Line("picker:", "Total"), WmsResources.More);
            Phone.Type(Line("entry", "Total"), "350");
            Phone.Tap(WmsResources.Apply);
            Phone.WaitIdle();
            // R-0004 and R-0007 pass and R-0003 does not; the footer sums the shown rows to
            // 2202.0.
            screen = Phone.Screen();
            Assert.Contains("R-0004", screen);
            Assert.Contains("R-0007", screen);
            Assert.DoesNotContain("R-0003", screen);
            Assert.Contains("2202.0", screen);
        }

        [Fact]
        public void W10_Filter_BetweenDatesWithTimeKeepsEachBoundsTime()
        {
            // DATETIMEFORMAT 1 gives the filter's Date field a time as well as a date.
            Store.DocProps("RECEIPT")["FilterFields"][1]["DATETIMEFORMAT"] = 1;
            SignInToMobility();
            Phone.Tap(WmsResources.Filter);
            Phone.Pick(Line("picker:", "Date"), WmsResources.Between);
            Phone.Pick(Line("date:", "Date"), "2025-03-01");
            Phone.Pick(Line("time:", "Date"), "08:00");
            // The upper bound's pickers are found as the first date and time lines after the line
            // holding the lower time, 08:00. The range is therefore 2025-03-01 08:00 to 2025-03-31
            // 18:00, which holds R-0002, dated 2025-03-12.
            Phone.Pick(Line("date:", "08:00"), "2025-03-31");
            Phone.Pick(Line("time:", "08:00"), "18:00");
            Phone.Tap(WmsResources.Apply);
            Phone.WaitIdle();
            Assert.Contains("R-0002", Phone.Screen());
            Assert.DoesNotContain("R-0003", Phone.Screen());

            // Reopening the filter shows the upper time kept as picked.
            var screen = Phone.Tap(WmsResources.Filter);
            Assert.Contains("time: 18:00", screen);
        }

        [Fact]
        public void W9_MultiSelect_RunsAMethodOnTheCheckedDocuments()
        {
            SignInToMobility();
            Phone.Tap(WmsResources.MultiChoice);
            // In multi-choice mode each row has an empty circle; the first one after a row's text
            // checks that row.
            Phone.Tap(Line("(empty_circle.png)", "R-0001"));
            Phone.Tap(Line("(empty_circle.png)", "R-0002"));
            Phone.Tap(WmsResources.SelectionMenu);
            // Confirm runs on the checked documents only: d1 and d2 become Confirmed, d3 stays
            // New, and the row is shown anew.
            Phone.Answer("Confirm");
            Phone.WaitIdle();
            Assert.Equal("Confirmed", Store.DocById("d1")["CONTENT"]["STATUS"].ToString());
            Assert.Equal("Confirmed", Store.DocById("d2")["CONTENT"]["STATUS"].ToString());
            Assert.Equal("New", Store.DocById("d3")["CONTENT"]["STATUS"].ToString());
            Assert.Contains("R-0002 / Date: 2025-03-12 / Supplier: Globex / Total: 200.5 / Status: Confirmed", Phone.Screen());
        }

        [Fact]
        public void W9_MultiSelect_NoneCheckedAsksToRunForAllDocuments()
        {
            SignInToMobility();
            Phone.Tap(WmsResources.MultiChoice);
            Phone.Tap(WmsResources.SelectionMenu);
            // With nothing checked, the method first asks whether to run for every document.
            var screen = Phone.Answer("Confirm");
            Assert.Contains(WmsResources.RunMethodForAllDocuments, screen);
            // No runs nothing, so d1 stays New.
            Phone.Answer(WmsResources.No);
            Phone.WaitIdle();
            Assert.Equal("New", Store.DocById("d1")["CONTENT"]["STATUS"].ToString());
        }

        /// <summary>The server pushes NewProcessAdded{type} for a document of the type, stamped at the time.</summary>
        void pushNewDocument(System.DateTime stamp) =>
            Store.Push(new[] { "1" }, "NewProcessAddedRECEIPT", "New document", new System.Collections.Generic.Dictionary<string, object>
            {
                ["TIMESTAMP"] = stamp, ["ID"] = "d1", ["TYPE"] = "RECEIPT"
            });

        /// <summary>
        /// The literal text of the view-new button, matched exactly as the screen shows it.
        /// </summary>
        const string viewNew = "Посмотреть новые процессы";

        /// <summary>Waits up to five seconds for the screen to hold the text.</summary>
        string waitFor(string text)
        {
            // Polls up to 50 times, 100 ms apart plus an idle wait each time, and returns the
            // screen whether or not the text came.
            for (var i = 0; i < 50 && !Phone.Screen().Contains(text); i++)
            {
                System.Threading.Thread.Sleep(100);
                Phone.WaitIdle();
            }
            return Phone.Screen();
        }

        [Fact]
        public void W23_NewDataPush_ShowsViewNewThatReloadsTheList()
        {
            SignInToMobility();
            // A copy of d1 with number R-0100 and id d100 is put straight into the store, so only
            // the push tells the app about it. The quotes in "\"d1\"" limit the replace to a value
            // that is exactly d1, leaving for example "d10" alone.
            var saved = Store.DocById("d1").ToJsonString().Replace("R-0001", "R-0100").Replace("\"d1\"", "\"d100\"");
            Store.Documents.Add(System.Text.Json.Nodes.JsonNode.Parse(saved).AsObject());
            // The push shows the button but does not reload: R-0100 stays off the screen until the
            // button is tapped.
            pushNewDocument(System.DateTime.Now);
            var screen = waitFor(viewNew);
            Assert.Contains(viewNew, screen);
            Assert.DoesNotContain("R-0100", screen);

            // Tapping the button reloads the list and hides the button.
            Phone.Tap(viewNew);
            Phone.WaitIdle();
            screen = Phone.Screen();
            Assert.Contains("R-0100", screen);
            Assert.DoesNotContain(viewNew, screen);
        }

        [Fact]
        public void W23_NewDataPush_AnOlderStampIsIgnored()
        {
            SignInToMobility();
            var now = System.DateTime.Now;
            pushNewDocument(now);
            waitFor(viewNew);
            Phone.Tap(viewNew);
            Phone.WaitIdle();

            // A stamp a minute before the one already seen is ignored. The button's absence cannot
            // be polled for, so the push is given a second to arrive.
            pushNewDocument(now.AddMinutes(-1));
            System.Threading.Thread.Sleep(1000);
            Phone.WaitIdle();
            Assert.DoesNotContain(viewNew, Phone.Screen());
        }

        /// <summary>Wms.View.MainPage, which nothing in the first commit opens, pushed over the main page.</summary>
        [Fact]
        public void W24_EmptyMainPage_ShowsItsTitleAndNoTabs()
        {
            SignInToMobility();
            // The cast throws unless the app's root is a MasterDetailPage.
            var detail = ((Xamarin.Forms.MasterDetailPage)Xamarin.Forms.Application.Current.MainPage).Detail;
            // The push must run on the main thread; OnMain does not await it but waits for the app
            // to go idle.
            OnMain(() => detail.Navigation.PushAsync(new Wms.View.MainPage()));
            var screen = Phone.Screen();
            // The pushed page shows its title with a back arrow and an empty tab line.
            Assert.Contains("== < WMS ==", screen);
            Assert.Contains("tabs: \n", screen);
        }
    }
}
