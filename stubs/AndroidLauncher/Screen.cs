// Stand-in for the device's touch screen: a person reads the front page as lines and taps, types and scrolls
// by typing commands. Each command runs on the main thread, as a touch does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Headless;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidLauncher
{
    public static class Screen
    {
        public const string Help =
            "commands: screen | tap N | type N text | done N | row N i | scroll N | back | alert yes|no | sheet text | prompt text\n" +
            "  | push key=value ... (a notification pushed and opened: its extras, e.g. MsgType=productguid MsgValue=<guid>) | quit\n" +
            "  (N: a number from the last 'screen', or a view's name; row: the list's i-th item is tapped; scroll: the list's last row comes into view)";

        /// <summary>What the last 'screen' showed, by number.</summary>
        static readonly List<Element> shown = new List<Element>();

        /// <summary>Runs one command line on the main thread; false when the person quits.</summary>
        public static bool Run(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return true;
            }
            var verb = parts[0].ToLowerInvariant();
            switch (verb)
            {
                case "quit":
                    return false;
                case "alert":
                    HeadlessHost.AnswerNextAlert(parts.Length > 1 && parts[1] == "yes");
                    return true;
                case "sheet":
                    HeadlessHost.AnswerNextActionSheet(string.Join(" ", parts.Skip(1)));
                    return true;
                case "prompt":
                    HeadlessHost.AnswerNextPrompt(string.Join(" ", parts.Skip(1)));
                    return true;
                case "push":
                    var extras = line.Trim().Split(' ').Skip(1).Where(p => p.Contains("=")).ToDictionary(p => p.Substring(0, p.IndexOf('=')), p => p.Substring(p.IndexOf('=') + 1));
                    CN.Jpush.Android.Api.JPushServer.OpenNotification("好物购", "新消息", extras);
                    return true;
            }
            HeadlessHost.Queue.Post(() =>
            {
                try
                {
                    Touch(verb, parts);
                }
                catch (Exception e)
                {
                    Console.WriteLine("screen: " + e.Message);
                }
            });
            return true;
        }

        static void Touch(string verb, string[] parts)
        {
            switch (verb)
            {
                case "screen":
                    Show();
                    return;
                case "back":
                    HeadlessHost.TopActivity?.OnBackPressed();
                    return;
            }
            var target = parts.Length > 1 ? Find(parts[1]) : null;
            if (target == null)
            {
                Console.WriteLine(Help);
                return;
            }
            var text = parts.Length > 2 ? parts[2] : "";
            switch (verb)
            {
                case "tap":
                    if (target is Button button)
                    {
                        button.SendClicked();
                    }
                    foreach (var tap in ((View)target).GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        tap.SendTapped((View)target);
                    }
                    break;
                case "type":
                    if (target is InputView input)
                    {
                        input.Text = text;
                    }
                    break;
                case "done":
                    (target as Entry)?.SendCompleted();
                    break;
                case "row":
                    ((ListView)target).NotifyRowTapped(int.Parse(text), null);
                    break;
                case "scroll":
                    var list = (ListView)target;
                    var last = Items(list).LastOrDefault();
                    if (last != null)
                    {
                        list.SendCellAppearing(Realize(list, last));
                    }
                    break;
                default:
                    Console.WriteLine(Help);
                    break;
            }
        }

        static Element Find(string key)
        {
            if (int.TryParse(key, out var number))
            {
                return number >= 0 && number < shown.Count ? shown[number] : null;
            }
            names.Clear();
            var page = FrontPage.Current;
            return page == null ? null : new[] { page }.Concat(Descendants(page)).FirstOrDefault(e => NameOf(e) == key);
        }

        /// <summary>Prints the front page: each visible label, button, input, list and tappable view, numbered.</summary>
        static void Show()
        {
            shown.Clear();
            names.Clear();
            var page = FrontPage.Current;
            if (page == null)
            {
                Console.WriteLine("(nothing on screen)");
                return;
            }
            Console.WriteLine("PAGE: " + page.GetType().FullName + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\""));
            Print(page, 1);
        }

        static void Print(Element element, int depth)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                PrintOne(child, depth);
            }
        }

        /// <summary>One element and what is inside it (a list: its header, then its rows as the platform shows them).</summary>
        static void PrintOne(Element child, int depth)
        {
            if (child is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var line = Describe(child);
            var next = depth;
            if (line != null)
            {
                Console.WriteLine(new string(' ', depth * 2) + "[" + shown.Count + "] " + line);
                shown.Add(child);
                next = depth + 1;
            }
            if (!(child is ListView list))
            {
                Print(child, next);
                return;
            }
            if (list.Header is View header)
            {
                PrintOne(header, next);
            }
            var items = Items(list);
            for (var i = 0; i < items.Count; i++)
            {
                Console.WriteLine(new string(' ', next * 2) + "row " + i + ":");
                var cell = Realize(list, items[i]);
                if (cell is ViewCell viewCell && viewCell.View != null)
                {
                    Print(viewCell, next + 1);
                }
                else if (cell is TextCell textCell)
                {
                    Console.WriteLine(new string(' ', (next + 1) * 2) + textCell.Text + " " + textCell.Detail);
                }
            }
        }

        static string Describe(Element e)
        {
            var name = NameOf(e);
            var label = e.GetType().Name + (name == null ? "" : " " + name);
            var tappable = e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            switch (e)
            {
                case Label l:
                    var text = l.Text ?? string.Concat(l.FormattedText?.Spans.Select(s => s.Text) ?? new string[0]);
                    if (text.Length > 0 && text.All(c => c >= '\uE000' && c <= '\uF8FF'))
                    {
                        // An icon-font glyph: what a person sees of it is its colour.
                        text = "icon " + l.TextColor.ToHex();
                    }
                    return string.IsNullOrWhiteSpace(text) && !tappable ? null : label + ": " + text + (tappable ? " (tap)" : "");
                case Button b:
                    return label + ": " + b.Text + " (tap)";
                case Entry entry:
                    return label + ": \"" + entry.Text + "\"" + (string.IsNullOrEmpty(entry.Placeholder) ? "" : " (" + entry.Placeholder + ")");
                case Editor editor:
                    return label + ": \"" + editor.Text + "\"";
                case WebView web:
                    return label + ": " + (web.Source as UrlWebViewSource)?.Url;
                case ListView list:
                    return label + ": " + Items(list).Count + " rows";
                case Image image:
                    return tappable || name != null ? label + ": " + image.Source + (tappable ? " (tap)" : "") : null;
                case Switch toggle:
                    return label + ": " + (toggle.IsToggled ? "on" : "off");
                case Picker picker:
                    return label + ": " + picker.SelectedItem;
                default:
                    return tappable ? label + " (tap)" : null;
            }
        }

        static List<object> Items(ListView list)
        {
            return ((System.Collections.IEnumerable)list.ItemsSource)?.Cast<object>().ToList() ?? new List<object>();
        }

        /// <summary>The row as the platform shows it: its cell made from the list's template for the item.</summary>
        static Cell Realize(ListView list, object item)
        {
            var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
            var cell = template == null ? new TextCell { Text = item?.ToString() } : (Cell)template.CreateContent();
            cell.BindingContext = item;
            cell.Parent = list;
            return cell;
        }

        static readonly Dictionary<Element, string> names = new Dictionary<Element, string>();

        /// <summary>The x:Name the page's or view's XAML gives the element (the field it is kept in), or null.</summary>
        static string NameOf(Element element)
        {
            if (names.Count == 0 && FrontPage.Current != null)
            {
                foreach (var owner in new[] { FrontPage.Current }.Concat(Descendants(FrontPage.Current)).ToList())
                {
                    foreach (var field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                    {
                        if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(owner) is Element value && !names.ContainsKey(value))
                        {
                            names[value] = field.Name;
                        }
                    }
                }
            }
            return names.TryGetValue(element, out var name) ? name : null;
        }

        static IEnumerable<Element> Descendants(Element root)
        {
            var children = ((IElementController)root).LogicalChildren.ToList();
            if (root is ListView list && list.Header is View header)
            {
                children.Insert(0, header);
            }
            foreach (var child in children)
            {
                yield return child;
                foreach (var below in Descendants(child))
                {
                    yield return below;
                }
            }
        }
    }
}
