// Stand-in: the phone — the inputs a finger gives: tap, type, enter, pick, menu, back, tab, answer a dialog.
// A target is the number of a line of the last screen, or its text or AutomationId.
namespace Device
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using Xamarin.Forms;

    public partial class Phone
    {
        VisualElement focused;

        /// <summary>Taps a button, toolbar item, row, cell action, switch, tappable area, or a field (focuses it).</summary>
        public string Tap(string target)
        {
            Record("> tap " + target);
            var line = Find(target, "tapped", Kinds.Button, Kinds.ImageButton, Kinds.Tool, Kinds.Action, Kinds.Row, Kinds.Cell, Kinds.Switch,
                Kinds.Tap, Kinds.Entry, Kinds.Editor, Kinds.Search, Kinds.Field, Kinds.Picker, Kinds.Date, Kinds.Time);
            OnMain(() =>
            {
                switch (line.Target)
                {
                    case Button button:
                        // A disabled button throws here, whereas on a phone the tap would just do
                        // nothing.
                        Enabled(button, line);
                        button.SendClicked();
                        break;
                    case ImageButton imageButton:
                        Enabled(imageButton, line);
                        imageButton.SendClicked();
                        break;
                    case MenuItem item:
                        if (!item.IsEnabled)
                            throw new InvalidOperationException(Describe(line) + " is disabled.");
                        ((IMenuItemController)item).Activate();
                        break;
                    case Cell cell when line.List != null:
                        if (line.Group >= 0)
                            line.List.NotifyRowTapped(line.Group, line.Index, cell);
                        else
                            line.List.NotifyRowTapped(line.Index, cell);
                        break;
                    case SwitchCell switchCell:
                        switchCell.On = !switchCell.On;
                        break;
                    case Cell cell:
                        typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cell, null);
                        break;
                    case Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        break;
                    case View view when line.Kind == Kinds.Tap:
                        TapGestures(view);
                        break;
                    case VisualElement field:
                        Focus(field);
                        break;
                }
            });
            return Screen();
        }

        /// <summary>Types into an entry, editor, search bar or text field (replacing its text).</summary>
        public string Type(string target, string text)
        {
            Record("> type " + target + " " + text);
            var line = Find(target, "typed into", Kinds.Entry, Kinds.Editor, Kinds.Search, Kinds.Field);
            OnMain(() =>
            {
                switch (line.Target)
                {
                    case EntryCell cell:
                        cell.Text = text;
                        break;
                    case VisualElement field:
                        Focus(field);
                        // The text is set in one step, so TextChanged fires once, whereas typing
                        // on a phone changes the text key by key.
                        if (field is InputView input)
                            input.Text = text;
                        else if (field is SearchBar search)
                            search.Text = text;
                        else
                            TextProperty(field).SetValue(field, text);
                        break;
                }
            });
            return Screen();
        }

        /// <summary>The keyboard's enter key on a field (the focused one when target is null): Completed, or the search.</summary>
        public string Enter(string target = null)
        {
            Record("> enter " + target);
            object element = target == null ? focused : Find(target, "entered", Kinds.Entry, Kinds.Editor, Kinds.Search).Target;
            if (element == null)
                throw new InvalidOperationException("No field has the focus.");
            OnMain(() =>
            {
                switch (element)
                {
                    case Entry entry:
                        entry.SendCompleted();
                        break;
                    case Editor editor:
                        editor.SendCompleted();
                        break;
                    case SearchBar search:
                        search.OnSearchButtonPressed();
                        break;
                    case EntryCell cell:
                        cell.SendCompleted();
                        break;
                }
                Unfocus();
            });
            return Screen();
        }

        /// <summary>Picks a picker's item (by its text, else by its 0-based index), a date or a time.</summary>
        public string Pick(string target, string choice)
        {
            Record("> pick " + target + " " + choice);
            var line = Find(target, "picked", Kinds.Picker, Kinds.Date, Kinds.Time);
            OnMain(() =>
            {
                var view = (VisualElement)line.Target;
                Focus(view);
                switch (view)
                {
                    case Picker picker:
                        var items = picker.Items.ToList();
                        var index = items.FindIndex(i => Same(i, choice));
                        if (index < 0 && (!int.TryParse(choice, out index) || index < 0 || index >= items.Count))
                            throw new ArgumentException(Describe(line) + " has no '" + choice + "'.");
                        picker.SelectedIndex = index;
                        break;
                    case DatePicker date:
                        date.Date = DateTime.Parse(choice, CultureInfo.InvariantCulture).Date;
                        break;
                    case TimePicker time:
                        time.Time = TimeSpan.Parse(choice, CultureInfo.InvariantCulture);
                        break;
                }
                Unfocus();
            });
            return Screen();
        }

        /// <summary>Swipes a list up until the given row comes on the screen (the list sees it appear).</summary>
        public string Scroll(string target)
        {
            Record("> scroll " + target);
            var line = Find(target, "scrolled to", Kinds.Row);
            // Only this row raises ItemAppearing and no row raises ItemDisappearing, whereas a
            // real swipe would bring every row in between onto the screen.
            OnMain(() => line.List.SendCellAppearing((Cell)line.Target));
            return Screen();
        }

        /// <summary>Pulls down the list that holds the given row, as pull-to-refresh.</summary>
        public string Pull(string target)
        {
            Record("> pull " + target);
            var line = Find(target, "pulled", Kinds.Row);
            OnMain(() =>
            {
                // A list that cannot refresh throws here, whereas on a phone the pull would just
                // do nothing.
                if (!line.List.IsPullToRefreshEnabled)
                    throw new InvalidOperationException(Describe(line) + ": its list cannot be pulled.");
                ((IListViewController)line.List).SendRefreshing();
            });
            return Screen();
        }

        /// <summary>Opens or closes the side menu.</summary>
        public string Menu()
        {
            Record("> menu");
            OnMain(() =>
            {
                var chain = Chain(Root(Application.Current));
                if (chain.OfType<FlyoutPage>().FirstOrDefault() is FlyoutPage flyout)
                    flyout.IsPresented = !flyout.IsPresented;
                else
                    throw new InvalidOperationException("This screen has no menu.");
            });
            return Screen();
        }

        /// <summary>The back button: the top modal page or the main page handles it as on Android.</summary>
        public string Back()
        {
            Record("> back");
            OnMain(() =>
            {
                Unfocus();
                var app = Application.Current;
                var modals = app.NavigationProxy.ModalStack;
                if (modals.Count > 0)
                {
                    if (!modals[modals.Count - 1].SendBackButtonPressed())
                        app.MainPage.Navigation.PopModalAsync();
                }
                else if (!app.MainPage.SendBackButtonPressed())
                {
                    Notice("back: nothing to go back to (the app would close)");
                }
            });
            return Screen();
        }

        /// <summary>
        /// The arrow in the title bar: the navigation page on top goes back one page, as Android's toolbar does (the
        /// page's back handler is not asked).
        /// </summary>
        public string Up()
        {
            Record("> up");
            OnMain(() =>
            {
                Unfocus();
                var navigation = Chain(Root(Application.Current)).OfType<NavigationPage>().LastOrDefault();
                if (navigation == null || navigation.Navigation.NavigationStack.Count < 2 || !NavigationPage.GetHasBackButton(navigation.CurrentPage))
                    Notice("up: this screen has no back arrow");
                else
                    navigation.PopAsync();
            });
            return Screen();
        }

        /// <summary>Selects a tab by its title.</summary>
        public string Tab(string title)
        {
            Record("> tab " + title);
            OnMain(() =>
            {
                var tabs = Chain(Root(Application.Current)).OfType<TabbedPage>().LastOrDefault()
                    ?? throw new InvalidOperationException("This screen has no tabs.");
                tabs.CurrentPage = tabs.Children.FirstOrDefault(c => Same(c.Title, title))
                    ?? tabs.Children.FirstOrDefault(c => Has(c.Title, title))
                    ?? throw new ArgumentException("No tab '" + title + "'.");
            });
            return Screen();
        }

        /// <summary>Answers the open dialog: a button's text, an action's text, a prompt's text, or a question's answer.</summary>
        public string Answer(string text)
        {
            Record("> answer " + text);
            var dialog = OpenedDialog();
            var answer = dialog.FreeText
                ? text
                : dialog.Options.FirstOrDefault(o => Same(o, text))
                    ?? throw new ArgumentException("The dialog has no '" + text + "': " + string.Join(", ", dialog.Options));
            return Close(dialog, answer);
        }

        /// <summary>Cancels the open dialog (back on the dialog).</summary>
        public string Cancel()
        {
            Record("> cancel");
            return Close(OpenedDialog(), null);
        }

        OpenDialog OpenedDialog()
        {
            lock (gate)
            {
                return dialogs.FirstOrDefault() ?? throw new InvalidOperationException("No dialog is open.");
            }
        }

        string Close(OpenDialog dialog, string answer)
        {
            lock (gate)
            {
                dialogs.Remove(dialog);
            }
            OnMain(() => dialog.Complete(answer));
            return Screen();
        }

        Line Find(string target, string what, params string[] kinds)
        {
            List<Line> shown;
            lock (gate)
            {
                shown = lines;
            }
            if (shown.Count == 0)
            {
                Screen();
                lock (gate)
                {
                    shown = lines;
                }
            }
            bool Fits(Line l) => kinds.Contains(l.Kind);
            Line found;
            if (int.TryParse(target, out var n))
            {
                found = shown.FirstOrDefault(l => l.N == n);
            }
            else
            {
                var tests = new Func<Line, bool>[]
                {
                    l => Fits(l) && Same(l.Name, target),
                    l => Fits(l) && Same(l.Text, target),
                    l => Fits(l) && Same(l.AutomationId, target),
                    l => Same(l.Name, target) || Same(l.AutomationId, target),
                    l => Fits(l) && Has(l.Text, target),
                };
                found = tests.Select(test => shown.FirstOrDefault(test)).FirstOrDefault(l => l != null);
            }
            if (found == null)
                throw new ArgumentException("Nothing on the screen is '" + target + "'.");
            if (!Fits(found))
                throw new InvalidOperationException(Describe(found) + " cannot be " + what + ".");
            return found;
        }

        static string Describe(Line line) => "[" + line.N + "] " + line.Kind + ": " + line.Text;

        static bool Same(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        static bool Has(string text, string part) => text != null && part != null && text.IndexOf(part.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;

        static void Enabled(VisualElement element, Line line)
        {
            if (!element.IsEnabled)
                throw new InvalidOperationException(Describe(line) + " is disabled.");
        }

        static void TapGestures(View view)
        {
            // Every tap recognizer fires whatever its NumberOfTapsRequired, whereas a single
            // finger tap on a phone fires only those that need one tap.
            foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                gesture.SendTapped(view);
            foreach (var name in TapNames)
            {
                var handler = TapHandler(view, name);
                var command = TapCommand(view, name);
                if (handler == null && command == null)
                    continue;
                var argsType = handler?.Method.GetParameters()[1].ParameterType
                    ?? view.GetType().GetEvent(name)?.EventHandlerType.GetMethod("Invoke").GetParameters()[1].ParameterType;
                var args = argsType == null || argsType.IsAbstract ? EventArgs.Empty : Activator.CreateInstance(argsType);
                handler?.DynamicInvoke(view, args);
                var parameter = view.GetType().GetProperty(name + "CommandParameter")?.GetValue(view) ?? args;
                if (command != null && command.CanExecute(parameter))
                    command.Execute(parameter);
            }
        }

        void Focus(VisualElement element)
        {
            if (focused == element)
                return;
            Unfocus();
            element.SetValue(VisualElement.IsFocusedPropertyKey, true);
            focused = element;
        }

        void Unfocus()
        {
            focused?.SetValue(VisualElement.IsFocusedPropertyKey, false);
            focused = null;
        }
    }
}
