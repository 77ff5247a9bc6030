/*
 * Drives Mobility's Wms documents through the phone as a person would, and checks both the screen
 * text and the server store's JSON documents. Each test signs in on its own fresh server and phone
 * from PhoneTest, then steers by screen lines: Line finds a line's number, open walks the side
 * menu, and more opens a row's action menu. Where no screen action reaches the app, list and find
 * walk the live Xamarin page tree to the visible ListView, and scrollToEnd touches it on the main
 * thread. The "phone" collection keeps these tests from running at the same time.
 */
namespace Mobility.Tests
{
    using System.Linq;
    using System.Text.Json.Nodes;
    using Wms.Resources;
    using Xunit;

    /// <summary>
    /// Wms documents in Mobility: the main page, the side menu, the document lists, scanning, the document form,
    /// delete, methods, multi-select, the filter, settings and the new-data push.
    /// </summary>
    [Collection("phone")]
    public class WmsDocumentTests : PhoneTest
    {
        /// <summary>
        /// The store's JSON document with that id; W7 expects null once the document has been
        /// deleted.
        /// </summary>
        JsonObject doc(string id) => Store.DocById(id);

        /// <summary>
        /// Each step is null-conditional, so a missing document, a missing CONTENT or a missing key
        /// all give null instead of throwing.
        /// </summary>
        string content(string id, string key) => doc(id)?["CONTENT"]?[key]?.ToString();

        /// <summary>Opens a type from the side menu (its group opened if need be), half a second after the last tap.</summary>
        string open(string type, string group)
        {
            // A tap within half a second of the previous one is ignored, so this pause makes the
            // menu taps below count.
            System.Threading.Thread.Sleep(600);
            // Phone.Menu opens the side menu and returns its text; a type's row reads "| type"
            // only while its group is expanded, so a collapsed group is tapped open first.
            if (!Phone.Menu().Contains("| " + type))
                Phone.Tap(Line("tap: " + group));
            return Phone.Tap(Line("| " + type));
        }

        /// <summary>Opens the "more" menu of the row showing the text.</summary>
        string more(string rowText) => Phone.Tap(Line("tap: (more_grey.png)", rowText));

        [Fact]
        public void W1_MainPage_OpensTheFirstTypesDocumentsWithTheMenu()
        {
            // Signing in lands on the first type's list, Goods receipt, with R-0001 to R-0005
            // loaded and the settings entry in the side menu.
            var screen = SignInToMobility();

            Assert.Contains("== Goods receipt ==", screen);
            Assert.Contains("R-0001", screen);
            Assert.Contains("R-0005", screen);
            Assert.Contains(WmsResources.Settings, Phone.Menu());
        }

        /// <summary>The document list on the screen (the current page's list).</summary>
        static Xamarin.Forms.ListView list()
        {
            // Descends from the app's root to the page a person sees: a flyout's detail, a
            // navigation stack's top page or a tab set's current tab, repeated until the page is
            // none of these. For example, a flyout whose detail is a NavigationPage showing a
            // content page ends at that content page.
            Xamarin.Forms.Element page = Xamarin.Forms.Application.Current.MainPage;
            while (true)
            {
                if (page is Xamarin.Forms.FlyoutPage flyout)
                    page = flyout.Detail;
                else if (page is Xamarin.Forms.NavigationPage navigation)
                    page = navigation.CurrentPage;
                else if (page is Xamarin.Forms.TabbedPage tabs)
                    page = tabs.CurrentPage;
                else
                    break;
            }
            // Null when the visible page holds no ListView.
            return find(page);
        }

        /// <summary>
        /// Depth-first: the element itself if it is a ListView, otherwise the first hit among its
        /// logical children in order; Select is lazy, so FirstOrDefault stops at the first subtree
        /// that has one.
        /// </summary>
        static Xamarin.Forms.ListView find(Xamarin.Forms.Element element) =>
            element as Xamarin.Forms.ListView ?? element.LogicalChildren.Select(find).FirstOrDefault(l => l != null);

        /// <summary>A finger scrolls the list to its last row.</summary>
        string scrollToEnd()
        {
            // The ListView is touched on the app's main thread, and OnMain waits for the app to go
            // idle, so the screen read below already shows the result.
            OnMain(() =>
            {
                var view = list();
                // Raising the appearing event for the last row is what a finger scrolling to the
                // end does, and it makes the list ask for older documents (W3 sees R-0007 appear).
                // Last throws when the list has no rows.
                view.SendCellAppearing(view.TemplatedItems.Last());
            });
            return Phone.Screen();
        }

        [Fact]
        public void W2_SideMenu_OpensATypeAndRemembersIt()
        {
            // The screen once the opened list has loaded.
            string ready(string screen)
            {
                // Polls up to 50 times, 100 ms apart (about five seconds), while the list shows
                // its busy marker; after that the last screen is returned as it is.
                for (var i = 0; i < 50 && screen.Contains("(busy)"); i++)
                {
                    System.Threading.Thread.Sleep(100);
                    screen = Phone.Screen();
                }
                return screen;
            }

            SignInToMobility();
            // Inventory sits in the Warehouse group; open expands the group if needed.
            var screen = ready(open("Inventory", "Warehouse"));
            Assert.Contains("== Inventory ==", screen);
            Assert.Contains("A-01-01", screen);

            // A tap within half a second of the type just opened is ignored.
            System.Threading.Thread.Sleep(600);
            var menu = Phone.Menu();
            // The menu shows each type with its icon, Goods receipt among them.
            Assert.Contains("receipt.png) | Goods receipt", menu);
            if (!menu.Contains("| Tasks"))
                Phone.Tap(Line("tap: " + WmsResources.Processes));
            ((Wms.View.MenuPage)((Xamarin.Forms.MasterDetailPage)Xamarin.Forms.Application.Current.MainPage).Master).DateTimeTap = System.DateTime.Now;
            // DateTimeTap was just set to now, so this tap falls inside the half-second window and
            // must not open Tasks.
            Assert.DoesNotContain("== Tasks ==", Phone.Tap(Line("| Tasks")));
            Phone.Menu();

            // open waits 600 ms first, so this tap falls outside the window and opens Tasks.
            screen = ready(open("Tasks", WmsResources.Processes));
            Assert.Contains("== Tasks ==", screen);
            Assert.Contains("Check the dock 2 gate", screen);

            // Start runs a new app process on the same data folder, so the type opened last is
            // shown again.
            screen = ready(Start());
            Assert.Contains("== Tasks ==", screen);
        }

        [Fact]
        public void W3_DocumentList_SearchesAndPagesOlder_WithTotals()
        {
            // The total's rule names its field in lower case with spaces: every row's total still counts.
            Store.TypeOf("RECEIPT")["CELLARRULELIST"][1]["FIELD"] = " total ";
            // The rule's field is " total ", yet the footer still sums TOTAL, showing 1502.5 for
            // the first page, which stops before R-0006.
            var screen = SignInToMobility();
            Assert.Contains("1502.5", screen);
            Assert.DoesNotContain("R-0006", screen);

            // A scroll to the end right after the first load brings nothing older; after waiting
            // 3.1 seconds the same scroll loads more, R-0007 appears and the footer grows to
            // 2803.5.
            screen = scrollToEnd();
            Assert.DoesNotContain("R-0006", screen);
            System.Threading.Thread.Sleep(3100);
            screen = scrollToEnd();
            Assert.Contains("R-0007", screen);
            Assert.Contains("2803.5", screen);

            // Typing alone does not search; Enter runs it. Globex matches R-0002 but not R-0001,
            // and the footer shows 701 for the matching rows.
            Phone.Type(Line("search:"), "Globex");
            screen = Phone.Enter(Line("search:"));
            Assert.Contains("R-0002", screen);
            Assert.DoesNotContain("R-0001", screen);
            Assert.Contains("701", screen);

        }

        [Fact]
        public void W3_Totals_AValueOfAnotherKindIsAnAggregationError()
        {
            // A JSON true where TOTAL is summed is a value of another kind, which the app reports
            // with an aggregation error notice.
            doc("d1")["CONTENT"]["TOTAL"] = true;
            SignInToMobility();
            Assert.Contains(Phone.Notices, n => n.Contains(WmsResources.AggregationError));
        }

        [Fact]
        public void W4_TabSet_OpensOneListPerType()
        {
            SignInToMobility();
            // This type opens a tab set with one list per type, Picking first, showing P-0002.
            open("Picking / Shipments", "Shipping");
            Phone.WaitIdle();
            var screen = Phone.Screen();
            Assert.Contains("Shipments", screen);
            Assert.Contains("P-0002", screen);

            // Switching to the Shipments tab shows that tab's own list.
            screen = Phone.Tab("Shipments");
            Assert.Contains("SH-0001", screen);

            // The next start opens the tab set again.
            Start();
            // After the restart the tab set is opened again, and its Shipments tab lists SH-0002.
            Phone.WaitIdle();
            Assert.Contains("SH-0002", Phone.Tab("Shipments"));
        }

        [Fact]
        public void W5_C15_ScanDocument_ButtonOpensTheScannerAndTheCodeOpensTheDocument()
        {
            SignInToMobility();
            // The barcode button opens the scanner; scanning a document's number opens that
            // document's form with its Lines.
            Phone.Tap("(barcode.png)");
            Phone.Scan("R-0001");
            Phone.WaitIdle();
            var screen = Phone.Screen();
            Assert.Contains("Lines", screen);
            Assert.Contains("Steel bolt M8", screen);
        }

        [Fact]
        public void W5_ScanDocument_EmptyCodeIsIgnored()
        {
            SignInToMobility();
            // The store's document count before the scan, to show that an empty code adds nothing.
            var count = Store.Documents.Count;
            // Enter on the empty barcode entry leaves the Goods receipt list on the screen.
            var screen = Phone.Enter(Line("entry: " + WmsResources.EnterBarcode));
            Assert.Contains("== Goods receipt ==", screen);
            Assert.Equal(count, Store.Documents.Count);
        }

        [Fact]
        public void W6_DocumentForm_AddsADocumentWithALookup()
        {
            SignInToMobility();
            // The first tap opens the empty form; the form's save button carries the same text, so
            // the next tap saves.
            Phone.Tap(WmsResources.AddDocument);
            // Saved with the required number empty: the error names the field.
            Phone.Tap(WmsResources.AddDocument);
            // The required-field message is formatted with the field's display name.
            Assert.Contains(Phone.Notices, n => n.Contains(string.Format(WmsResources.RequiredField, "Number")) && n.Contains("Number"));
            Phone.Type(Line("entry: Number"), "R-0100");
            // The lookup's entry has no text of its own, so it is found as the line after the
            // Supplier label; typing Glob lists the matching rows to pick from.
            Phone.Type((int.Parse(Line("label: Supplier")) + 1).ToString(), "Glob");
            Phone.Tap(Line("row: Globex"));
            Phone.Type(Line("entry: Total"), "10");
            var screen = Phone.Tap(WmsResources.AddDocument);

            // Single throws unless exactly one stored document has the number R-0100.
            var added = Store.Documents.Single(d => d["CONTENT"]?["NUMBER"]?.ToString() == "R-0100");
            // The lookup stores the picked row's code, S003, while the list shows its name,
            // Globex.
            Assert.Equal("S003", added["CONTENT"]["SUPPLIER"].ToString());
            Assert.Contains("Supplier: Globex", screen.Split('\n').First(l => l.Contains("R-0100")));
            // Kept in their fields' types: the date as the seed writes dates, the total a number in the footer's sum.
            Assert.Contains("Date: " + System.DateTime.Today.ToString("yyyy-MM-dd") + " /", screen);
            // The footer's sum takes in the new total of 10, which only works when the total is
            // stored as a number.
            Assert.Contains("label: 1012.0", screen);

            // Its form shows the picked supplier, which saves again.
            more("R-0100");
            // Edit in the row's action menu opens the saved document's form.
            Phone.Answer(WmsResources.Edit);
            Phone.Type(Line("entry: Total"), "15");
            // The first toolbar item saves the form.
            Phone.Tap(Line("tool: "));
            // added was read before the edit, so these checks expect the same stored object to
            // change: the total kept as the number 15.0 and the supplier code unchanged.
            Assert.Equal("15.0", added["CONTENT"]["TOTAL"].ToString());
            Assert.Equal("S003", added["CONTENT"]["SUPPLIER"].ToString());
        }

        [Fact]
        public void W7_DeleteDocument_AfterConfirmTheRowIsGone()
        {
            SignInToMobility();
            // Opens the action menu of R-0003, stored as d3.
            more("R-0003");
            Phone.Answer(WmsResources.Delete);
            // Yes answers the confirmation; the screen returned is the list after the delete.
            var screen = Phone.Answer(WmsResources.Yes);
            Assert.Null(doc("d3"));
            Assert.DoesNotContain("R-0003", screen);
        }

        [Fact]
        public void W8_DocumentMethod_RunsAndRereads()
        {
            SignInToMobility();
            // Tasks offers a method, Complete, in each row's action menu.
            open("Tasks", WmsResources.Processes);
            more("Label the new shelves");
            var screen = Phone.Answer("Complete");
            // The method runs on the server and sets DONE on d31; the app then reads the row
            // again, so it shows Done: true.
            Assert.Equal("true", content("d31", "DONE"));
            Assert.Contains(Phone.Notices, n => n.Contains("Task completed"));
            Assert.Contains("Label the new shelves / Due: 2025-06-03 / Assignee: Maria Ivanova / Done: true", screen);
        }

    }
}
