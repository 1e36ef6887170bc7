// Phone stand-in: the screen as text (the top page's visible elements) and the person's commands on it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Essentials = Xamarin.Essentials;

namespace PhoneStandIn
{
    public partial class Phone
    {
        /// <summary>One thing on the screen: what it is, its x:Name, the text that names it, how deep it sits.</summary>
        class Item
        {
            public Element Element;
            public string Kind, Name, Text;
            public int Depth, Row = -1;
            public Element Owner; // a row's ListView or CarouselView
        }

        /// <summary>Runs one command line, lets the app settle, and returns the screen.</summary>
        public string Do(string command)
        {
            var (verb, rest) = Split(command.Trim());
            verb = verb.ToLowerInvariant();
            if (verb == "quit") { Dispose(); return ""; }
            double wait = 0;
            if (verb == "wait" && !double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out wait))
                throw new PhoneInputException("wait N: N seconds");
            return Job(() => Perform(verb, rest), wait, Render);
        }

        /// <summary>The screen as the person sees it now.</summary>
        public string Screen() => Job(() => { }, 0, Render);

        void Perform(string verb, string rest)
        {
            if (Asking && !new[] { "answer", "photo", "scan", "wait", "screen", "push", "" }.Contains(verb))
                throw new PhoneInputException("the app waits for an answer first:\n" + string.Join("\n", QuestionLines()));
            var (name, text) = Split(rest);
            switch (verb)
            {
                case "": case "screen": case "wait": return;
                case "tap": Tap(Find(Unquote(rest), "button", "tap", "row")); return;
                case "type": TypeInto(Find(name, "entry", "password", "editor"), Unquote(text)); return;
                case "pick": Pick(Find(name, "picker", "date", "stepper"), Unquote(text)); return;
                case "back": RunApp(Back); return;
                case "answer": RunApp(() => Answer(Unquote(rest))); return;
                case "photo": case "scan": RunApp(() => Answer(Unquote(rest), verb)); return;
                case "complete":
                    var entry = (Entry)Find(Unquote(rest), "entry", "password").Element;
                    RunApp(entry.SendCompleted);
                    return;
                case "toggle":
                    var toggle = Find(Unquote(rest), "switch", "check").Element;
                    RunApp(() =>
                    {
                        if (toggle is Switch s) s.IsToggled = !s.IsToggled;
                        else if (toggle is CheckBox c) c.IsChecked = !c.IsChecked;
                    });
                    return;
                case "row":
                    var list = Find(name, "list");
                    var row = int.TryParse(text, out var n) ? Items(Top(out _)).FirstOrDefault(i => i.Owner == list.Element && i.Row == n - 1) : null;
                    Tap(row ?? throw new PhoneInputException("row LIST N: no row " + text + " in " + name));
                    return;
                case "menu":
                    var pages = new List<Page>();
                    Chain(Root(), pages);
                    var flyout = pages.OfType<FlyoutPage>().FirstOrDefault() ?? throw new PhoneInputException("this screen has no menu");
                    RunApp(() => flyout.IsPresented = !flyout.IsPresented);
                    return;
                case "push":
                    var data = new Dictionary<string, object>();
                    for (var (word, more) = Split(rest); word != ""; (word, more) = Split(more))
                    {
                        int eq = word.IndexOf('=');
                        if (eq < 1) throw new PhoneInputException("push key=value ...");
                        data[word.Substring(0, eq)] = Unquote(word.Substring(eq + 1));
                    }
                    RunApp(() => Push(data));
                    return;
                default:
                    throw new PhoneInputException("commands: tap NAME, type NAME TEXT, complete NAME, pick NAME ITEM, toggle NAME, row LIST N, "
                        + "back, menu, answer TEXT, photo PATH, scan PATH, push key=value ..., wait N, screen, quit");
            }
        }

        /// <summary>Runs the app's own code: whatever it throws is a crash, not a wrong command.</summary>
        static void RunApp(Action action)
        {
            try { action(); }
            catch (PhoneInputException) { throw; }
            catch (Exception e) { throw new AppException(e); }
        }

        class AppException : Exception
        {
            public AppException(Exception inner) : base(inner.Message, inner) { }
        }

        void Tap(Item item)
        {
            // A disabled element becomes an input error naming it, whereas on a device a tap on it
            // simply does nothing.
            if (item.Element is VisualElement v && !v.IsEnabled)
                throw new PhoneInputException((item.Text ?? item.Name) + " is disabled");
            RunApp(() =>
            {
                if (item.Owner is ListView list)
                    list.NotifyRowTapped(item.Row, list.TemplatedItems[item.Row]);
                else if (item.Owner is CarouselView carousel)
                {
                    // swiping to the card
                    carousel.CurrentItem = carousel.ItemsSource.Cast<object>().ElementAt(item.Row);
                    carousel.Position = item.Row;
                }
                else if (item.Element is Button button)
                    button.SendClicked();
                else if (item.Element is ImageButton imageButton)
                    imageButton.SendClicked();
                else
                    foreach (var tap in ((View)item.Element).GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped((View)item.Element);
            });
        }

        /// <summary>Typing: focus the field, add the text a character at a time (TextChanged each time), leave it.
        /// A dialog the app opens meanwhile takes the keyboard, so typing stops there.</summary>
        void TypeInto(Item item, string text)
        {
            var input = (InputView)item.Element;
            if (!input.IsEnabled || input.IsReadOnly)
                throw new PhoneInputException((item.Name ?? item.Text) + " can't be typed into");
            RunApp(() =>
            {
                input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                // Existing text is wiped before typing starts, unlike a device keyboard, which
                // inserts at the cursor and keeps what is already there.
                if (!string.IsNullOrEmpty(input.Text))
                    input.Text = "";
                foreach (var c in text)
                {
                    if (Asking)
                    {
                        Tell("[phone] typing stopped at \"" + input.Text + "\": the app asks something");
                        break;
                    }
                    if ((input.Text ?? "").Length < input.MaxLength)
                        input.Text = (input.Text ?? "") + c;
                }
                input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            });
        }

        void Pick(Item item, string choice)
        {
            var element = (VisualElement)item.Element;
            Action pick;
            if (element is DatePicker datePicker)
            {
                // The date is given as yyyy-MM-dd text and set directly, instead of being chosen
                // in the platform's calendar dialog.
                if (!DateTime.TryParseExact(choice, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                    throw new PhoneInputException("pick DATEPICKER yyyy-MM-dd");
                pick = () => datePicker.Date = date;
            }
            else if (element is Stepper stepper)
            {
                if (!double.TryParse(choice, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                    throw new PhoneInputException("pick STEPPER number");
                // Any number is set in one step, whereas a device stepper moves only by Increment
                // per press; Stepper itself still keeps the value between Minimum and Maximum.
                pick = () => stepper.Value = value;
            }
            else
            {
                var picker = (Picker)element;
                var items = picker.Items.ToList();
                int index = items.FindIndex(i => Same(i, choice));
                // On a device the person must choose a whole item from the list; here, when no
                // item equals the choice, the first item containing it as text is chosen, so "vis"
                // picks "Visa".
                if (index < 0) index = items.FindIndex(i => i?.IndexOf(choice, StringComparison.OrdinalIgnoreCase) >= 0);
                if (index < 0) throw new PhoneInputException("pick one of: " + string.Join(", ", items));
                pick = () => picker.SelectedIndex = index;
            }
            RunApp(() =>
            {
                element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                pick();
                element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            });
        }

        /// <summary>The hardware back button: the top popup, else the top modal, else the main page; the app may refuse.</summary>
        void Back()
        {
            var popup = Popups().LastOrDefault();
            if (popup != null)
            {
                // A popup that does not handle back itself is popped here, the same way a device's
                // back button closes it.
                if (!popup.SendBackButtonPressed())
                    PopPopup();
            }
            else if (!Root().SendBackButtonPressed())
                Tell("[phone] back on the first page: the app goes to the background");
        }

        /// <summary>The element on the top page named (x:Name, else its text, else its kind: "date", "picker"...) by <paramref name="name"/>, of one of those kinds.</summary>
        Item Find(string name, params string[] kinds)
        {
            name = name.Trim().TrimStart('#');
            var items = Items(Top(out _)).Where(i => kinds.Contains(i.Kind)).ToList();
            // A device taps by position; here the element is looked up on the top page by x:Name,
            // then by exact text, then by a text fragment, then by kind, and the first match wins.
            return items.FirstOrDefault(i => Same(i.Name, name))
                ?? items.FirstOrDefault(i => Same(i.Text, name))
                ?? items.FirstOrDefault(i => i.Text?.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? items.FirstOrDefault(i => Same(i.Kind, name))
                ?? throw new PhoneInputException("no " + string.Join("/", kinds) + " '" + name + "' on this screen");
        }

        // ---- The screen.

        string Render()
        {
            var text = new StringBuilder();
            string layer = null;
            var page = App == null ? null : Top(out layer);
            if (page == null) return "# (no page)\n";
            var kind = page.GetType().Name + (layer != null ? ", " + layer : "");
            text.AppendLine("# " + (string.IsNullOrWhiteSpace(page.Title) ? kind : page.Title + " (" + kind + ")"));
            if (Loading() is string loading) text.AppendLine("(" + loading + ")");
            if (page.IsBusy) text.AppendLine("(busy)");
            foreach (var item in Items(page))
                text.AppendLine(new string(' ', 2 * item.Depth) + Describe(item) + (item.Name != null ? "  #" + item.Name : ""));
            foreach (var line in QuestionLines())
                text.AppendLine(line);
            return text.ToString();
        }

        static string Describe(Item item)
        {
            switch (item.Element)
            {
                case Button b when !b.IsEnabled: return "[button] " + item.Text + " (disabled)";
                case Entry e: return "[" + item.Kind + "] " + (string.IsNullOrEmpty(e.Text) ? "(" + e.Placeholder + ")" : e.IsPassword ? new string('*', e.Text.Length) : "\"" + e.Text + "\"");
                case Editor e: return "[editor] " + (string.IsNullOrEmpty(e.Text) ? "(" + e.Placeholder + ")" : "\"" + e.Text + "\"");
                case Picker p: return "[picker] " + p.Title + ": " + (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "-") + "  {" + string.Join(" | ", p.Items) + "}";
                case DatePicker d: return "[date] " + d.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case Stepper s: return "[stepper] " + s.Value.ToString(CultureInfo.InvariantCulture) + " (" + s.Minimum.ToString(CultureInfo.InvariantCulture) + " to " + s.Maximum.ToString(CultureInfo.InvariantCulture) + ")";
                case Switch s: return "[switch] " + (s.IsToggled ? "on" : "off");
                case CheckBox c: return "[check] " + (c.IsChecked ? "on" : "off");
                case WebView w: return "[web] " + (w.Source as UrlWebViewSource)?.Url;
                case ListView l: return "[list] " + l.TemplatedItems.Count + " rows";
                case CarouselView c: return "[carousel] " + c.ItemsSource?.Cast<object>().Count() + " cards";
            }
            return item.Kind switch
            {
                "label" => item.Text,
                "row" => (item.Row + 1) + ". " + item.Text + (item.Owner is CarouselView c && c.Position == item.Row ? "  (shown)" : ""),
                "busy" => "(busy)",
                _ => "[" + item.Kind + "] " + item.Text,
            };
        }

        /// <summary>The visible elements of a page in order.</summary>
        List<Item> Items(Page page)
        {
            var items = new List<Item>();
            foreach (var child in page?.LogicalChildren ?? Enumerable.Empty<Element>())
                Walk(child, 0, items);
            return items;
        }

        void Walk(Element element, int depth, List<Item> items)
        {
            // Hidden and fully transparent elements are left off the text screen, so they can be
            // neither found nor tapped, matching what a device shows.
            if (element == null || element is VisualElement v && (!v.IsVisible || v.Opacity == 0))
                return;
            bool tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            void Add(string kind, string text) =>
                items.Add(new Item { Element = element, Kind = kind, Name = NameOf(element), Text = text, Depth = depth });
            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    if (tappable || !string.IsNullOrWhiteSpace(text)) Add(tappable ? "tap" : "label", text);
                    return;
                case Button button: Add("button", button.Text ?? FileOf(button.ImageSource)); return;
                case ImageButton imageButton: Add("button", FileOf(imageButton.Source)); return;
                case Entry entry: Add(entry.IsPassword ? "password" : "entry", entry.Placeholder); return;
                case Editor editor: Add("editor", editor.Placeholder); return;
                case Picker picker: Add("picker", picker.Title); return;
                // A date picker or stepper inside a control (e.g. a picker stand-in) goes by that control's name.
                case DatePicker _: Add("date", null); items[items.Count - 1].Name ??= NameOf(element.Parent) ?? NameOf(element.Parent?.Parent); return;
                case Stepper _: Add("stepper", null); items[items.Count - 1].Name ??= NameOf(element.Parent); return;
                case Switch _: Add("switch", null); return;
                case CheckBox _: Add("check", null); return;
                case WebView _: Add("web", null); return;
                case ActivityIndicator indicator: if (indicator.IsRunning) Add("busy", null); return;
                case Image image:
                    if (tappable) Add("tap", FileOf(image.Source));
                    else if (Shown(image.Source) is string shown) Add("image", shown);
                    return;
                case ListView list:
                    Add("list", null);
                    Walk(list.HeaderElement, depth + 1, items);
                    for (int i = 0; i < list.TemplatedItems.Count; i++)
                        AddRow(list.TemplatedItems[i], list, i, depth + 1, items);
                    Walk(list.FooterElement, depth + 1, items);
                    return;
                case CarouselView carousel:
                    // the platform shows the card at Position and makes it the current item
                    var cards = carousel.ItemsSource?.Cast<object>().ToList();
                    if (carousel.CurrentItem == null && carousel.Position < cards?.Count)
                        carousel.SetValueFromRenderer(CarouselView.CurrentItemProperty, cards[carousel.Position]);
                    Add("list", null);
                    int n = 0;
                    foreach (var data in carousel.ItemsSource ?? new object[0])
                    {
                        var template = carousel.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(data, carousel) : carousel.ItemTemplate;
                        if (template?.CreateContent() is View content)
                        {
                            content.BindingContext = data;
                            content.Parent = carousel;
                            AddRow(content, carousel, n++, depth + 1, items);
                        }
                    }
                    return;
            }
            if (tappable)
            {
                Add("tap", FirstText(element));
                depth++;
            }
            foreach (var child in element.LogicalChildren)
                Walk(child, depth, items);
        }

        /// <summary>A list row: its label texts on one line, then what can be used inside it.</summary>
        void AddRow(Element cell, Element owner, int index, int depth, List<Item> items)
        {
            var inner = new List<Item>();
            var root = cell is ViewCell viewCell ? viewCell.View : cell;
            if (cell is TextCell textCell)
                inner.Add(new Item { Kind = "label", Text = string.Join(" | ", new[] { textCell.Text, textCell.Detail }.Where(s => !string.IsNullOrEmpty(s))) });
            else
                Walk(root, depth + 1, inner);
            var texts = inner.Where(i => i.Kind == "label" || i.Kind == "tap").Select(i => i.Text).Where(t => !string.IsNullOrWhiteSpace(t));
            items.Add(new Item { Element = cell, Kind = "row", Name = NameOf(root), Text = string.Join(" | ", texts), Depth = depth, Owner = owner, Row = index });
            items.AddRange(inner.Where(i => i.Kind != "label"));
        }

        static string LabelText(Label label) =>
            (label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text)?.Replace("\r", "").Replace("\n", " / ");

        static string FirstText(Element element)
        {
            foreach (var child in element.LogicalChildren)
            {
                if (child is VisualElement v && !v.IsVisible) continue;
                var text = child is Label label ? LabelText(label) : child is Button button ? button.Text : FirstText(child);
                if (!string.IsNullOrWhiteSpace(text)) return text;
            }
            return null;
        }

        static string FileOf(ImageSource source) => (source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri?.ToString();

        /// <summary>A picture that is not the app's own art: its address or file. One made from a stream (a QR code)
        /// is written to a file in the data folder, named by its content, so that another phone can scan it.</summary>
        static string Shown(ImageSource source)
        {
            if (source is StreamImageSource streamSource && streamSource.Stream?.Invoke(CancellationToken.None).Result is Stream stream)
            {
                using var data = new MemoryStream();
                stream.CopyTo(data);
                var bytes = data.ToArray();
                var file = Path.Combine(Directory.CreateDirectory(Essentials.Platform.DataDirectory).FullName, "image-" + Convert.ToHexString(MD5.HashData(bytes)));
                File.WriteAllBytes(file, bytes);
                return file;
            }
            var name = FileOf(source);
            return source is UriImageSource || Path.IsPathRooted(name) && File.Exists(name) ? name : null;
        }

        static readonly MethodInfo NameOfMethod = typeof(NameScope).GetMethod("NameOf", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>The x:Name XAML gave the element: XF keeps it only in the name scope of the XAML root it belongs to.
        /// A page built in code names its elements by the fields that hold them.</summary>
        static string NameOf(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (NameScope.GetNameScope(e) is NameScope scope && NameOfMethod.Invoke(scope, new object[] { element }) is string name)
                    return name;
            for (var e = element.Parent; e != null; e = e.Parent)
                if (e is Page page)
                    return page.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(f => typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(page) == element)?.Name;
            return null;
        }

        // ---- Command words: a word or a "quoted phrase", then the rest.

        static (string first, string rest) Split(string s)
        {
            s = s.TrimStart();
            if (s.Length == 0) return ("", "");
            int end = s[0] == '"' ? s.IndexOf('"', 1) + 1 : s.IndexOfAny(new[] { ' ', '\t' });
            if (end <= 0) end = s.Length;
            int quote = s.IndexOf('"');
            if (s[0] != '"' && quote >= 0 && quote < end)
            {
                // key="a quoted value" stays one word
                int close = s.IndexOf('"', quote + 1);
                end = close < 0 ? s.Length : Math.Max(end, close + 1);
            }
            return (Unquote(s.Substring(0, end)), s.Substring(end).TrimStart());
        }

        static string Unquote(string s)
        {
            s = s.Trim();
            return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
        }
    }
}
