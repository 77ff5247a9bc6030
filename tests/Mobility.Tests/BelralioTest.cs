namespace Mobility.Tests
{
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Xunit.Abstractions;

    /// <summary>
    /// What the Belralio tests do as a person does: sign in, let the pages load, close the tips.
    /// </summary>
    public abstract class BelralioTest : PhoneTest
    {
        readonly ITestOutputHelper output;

        protected BelralioTest(ITestOutputHelper output)
        {
            this.output = output;
        }

        /// <summary>Belralio started and signed in (on the first launch through the welcome screen), then the tabs.</summary>
        protected string belralio(string login = "ivan")
        {
            if (Start("belralio").Contains("#WelcomeSignInBtn"))
                Phone.Tap("WelcomeSignInBtn");
            Phone.Type("LoginEntry", login);
            Phone.Type("PasswordEntry", login + "123");
            Phone.Tap("AuthButton");
            return settle();
        }

        /// <summary>
        /// Lets the pages' delayed loads run (the feed waits half a second before it loads) and closes the tips and the
        /// calendar permission, as a person does on first use.
        /// </summary>
        protected string settle()
        {
            string screen = null, last = null;
            for (var round = 0; round < 10 && (round < 3 || screen != last); round++)
            {
                last = screen;
                Thread.Sleep(600);
                screen = Phone.Screen();
                for (var i = 0; i < 10 && Phone.Dialog is string dialog && Regex.IsMatch(dialog, @"\[Done\]$|^permission:"); i++)
                    screen = Phone.Answer(dialog.StartsWith("permission:") ? "Allow" : "Done");
            }
            output.WriteLine(screen);
            return screen;
        }

        protected string tap(string target)
        {
            Phone.Tap(target);
            return settle();
        }

        /// <summary>The number of the first line after the row holding rowText that shows item: a button or tap area on that card.</summary>
        protected string inside(string rowText, string item)
        {
            var lines = Phone.Screen().Split('\n').Where(l => l.TrimStart().StartsWith("[")).Select(l => l.Trim()).ToList();
            var row = lines.FindIndex(l => l.Contains(rowText));
            var line = lines.Skip(row + 1).First(l => l.Substring(l.IndexOf(": ") + 2) == item);
            return line.Substring(1, line.IndexOf(']') - 1);
        }
    }
}
