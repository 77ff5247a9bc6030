// Stand-in: the phone — its display: the top page as numbered text lines, and the page lifecycle a real platform drives
// (pages platform-enabled so dialogs reach the phone, Appearing/Disappearing as pages come and go).
namespace Device
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows.Input;
    using Xamarin.Forms;

    public partial class Phone
    {
        HashSet<Page> appeared = new HashSet<Page>();
        List<Line> lines = new List<Line>();

        /// <summary>Lets the app settle, then shows the screen: the top page, the open dialog and the notices since the last screen.</summary>
        public string Screen()
        {
            // Sync runs only here, after WaitIdle and for at most ten passes until a pass changes
            // nothing. Pages therefore become platform-enabled and get Appearing or Disappearing
            // only when the screen is read after a command, not the moment they are pushed or
            // shown as on a real device. A page still changing after the tenth pass is rendered as
            // it stands.
            for (int round = 0; round < 10; round++)
            {
                WaitIdle();
                if (!platform.Invoke(Sync))
                    break;
            }
            var (text, shown) = platform.Invoke(Render);
            var screen = new StringBuilder(text);
            lock (gate)
            {
                lines = shown;
                if (dialogs.Count > 0)
                {
                    screen.AppendLine("-- dialog --");
                    screen.AppendLine(dialogs[0].Text);
                    if (dialogs.Count > 1)
                        screen.AppendLine("(" + (dialogs.Count - 1) + " more waiting)");
                }
                if (fresh.Count > 0)
                {
                    screen.AppendLine("-- notices --");
                    foreach (var notice in fresh)
                        screen.AppendLine(notice);
                    fresh.Clear();
                }
            }
            return screen.ToString();
        }

        /// <summary>The page shown on top: the last modal page, else the main page.</summary>
        static Page Root(Application app)
        {
            var modals = app.NavigationProxy.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
        }

        /// <summary>The pages on screen from the root down: a flyout shows its flyout when presented, else its detail.</summary>
        static List<Page> Chain(Page page, bool bothFlyoutSides = false)
        {
            var chain = new List<Page>();
            while (page != null)
            {
                chain.Add(page);
                switch (page)
                {
                    case FlyoutPage flyout: // MasterDetailPage too
                        if (bothFlyoutSides && flyout.Flyout != null)
                            chain.AddRange(Chain(flyout.Flyout, true));
                        page = flyout.IsPresented && !bothFlyoutSides ? flyout.Flyout : flyout.Detail;
                        break;
                    case IPageContainer<Page> container:
                        page = container.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
            return chain;
        }

        /// <summary>
        /// Does what the platform does between frames: makes every page it holds platform-enabled and sends Appearing /
        /// Disappearing as pages come on and leave the screen. True when anything changed.
        /// </summary>
        bool Sync()
        {
            var app = Application.Current;
            if (app?.MainPage == null)
                return false;
            bool changed = false;
            var all = new List<Page>();
            Collect(app.MainPage, all);
            foreach (var modal in app.NavigationProxy.ModalStack)
                Collect(modal, all);
            foreach (var page in all.Where(p => !p.IsPlatformEnabled))
            {
                page.IsPlatformEnabled = true;
                changed = true;
            }
            var shown = Chain(Root(app), true);
            foreach (var page in appeared.Where(p => !shown.Contains(p)).Reverse().ToList())
            {
                page.SendDisappearing();
                changed = true;
            }
            foreach (var page in shown.Where(p => !appeared.Contains(p)))
            {
                page.SendAppearing();
                changed = true;
            }
            appeared = new HashSet<Page>(shown);
            return changed;
        }

        static void Collect(Page page, List<Page> into)
        {
            if (page == null || into.Contains(page))
                return;
            into.Add(page);
            foreach (var child in page.LogicalChildren.OfType<Page>())
                Collect(child, into);
            if (page is FlyoutPage flyout)
            {
                Collect(flyout.Flyout, into);
                Collect(flyout.Detail, into);
            }
            if (page is NavigationPage navigation)
            {
                foreach (var pushed in navigation.Navigation.NavigationStack)
                    Collect(pushed, into);
            }
        }

        (string, List<Line>) Render()
        {
            var reader = new Reader();
            var app = Application.Current;
            if (app?.MainPage == null)
            {
                reader.Text.AppendLine("(nothing on the screen)");
                return (reader.Text.ToString(), reader.Lines);
            }
            var chain = Chain(Root(app));
            var top = chain[chain.Count - 1];
            var canGoBack = chain.OfType<NavigationPage>().Any(n => n.Navigation.NavigationStack.Count > 1) || app.NavigationProxy.ModalStack.Count > 0;
            reader.Text.AppendLine("== " + (canGoBack ? "< " : "") + (top.Title ?? "") + (top.IsBusy ? " (busy)" : "") + " ==");
            foreach (var page in chain)
            {
                if (page is TabbedPage tabs)
                    reader.Text.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? "[" + c.Title + "]" : c.Title)));
                if (page is FlyoutPage flyout && flyout.IsPresented)
                    reader.Text.AppendLine("menu: open");
            }
            foreach (var item in chain.SelectMany(p => p.ToolbarItems))
                reader.Add(Kinds.Tool, item.Text + (item.Order == ToolbarItemOrder.Secondary ? " (more)" : "") + (item.IsEnabled ? "" : " (disabled)"), item, item.Text);
            reader.Walk(top);
            return (reader.Text.ToString(), reader.Lines);
        }

        static class Kinds
        {
            public const string Label = "label", Button = "button", ImageButton = "image button", Tool = "tool", Action = "action",
                Entry = "entry", Editor = "editor", Search = "search", Field = "field", Switch = "switch", Picker = "picker",
                Date = "date", Time = "time", Busy = "busy", Web = "web", Row = "row", Group = "group", Section = "section",
                Cell = "cell", Tap = "tap";
        }

        /// <summary>A numbered line of the last screen and what it stands for.</summary>
        sealed class Line
        {
            public int N;
            public string Kind;
            public string Text;
            public string Name;
            public object Target;
            public ListView List;
            public int Group = -1;
            public int Index = -1;

            public string AutomationId => (Target as Element)?.AutomationId;
        }

        sealed class Reader
        {
            public readonly StringBuilder Text = new StringBuilder();
            public readonly List<Line> Lines = new List<Line>();
            string indent = "";

            public Line Add(string kind, string text, object target, string name = null)
            {
                var line = new Line { N = Lines.Count + 1, Kind = kind, Text = text, Name = name ?? text, Target = target };
                Lines.Add(line);
                var id = line.AutomationId;
                Text.AppendLine(indent + "[" + line.N + "] " + kind + ": " + text + (string.IsNullOrEmpty(id) ? "" : " #" + id));
                return line;
            }

            public void Walk(Element element, bool inputsOnly = false)
            {
                if (element == null || element is VisualElement visual && !visual.IsVisible)
                    return;
                if (element is View tappable && !(element is Button) && !(element is ImageButton) && IsTappable(tappable))
                {
                    // A finger still reaches the buttons and smaller tap areas inside a tappable card; inner ones
                    // that show nothing are left out.
                    var texts = TextsInside(tappable);
                    var outer = indent;
                    if (!inputsOnly || texts.Length > 0)
                    {
                        Add(Kinds.Tap, texts, tappable);
                        indent += "    ";
                    }
                    foreach (var child in tappable.LogicalChildren)
                        Walk(child, true);
                    indent = outer;
                    return;
                }
                switch (element)
                {
                    case Label label:
                        var text = LabelText(label);
                        if (!inputsOnly && !string.IsNullOrWhiteSpace(text))
                            Add(Kinds.Label, text, label);
                        return;
                    case Button button:
                        var name = string.IsNullOrEmpty(button.Text) ? "(" + ImageName(button.ImageSource) + ")" : button.Text;
                        Add(Kinds.Button, name + (button.IsEnabled ? "" : " (disabled)"), button, name);
                        return;
                    case ImageButton imageButton:
                        Add(Kinds.ImageButton, "(" + ImageName(imageButton.Source) + ")" + (imageButton.IsEnabled ? "" : " (disabled)"), imageButton);
                        return;
                    case Entry entry:
                        Add(Kinds.Entry, Field(entry.Placeholder, entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text), entry, entry.Placeholder);
                        return;
                    case Editor editor:
                        Add(Kinds.Editor, Field(editor.Placeholder, editor.Text), editor, editor.Placeholder);
                        return;
                    case SearchBar search:
                        Add(Kinds.Search, Field(search.Placeholder, search.Text), search, search.Placeholder);
                        return;
                    case Switch toggle:
                        Add(Kinds.Switch, toggle.IsToggled ? "on" : "off", toggle);
                        return;
                    case Picker picker:
                        var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                        var choices = picker.Items.Count <= 10 ? " {" + string.Join("|", picker.Items) + "}" : " {" + picker.Items.Count + " choices}";
                        Add(Kinds.Picker, Field(picker.Title, selected) + choices, picker, picker.Title);
                        return;
                    case DatePicker date:
                        Add(Kinds.Date, date.Date.ToString(date.Format).Trim(), date);
                        return;
                    case TimePicker time:
                        Add(Kinds.Time, DateTime.Today.Add(time.Time).ToString(time.Format).Trim(), time);
                        return;
                    case ActivityIndicator busy:
                        if (busy.IsRunning && !inputsOnly)
                            Add(Kinds.Busy, "running", busy);
                        return;
                    case WebView web:
                        if (!inputsOnly)
                            Add(Kinds.Web, web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource html ? OneLine(html.Html) : "", web);
                        return;
                    case ListView list:
                        Rows(list);
                        return;
                    case TableView table:
                        Table(table);
                        return;
                }
                if (element is View && TextProperty(element) is PropertyInfo property && !HoldsInput(element))
                {
                    Add(Kinds.Field, (string)property.GetValue(element) ?? "", element);
                    Lists(element);
                    return;
                }
                foreach (var child in element.LogicalChildren)
                    Walk(child, inputsOnly);
            }

            /// <summary>The open lists inside a text field (a lookup's suggestions), whose rows a finger taps.</summary>
            void Lists(Element element)
            {
                foreach (var child in element.LogicalChildren)
                {
                    if (child is VisualElement visual && !visual.IsVisible)
                        continue;
                    if (child is ListView list)
                        Rows(list);
                    else
                        Lists(child);
                }
            }

            void Rows(ListView list)
            {
                Walk(list.HeaderElement);
                ITemplatedItemsList<Cell> items = list.TemplatedItems;
                if (list.IsGroupingEnabled)
                {
                    for (int g = 0; g < items.Count; g++)
                    {
                        var group = items.GetGroup(g);
                        var header = CellText(group.HeaderContent);
                        if (!string.IsNullOrEmpty(header))
                        {
                            Add(Kinds.Group, header, group.HeaderContent);
                            Inner(group.HeaderContent);
                        }
                        // Every row in each group is listed, even rows that a real device would
                        // only draw once scrolled into view.
                        for (int i = 0; i < group.Count; i++)
                            Row(list, g, i, group[i]);
                    }
                }
                else
                {
                    // Every row the list holds gets a numbered line, including rows a real phone's
                    // list would keep scrolled out of sight until the finger scrolls to them.
                    for (int i = 0; i < items.Count; i++)
                        Row(list, -1, i, items[i]);
                }
                Walk(list.FooterElement);
            }

            void Row(ListView list, int group, int index, Cell cell)
            {
                if (cell == null)
                    return;
                var line = Add(Kinds.Row, CellText(cell), cell);
                line.List = list;
                line.Group = group;
                line.Index = index;
                Inner(cell);
            }

            /// <summary>What a finger can reach inside a cell: its controls and its long-press actions.</summary>
            void Inner(Cell cell)
            {
                var outer = indent;
                indent += "    ";
                if (cell is ViewCell viewCell)
                    Walk(viewCell.View, true);
                foreach (var action in cell.ContextActions)
                    Add(Kinds.Action, action.Text, action);
                indent = outer;
            }

            void Table(TableView table)
            {
                foreach (var section in table.Root)
                {
                    if (!string.IsNullOrEmpty(section.Title))
                        Add(Kinds.Section, section.Title, section);
                    foreach (var cell in section)
                    {
                        switch (cell)
                        {
                            case ViewCell viewCell:
                                Walk(viewCell.View);
                                break;
                            case SwitchCell switchCell:
                                Add(Kinds.Switch, Field(switchCell.Text, switchCell.On ? "on" : "off"), switchCell, switchCell.Text);
                                break;
                            case EntryCell entryCell:
                                Add(Kinds.Entry, Field(entryCell.Label + (string.IsNullOrEmpty(entryCell.Placeholder) ? "" : " (" + entryCell.Placeholder + ")"), entryCell.Text), entryCell, entryCell.Label);
                                break;
                            default:
                                Add(Kinds.Cell, CellText(cell), cell);
                                break;
                        }
                    }
                }
            }

            static string Field(string name, string value) => string.IsNullOrEmpty(name) ? value ?? "" : name + " = " + (value ?? "");

            static string CellText(Cell cell)
            {
                switch (cell)
                {
                    case null:
                        return null;
                    case TextCell text:
                        return Join(new[] { text.Text, text.Detail });
                    case SwitchCell toggle:
                        return Join(new[] { toggle.Text, toggle.On ? "on" : "off" });
                    case EntryCell entry:
                        return Join(new[] { entry.Label, entry.Text });
                    case ViewCell view:
                        return view.View == null ? "" : TextsInside(view.View);
                    default:
                        return "";
                }
            }

            static string Join(IEnumerable<string> texts) => string.Join(" | ", texts.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => OneLine(t)));

            /// <summary>The texts a row or a tappable area shows, joined.</summary>
            static string TextsInside(Element element)
            {
                var texts = new List<string>();
                void Collect(Element e)
                {
                    if (e == null || e is VisualElement v && !v.IsVisible)
                        return;
                    switch (e)
                    {
                        case Label label:
                            texts.Add(LabelText(label));
                            return;
                        case Button button:
                            texts.Add(button.Text);
                            return;
                        case Entry entry:
                            texts.Add(entry.IsPassword ? "***" : entry.Text ?? entry.Placeholder);
                            return;
                        case Switch toggle:
                            texts.Add(toggle.IsToggled ? "on" : "off");
                            return;
                    }
                    if (e is View && e.GetType().GetProperty("Source")?.GetValue(e) is ImageSource source)
                    {
                        texts.Add("(" + ImageName(source) + ")");
                        return;
                    }
                    if (e is View && TextProperty(e) is PropertyInfo property)
                        texts.Add((string)property.GetValue(e));
                    foreach (var child in e.LogicalChildren)
                        Collect(child);
                }
                Collect(element);
                return Join(texts);
            }

            static string LabelText(Label label) =>
                label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text))
                : label.TextType == TextType.Html ? Common.Core.Tools.StringExtensions.Html2PlainTextQuick(label.Text) : label.Text;

            static string ImageName(ImageSource source) =>
                source is FileImageSource file ? file.File : source is UriImageSource uri ? uri.Uri?.ToString() : "image";
        }

        /// <summary>A plain string Text property on a control the phone does not otherwise know (a stand-in control).</summary>
        static PropertyInfo TextProperty(object element)
        {
            var property = element.GetType().GetProperty("Text", BindingFlags.Public | BindingFlags.Instance);
            return property != null && property.PropertyType == typeof(string) && property.CanWrite && property.DeclaringType.Assembly != typeof(View).Assembly
                ? property
                : null;
        }

        /// <summary>A control made of real inputs (a lookup's entry and its suggestion list) is read as its parts.</summary>
        static bool HoldsInput(Element element) => element.LogicalChildren.Any(c => c is InputView || HoldsInput(c));

        /// <summary>A view a tap reaches: a tap gesture, or a gesture control (MR.Gestures) with a tap command or handler set.</summary>
        static bool IsTappable(View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || TapNames.Any(n => TapCommand(view, n) != null || TapHandler(view, n) != null);

        static readonly string[] TapNames = { "Tapping", "Tapped" };

        static ICommand TapCommand(View view, string name) => view.GetType().GetProperty(name + "Command")?.GetValue(view) as ICommand;

        /// <summary>The handlers of a field-like event such as Tapping.</summary>
        static Delegate TapHandler(View view, string name)
        {
            if (view.GetType().GetEvent(name) == null)
                return null;
            for (var type = view.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field.GetValue(view) as Delegate;
            }
            return null;
        }
    }
}
