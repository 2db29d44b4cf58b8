// Stand-in for the phone's screen and the Xamarin.Forms renderers: shows what the phone would (the
// top popup, else the top modal page, else the current page of the NavigationPage), sends Appearing
// and Disappearing when that page changes, prints it as text, shows DisplayAlert and
// DisplayActionSheet, and acts on its elements as a touch would. No layout and no drawing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>
    /// The screen of one running app; commands name elements by the number printed, their x:Name
    /// or the text they show.
    /// </summary>
    public class Screen : IDisposable
    {
        #region Fields

        public const string Syntax =
            "commands: tap N | type N text | pick N index|item | toggle N | date N yyyy-mm-dd | swipe N left|right|up|down |\n" +
            "          menu N [action] | back | up (the navigation bar's arrow) | wait S | help | quit;\n" +
            "          N is the number printed, the x:Name or the text shown (quote it when it has spaces);\n" +
            "          an empty line prints the screen again, a line starting with # is a comment; while a dialog\n" +
            "          is open a line other than wait answers it (a button's number or text, or back).";

        readonly TextWriter output;
        readonly List<Dialog> dialogs = new List<Dialog>();
        Page shown;
        Application attached;

        /// <summary>
        /// A DisplayAlert or DisplayActionSheet on screen: its buttons and how each one answers.
        /// </summary>
        class Dialog
        {
            public string Title;
            public string Message;
            public List<string> Buttons = new List<string>();
            public Action<int> Answer;
            public Action Dismiss;
        }

        /// <summary>
        /// One numbered element of the printed page.
        /// </summary>
        class Item
        {
            public int Number;
            public string Kind;
            public string Name;
            public string Text;
            public string Line;
            public Element Element;
            public ListView List;
            public Cell Cell;
            public bool Enabled = true;
            public bool Tappable;
            public bool Swipeable;
        }

        #endregion

        #region Constructor

        public Screen(TextWriter output = null)
        {
            this.output = output ?? Console.Out;

            // Android's alert dialogs: the newest one is on top and is answered first.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                var dialog = new Dialog { Title = args.Title, Message = args.Message };
                if (args.Accept != null)
                    dialog.Buttons.Add(args.Accept);
                dialog.Buttons.Add(args.Cancel);
                dialog.Answer = i => args.SetResult(args.Accept != null && i == 0);
                dialog.Dismiss = () => args.SetResult(false);
                dialogs.Add(dialog);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                var dialog = new Dialog { Title = args.Title };
                dialog.Buttons.AddRange(args.Buttons ?? Enumerable.Empty<string>());
                if (args.Destruction != null)
                    dialog.Buttons.Add(args.Destruction);
                if (args.Cancel != null)
                    dialog.Buttons.Add(args.Cancel);
                dialog.Answer = i => args.SetResult(dialog.Buttons[i]);
                dialog.Dismiss = () => args.SetResult(null);
                dialogs.Add(dialog);
            });
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
        }

        #endregion

        #region Shown page

        /// <summary>
        /// The page under the popups: the top modal page, else the main page, down to the current
        /// page of a NavigationPage.
        /// </summary>
        public static Page BasePage
        {
            get
            {
                var main = Application.Current?.MainPage;
                if (main == null)
                    return null;
                var modals = main.Navigation.ModalStack;
                var page = modals.Count > 0 ? modals[modals.Count - 1] : main;
                while (page is IPageContainer<Page> container && container.CurrentPage != null)
                    page = container.CurrentPage;
                return page;
            }
        }

        /// <summary>
        /// What the phone shows: the top popup, else the base page.
        /// </summary>
        public static Page ShownPage
        {
            get
            {
                var popups = PopupNavigation.Instance.PopupStack;
                return popups.Count > 0 ? popups[popups.Count - 1] : BasePage;
            }
        }

        /// <summary>
        /// The open dialogs' titles, newest last (for tests).
        /// </summary>
        public IReadOnlyList<string> DialogTitles => dialogs.Select(d => d.Title).ToList();

        /// <summary>
        /// Does what the renderers do when the screen changes: every page and view on it is
        /// platform-enabled (so pending alerts are sent), and a new base page gets Appearing after
        /// the old one gets Disappearing. Popups send their own, and the page under a popup stays
        /// appeared, as with the popup plug-in on Android. Returns whether the base page changed.
        /// </summary>
        public bool Sync()
        {
            // A modal page (the loading page of an upload) may come and go within one step: the
            // renderer sees each change as it happens, so the page under it appears again.
            if (Application.Current != null && Application.Current != attached)
            {
                attached = Application.Current;
                attached.ModalPushed += (s, e) => HostPlatform.MainThread.Post(() => Sync());
                attached.ModalPopped += (s, e) => HostPlatform.MainThread.Post(() => Sync());
            }
            var main = Application.Current?.MainPage;
            if (main != null)
            {
                EnablePlatform(main);
                foreach (var modal in main.Navigation.ModalStack)
                    EnablePlatform(modal);
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                EnablePlatform(popup);

            var page = BasePage;
            if (page == shown)
                return false;
            var old = shown;
            shown = page;
            HostPlatform.MainThread.Do(() =>
            {
                old?.SendDisappearing();
                page?.SendAppearing();
            });
            return true;
        }

        static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
                visual.IsPlatformEnabled = true;
            foreach (var child in element.LogicalChildren)
                EnablePlatform(child);
        }

        /// <summary>
        /// Runs the main thread until it is idle and the shown page no longer changes.
        /// </summary>
        public void Settle()
        {
            var end = DateTime.UtcNow.AddSeconds(30);
            do
            {
                HostPlatform.MainThread.RunUntilIdle();
            }
            while (!HostPlatform.IsClosed && (Sync() || (Spinning(ShownPage) && DateTime.UtcNow < end)));
        }

        /// <summary>
        /// A running activity indicator on screen, with no dialog open: the app is busy (a web
        /// call is starting or running) and the user waits, as on the phone.
        /// </summary>
        bool Spinning(Element element)
        {
            if (dialogs.Count > 0 || element == null || (element is VisualElement visual && !visual.IsVisible))
                return false;
            if (element is ActivityIndicator busy && busy.IsRunning)
                return true;
            return element.LogicalChildren.Any(Spinning);
        }

        #endregion

        #region Printing

        /// <summary>
        /// The shown page as text: title and toolbar, its visible elements numbered, then the
        /// open dialog.
        /// </summary>
        public string Render()
        {
            var text = new StringBuilder();
            var page = ShownPage;
            if (page == null)
                return "(nothing on screen)\n";

            var where = page is Rg.Plugins.Popup.Pages.PopupPage ? "popup over " + Describe(BasePage) : Describe(page);
            text.Append("=== ").Append(string.IsNullOrWhiteSpace(page.Title) ? "(no title)" : page.Title).Append(" === ").Append(where);
            if (UpNavigation(page) != null)
                text.Append("  [up: the bar's back arrow]");
            text.AppendLine();
            foreach (var item in Collect(page))
                text.AppendLine(item.Line);

            if (dialogs.Count > 0)
            {
                var dialog = dialogs[dialogs.Count - 1];
                text.AppendLine("+-- dialog: " + dialog.Title);
                if (!string.IsNullOrEmpty(dialog.Message))
                    text.AppendLine("|   " + dialog.Message.Replace("\n", "\n|   "));
                text.AppendLine("|   " + string.Join("   ", dialog.Buttons.Select((b, i) => "[" + (i + 1) + "] " + b)));
                text.AppendLine("+-- answer with a button's number or text, or back");
            }
            return text.ToString();
        }

        public void Print()
        {
            output.Write(Render());
            output.Flush();
        }

        static string Describe(Page page)
        {
            if (page == null)
                return "";
            var modal = Application.Current.MainPage.Navigation.ModalStack;
            var parent = page.Parent as NavigationPage;
            var place = modal.Any(m => m == page || m == parent) ? "modal" : "page";
            return "(" + place + " " + page.GetType().Name + ")";
        }

        /// <summary>
        /// The NavigationPage whose bar shows a back arrow for the page, if it does.
        /// </summary>
        static NavigationPage UpNavigation(Page page)
        {
            if (page.Parent is NavigationPage navigation && navigation.StackDepth > 1
                && navigation.CurrentPage == page && NavigationPage.GetHasNavigationBar(page) && NavigationPage.GetHasBackButton(page))
                return navigation;
            return null;
        }

        /// <summary>
        /// The toolbar items (in the bar of a NavigationPage, by priority) and the visible
        /// elements in tree order.
        /// </summary>
        List<Item> Collect(Page page)
        {
            var items = new List<Item>();
            var names = Names(page);

            if (page.Parent is NavigationPage && NavigationPage.GetHasNavigationBar(page))
            {
                // Items whose Order is Secondary are listed and tapped like the rest here, while
                // on Android they sit in the bar's overflow menu and take a tap on that menu
                // first.
                foreach (var tool in page.ToolbarItems.OrderBy(t => t.Priority))
                {
                    var icon = SourceText(tool.IconImageSource);
                    var item = Add(items, names, "toolbar", tool, tool.Text, "[" + icon + "]" + (tool.IsEnabled ? "" : " disabled"));
                    item.Text = string.IsNullOrEmpty(tool.Text) ? icon : tool.Text;
                    item.Enabled = tool.IsEnabled;
                    item.Tappable = true;
                }
            }
            Walk(page, items, names, false);
            return items;
        }

        static Item Add(List<Item> items, Dictionary<Element, string> names, string kind, Element element, string text, string detail)
        {
            names.TryGetValue(element, out var name);
            name = element.StyleId ?? name;
            var item = new Item { Number = items.Count(i => i.Number > 0) + 1, Kind = kind, Name = name, Text = text ?? "", Element = element };
            var line = new StringBuilder();
            line.Append(item.Number.ToString().PadLeft(3)).Append(". ").Append(kind);
            if (!string.IsNullOrEmpty(name))
                line.Append(' ').Append(name);
            line.Append(':');
            // A toolbar item without text shows only its icon.
            if (!(element is ToolbarItem) || !string.IsNullOrEmpty(text))
                line.Append(' ').Append(Quote(text));
            if (!string.IsNullOrEmpty(detail))
                line.Append(' ').Append(detail);
            item.Line = line.ToString();
            items.Add(item);
            return item;
        }

        void Walk(Element element, List<Item> items, Dictionary<Element, string> names, bool inTapArea)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var view = element as View;
            // A tap recognizer counts here even on a view whose InputTransparent is set, unlike
            // the phone, where such a view takes no touch and the touch goes to what lies under
            // it.
            var tappable = view != null && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            var swipeable = view != null && view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Any();
            var gestures = (tappable ? " (tap)" : "") + (swipeable ? " (swipe)" : "");
            Item item = null;

            switch (element)
            {
                case Label label:
                    // Inside an area that takes the tap, plain labels are part of the area's text.
                    if (!inTapArea || tappable)
                        item = Add(items, names, "label", label, LabelText(label), gestures.Trim());
                    break;
                case Button button:
                    item = Add(items, names, "button", button, button.Text, button.IsEnabled ? "" : "disabled");
                    item.Enabled = button.IsEnabled;
                    item.Tappable = true;
                    break;
                case Entry entry:
                    item = AddInput(items, names, "entry", entry, entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text, entry.Placeholder);
                    break;
                case Editor editor:
                    item = AddInput(items, names, "editor", editor, editor.Text, editor.Placeholder);
                    break;
                case SearchBar search:
                    item = AddInput(items, names, "search", search, search.Text, search.Placeholder);
                    break;
                case Picker picker:
                    var choices = string.Join(", ", picker.Items.Select((s, i) => i + ": " + s));
                    var chosen = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(" + picker.Title + ")";
                    item = Add(items, names, "picker", picker, chosen, "{" + choices + "}" + (picker.IsEnabled ? "" : " disabled"));
                    item.Enabled = picker.IsEnabled;
                    break;
                case Switch toggle:
                    item = Add(items, names, "switch", toggle, toggle.IsToggled ? "on" : "off", toggle.IsEnabled ? "" : "disabled");
                    item.Enabled = toggle.IsEnabled;
                    break;
                case DatePicker date:
                    item = Add(items, names, "date", date, date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), date.IsEnabled ? "" : "disabled");
                    item.Enabled = date.IsEnabled;
                    break;
                case Image image:
                    if (!inTapArea || tappable || swipeable)
                        item = Add(items, names, "image", image, SourceText(image.Source), gestures.Trim());
                    break;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        Add(items, names, "busy", busy, "(spinning)", "");
                    break;
                case ListView list:
                    AddRows(items, names, list);
                    break;
                default:
                    if (tappable)
                        item = Add(items, names, "area", element, InnerText(element), gestures.Trim());
                    else if (swipeable)
                        item = Add(items, names, "area", element, InnerText(element), gestures.Trim());
                    // Children are listed and can be touched whether or not they lie inside a
                    // ScrollView's visible part or under another view, since nothing here is laid
                    // out; on the phone only what is on screen and on top takes a touch.
                    foreach (var child in element.LogicalChildren)
                        Walk(child, items, names, inTapArea || tappable);
                    break;
            }

            if (item != null)
            {
                item.Tappable |= tappable;
                item.Swipeable = swipeable;
                if (view != null && !view.IsEnabled && (tappable || swipeable))
                    item.Enabled = false;
            }
        }

        static Item AddInput(List<Item> items, Dictionary<Element, string> names, string kind, InputView input, string text, string placeholder)
        {
            var empty = string.IsNullOrEmpty(text);
            var detail = empty && !string.IsNullOrEmpty(placeholder) ? "(placeholder: " + placeholder + ")" : "";
            if (!input.IsEnabled)
                detail = (detail + " disabled").Trim();
            var item = Add(items, names, kind, input, empty ? "" : text, detail);
            item.Text = empty ? placeholder ?? "" : text;
            item.Enabled = input.IsEnabled;
            return item;
        }

        /// <summary>
        /// A list view's rows from its templated cells: text and detail, and the context actions.
        /// </summary>
        static void AddRows(List<Item> items, Dictionary<Element, string> names, ListView list)
        {
            names.TryGetValue(list, out var name);
            var cells = list.TemplatedItems;
            items.Add(new Item { Number = 0, Line = "     list" + (name != null ? " " + name : "") + ": " + cells.Count + " rows" });
            for (var row = 0; row < cells.Count; row++)
            {
                var cell = cells[row];
                string text;
                var detail = "";
                switch (cell)
                {
                    case ImageCell imageCell:
                        text = imageCell.Text;
                        detail = "| " + imageCell.Detail + " [" + SourceText(imageCell.ImageSource) + "]";
                        break;
                    case TextCell textCell:
                        text = textCell.Text;
                        detail = "| " + textCell.Detail;
                        break;
                    case ViewCell viewCell:
                        text = InnerText(viewCell.View);
                        break;
                    default:
                        text = cell.ToString();
                        break;
                }
                if (cell.HasContextActions)
                    detail += " (menu: " + string.Join(", ", cell.ContextActions.Select(m => m.Text)) + ")";
                // A row stays enabled here even when its cell's IsEnabled is false, whereas
                // Xamarin.Forms on Android does not let such a row be clicked.
                var item = new Item { Number = items.Count(i => i.Number > 0) + 1, Kind = "row", Text = text ?? "", Element = cell, List = list, Cell = cell, Tappable = true };
                item.Line = item.Number.ToString().PadLeft(3) + ".   row: " + Quote(text) + " " + detail;
                items.Add(item);
            }
        }

        static string LabelText(Label label)
        {
            return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
        }

        /// <summary>
        /// The visible text inside a view: labels' text and images' sources in brackets.
        /// </summary>
        static string InnerText(Element element)
        {
            var parts = new List<string>();
            void Gather(Element e)
            {
                if (e is VisualElement visual && !visual.IsVisible)
                    return;
                if (e is Label label)
                    parts.Add(LabelText(label));
                else if (e is Image image && image.Source != null)
                    parts.Add("[" + SourceText(image.Source) + "]");
                foreach (var child in e.LogicalChildren)
                    Gather(child);
            }
            if (element != null)
                Gather(element);
            return string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));
        }

        /// <summary>
        /// An image source as the phone would load it: a file name, an address, or an embedded
        /// resource's id (read from the FromResource closure), marked when the app lacks it.
        /// </summary>
        static string SourceText(ImageSource source)
        {
            switch (source)
            {
                case null:
                    return "(no image)";
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case StreamImageSource stream:
                    string resource = null;
                    Assembly assembly = null;
                    var seen = new HashSet<object>();
                    void Search(Delegate d)
                    {
                        var target = d?.Target;
                        if (target == null || !seen.Add(target))
                            return;
                        foreach (var field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        {
                            var value = field.GetValue(target);
                            if (value is string s)
                                resource = s;
                            else if (value is Assembly a)
                                assembly = a;
                            else if (value is Delegate inner)
                                Search(inner);
                        }
                    }
                    Search(stream.Stream);
                    if (resource == null)
                        return "(stream)";
                    if (assembly != null && assembly.GetManifestResourceInfo(resource) == null)
                        return "resource " + resource + " (MISSING from " + assembly.GetName().Name + ")";
                    return "resource " + resource;
                default:
                    return source.ToString();
            }
        }

        static string Quote(string text)
        {
            return "\"" + (text ?? "").Replace("\n", "\\n") + "\"";
        }

        /// <summary>
        /// x:Name of the page's elements: the fields (or properties' backing fields) of the page
        /// class that hold them.
        /// </summary>
        static Dictionary<Element, string> Names(Page page)
        {
            var names = new Dictionary<Element, string>();
            for (var type = page.GetType(); type != null && type != typeof(Page); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(page) is Element element && !names.ContainsKey(element))
                    {
                        var name = field.Name;
                        if (name.StartsWith("<"))
                            name = name.Substring(1, name.IndexOf('>') - 1);
                        names[element] = name;
                    }
                }
            }
            return names;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Carries out one line of input; returns false for quit. Messages for the user (a
        /// refused touch, a bad command) are written to the output.
        /// </summary>
        public bool Execute(string line)
        {
            var go = true;
            HostPlatform.MainThread.Do(() => go = Run(line));
            return go;
        }

        bool Run(string line)
        {
            line = (line ?? "").Trim();
            var (verb, rest) = Split(line);
            verb = verb.ToLowerInvariant();
            if (verb == "quit" || verb == "exit")
                return false;
            if (verb == "help")
            {
                Say(Syntax);
                return true;
            }
            if (line.Length == 0 || line.StartsWith("#"))
                return true;

            // Time passes while a dialog is open; any other line answers it.
            if (dialogs.Count > 0 && verb != "wait")
            {
                AnswerDialog(line);
                return true;
            }

            switch (verb)
            {
                case "back":
                    Back();
                    break;
                case "up":
                    var navigation = ShownPage is Rg.Plugins.Popup.Pages.PopupPage ? null : UpNavigation(ShownPage);
                    if (navigation == null)
                        Say("no back arrow in the bar");
                    else
                        navigation.PopAsync();
                    break;
                case "wait":
                    if (double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                        HostPlatform.MainThread.Run(TimeSpan.FromSeconds(seconds));
                    else
                        Say("wait S: S is a number of seconds");
                    break;
                case "tap":
                case "type":
                case "pick":
                case "toggle":
                case "date":
                case "swipe":
                case "menu":
                    Touch(verb, rest);
                    break;
                default:
                    Say("unknown command \"" + verb + "\"\n" + Syntax);
                    break;
            }
            return true;
        }

        void Say(string message)
        {
            output.WriteLine("[host] " + message);
        }

        /// <summary>
        /// The first word (or quoted words) and the rest of the line.
        /// </summary>
        static (string, string) Split(string text)
        {
            text = text.TrimStart();
            if (text.StartsWith("\""))
            {
                var end = text.IndexOf('"', 1);
                if (end > 0)
                    return (text.Substring(1, end - 1), text.Substring(end + 1).Trim());
            }
            var space = text.IndexOf(' ');
            return space < 0 ? (text, "") : (text.Substring(0, space), text.Substring(space + 1).Trim());
        }

        void AnswerDialog(string line)
        {
            var dialog = dialogs[dialogs.Count - 1];
            if (line.Equals("back", StringComparison.OrdinalIgnoreCase))
            {
                dialogs.Remove(dialog);
                dialog.Dismiss();
                return;
            }
            var index = -1;
            if (int.TryParse(line, out var number) && number >= 1 && number <= dialog.Buttons.Count)
                index = number - 1;
            else
                index = dialog.Buttons.FindIndex(b => string.Equals(b?.Trim(), line.Trim('"'), StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                Say("the dialog is waiting: answer with one of " + string.Join(", ", dialog.Buttons.Select((b, i) => (i + 1) + " (" + b + ")")) + ", or back");
                return;
            }
            dialogs.Remove(dialog);
            dialog.Answer(index);
        }

        /// <summary>
        /// The hardware back button as Android and the popup plug-in handle it: the top popup
        /// first, else the top modal page or the main page (a NavigationPage pops when its page
        /// does not handle it). Unhandled at the first page, Android closes the activity.
        /// </summary>
        void Back()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                // When the popup does not handle back, this stub pops every popup at once, while
                // the popup plug-in on Android removes only the top popup.
                if (!popups[popups.Count - 1].SendBackButtonPressed())
                    PopupNavigation.Instance.PopAllAsync();
                return;
            }
            var main = Application.Current.MainPage;
            var modals = main.Navigation.ModalStack;
            var root = modals.Count > 0 ? modals[modals.Count - 1] : main;
            if (!root.SendBackButtonPressed())
            {
                Say("back was not handled at the first page: Android closes the app's activity");
                HostPlatform.IsClosed = true;
            }
        }

        void Touch(string verb, string rest)
        {
            var (reference, argument) = Split(rest);
            if (reference.Length == 0)
            {
                Say(verb + " needs an element: its number, x:Name or text");
                return;
            }
            var page = ShownPage;
            var items = Collect(page).Where(i => i.Number > 0).ToList();
            Func<Item, bool> can;
            switch (verb)
            {
                case "tap": can = i => i.Tappable; break;
                case "type": can = i => i.Element is InputView; break;
                case "pick": can = i => i.Element is Picker; break;
                case "toggle": can = i => i.Element is Switch; break;
                case "date": can = i => i.Element is DatePicker; break;
                case "swipe": can = i => i.Swipeable; break;
                default: can = i => i.Cell != null && i.Cell.HasContextActions; break;
            }

            var item = Find(items, reference, can);
            if (item == null)
                return;
            if (!can(item))
            {
                Say("element " + item.Number + " (" + item.Kind + ") does not take \"" + verb + "\"");
                return;
            }
            if (!item.Enabled)
            {
                Say("refused: element " + item.Number + " (" + item.Kind + " " + Quote(item.Text) + ") is disabled");
                return;
            }

            switch (verb)
            {
                case "tap":
                    Tap(item);
                    break;
                case "type":
                    ((InputView)item.Element).Text = argument;
                    break;
                case "pick":
                    var picker = (Picker)item.Element;
                    var index = int.TryParse(argument, out var n) ? n : picker.Items.ToList().FindIndex(s => string.Equals(s, argument.Trim('"'), StringComparison.OrdinalIgnoreCase));
                    if (index < 0 || index >= picker.Items.Count)
                        Say("pick: no item \"" + argument + "\"; the items are " + string.Join(", ", picker.Items.Select((s, i) => i + ": " + s)));
                    else
                        picker.SelectedIndex = index;
                    break;
                case "toggle":
                    var toggle = (Switch)item.Element;
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case "date":
                    if (DateTime.TryParseExact(argument, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        ((DatePicker)item.Element).Date = date;
                    else
                        Say("date: give the date as yyyy-mm-dd");
                    break;
                case "swipe":
                    if (!Enum.TryParse<SwipeDirection>(argument, true, out var direction))
                    {
                        Say("swipe: left, right, up or down");
                        break;
                    }
                    var view = (View)item.Element;
                    var recognizers = view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(g => (g.Direction & direction) != 0).ToList();
                    if (recognizers.Count == 0)
                        Say("nothing happens on a swipe " + direction.ToString().ToLowerInvariant());
                    foreach (var recognizer in recognizers)
                        recognizer.SendSwiped(view, direction);
                    break;
                case "menu":
                    var actions = item.Cell.ContextActions;
                    var action = actions.Count == 1 && argument.Length == 0
                        ? actions[0]
                        : actions.FirstOrDefault(m => string.Equals(m.Text, argument.Trim('"'), StringComparison.OrdinalIgnoreCase))
                          ?? (int.TryParse(argument, out var k) && k >= 1 && k <= actions.Count ? actions[k - 1] : null);
                    if (action == null)
                        Say("menu: the row's actions are " + string.Join(", ", actions.Select((m, i) => (i + 1) + ": " + m.Text)));
                    else if (!action.IsEnabled)
                        Say("refused: the action \"" + action.Text + "\" is disabled");
                    else
                        ((IMenuItemController)action).Activate();
                    break;
            }
        }

        /// <summary>
        /// A tap as the renderers deliver it: a button's click, a toolbar item's activation, a list
        /// row's tap, else the view's tap gesture recognizers.
        /// </summary>
        static void Tap(Item item)
        {
            switch (item.Element)
            {
                case Button button:
                    // Only Clicked is raised here; the Android button renderer also raises Pressed
                    // and Released as the finger goes down and up.
                    button.SendClicked();
                    return;
                case ToolbarItem tool:
                    ((IMenuItemController)tool).Activate();
                    return;
                case Cell cell:
                    item.List.NotifyRowTapped(item.List.TemplatedItems.IndexOf(cell), cell);
                    return;
            }
            var view = (View)item.Element;
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped(view);
        }

        /// <summary>
        /// The element a reference names: its number, else its x:Name, else the text it shows
        /// (whole, then part of it), preferring elements that take the command.
        /// </summary>
        Item Find(List<Item> items, string reference, Func<Item, bool> can)
        {
            if (int.TryParse(reference, out var number))
            {
                var numbered = items.FirstOrDefault(i => i.Number == number);
                if (numbered == null)
                    Say("no element " + number + " on the screen");
                return numbered;
            }
            var candidates = items.Where(can).ToList();
            bool Same(string a) => string.Equals((a ?? "").Trim(), reference, StringComparison.OrdinalIgnoreCase);
            var found = candidates.FirstOrDefault(i => Same(i.Name))
                ?? candidates.FirstOrDefault(i => Same(i.Text))
                ?? items.FirstOrDefault(i => Same(i.Name))
                ?? items.FirstOrDefault(i => Same(i.Text));
            if (found != null)
                return found;
            var partial = candidates.Where(i => i.Text.IndexOf(reference, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            if (partial.Count == 1)
                return partial[0];
            if (partial.Count > 1)
                Say("\"" + reference + "\" names several elements: " + string.Join(", ", partial.Select(i => i.Number)));
            else
                Say("no element \"" + reference + "\" on the screen");
            return null;
        }

        #endregion
    }
}
