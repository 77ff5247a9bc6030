/*
 * Works on the positions of receipt d1 (R-0001): tabs of line types, child boxes, scanning, the
 * position form, multi-edit, delete, methods, label printing, attachments and offline drafts with
 * their sync. Rows are found by their tappable "] tap: " lines, with the more button on the line
 * after and the check on the line before. Offline tests write to the app's local store, which
 * lasts for the whole run, so this class implements IDisposable again to delete those drafts and
 * restore the network before the base Dispose stops the server. Print tests change static printer
 * settings and put back what Start does not reset.
 */
namespace Mobility.Tests
{
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.Json.Nodes;
    using Wms.Resources;
    using Xunit;
    using PrintSettings = Common.ZplPrinting.Helpers.Settings;

    /// <summary>
    /// Wms positions of a document, offline mode, sync and label printing, against the stand-in server.
    /// </summary>
    [Collection("phone")]
    public class WmsPositionTests : PhoneTest, System.IDisposable
    {
        /// <summary>
        /// The next test's phone starts with its network on and without this test's offline drafts and cached documents
        /// (the app's local store is one file for the whole test run).
        /// </summary>
        void System.IDisposable.Dispose()
        {
            // Phone is null when the test never started the app. The network is turned back on
            // through the phone, so the running app hears of it, and only when a test turned it
            // off.
            if (Phone != null && !Stubs.DeviceSeam.NetworkOn)
                Phone.Network(true);
            // The repositories are shared instances; the offline tests' box drafts of d1 all have
            // codes starting BOX-, and every locally kept RECEIPT document is deleted as well.
            var store = Wms.Repository.ItemLocalDatabaseRepository.Instance;
            foreach (var draft in store.RetrieveItems("d1", "BOX").Where(i => i.QrCode.StartsWith("BOX-")))
                store.DeleteItem(draft);
            foreach (var draft in Wms.Repository.DocumentLocalDatabaseRepository.Instance.RetrieveDocuments("RECEIPT"))
                Wms.Repository.DocumentLocalDatabaseRepository.Instance.DeleteDocument(draft);
            // PhoneTest's public Dispose, which stops this test's server; xUnit calls the
            // interface method above because the class lists IDisposable again.
            Dispose();
        }

        /// <summary>
        /// Null once the item is deleted, which W16 checks.
        /// </summary>
        JsonObject item(string id) => Store.ItemById(id);

        /// <summary>
        /// CONTENT is read without a null check, so a deleted item throws here; only a missing key
        /// gives null.
        /// </summary>
        string content(string id, string key) => item(id)["CONTENT"][key]?.ToString();

        /// <summary>Signs in as ivan and opens the positions of the receipt R-0001.</summary>
        string openReceipt()
        {
            // Waits for the document row, opens it, then waits for its first line; the screen
            // returned shows the Lines tab.
            SignInToMobility();
            waitFor("Number: R-0001");
            open("Number: R-0001");
            return waitFor("Article: A100");
        }

        /// <summary>Taps a row's text the way a finger opens it (the tappable description inside the row).</summary>
        string open(string text) => Phone.Tap(tapLine(text, 0));

        /// <summary>Taps the row's "more" button.</summary>
        string more(string text) => Phone.Tap(tapLine(text, 1));

        /// <summary>The screen once it shows the text (pages load their rows a moment after they appear).</summary>
        string waitFor(string text)
        {
            // Polls up to 100 times, 100 ms apart (about ten seconds), and returns the last screen
            // either way, so callers assert on it.
            var screen = Phone.Screen();
            for (var i = 0; i < 100 && !screen.Contains(text); i++)
            {
                System.Threading.Thread.Sleep(100);
                screen = Phone.Screen();
            }
            return screen;
        }

        /// <summary>Taps the row's check (shown in multi-choice mode).</summary>
        string check(string text) => Phone.Tap(tapLine(text, -1));

        /// <summary>
        /// after is an offset from the row's tap line: 0 taps the row's text, 1 the line after it
        /// (the more button), -1 the line before it (the check).
        /// </summary>
        string tapLine(string text, int after)
        {
            var lines = Phone.Screen().Split('\n').Select(l => l.Trim()).ToList();
            // Lines are trimmed first, so "[n] tap: ..." starts the line at any nesting depth.
            var at = lines.FindIndex(l => l.StartsWith("[") && l.Contains("] tap: ") && l.Contains(text));
            if (at < 0)
                throw new System.InvalidOperationException("No tappable line holds " + text);
            // An offset past either end throws ArgumentOutOfRangeException, for example -1 when
            // the tap line is the first line.
            var line = lines[at + after];
            // Takes the number between the brackets: "[12] tap: Article: A100" gives "12".
            return line.Substring(1, line.IndexOf(']') - 1);
        }

        [Fact]
        public void W11_Positions_TabsPerTopLevelTypeWithTheirRows()
        {
            var screen = openReceipt();

            // The selected tab is bracketed; boxes such as BX-0001 are children of a line and stay
            // off the top level.
            Assert.Contains("tabs: [Lines] | Services", screen);
            Assert.Contains("Article: A100", screen);
            Assert.Contains("Article: A200", screen);
            Assert.DoesNotContain("BX-0001", screen);

            Phone.Tab("Services");
            // The Services rows load after the tab switch, hence the wait.
            Assert.Contains("Service: SV1", waitFor("Service: SV1"));
        }

        [Fact]
        public void W12_ChildPositions_TapOnALineWithBoxesOpensThem()
        {
            openReceipt();
            // A100's line holds boxes, so its tap opens them instead of its form.
            open("Article: A100");
            var screen = waitFor("Box: BX-0001");

            Assert.Contains("Box: BX-0001", screen);
            Assert.Contains("Box: BX-0002", screen);
            Assert.DoesNotContain("Article: A200", screen);

            // Android's back key is Wms's own; the arrow in the title bar goes up a level.
            Assert.Contains("Article: A200", Phone.Up());
            // The second Up leaves the document for the list, where R-0002 shows.
            Assert.Contains("Number: R-0002", Phone.Up());
        }
    

        [Fact]
        public void W12_OpenChildrenFromTheMenu_ForALineWhoseTapOpensItsForm()
        {
            // An empty ChildOpeningType makes a tap open the line's form, so the children are
            // reached from the action menu instead.
            item("i1")["ChildOpeningType"] = "";
            openReceipt();
            more("Article: A100");
            Phone.Answer(WmsResources.OpenChildren);

            Assert.Contains("Box: BX-0001", waitFor("Box: BX-0001"));
        }

        [Fact]
        public void W12_ChildPositions_AChildOfATabOfTwoChildTypesOpensItsOwnChildren()
        {
            // Lines hold boxes and pallets; box BX-0001 holds BX-0002 as a unit.
            var types = (JsonObject)Store.TypeOf("RECEIPT")["PROCESSITEMPROPERTIES"];
            // Serialising and parsing gives an independent copy; a JsonNode already held under BOX
            // cannot be placed under PALLET too.
            types["PALLET"] = JsonNode.Parse(types["BOX"].ToJsonString());
            types["PALLET"]["Name"] = "Pallets";
            types["UNIT"] = JsonNode.Parse(types["BOX"].ToJsonString());
            // UNIT's parent type is BOX, so units sit below boxes.
            types["UNIT"]["ParentItemType"] = "BOX";
            // BX-0001 (i3) opens its children on tap, and BX-0002 (i4) becomes a unit inside it.
            item("i3")["ChildOpeningType"] = "C";
            item("i4")["TYPE"] = "UNIT";
            item("i4")["ParentItemId"] = "i3";
            openReceipt();
            open("Article: A100");
            // Lines now have two child types, so their children open as a tab set: Boxes and
            // Pallets.
            Assert.Contains("tabs: [Boxes] | Pallets", waitFor("Box: BX-0001"));

            open("Box: BX-0001");
            var screen = waitFor("Box: BX-0002");
            // The box's own page is titled with its code and lists its unit.
            Assert.Contains("== < BX-0001 ==", screen);
            Assert.Contains("Box: BX-0002", screen);
        }

        [Fact]
        public void W13_ScanPosition_KnownCodeCountsUp_NewCodeOpensItsForm()
        {
            // A footer rule's field as typed in lower case with spaces: the sum still reads every row's quantity.
            Store.ItemProps("RECEIPT", "LINE")["CELLARRULELIST"][0]["FIELD"] = " qty ";
            openReceipt();
            Phone.Tap("(barcode.png)");
            // The scan finds line i1 and raises its quantity to 11 on the server and the screen;
            // despite the " qty " rule field, the footer sums 11 + 20 = 31.
            Phone.Scan("4601234567890");
            Assert.Contains("Quantity: 11", waitFor("Quantity: 11"));
            Assert.Contains("label: 31", Phone.Screen());
            Assert.Equal("11", content("i1", "QTY"));

            // An unknown code, typed and entered, creates a position for it on d1 and opens that
            // position's form, titled with the code.
            Phone.Type(WmsResources.EnterBarcode, "4601234567999");
            var screen = Phone.Enter(WmsResources.EnterBarcode);

            Assert.Contains("== < 4601234567999 ==", screen);
            Assert.Contains(Store.Items, i => i["QRCODE"]?.ToString() == "4601234567999" && i["DOCUMENTID"]?.ToString() == "d1");
        }

        [Fact]
        public void W14_PositionForm_EditsAndSaves_LookupMustBePickedFromTheList()
        {
            // Single throws unless exactly one field has the code QTY.
            var quantity = ((JsonArray)Store.ItemProps("RECEIPT", "LINE")["Fields"]).Single(f => f["CODE"].ToString() == "QTY");
            // REMEMBER with no default value makes a new position's quantity start from the last
            // one saved.
            quantity["REMEMBER"] = true;
            quantity["DEFAULTVALUE"] = null;
            openReceipt();
            // A line's stored article counts as picked: its form saves again.
            open("Article: A200");
            // A200 holds 20; saving 25 makes the footer 10 + 25 = 35.
            Phone.Type(Line("entry: Quantity"), "25");
            Phone.Tap(Line("tool: "));
            Assert.Equal("25", content("i2", "QTY"));
            Assert.Contains("label: 35", waitFor("label: 35"));

            Phone.Tap(WmsResources.AddPosition);
            // The first entry on the new form is the article lookup; typed text alone is not a
            // pick, so this save is refused.
            Phone.Type(Line("entry: "), "Wash");
            Phone.Type(Line("entry: Quantity"), "3");
            Phone.Tap(Line("tool: "));
            Assert.Contains(Phone.Notices, n => n.Contains(WmsResources.YouMustSelectValueFromList));

            Phone.Type(Line("entry: "), "Wash");
            // Picking from the suggestions stores the article's code, A300, and shows its name.
            Phone.Tap("Washer 8 mm");
            Phone.Tap(Line("tool: "));

            Assert.Contains("Article: Washer 8 mm / Quantity: 3", waitFor("Article: Washer 8 mm"));
            var saved = Store.Items.Single(i => i["CONTENT"]["ARTICLE"]?.ToString() == "A300" && i["DOCUMENTID"]?.ToString() == "d1");
            Assert.Equal("3", saved["CONTENT"]["QTY"].ToString());

            // The next new position starts from the remembered quantity.
            var form = Phone.Tap(WmsResources.AddPosition);
            // The remembered 3 fills the new form's quantity.
            Assert.Contains(form.Split('\n'), l => l.TrimEnd().EndsWith("entry: Quantity = 3"));
        }

        [Fact]
        public void W14_PositionForm_DateFields_AScanAfterADisabledOneFillsItsField_EachKeepsItsOwnTime()
        {
            var fields = (JsonArray)Store.ItemProps("RECEIPT", "LINE")["Fields"];
            // Each copy of fields[1] is inserted at index 1, PACKED first and then PACKEDAT before
            // it, so the form reads PACKEDAT, PACKED, then the former fields[1]. Both become date
            // fields with a time, and PACKEDAT is disabled.
            foreach (var (code, name, enabled) in new[] { ("PACKED", "Packed on", true), ("PACKEDAT", "Packing began", false) })
            {
                var date = JsonNode.Parse(fields[1].ToJsonString());
                date["CODE"] = code;
                date["DISPLAYNAME"] = name;
                date["TYPE"] = "D";
                date["ENABLED"] = enabled;
                date["DATETIMEFORMAT"] = 1;
                fields.Insert(1, date);
            }
            openReceipt();
            open("Article: A200");

            // The barcode button found after the Cell label fills Cell with the scanned code.
            Phone.Tap(Line("(barcode.png)", "Cell"));
            Assert.Contains("Cell = B-07-03", Phone.Scan("B-07-03"));

            // PACKEDAT's time picker comes first and its name holds PACKED.
            Phone.Pick(Line("date:", "Packed on"), "2025-03-02");
            // The pickers after "Packed on" belong to PACKED, which is stored with its own date
            // and time, 2025-03-02T17:30:00.
            Phone.Pick(Line("time:", "Packed on"), "17:30");
            Phone.Tap(Line("tool: "));
            Assert.Equal("2025-03-02T17:30:00", content("i2", "PACKED"));
        }

        [Fact]
        public void W15_MultiEdit_SetsTheQuantityOfTheCheckedLines()
        {
            openReceipt();
            Phone.Tap(WmsResources.MultiChoice);
            // check taps the line before each row's tap line, its check circle.
            check("Article: A100");
            check("Article: A200");
            Phone.Tap(WmsResources.SelectionMenu);
            Phone.Answer("Set quantity");
            Phone.Type(Line("entry: Quantity"), "7");
            // Saving the multi-edit form sets both checked lines to 7, so the footer becomes 7 + 7
            // = 14.
            Phone.Tap(Line("tool: "));

            Assert.Equal("7", content("i1", "QTY"));
            Assert.Equal("7", content("i2", "QTY"));
            Assert.Contains("Quantity: 7", waitFor("Quantity: 7"));
            Assert.Contains("label: 14", waitFor("label: 14"));
        }

        [Fact]
        public void W15_W17_SelectionMenu_WithNothingCheckedAsksToRunForAllRows()
        {
            openReceipt();
            Phone.Tap(WmsResources.MultiChoice);
            Phone.Tap(WmsResources.SelectionMenu);
            Phone.Answer("Check");
            // With nothing checked, the method first asks whether to run on every row.
            Assert.Contains(WmsResources.RunMethodForAllRows, Phone.Dialog);
            Phone.Answer(WmsResources.No);
            // No leaves the rows unchecked.
            Assert.Equal("false", content("i1", "CHECKED"));

            Phone.Tap(WmsResources.SelectionMenu);
            Phone.Answer("Check");
            Phone.Answer(WmsResources.Yes);
            Assert.Equal("true", content("i1", "CHECKED"));
            Assert.Equal("true", content("i2", "CHECKED"));
            // Yes runs it on both lines, and the notice counts them.
            Assert.Contains(Phone.Notices, n => n.Contains("Position checked (2)"));
        }

        [Fact]
        public void W16_DeletePosition_AfterConfirmTheRowIsGone()
        {
            openReceipt();
            more("Article: A200");
            Phone.Answer(WmsResources.Delete);
            var screen = Phone.Answer(WmsResources.Yes);

            // i2 is gone from the server and its row from the screen.
            Assert.Null(item("i2"));
            Assert.DoesNotContain("Article: A200", screen);
        }

        [Fact]
        public void W16_DeletePosition_ServerErrorKeepsTheRowAndSaysSo()
        {
            openReceipt();
            more("Article: A200");
            Phone.Answer(WmsResources.Delete);
            // Removing i2 from the server after the menu has opened makes the confirmed delete
            // fail.
            Store.Items.Remove(item("i2"));
            Phone.Answer(WmsResources.Yes);
            // The failure may leave a dialog open; it is answered with OK or Yes, whichever it
            // offers.
            if (Phone.Dialog != null)
                Phone.Answer(Phone.Dialog.Contains("[OK]") ? "OK" : WmsResources.Yes);

            Assert.Contains(Phone.Notices, n => n.Contains(WmsResources.FailedDeleteDocument));
            // The notice reports the failure and the row stays.
            Assert.Contains("Article: A200", Phone.Screen());
        }

        [Fact]
        public void W17_C19_PositionMethod_PrintsItsLabelOnThePairedBluetoothPrinter()
        {
            // With no stored device or connection, the print uses the printer paired below.
            PrintSettings.ActiveBlueToothDevice = null;
            PrintSettings.BtConnection = null;
            openReceipt();
            // Pairs a printer on the phone whose received data the test reads.
            var printer = Phone.Printer("Printer", "00:11:22:33:44:55");

            more("Article: A200");
            Phone.Answer("Print label");
            Assert.Contains(Phone.Log, n => n.Contains("Label sent to the printer"));
            // The label data holds the field with A200 and its quantity, 20.
            Assert.Contains(printer.Received, data => Encoding.UTF8.GetString(data).Contains("^FDA200 x 20^FS"));
        }

        [Fact]
        public void C20_ZplOverTcp_PrintTypeWFSendsTheLabelToTheNetworkPrinter()
        {
            // A loopback listener on a free port acts as the network printer.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                PrintSettings.ActiveBlueToothDevice = null;
                PrintSettings.BtConnection = null;
                openReceipt();
                // A label printed over Bluetooth first leaves that printer's connection stored.
                var printer = Phone.Printer("Printer", "00:11:22:33:44:55");
                more("Article: A200");
                Phone.Answer("Print label");
                // The number of Bluetooth sends so far, to show that the network print adds none.
                var bluetoothLabels = printer.Received.Count;
                // WF with a custom print type sends to PrintAddress over TCP, here the listener.
                PrintSettings.PrintType = "WF";
                PrintSettings.CustomPrintType = true;
                PrintSettings.PrintAddress = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                // The accept starts before the print, so the connection is not missed.
                var accepted = listener.AcceptTcpClientAsync();

                more("Article: A200");
                Phone.Answer("Print label");

                // Fails if no connection arrives within five seconds.
                Assert.True(accepted.Wait(5000));
                var stream = accepted.Result.GetStream();
                // A read that waits five seconds without data throws instead of hanging.
                stream.ReadTimeout = 5000;
                var received = new MemoryStream();
                var buffer = new byte[4096];
                int read;
                // Reads until the text holds both "^XZ^XA" (one label's end followed by the next
                // one's start) and the line's data, or until the printer side closes; the whole
                // buffer is decoded on each pass, so data split across reads still matches.
                while (!Encoding.UTF8.GetString(received.ToArray()).Contains("^XZ^XA") || !Encoding.UTF8.GetString(received.ToArray()).Contains("A200 x 20"))
                {
                    if ((read = stream.Read(buffer, 0, buffer.Length)) == 0)
                        break;
                    received.Write(buffer, 0, read);
                }
                var text = Encoding.UTF8.GetString(received.ToArray());
                Assert.Contains("^FDA200 x 20^FS", text);
                // The printer's setup goes out as plain text too.
                Assert.Contains("^PW405^LL639", text, System.StringComparison.Ordinal);
                // The stored Bluetooth connection got nothing from the network print.
                Assert.Equal(bluetoothLabels, printer.Received.Count);

                // Back on Bluetooth, the label goes to the Bluetooth printer again.
                PrintSettings.PrintType = "BT";
                PrintSettings.CustomPrintType = false;
                more("Article: A200");
                Phone.Answer("Print label");
                // Back on Bluetooth, the label reaches the Bluetooth printer again.
                Assert.True(printer.Received.Count > bluetoothLabels);
            }
            finally
            {
                // Start resets the Bluetooth device and connection but not the print type, so
                // these are put back for later tests.
                PrintSettings.PrintType = "BT";
                PrintSettings.CustomPrintType = false;
                PrintSettings.BtConnection = null;
                listener.Stop();
            }
        }

        [Fact]
        public void W18_C23_Attachments_NoneSaysSo_APhotoIsUploadedAndOpensInTheViewer()
        {
            // The photo is a small file in the test's own data folder, picked below by its path.
            var photo = Path.Combine(DataFolder, "pallet.jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            openReceipt();

            more("Article: A200");
            Phone.Answer(WmsResources.ViewAttachments);
            // A line with no attachments says so.
            Assert.Contains(Phone.Notices, n => n.Contains(WmsResources.NoAttachments));

            more("Article: A200");
            Phone.Answer(WmsResources.AddPhoto);
            // The file picker is answered with the photo's path.
            Phone.Answer(photo);
            Assert.Contains(Phone.Notices, n => n.Contains(WmsResources.PhotoUploaded));
            // The upload is stored against the line's table, RECEIPTLINES, its id i2 and the
            // file's name.
            Assert.Contains(Store.Attachments, a => a.TableName == "RECEIPTLINES" && a.KeyValue == "i2" && a.FileName == "pallet.jpg");

            more("Article: A200");
            var screen = Phone.Answer(WmsResources.ViewAttachments);
            Assert.Contains(string.Format(WmsResources.AttachmentsTo, "i2"), screen);
            screen = Phone.Tap("pallet.jpg");
            // Tapping the attachment opens it in the viewer, titled with the file name; Done
            // returns to the list.
            Assert.Contains("== < pallet.jpg ==", screen);
            screen = Phone.Tap(Common.Core.Properties.Resources.Done);
            Assert.Contains(string.Format(WmsResources.AttachmentsTo, "i2"), screen);
        }
    

        /// <summary>Opens the boxes of line A100 with the automatic offline mode on, then the network goes off.</summary>
        void offlineInBoxes()
        {
            openReceipt();
            // The setting is on before the boxes open, and the network goes off only after they
            // have loaded, so the list stays.
            Wms.Helpers.Settings.AutomaticallyOfflineMode = true;
            open("Article: A100");
            waitFor("Box: BX-0001");
            Phone.Network(false);
        }

        string scan(string code)
        {
            // Typing into the barcode entry and pressing Enter counts as a scan.
            Phone.Type(WmsResources.EnterBarcode, code);
            return Phone.Enter(WmsResources.EnterBarcode);
        }

        [Fact]
        public void W19_OfflineMode_ListStaysAndAScannedBoxIsADraftOfItsLine_TwiceIsRefused()
        {
            offlineInBoxes();

            // A random suffix makes each run's code new to the local store, which outlives a
            // single test.
            var code = "BOX-W19-" + System.Guid.NewGuid().ToString("N").Substring(0, 6);
            var screen = scan(code);
            Assert.Contains("Box: BX-0001", screen);
            Assert.Contains(code, screen);
            // The draft shows among the loaded boxes with the sync icon and has not reached the
            // server.
            Assert.Contains("(sync_grey.png)", screen);
            Assert.Null(Store.Items.FirstOrDefault(i => i["QRCODE"]?.ToString() == code));

            // Scanning the same code again is refused and logged.
            scan(code);
            Assert.Contains(Phone.Log, n => n.Contains(WmsResources.BarcodeWasScannedEarlier));
        }

        [Fact]
        public void W20_Sync_BackOnlineTheDraftBoxReachesTheServerUnderItsLine()
        {
            var code = "BOX-W20-" + System.Guid.NewGuid().ToString("N").Substring(0, 6);
            offlineInBoxes();
            scan(code);
            // Back online, the sync sends the draft, and the dialog reports success.
            Phone.Network(true);

            Phone.Tap(WmsResources.SyncData);

            Assert.Contains(WmsResources.SynchronizationSuccessfully, Phone.Dialog);
            var synced = Store.Items.Single(i => i["QRCODE"]?.ToString() == code);
            Assert.Equal("BOX", synced["TYPE"].ToString());
            // The synced box keeps its type and its parent line, i1.
            Assert.Equal("i1", synced["ParentItemId"].ToString());
            Phone.Answer("OK");
            // After OK nothing is left to sync, so the sync button is gone.
            Assert.DoesNotContain(WmsResources.SyncData, Phone.Screen());
        }

        [Fact]
        public void W19_W20_DocumentDraftsScannedOfflineShowAfterARestartAndSync()
        {
            var code = "R-W20-" + System.Guid.NewGuid().ToString("N").Substring(0, 6);
            SignInToMobility();
            // Offline at the document list, the two scanned codes become document drafts.
            Wms.Helpers.Settings.AutomaticallyOfflineMode = true;
            Phone.Network(false);
            scan(code);
            scan(code + "B");

            // Start turns the network on for the new process; the drafts are read back from the
            // local store alongside the server's documents.
            Start();
            var screen = waitFor(code + "B");
            Assert.Contains("Number: R-0001", screen);
            Assert.Contains(code, screen);
            Phone.Tap(WmsResources.SyncData);
            Assert.Contains(WmsResources.SynchronizationSuccessfully, Phone.Dialog);
            // Both drafts, code and code + "B", reach the server, and the last one's date is today
            // as yyyy-MM-dd.
            Assert.Equal(2, Store.Documents.Count(d => d["QRCODE"].ToString().StartsWith(code)));
            Assert.Equal(System.DateTime.Today.ToString("yyyy-MM-dd"), Store.Documents.Last()["CONTENT"]["DATE"].ToString());
        }

        [Fact]
        public void C21_LocalDatabase_TheOfflineDraftIsKeptInTheAppsStoreAndListedFromItOnline()
        {
            var code = "BOX-C21-" + System.Guid.NewGuid().ToString("N").Substring(0, 6);
            offlineInBoxes();
            scan(code);

            // Single throws unless exactly one local BOX draft of d1 has this code; it is unsynced
            // and sits under line i1.
            var stored = Wms.Repository.ItemLocalDatabaseRepository.Instance.RetrieveItems("d1", "BOX").Single(i => i.QrCode == code);
            Assert.False(stored.IsSync);
            Assert.Equal("i1", stored.ParentItemId);

            // Online the list is read anew: the server's boxes and, from the local store, the draft.
            var screen = Phone.Network(true);
            Assert.Contains("Box: BX-0001", screen);
            Assert.Contains(code, screen);
        }
    }
}
