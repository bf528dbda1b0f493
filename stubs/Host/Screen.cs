/*
 * Stand-in for the phone's screen and touch: shows the current page as text, every visible
 * element numbered, and turns typed commands into what a renderer does with a touch, through
 * Xamarin.Forms' own element interfaces. Alerts wait on the screen for an answer.
 */
using System.Globalization;
using System.Reflection;
using System.Text;
using MobileTime_vNext.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MobileTime_vNext.StandIn
{
    public class Screen
    {
        public const string Commands = "tap N | type N TEXT | focus N | pick N ITEM | select N | action N NAME | refresh N | toggle N | date N M/D/YYYY | time N H:MM | tab NAME | back | answer yes|no|ok | login USER PASSWORD | network on|off | quit";

        readonly Phone phone;
        readonly List<object> numbered = new List<object>();
        readonly List<string> notes = new List<string>();
        readonly Dictionary<StreamImageSource, string> images = new Dictionary<StreamImageSource, string>();
        List<Page> shownPath = new List<Page>();
        int openedShown;

        public Screen(Phone phone) { this.phone = phone; }

        /// <summary>Alerts the app raised, oldest first; the first one waits for an answer.</summary>
        public List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        public void Note(string text) => notes.Add(text);

        public string Render()
        {
            var text = new StringBuilder();
            numbered.Clear();
            var root = Application.Current.MainPage;
            var path = new List<Page>();
            for (Page page = root.Navigation.ModalStack.LastOrDefault() ?? root; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
            {
                page.IsPlatformEnabled = true;
                path.Add(page);
            }
            Show(path);
            if (root is TabbedPage tabs)
                text.AppendLine("Tabs: " + string.Join("  ", tabs.Children.Select(t => t == tabs.CurrentPage ? "[" + t.Title + "]" : t.Title)));
            var leaf = path.Last();
            text.AppendLine("== " + (leaf.Title ?? leaf.GetType().Name) + " ==" + (path.Count > 2 && path[path.Count - 2] is NavigationPage nav && nav.StackDepth > 1 ? "   (back)" : ""));
            foreach (var item in path.SelectMany(p => p.ToolbarItems))
                text.AppendLine(Number(item) + " Toolbar: " + item.Text + (item.IsEnabled ? "" : " (disabled)"));
            Walk(leaf, text);
            foreach (var uri in phone.Platform.OpenedUris.Skip(openedShown))
                notes.Add("Opened " + uri);
            openedShown = phone.Platform.OpenedUris.Count;
            foreach (var note in notes)
                text.AppendLine("* " + note);
            if (Alerts.Count > 0)
            {
                var alert = Alerts[0];
                text.AppendLine("ALERT " + alert.Title + ": " + alert.Message + "   [" + string.Join(" / ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)) + "]");
            }
            return text.ToString();
        }

        /// <summary>Pages that leave the screen disappear and pages that come on it appear, as on a phone.</summary>
        void Show(List<Page> path)
        {
            foreach (var gone in shownPath.Where(p => !path.Contains(p)).Reverse())
                ((IPageController)gone).SendDisappearing();
            foreach (var page in path)
                ((IPageController)page).SendAppearing();
            shownPath = path;
        }

        bool inRow;

        string Number(object element)
        {
            if (inRow) return "-";
            numbered.Add(element);
            return "[" + numbered.Count + "]";
        }

        void Walk(Element element, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var off = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            switch (element)
            {
                case Label label:
                    if (!string.IsNullOrEmpty(label.Text)) text.AppendLine(label.Text);
                    return;
                case Entry entry:
                    text.AppendLine(Number(entry) + " Entry: " + Shown(entry.Text, entry.Placeholder) + off);
                    return;
                case Editor editor:
                    text.AppendLine(Number(editor) + " Editor: " + Shown(editor.Text, editor.Placeholder) + off);
                    return;
                case SearchBar search:
                    text.AppendLine(Number(search) + " Search: " + Shown(search.Text, search.Placeholder) + off);
                    return;
                case Button button:
                    text.AppendLine(Number(button) + " Button: " + Describe(button) + off);
                    return;
                case ImageButton imageButton:
                    text.AppendLine(Number(imageButton) + " ImageButton: " + Describe(imageButton.Source) + off);
                    return;
                case Picker picker:
                    text.AppendLine(Number(picker) + " Picker: " + (picker.SelectedItem == null ? "(" + picker.Title + ")" : picker.Items[picker.SelectedIndex]) + "   of: " + string.Join(", ", picker.Items) + off);
                    return;
                case Switch toggle:
                    text.AppendLine(Number(toggle) + " Switch: " + (toggle.IsToggled ? "on" : "off") + off);
                    return;
                case DatePicker date:
                    text.AppendLine(Number(date) + " Date: " + date.Date.ToString(date.Format, CultureInfo.InvariantCulture) + off);
                    return;
                case TimePicker time:
                    text.AppendLine(Number(time) + " Time: " + DateTime.Today.Add(time.Time).ToString(time.Format, CultureInfo.InvariantCulture) + off);
                    return;
                case Image image:
                    if (image.Source != null) text.AppendLine(Number(image) + " Image: " + Describe(image.Source));
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) text.AppendLine("(busy)");
                    return;
                case ListView list:
                    text.AppendLine(Number(list) + " List" + (list.IsPullToRefreshEnabled ? " (pull to refresh)" : "") + ":");
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (int i = 0; i < cells.Count; i++)
                    {
                        var row = new StringBuilder();
                        inRow = true;
                        if (cells[i] is ViewCell cell) Walk(cell.View, row);
                        inRow = false;
                        var actions = cells[i].ContextActions.Count > 0 ? "   {" + string.Join(", ", cells[i].ContextActions.Select(a => a.Text)) + "}" : "";
                        text.AppendLine("  " + Number(cells[i]) + " " + row.ToString().Trim().Replace(Environment.NewLine, " | ") + actions);
                    }
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, text);
        }

        static string Shown(string value, string placeholder) =>
            string.IsNullOrEmpty(value) ? "(" + (placeholder ?? "empty") + ")" : "\"" + value + "\"";

        static readonly Dictionary<Color, string> ColorNames = typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.FieldType == typeof(Color)).GroupBy(f => (Color)f.GetValue(null)).ToDictionary(g => g.Key, g => g.First().Name);

        string Describe(Button button)
        {
            var parts = new List<string>();
            if (!string.IsNullOrEmpty(button.Text)) parts.Add(button.Text);
            if (button.ImageSource != null) parts.Add(Describe(button.ImageSource));
            if (button.BackgroundColor != Color.Default && ColorNames.TryGetValue(button.BackgroundColor, out var color)) parts.Add(color);
            return string.Join(" ", parts);
        }

        /// <summary>A file image by its name; a stream image is loaded, as a renderer loads it, and shown by size.</summary>
        string Describe(ImageSource source)
        {
            if (source is FileImageSource file)
                return file.File ?? "(no image)";
            if (source is StreamImageSource stream)
            {
                if (!images.ContainsKey(stream))
                {
                    images[stream] = "(loading)";
                    Pending.Begin();
                    ((IStreamImageSource)stream).GetStreamAsync().ContinueWith(t => phone.Loop.Invoke(() =>
                    {
                        using var loaded = t.IsCompletedSuccessfully ? t.Result : null;
                        images[stream] = loaded == null ? "(no image)" : "picture of " + loaded.Length + " bytes";
                        Pending.End();
                    }));
                }
                return images[stream];
            }
            return source?.ToString() ?? "(no image)";
        }

        public void Execute(string line)
        {
            notes.Clear();
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            var command = words[0].ToLowerInvariant();
            var rest = line.Trim().Substring(words[0].Length).Trim();
            try
            {
                // A back press that no page handles does nothing here, because the bool from
                // SendBackButtonPressed is dropped. On Android, the Forms activity then falls
                // through to the system back action and leaves the app.
                if (command == "quit")
                    phone.Quit = true;
                else if (command == "network")
                    phone.SetNetwork(rest == "on");
                else if (command == "answer")
                    Answer(rest.ToLowerInvariant());
                else if (Alerts.Count > 0)
                    Note("Answer the alert first");
                else if (command == "tab")
                    SwitchTab(rest);
                else if (command == "back")
                    Application.Current.MainPage.SendBackButtonPressed();
                else if (command == "login")
                    phone.SignIn(words.ElementAtOrDefault(1), words.ElementAtOrDefault(2));
                else
                    Touch(command, Element(words.ElementAtOrDefault(1)), words.ElementAtOrDefault(2) ?? "");
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException)
            {
                Note(e.Message + "   Commands: " + Commands);
            }
        }

        object Element(string number)
        {
            if (!int.TryParse(number, out var n) || n < 1 || n > numbered.Count)
                throw new ArgumentException("No element " + number + " on the screen.");
            return numbered[n - 1];
        }

        void Touch(string command, object target, string value)
        {
            switch (command, target)
            {
                // Only SendClicked is raised, so a Button's Pressed and Released events never fire
                // here. The Xamarin.Forms Android and iOS button renderers send Pressed and
                // Released around the click.
                case ("tap", Button button): ((IButtonController)button).SendClicked(); break;
                case ("tap", ImageButton button): ((IButtonController)button).SendClicked(); break;
                case ("tap", ToolbarItem item): if (item.IsEnabled) ((IMenuItemController)item).Activate(); break;
                // Every TapGestureRecognizer fires on one tap command here, whatever its
                // NumberOfTapsRequired. The platform renderers wait for that many taps before they
                // send Tapped.
                case ("tap", Image image): foreach (var tap in image.GestureRecognizers.OfType<TapGestureRecognizer>()) tap.SendTapped(image); break;
                case ("tap", Switch toggle): Toggle(toggle); break;
                case ("tap", Cell cell): Select(cell); break;
                case ("tap", VisualElement field): Focus(field); break;
                case ("focus", VisualElement field): Focus(field); break;
                case ("type", InputView input): Type(input, value); break;
                case ("pick", Picker picker): Pick(picker, value); break;
                case ("select", Cell cell): Select(cell); break;
                case ("action", Cell cell): Action(cell, value); break;
                case ("refresh", ListView list): ((IListViewController)list).SendRefreshing(); break;
                case ("toggle", Switch toggle): Toggle(toggle); break;
                case ("date", DatePicker date): ((IVisualElementController)date).SetValueFromRenderer(DatePicker.DateProperty, DateTime.Parse(value, CultureInfo.InvariantCulture).Date); break;
                case ("time", TimePicker time): ((IVisualElementController)time).SetValueFromRenderer(TimePicker.TimeProperty, DateTime.Parse(value, CultureInfo.InvariantCulture).TimeOfDay); break;
                default: throw new ArgumentException("Can't " + command + " that.");
            }
        }

        VisualElement focused;

        void Focus(VisualElement field)
        {
            if (focused == field) return;
            if (focused != null) ((IVisualElementController)focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            focused = field;
            ((IVisualElementController)field).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        /// <summary>Keys the text in one character at a time, letting the app answer each, as a keyboard does.</summary>
        void Type(InputView input, string value)
        {
            Focus(input);
            var typed = input.Text ?? "";
            if (!value.StartsWith(typed) || value.Length == 0)
                ((IVisualElementController)input).SetValueFromRenderer(InputView.TextProperty, typed = "");
            foreach (var key in value.Substring(typed.Length))
            {
                ((IVisualElementController)input).SetValueFromRenderer(InputView.TextProperty, input.Text + key);
                phone.Loop.RunUntilQuiet(50);
            }
        }

        static void Toggle(Switch toggle) => ((IVisualElementController)toggle).SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);

        static void Pick(Picker picker, string value)
        {
            var index = picker.Items.ToList().FindIndex(i => i.Equals(value, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && int.TryParse(value, out var number))
                index = number - 1;
            if (index < 0 || index >= picker.Items.Count)
                throw new ArgumentException("No item " + value + " in the picker.");
            ((IVisualElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
        }

        static void Select(Cell cell)
        {
            var list = (ListView)cell.Parent;
            ((IListViewController)list).NotifyRowTapped(((ITemplatedItemsView<Cell>)list).TemplatedItems.IndexOf(cell), cell);
        }

        static void Action(Cell cell, string name)
        {
            var item = cell.ContextActions.FirstOrDefault(a => a.Text.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("No action " + name + " on that row.");
            ((IMenuItemController)item).Activate();
        }

        void SwitchTab(string name)
        {
            var tabs = Application.Current.MainPage as TabbedPage ?? throw new ArgumentException("No tabs on the screen.");
            tabs.CurrentPage = tabs.Children.FirstOrDefault(t => t.Title.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("No tab " + name + ".");
        }

        void Answer(string word)
        {
            if (Alerts.Count == 0)
                throw new ArgumentException("No alert to answer.");
            var alert = Alerts[0];
            Alerts.RemoveAt(0);
            alert.SetResult(alert.Accept != null && (word == "yes" || word == alert.Accept.ToLowerInvariant()));
        }
    }
}
