namespace Mobility.Tests
{
    using System.Linq;
    using Wms.Resources;
    using Xunit;

    /// <summary>
    /// Wms positions of a document, offline mode, sync and label printing, against the stand-in server.
    /// </summary>
    [Collection("phone")]
    public class WmsPositionTests : PhoneTest
    {
        /// <summary>Signs in as ivan and opens the positions of the receipt R-0001.</summary>
        string openReceipt()
        {
            Start();
            Phone.Type("LoginEntry", "ivan");
            Phone.Type("PasswordEntry", "ivan123");
            Phone.Tap("AuthButton");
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
            var screen = Phone.Screen();
            for (var i = 0; i < 30 && !screen.Contains(text); i++)
            {
                System.Threading.Thread.Sleep(100);
                screen = Phone.Screen();
            }
            return screen;
        }

        string tapLine(string text, int after)
        {
            var lines = Phone.Screen().Split('\n').Select(l => l.Trim()).ToList();
            var at = lines.FindIndex(l => l.StartsWith("[") && l.Contains("] tap: ") && l.Contains(text));
            if (at < 0)
                throw new System.InvalidOperationException("No tappable line holds " + text);
            var line = lines[at + after];
            return line.Substring(1, line.IndexOf(']') - 1);
        }

        [Fact]
        public void W11_Positions_TabsPerTopLevelTypeWithTheirRows()
        {
            var screen = openReceipt();

            Assert.Contains("tabs: [Lines] | Services", screen);
            Assert.Contains("Article: A100", screen);
            Assert.Contains("Article: A200", screen);
            Assert.DoesNotContain("BX-0001", screen);

            Phone.Tab("Services");
            Assert.Contains("Service: SV1", waitFor("Service: SV1"));
        }

        [Fact]
        public void W12_ChildPositions_TapOnALineWithBoxesOpensThem()
        {
            openReceipt();
            open("Article: A100");
            var screen = waitFor("Box: BX-0001");

            Assert.Contains("Box: BX-0001", screen);
            Assert.Contains("Box: BX-0002", screen);
            Assert.DoesNotContain("Article: A200", screen);
        }
    }
}
