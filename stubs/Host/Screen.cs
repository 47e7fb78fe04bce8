// Part of the platform head stand-in: the text screen (what the shown page shows) and the commands
// that act on it the way a finger would.
//   [Button]  <link or tappable>  {Placeholder} text  (x) switch label  - list row  # list group
//   !! alert  error: exception on the UI loop  opened: uri the app asked the phone to open
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Bririvo.Host
{
    public partial class HostSession
    {
        public const string Help = "commands: menu | tap TEXT [#N] | type PLACEHOLDER = VALUE | toggle TEXT | pull | back | answer BUTTON | go URL | quit";

        private class Item
        {
            public string Display;
            public string Raw;
        }

        private class Target
        {
            public List<string> Texts;
            public Action Act;
            public Func<bool> IsEnabled;
        }

        private readonly List<Target> _targets = new List<Target>();
        private readonly List<KeyValuePair<string, InputView>> _inputs = new List<KeyValuePair<string, InputView>>();
        private readonly List<KeyValuePair<string, Switch>> _switches = new List<KeyValuePair<string, Switch>>();
        private readonly List<ListView> _lists = new List<ListView>();
        private readonly List<WebView> _webViews = new List<WebView>();
        private readonly HashSet<Element> _consumed = new HashSet<Element>();
        private readonly Dictionary<WebView, string> _webUrls = new Dictionary<WebView, string>();
        private int _openedShown;
        private int _launchedShown;
        private string _lastLabel;

        #region Commands

        private void Command(string command)
        {
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var arg = space < 0 ? string.Empty : command.Substring(space + 1).Trim();
            Scan();
            // A dialog is modal: the page under it takes no taps until it is answered (back dismisses it).
            if (_alerts.Any() && verb != "" && verb != "quit" && verb != "answer" && verb != "back")
            {
                _notes.Add("? answer the alert first");
                return;
            }
            switch (verb)
            {
                case "":
                case "quit":
                    break;
                case "menu":
                    if (App.MainPage is FlyoutPage flyout) flyout.IsPresented = true;
                    else _notes.Add("? no menu here");
                    break;
                case "tap":
                    Tap(arg);
                    break;
                case "type":
                    var equals = arg.IndexOf('=');
                    if (equals < 0) { _notes.Add("? type PLACEHOLDER = VALUE"); break; }
                    var placeholder = arg.Substring(0, equals).Trim();
                    var value = arg.Substring(equals + 1);
                    if (value.StartsWith(" ")) value = value.Substring(1);
                    // A keyboard changes Text one character at a time, and the platform also
                    // raises Focused, Unfocused and Completed. Here the whole value is set at
                    // once, so TextChanged fires only once and those other events never fire.
                    var input = Find(_inputs, placeholder);
                    if (input == null) _notes.Add($"? no entry \"{placeholder}\"");
                    else if (!input.IsEnabled) _notes.Add($"? disabled: \"{placeholder}\"");
                    else input.Text = value;
                    break;
                case "toggle":
                    var toggle = Find(_switches, arg);
                    if (toggle == null) _notes.Add($"? no switch \"{arg}\"");
                    else if (!toggle.IsEnabled) _notes.Add($"? disabled: \"{arg}\"");
                    else toggle.IsToggled = !toggle.IsToggled;
                    break;
                case "pull":
                    var list = _lists.FirstOrDefault(o => o.IsPullToRefreshEnabled);
                    if (list == null) _notes.Add("? nothing to pull here");
                    else list.BeginRefresh();
                    break;
                case "back":
                    // An open drawer closes first (the Android renderer does that), then the pages get the key.
                    if (_alerts.Any()) Dismiss();
                    else if (App.MainPage is FlyoutPage drawer && drawer.IsPresented) drawer.IsPresented = false;
                    else if (!App.MainPage.SendBackButtonPressed()) _notes.Add("(back: nothing to go back to, the app would close)");
                    break;
                case "answer":
                    Answer(arg);
                    break;
                case "go":
                    Go(arg);
                    break;
                default:
                    _notes.Add("? " + Help);
                    break;
            }
        }

        private static T Find<T>(List<KeyValuePair<string, T>> items, string text) where T : class
        {
            return items.FirstOrDefault(o => Same(o.Key, text)).Value
                ?? items.FirstOrDefault(o => o.Key != null && o.Key.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).Value;
        }

        private static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        private void Tap(string text)
        {
            var number = 1;
            var match = Regex.Match(text, @"^(.*?)\s+#(\d+)$");
            if (match.Success)
            {
                text = match.Groups[1].Value;
                number = int.Parse(match.Groups[2].Value);
            }
            var found = _targets.Where(o => o.Texts.Any(t => Same(t, text))).ToList();
            if (!found.Any())
                found = _targets.Where(o => o.Texts.Any(t => t != null && t.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            if (found.Count < number)
                _notes.Add($"? nothing to tap: \"{text}\"");
            else if (!found[number - 1].IsEnabled())
                _notes.Add($"? disabled: \"{text}\"");
            else
                found[number - 1].Act();
        }

        private static IEnumerable<string> Buttons(object alert)
        {
            if (alert is AlertArguments a)
                return new[] { a.Accept, a.Cancel }.Where(o => o != null);
            var sheet = (ActionSheetArguments)alert;
            return (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(o => o != null);
        }

        private void Answer(string button)
        {
            var alert = _alerts.FirstOrDefault(o => Buttons(o).Any(b => Same(b, button)));
            if (alert == null)
            {
                _notes.Add(_alerts.Any() ? $"? no button \"{button}\"" : "? no alert");
                return;
            }
            _alerts.Remove(alert);
            var text = Buttons(alert).First(b => Same(b, button));
            if (alert is AlertArguments a) a.SetResult(text == a.Accept);
            else ((ActionSheetArguments)alert).SetResult(text);
        }

        private void Dismiss()
        {
            var alert = _alerts.Last();
            _alerts.Remove(alert);
            if (alert is AlertArguments a) a.SetResult(false);
            else ((ActionSheetArguments)alert).SetResult(((ActionSheetArguments)alert).Cancel);
        }

        /// <summary>The shown WebView navigates to url, raising Navigating and (unless cancelled) Navigated.</summary>
        private void Go(string url)
        {
            var web = _webViews.FirstOrDefault();
            if (web == null)
            {
                _notes.Add("? no web page here");
                return;
            }
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            ((IWebViewController)web).SendNavigating(navigating);
            if (navigating.Cancel)
            {
                _notes.Add("(navigation cancelled)");
                return;
            }
            // Only the navigation events are raised and nothing is loaded, unlike a real WebView.
            // The new address is kept in _webUrls so that the screen shows it instead of the
            // Source.
            _webUrls[web] = url;
            ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
        }

        #endregion

        #region Screen

        private string Render()
        {
            var lines = new List<string>(_notes);
            _notes.Clear();
            foreach (var error in _context.Errors)
            {
                var at = error.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
                lines.Add($"error: {error.GetType().Name}: {error.Message}" + (at != null ? $" ({at})" : string.Empty));
            }
            _context.Errors.Clear();
            if (_platform != null)
            {
                // Each list is counted on its own, so every address shows once, after the command that opened it.
                lines.AddRange(_platform.OpenedUris.Skip(_openedShown).Concat(_device.LaunchedUris.Skip(_launchedShown)).Select(o => "opened: " + o));
                _openedShown = _platform.OpenedUris.Count;
                _launchedShown = _device.LaunchedUris.Count;
            }
            lines.AddRange(Scan());
            foreach (var alert in _alerts)
            {
                var a = alert as AlertArguments;
                var s = alert as ActionSheetArguments;
                var title = a?.Title ?? s?.Title;
                var message = a != null ? OneLine(a.Message) : null;
                lines.Add("!! " + string.Join(": ", new[] { title, message }.Where(o => !string.IsNullOrEmpty(o)))
                    + " " + string.Join(" ", Buttons(alert).Select(o => $"[{o}]")));
            }
            return string.Join("\n", lines) + "\n";
        }

        /// <summary>Reads the shown page into lines and collects what can be tapped, typed and toggled.</summary>
        private List<string> Scan()
        {
            _targets.Clear();
            _inputs.Clear();
            _switches.Clear();
            _lists.Clear();
            _webViews.Clear();
            _consumed.Clear();
            var lines = new List<string>();
            var page = ShownPage;
            if (page == null) return lines;
            EnablePlatform(App.MainPage);
            SetMessagesContainers();

            var title = $"== {OneLine(page.Title)} ==";
            foreach (var tool in page.ToolbarItems)
            {
                var item = tool;
                title += $" [{item.Text}]";
                _targets.Add(new Target { Texts = new List<string> { item.Text }, Act = () => ((IMenuItemController)item).Activate(), IsEnabled = () => item.IsEnabled });
            }
            lines.Add(title);
            var items = new List<Item>();
            foreach (var child in ((IElementController)page).LogicalChildren)
                Walk(child, items);
            lines.AddRange(items.Select(o => o.Display));
            return lines;
        }

        private void Walk(Element element, List<Item> sink)
        {
            if (element is VisualElement visual && !visual.IsVisible || _consumed.Contains(element)) return;
            switch (element)
            {
                case XamForms.Controls.Calendar calendar:
                    WalkCalendar(calendar, sink);
                    return;
                case Xamarin.Forms.Maps.Map map:
                    Add(sink, "map: " + string.Join("; ", map.Pins.Select(o => o.Label + (o.Address != null ? $" ({o.Address})" : string.Empty))), null);
                    return;
                case WebView web:
                    _webViews.Add(web);
                    Add(sink, "web: " + WebText(web), null);
                    return;
                case ListView list:
                    WalkList(list, sink);
                    return;
                case InputView input:
                    var placeholder = (input as Entry)?.Placeholder ?? (input as SearchBar)?.Placeholder ?? (input as Editor)?.Placeholder;
                    // An entry without placeholder is named by the label above it.
                    _inputs.Add(new KeyValuePair<string, InputView>(string.IsNullOrEmpty(placeholder) ? _lastLabel : placeholder, input));
                    Add(sink, $"{{{placeholder}}} {OneLine(input.Text)}" + Disabled(input), placeholder);
                    return;
                case Switch toggle:
                    var label = SwitchLabel(toggle);
                    _switches.Add(new KeyValuePair<string, Switch>(label, toggle));
                    Add(sink, (toggle.IsToggled ? "(x) " : "( ) ") + label + Disabled(toggle), label);
                    return;
                case Button button:
                    // A real touch on an Android button raises Pressed and Released before
                    // Clicked. Only SendClicked is called here, so handlers of Pressed and
                    // Released never run.
                    AddTappable(sink, $"[{Text(button.Text, button.ImageSource)}]" + Disabled(button), Text(button.Text, button.ImageSource),
                        () => ((IButtonController)button).SendClicked(), () => button.IsEnabled);
                    return;
                case Xamarin.Forms.ImageButton imageButton:
                    AddTappable(sink, $"[{Text(null, imageButton.Source)}]" + Disabled(imageButton), Text(null, imageButton.Source),
                        () => ((IButtonController)imageButton).SendClicked(), () => imageButton.IsEnabled);
                    return;
                case Label text:
                    var value = OneLine(text.FormattedText != null ? string.Concat(text.FormattedText.Spans.Select(o => o.Text)) : text.Text);
                    if (string.IsNullOrWhiteSpace(value)) return;
                    if (IsTappable(text)) AddTappable(sink, $"<{value}>", value, () => SendTapped(text), () => text.IsEnabled);
                    else Add(sink, value, _lastLabel = value);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning) Add(sink, "(loading)", null);
                    return;
            }

            if (element is View view && IsTappable(view))
            {
                var inner = new List<Item>();
                var start = _targets.Count;
                foreach (var child in ((IElementController)element).LogicalChildren)
                    Walk(child, inner);
                var texts = inner.Where(o => o.Raw != null).Select(o => o.Raw).ToList();
                if (_targets.Count > start)
                {
                    // Something inside can be tapped on its own: show the inside as it is.
                    sink.AddRange(inner);
                }
                else
                {
                    if (!texts.Any()) texts.Add(ImageName(view));
                    Add(sink, $"<{string.Join(" | ", texts)}>", string.Join(" | ", texts));
                }
                _targets.Add(new Target { Texts = texts, Act = () => SendTapped(view), IsEnabled = () => view.IsEnabled });
                return;
            }

            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, sink);
        }

        private void WalkList(ListView list, List<Item> sink)
        {
            _lists.Add(list);
            if (list.Header is View header) Walk(header, sink);
            else if (list.Header != null) Add(sink, list.Header.ToString(), list.Header.ToString());
            if (list.IsRefreshing) Add(sink, "(refreshing)", null);
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < cells.Count; g++)
                {
                    var heading = CellItems(cells[g]);
                    var group = cells.GetGroup(g);
                    Add(sink, "# " + string.Join(" | ", heading.Select(o => o.Display)), null);
                    for (var i = 0; i < group.Count; i++)
                        AddRow(list, group[i], g, i, sink);
                }
            }
            else
            {
                for (var i = 0; i < cells.Count; i++)
                    AddRow(list, cells[i], -1, i, sink);
            }
            if (list.Footer is View footer) Walk(footer, sink);
        }

        private void AddRow(ListView list, Cell cell, int group, int index, List<Item> sink)
        {
            var items = CellItems(cell);
            Add(sink, "- " + string.Join(" | ", items.Select(o => o.Display)), null);
            _targets.Add(new Target
            {
                Texts = items.Where(o => o.Raw != null).Select(o => o.Raw).ToList(),
                Act = () =>
                {
                    if (group >= 0) list.NotifyRowTapped(group, index, cell);
                    else list.NotifyRowTapped(index, cell);
                },
                IsEnabled = () => list.IsEnabled && cell.IsEnabled,
            });
        }

        private List<Item> CellItems(Cell cell)
        {
            var items = new List<Item>();
            switch (cell)
            {
                case ViewCell viewCell:
                    if (viewCell.View != null) Walk(viewCell.View, items);
                    break;
                case TextCell textCell:
                    Add(items, OneLine(textCell.Text), textCell.Text);
                    if (!string.IsNullOrEmpty(textCell.Detail)) Add(items, OneLine(textCell.Detail), textCell.Detail);
                    break;
                case SwitchCell switchCell:
                    Add(items, (switchCell.On ? "(x) " : "( ) ") + switchCell.Text, switchCell.Text);
                    break;
                case EntryCell entryCell:
                    Add(items, $"{{{entryCell.Label}}} {entryCell.Text}", entryCell.Label);
                    break;
            }
            return items;
        }

        private void WalkCalendar(XamForms.Controls.Calendar calendar, List<Item> sink)
        {
            var title = calendar.Descendants().OfType<Label>().FirstOrDefault()?.Text;
            foreach (var button in calendar.Descendants().OfType<Button>())
            {
                var day = button;
                _targets.Add(new Target { Texts = new List<string> { day.Text }, Act = () => ((IButtonController)day).SendClicked(), IsEnabled = () => day.IsEnabled });
            }
            var days = string.Join(" ", calendar.DayButtons.Where(o => o.IsEnabled).Select(o => o.Text));
            Add(sink, $"calendar {title} [<] [>] days: {(days.Length > 0 ? days : "none")}"
                + (calendar.SelectedDate.HasValue ? $" selected: {calendar.SelectedDate.Value.Day}" : string.Empty), null);
        }

        private string WebText(WebView web)
        {
            if (_webUrls.TryGetValue(web, out var url)) return url;
            switch (web.Source)
            {
                case UrlWebViewSource source:
                    return source.Url;
                case HtmlWebViewSource html:
                    // A media tag leaves its address as "img:URL" (or video:, source:) among the text.
                    var media = Regex.Replace(html.Html ?? string.Empty, "<(img|video|source)\\b[^>]*?\\bsrc=\"([^\"]*)\"[^>]*>", " $1:$2 ", RegexOptions.IgnoreCase);
                    // A real WebView renders the page. Here the markup is flattened to text: style
                    // and script blocks are dropped, other tags become spaces, entities are
                    // decoded and runs of spaces stay. The result is cut at 300 characters with an
                    // ellipsis.
                    var text = OneLine(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(media, "<(style|script)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase), "<[^>]+>", " ")));
                    return "html: " + (text.Length > 300 ? text.Substring(0, 300) + "…" : text);
                default:
                    return string.Empty;
            }
        }

        /// <summary>The text of the first label beside the switch (the label is then not shown again).</summary>
        private string SwitchLabel(Switch toggle)
        {
            if (toggle.Parent is Layout<View> layout)
            {
                var index = layout.Children.IndexOf(toggle);
                var siblings = layout.Children.Skip(index + 1).Concat(layout.Children.Take(index).Reverse());
                foreach (var sibling in siblings)
                {
                    var label = new[] { sibling }.Concat(sibling.Descendants()).OfType<Label>().FirstOrDefault(o => !string.IsNullOrWhiteSpace(o.Text));
                    if (label != null)
                    {
                        _consumed.Add(label);
                        return OneLine(label.Text);
                    }
                }
            }
            return string.Empty;
        }

        private void Add(List<Item> sink, string display, string raw) => sink.Add(new Item { Display = display, Raw = raw });

        private void AddTappable(List<Item> sink, string display, string raw, Action act, Func<bool> isEnabled)
        {
            Add(sink, display, raw);
            _targets.Add(new Target { Texts = new List<string> { raw }, Act = act, IsEnabled = isEnabled });
        }

        private static bool IsTappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        private static void SendTapped(View view)
        {
            // Every TapGestureRecognizer fires once, whatever its NumberOfTapsRequired. On a
            // device, a recognizer that asks for two taps fires only after a double tap.
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped(view);
        }

        private static string Disabled(VisualElement view) => view.IsEnabled ? string.Empty : " (disabled)";

        private static string OneLine(string text) => text == null ? string.Empty : Regex.Replace(text.Trim(), @"\s*\n\s*", " / ").Replace("\r", string.Empty);

        private static string Text(string text, ImageSource image) => !string.IsNullOrEmpty(text) ? OneLine(text) : SourceName(image) ?? "button";

        private static string SourceName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return System.IO.Path.GetFileNameWithoutExtension(file.File);
                case UriImageSource uri:
                    return uri.Uri != null ? System.IO.Path.GetFileName(uri.Uri.AbsolutePath) : null;
                default:
                    return null;
            }
        }

        /// <summary>A name for a tappable view without text: the file of the first image inside.</summary>
        private static string ImageName(View view)
        {
            foreach (var element in new Element[] { view }.Concat(view.Descendants()))
            {
                var source = (element as Image)?.Source ?? (element as FFImageLoading.Forms.CachedImage)?.Source;
                var name = SourceName(source);
                if (name != null) return name;
            }
            return "image";
        }

        #endregion
    }
}
