// Headless stand-in for the phone that hosts the app: the screen as text (one line an element)
// and the commands that act on what is on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CarouselView.FormsPlugin.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Headless
{
    public sealed partial class HeadlessDevice
    {
        sealed class Node
        {
            public string Kind, Text;          // kind: label button field picker switch slider date list carousel image tap row group
            public Element Element;
            public Node Row, Tap;               // the list row and the innermost tappable element holding it
            public int Group, Index;
            public ListView List;
            public Cell Cell;
            public List<string> Texts = new List<string>();
        }

        List<Node> nodes;
        List<string> lines;
        readonly Stack<Node> taps = new Stack<Node>();

        string Print()
        {
            var page = TopPage(out var chain);
            Scan(page);
            var head = string.Join(" > ", chain.Where(p => !(p is NavigationPage)).Select(p => p.GetType().Name));
            var top = new List<string> { $"== {head}" + (string.IsNullOrEmpty(page?.Title) ? "" : $" \"{page.Title}\"") };
            foreach (var tabs in chain.OfType<TabbedPage>())
                top.Add("tabs: " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? $"[{c.Title}]" : c.Title)));
            return string.Join(Environment.NewLine, top.Concat(lines)) + Environment.NewLine;
        }

        List<Node> Scan(Element root)
        {
            nodes = new List<Node>();
            lines = new List<string>();
            taps.Clear();
            if (root != null) Walk(root, null);
            return nodes;
        }

        Node Add(string kind, Element e, string text, Node row)
        {
            var node = new Node { Kind = kind, Element = e, Text = text ?? "", Row = row, Tap = taps.Count > 0 ? taps.Peek() : null };
            nodes.Add(node);
            return node;
        }

        int Count(string kind) => nodes.Count(n => n.Kind == kind);

        void Line(Node row, string text) => lines.Add((row == null ? "" : "    ") + text);

        void Walk(Element e, Node row)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            bool tappable = e is View v && !(e is Image) && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            if (tappable) taps.Push(Add("tap", e, null, row));
            try { Show(e, row); }
            finally { if (tappable) taps.Pop(); }
        }

        void Show(Element e, Node row)
        {
            switch (e)
            {
                case Label l:
                    var text = l.FormattedText?.ToString() ?? l.Text;
                    if (string.IsNullOrEmpty(text)) return;
                    Add("label", l, text, row).Tap?.Texts.Add(text);
                    if (row != null) row.Texts.Add(text); else Line(null, "label: " + text);
                    return;
                case Button b:
                    // a button without text goes by its icon, or by the image under it (a transparent button on an image)
                    var name = string.IsNullOrEmpty(b.Text) ? (b.ImageSource as FileImageSource)?.File ?? (b.Parent as Layout<View>)?.Children
                        .Where(c => Grid.GetRow(c) - Grid.GetRow(b) is int r && r >= 0 && r < Grid.GetRowSpan(b)
                            && Grid.GetColumn(c) - Grid.GetColumn(b) is int k && k >= 0 && k < Grid.GetColumnSpan(b))
                        .Select(c => ((c as Image)?.Source as FileImageSource)?.File).FirstOrDefault(f => f != null) : b.Text;
                    var caption = string.IsNullOrEmpty(b.Text) ? $"({name})" : b.Text;
                    Add("button", b, name, row);
                    caption += b.IsEnabled ? "" : " (disabled)";
                    if (row != null) row.Texts.Add($"[{caption}]"); else Line(null, "button: " + caption);
                    return;
                case InputView field when field is Entry || field is Editor || field is SearchBar:
                    Add("field", field, field.Placeholder, row);
                    Line(row, $"{field.GetType().Name.ToLowerInvariant()} {Count("field")} [{field.Placeholder}]: {field.Text}");
                    return;
                case Picker p:
                    Add("picker", p, p.Title, row);
                    var chosen = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "-";
                    Line(row, $"picker {Count("picker")} \"{p.Title}\": {chosen} | items: {string.Join(", ", p.Items)}");
                    return;
                case Switch s:
                    Add("switch", s, null, row);
                    Line(row, $"switch {Count("switch")}: {(s.IsToggled ? "on" : "off")}" + (s.IsEnabled ? "" : " (disabled)"));
                    return;
                case Slider s:
                    Add("slider", s, null, row);
                    Line(row, string.Format(CultureInfo.InvariantCulture, "slider {0}: {1:0.##} ({2:0.##}-{3:0.##})", Count("slider"), s.Value, s.Minimum, s.Maximum));
                    return;
                case DatePicker d:
                    Add("date", d, null, row);
                    Line(row, $"date {Count("date")}: {d.Date:yyyy-MM-dd}");
                    return;
                case ActivityIndicator a:
                    if (a.IsRunning) Line(row, "busy");
                    return;
                case Image i:
                    if (!i.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return;
                    var file = (i.Source as FileImageSource)?.File ?? "image";
                    Add("tap", i, file, row).Texts.Add(file);
                    Line(row, $"image: {file} (tap)");
                    return;
                case ListView lv:
                    Add("list", lv, null, row);
                    Line(row, $"list {Count("list")}:");
                    if (lv.Header is View header) Walk(header, null);
                    Rows(lv);
                    return;
                case CarouselViewControl c:
                    Add("carousel", c, null, row);
                    Line(row, $"carousel {Count("carousel")}: position {c.Position} of {c.ItemsSource?.Cast<object>().Count() ?? 0}");
                    break;
            }
            foreach (var child in ((IElementController)e).LogicalChildren.ToList()) Walk(child, row);
        }

        /// <summary>Realizes each row (and group header) through the list's own templates, as a platform would.</summary>
        void Rows(ListView lv)
        {
            var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            if (!lv.IsGroupingEnabled) { for (int i = 0; i < items.Count; i++) Row(lv, items[i], "row", 0, i); return; }
            for (int g = 0; g < items.Count; g++)
            {
                var group = items.GetGroup(g);
                Row(lv, group.HeaderContent, "group", g, -1);
                for (int i = 0; i < group.Count; i++) Row(lv, group[i], "row", g, i);
            }
        }

        void Row(ListView lv, Cell cell, string kind, int group, int index)
        {
            if (cell == null) return;
            var row = Add(kind, cell, null, null);
            row.List = lv; row.Cell = cell; row.Group = group; row.Index = index;
            int at = lines.Count;
            lines.Add(null);
            var saved = taps.ToArray();
            taps.Clear();
            if (cell is ViewCell vc && vc.View != null) Walk(vc.View, row);
            else if (cell is TextCell tc) row.Texts.AddRange(new[] { tc.Text, tc.Detail }.Where(t => !string.IsNullOrEmpty(t)));
            foreach (var t in saved.Reverse()) taps.Push(t);
            row.Text = string.Join(" | ", row.Texts);
            lines[at] = $"  {kind}: {row.Text}";
        }

        // ---- commands ----

        string Command(string verb, string arg)
        {
            Scan(TopPage(out var chain));
            // The value commands (type, pick, toggle, slide, date) set the property without
            // checking IsEnabled, where a disabled control on a phone ignores touch.
            switch (verb)
            {
                case "show": return null;
                case "type":
                    var (field, text) = Find("field", arg);
                    if (field == null) return $"? no field '{arg}'";
                    ((InputView)field.Element).Text = text;
                    (field.Element as SearchBar)?.OnSearchButtonPressed(); // typing in a search bar ends with its search key
                    return null;
                case "tap": return Tap(arg);
                case "pick":
                    var (pickerNode, item) = Find("picker", arg);
                    if (pickerNode == null) return $"? no picker '{arg}'";
                    var picker = (Picker)pickerNode.Element;
                    int found = picker.Items.ToList().FindIndex(x => Same(x, item));
                    if (found < 0) return $"? picker '{picker.Title}' has no item '{item}'";
                    picker.SelectedIndex = found;
                    return null;
                case "toggle":
                    if (!(Nth("switch", arg)?.Element is Switch sw)) return $"? no switch {arg}";
                    sw.IsToggled = !sw.IsToggled;
                    return null;
                case "slide":
                    var slideArgs = arg.Split(' ');
                    if (!(Nth("slider", slideArgs[0])?.Element is Slider slider) || slideArgs.Length < 2) return $"? no slider {arg}";
                    slider.Value = double.Parse(slideArgs[1], CultureInfo.InvariantCulture);
                    return null;
                case "date":
                    var dateArgs = arg.Split(' ');
                    if (!(Nth("date", dateArgs[0])?.Element is DatePicker date) || dateArgs.Length < 2) return $"? no date picker {arg}";
                    date.Date = DateTime.ParseExact(dateArgs[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    return null;
                case "select": return Select(nodes, arg);
                case "menu":
                    var flyout = chain.OfType<FlyoutPage>().LastOrDefault();
                    if (flyout == null) return "? no menu on this screen";
                    if (arg == "") { flyout.IsPresented = true; return null; } // just open it
                    return Select(Scan(flyout.Flyout), arg);
                case "refresh":
                    var list = Nth("list", arg == "" ? "1" : arg)?.Element as ListView;
                    if (list == null) return "? no list to refresh";
                    list.BeginRefresh();
                    return null;
                case "swipe":
                    if (!(Nth("carousel", "1")?.Element is CarouselViewControl carousel)) return "? no carousel";
                    // Jumps straight to the given position, without checking it against the item
                    // count, where a finger swipe moves one page at a time.
                    carousel.Position = int.Parse(arg, CultureInfo.InvariantCulture);
                    return null;
                case "tab":
                    var tabbed = chain.OfType<TabbedPage>().LastOrDefault();
                    var tab = tabbed?.Children.FirstOrDefault(c => Same(c.Title, arg));
                    if (tab == null) return $"? no tab '{arg}'";
                    tabbed.CurrentPage = tab;
                    return null;
                case "back": return Back();
                default: return $"? unknown command '{verb}'";
            }
        }

        Node Nth(string kind, string number)
        {
            var all = nodes.Where(n => n.Kind == kind).ToList();
            return int.TryParse(number, out int i) && i >= 1 && i <= all.Count ? all[i - 1] : null;
        }

        /// <summary>A field or picker named by number or by its placeholder/title, and the rest of the line.</summary>
        (Node, string) Find(string kind, string arg)
        {
            var named = nodes.Where(n => n.Kind == kind && n.Text != "" && (Same(arg, n.Text) || arg.StartsWith(n.Text + " ", StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(n => n.Text.Length).FirstOrDefault();
            if (named != null) return (named, arg.Substring(Math.Min(arg.Length, named.Text.Length + 1)));
            int space = arg.IndexOf(' ');
            var byNumber = Nth(kind, space < 0 ? arg : arg.Substring(0, space));
            return (byNumber, space < 0 ? "" : arg.Substring(space + 1));
        }

        string Tap(string arg)
        {
            var target = Tappable(arg, 1);
            int space = arg.LastIndexOf(' ');
            if (target == null && space > 0 && int.TryParse(arg.Substring(space + 1), out int nth))
                target = Tappable(arg.Substring(0, space), nth);
            switch (target?.Element)
            {
                // A disabled button gives an error line, where a tap on it on a phone just does
                // nothing.
                case Button b when !b.IsEnabled: return $"? button '{b.Text}' is disabled";
                case Button b: b.SendClicked(); return null;
                case View v:
                    // Fires every tap recognizer on the view whatever its NumberOfTapsRequired,
                    // unlike a phone, where a single tap fires only single-tap recognizers.
                    foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(v);
                    return null;
                default: return $"? nothing to tap named '{arg}'";
            }
        }

        /// <summary>The Nth button with that text, else the tappable element holding a label (or image) with
        /// that text, else a list row's button named "ROW TEXT BUTTON TEXT" (or the row's only button).</summary>
        Node Tappable(string text, int nth)
        {
            var found = nodes.Where(n => n.Kind == "button" && Same(n.Text, text)).ToList();
            if (found.Count == 0)
                found = nodes.Where(n => n.Kind == "label" && n.Tap != null && Same(n.Text, text)).Select(n => n.Tap)
                    .Concat(nodes.Where(n => n.Kind == "tap" && n.Element is Image && Same(n.Text, text))).Distinct().ToList();
            if (found.Count == 0)
                found = nodes.Where(n => n.Kind == "button" && n.Row != null && nodes.Any(l => l.Kind == "label" && l.Row == n.Row
                    && (Same(text, l.Text + " " + n.Text) || (Same(text, l.Text) && nodes.Count(o => o.Kind == "button" && o.Row == n.Row) == 1)))).ToList();
            return nth >= 1 && nth <= found.Count ? found[nth - 1] : null;
        }

        /// <summary>Selects a list row as a finger would: SelectedItem, ItemSelected and ItemTapped.</summary>
        static string Select(List<Node> scanned, string text)
        {
            var row = scanned.FirstOrDefault(n => n.Kind == "row" && (Same(n.Text, text) || n.Texts.Any(t => Same(t, text))));
            if (row == null) return $"? no row '{text}'";
            row.List.NotifyRowTapped(row.Group, row.Index, row.Cell);
            return null;
        }

        string Back()
        {
            // The top popup is popped without asking it first, unlike the popup plugin on Android,
            // which lets the popup's back handler keep it open.
            if (PopupNavigation.Instance.PopupStack.Count > 0) { PopupNavigation.Instance.PopAsync(); return null; }
            var modals = App.MainPage.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed()) App.MainPage.Navigation.PopModalAsync();
                return null;
            }
            var open = (TopPage(out var chain) == null ? null : chain).OfType<FlyoutPage>().LastOrDefault(f => f.IsPresented);
            if (open != null) { open.IsPresented = false; return null; } // back closes an open menu first
            return App.MainPage.SendBackButtonPressed() ? null : "back: nothing to go back to (the phone would leave the app)";
        }
    }
}
