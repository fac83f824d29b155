// Part of the Android stand-in: what the phone's screen shows, as plain text, and where a finger can
// act on it. Only visible elements are shown; unknown custom views show as their base type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Android.StandIn
{
    sealed class TextScreen
    {
        /// <summary>An element on the screen: the texts it is found by, and what a tap on it does.</summary>
        internal sealed class Node
        {
            public Element Element;
            public string[] Keys;
            public Action Tap;
            public Func<string, bool> TryTap;
            public int Depth;
        }

        readonly StringBuilder text = new StringBuilder();
        internal readonly List<Node> Nodes = new List<Node>();
        internal readonly List<WebView> WebViews = new List<WebView>();
        List<string> parts, texts;
        string lastLabel;
        int depth;

        public TextScreen(List<Page> chain)
        {
            var page = chain.Last();
            text.AppendLine($"== {page.GetType().Name} \"{page.Title}\"" + (page.IsBusy ? " (busy)" : ""));
            foreach (var t in chain.OfType<TabbedPage>())
            {
                foreach (var c in t.Children)
                    Nodes.Add(new Node { Element = c, Keys = new[] { c.Title }, Tap = () => t.CurrentPage = c });
                text.AppendLine("tabs: " + string.Join(" | ", t.Children.Select(c => c == t.CurrentPage ? $"[{c.Title}]" : c.Title)));
            }
            var bar = new List<string>();
            foreach (var f in chain.OfType<FlyoutPage>().Where(f => !f.IsPresented))
            {
                bar.Add("[menu]");
                Nodes.Add(new Node { Element = f, Keys = new[] { "menu" }, Tap = () => f.IsPresented = true });
            }
            foreach (var item in chain.SelectMany(p => p.ToolbarItems).Distinct())
            {
                bar.Add($"[{item.Text}]" + (item.IsEnabled ? "" : " (disabled)"));
                Nodes.Add(new Node { Element = item, Keys = new[] { item.Text, item.AutomationId, item.StyleId }, Tap = ((IMenuItemController)item).Activate });
            }
            if (bar.Count > 0)
                text.AppendLine("toolbar: " + string.Join(" ", bar));
            if (page is ContentPage content)
                Visit(content.Content);
        }

        public string Text => text.ToString();

        void Visit(Element e)
        {
            if (e == null || e is VisualElement v && !v.IsVisible)
                return;
            depth++;
            Show(e);
            depth--;
        }

        void Show(Element e)
        {
            var view = e as View;
            // Only the first TapGestureRecognizer is taken, and a tap later fires it once through
            // SendTapped, whatever its NumberOfTapsRequired. Xamarin.Forms on a phone fires every
            // recognizer whose tap count matches.
            var tap = view?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            var special = Describe(view);
            if (special != null)
            {
                var hook = view.GetType().GetMethod("TapOnScreen", new[] { typeof(string) });
                Line(special, e, null);
                Nodes.Last().TryTap = hook == null ? null : (Func<string, bool>)(s => (bool)hook.Invoke(view, new object[] { s }));
                return;
            }
            switch (e)
            {
                case Button b:
                    Line($"[{b.Text}]" + Disabled(b), e, () => { b.SendPressed(); b.SendReleased(); b.SendClicked(); }, b.Text, b.AutomationId, b.StyleId);
                    return;
                case ImageButton b:
                    Line($"[{b.AutomationId ?? b.StyleId ?? "image"}]" + Disabled(b), e, () => { b.SendPressed(); b.SendReleased(); b.SendClicked(); }, b.AutomationId, b.StyleId);
                    return;
                case Label l:
                    Label(l, tap);
                    return;
                case Entry x:
                    Input("entry", x, x.Placeholder, x.IsPassword ? new string('*', (x.Text ?? "").Length) : x.Text);
                    return;
                case Editor x:
                    Input("editor", x, x.Placeholder, x.Text);
                    return;
                case SearchBar x:
                    Input("search", x, x.Placeholder, x.Text);
                    return;
                case Switch x:
                    Input("switch", x, null, x.IsToggled ? "on" : "off");
                    return;
                case Picker x:
                    Input("picker", x, x.Title, x.SelectedIndex >= 0 && x.SelectedIndex < x.Items.Count ? x.Items[x.SelectedIndex] : "");
                    return;
                case DatePicker x:
                    Input("date", x, null, x.Date.ToString("yyyy-MM-dd"));
                    return;
                case TimePicker x:
                    Input("time", x, null, x.Time.ToString(@"hh\:mm"));
                    return;
                case Slider x:
                    Input("slider", x, null, x.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    return;
                case ActivityIndicator x:
                    if (x.IsRunning)
                        Line("(busy)", e, null);
                    return;
                case WebView x:
                    Web(x);
                    return;
                case ListView x:
                    List(x);
                    return;
                case ItemsView x:
                    Items(x);
                    return;
            }
            var children = ((IElementController)e).LogicalChildren;
            if (tap != null)
                Group(e, "[", "]", " ", () => tap.SendTapped(view), () => { foreach (var c in children) Visit(c); }, e.AutomationId ?? e.StyleId ?? "image");
            else
                foreach (var c in children)
                    Visit(c);
        }

        static string Disabled(VisualElement v) => v.IsEnabled ? "" : " (disabled)";

        /// <summary>Adds an element's line (to the row being collected, if any) and its node; a label names only the control right after it.</summary>
        void Line(string line, Element e, Action tap, params string[] keys)
        {
            Nodes.Add(new Node { Element = e, Tap = tap, Keys = keys.Where(k => !string.IsNullOrWhiteSpace(k)).ToArray(), Depth = depth });
            if (!(e is Label))
                lastLabel = null;
            if (parts != null)
                parts.Add(line);
            else
                text.AppendLine(line);
        }

        void Label(Label l, TapGestureRecognizer tap)
        {
            var spans = l.FormattedText?.Spans.ToList() ?? new List<Span>();
            var s = l.FormattedText != null ? string.Concat(spans.Select(x => x.Text)) : l.Text;
            if (string.IsNullOrWhiteSpace(s))
                return;
            lastLabel = s.Trim();
            texts?.Add(s);
            foreach (var span in spans)
                if (span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer t)
                    Nodes.Add(new Node { Element = l, Keys = new[] { span.Text }, Tap = () => t.SendTapped(l), Depth = depth + 1 });
            var tappable = tap != null || spans.Any(x => x.GestureRecognizers.Count > 0);
            Line(tappable ? $"[{s}]" : s, l, tap == null ? null : (Action)(() => tap.SendTapped(l)), s, l.AutomationId, l.StyleId);
        }

        /// <summary>A control shown as "kind name (id): value", found by placeholder/title, the label before it, x:Name or AutomationId.</summary>
        void Input(string kind, View x, string title, string value)
        {
            var id = x.AutomationId ?? x.StyleId;
            var name = !string.IsNullOrEmpty(title) ? title : lastLabel ?? id ?? "";
            Line($"{kind} {name}{(id == null || id == name ? "" : $" ({id})")}: {value}" + Disabled(x), x, null, title, x.AutomationId, x.StyleId, lastLabel);
        }

        /// <summary>Collects the lines of a list row or tappable group into one line; the node is found by the texts in it.</summary>
        void Group(Element e, string open, string close, string separator, Action tap, Action body, string empty = null)
        {
            var (outerParts, outerTexts) = (parts, texts);
            (parts, texts) = (new List<string>(), new List<string>());
            depth++;
            body();
            depth--;
            var (inner, keys) = (parts, texts);
            (parts, texts) = (outerParts, outerTexts);
            if (inner.Count == 0 && empty == null)
                return;
            texts?.AddRange(keys);
            Line(open + (inner.Count == 0 ? empty : string.Join(separator, inner)) + close, e, tap, keys.Append(string.Join(" ", keys)).Append(empty).ToArray());
        }

        void List(ListView lv)
        {
            Visit(lv.HeaderElement);
            var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            for (int g = 0; g < (lv.IsGroupingEnabled ? items.Count : 1); g++)
            {
                var rows = lv.IsGroupingEnabled ? items.GetGroup(g) : items;
                if (lv.IsGroupingEnabled)
                    Row(rows.HeaderContent, "# ", null);
                for (int i = 0; i < rows.Count; i++)
                {
                    var (cell, group, index) = (rows[i], g, i);
                    Row(cell, "- ", () => { if (lv.IsGroupingEnabled) lv.NotifyRowTapped(group, index, cell); else lv.NotifyRowTapped(index, cell); });
                }
            }
            Visit(lv.FooterElement);
        }

        void Row(Cell cell, string mark, Action tap)
        {
            Group(cell, mark, "", " | ", tap, () =>
            {
                switch (cell)
                {
                    case ViewCell c: Visit(c.View); break;
                    case TextCell c: Texts(c.Text, c.Detail); break;
                    case SwitchCell c: Texts($"{c.Text}: {(c.On ? "on" : "off")}"); break;
                    case EntryCell c: Texts($"{c.Label}: {c.Text}"); break;
                }
            });
        }

        void Texts(params string[] lines)
        {
            foreach (var s in lines.Where(s => !string.IsNullOrWhiteSpace(s)))
            {
                texts.Add(s);
                parts.Add(s);
            }
        }

        /// <summary>CollectionView items, or the current item of a CarouselView, made from the item template.</summary>
        void Items(ItemsView iv)
        {
            var all = iv.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var shown = all;
            if (iv is CarouselView c)
            {
                Line($"carousel {c.Position + 1}/{all.Count}", iv, null, "carousel");
                shown = all.Skip(c.Position).Take(1).ToList();
            }
            foreach (var item in shown)
            {
                var template = iv.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, iv) : iv.ItemTemplate;
                var content = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                content.BindingContext = item;
                content.Parent = iv;
                var select = iv is SelectableItemsView sv && sv.SelectionMode != SelectionMode.None ? () => sv.SelectedItem = item : (Action)null;
                Group(iv, "- ", "", " | ", select, () => Visit(content));
            }
        }

        void Web(WebView w)
        {
            WebViews.Add(w);
            var st = Phone.Current.Web(w);
            var address = st.Address ?? (w.Source as UrlWebViewSource)?.Url;
            Line("web " + address, w, null);
            if (st.Html == null)
                return;
            var hash = address?.IndexOf('#') ?? -1;
            Line("  " + WebPage.Text(st.Html, hash < 0 ? null : address.Substring(hash + 1)), w, null);
            if (WebPage.Form(st.Html) is var (action, method, fields))
                Line("  form:" + string.Concat(fields.Select(f => $" {f.Name}={f.Value}")) + " [submit]", w, null);
        }

        static string Describe(View v)
        {
            for (var t = v?.GetType(); t != null; t = t.BaseType)
                if (Phone.Describers.TryGetValue(t, out var describe))
                    return describe(v);
            return v?.GetType().GetMethod("DescribeOnScreen", Type.EmptyTypes)?.Invoke(v, null) as string;
        }
    }

    /// <summary>Reads a web page's text and its first form.</summary>
    static class WebPage
    {
        const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        /// <summary>The text from the element the address's #fragment names, as a browser scrolls there.</summary>
        public static string Text(string html, string fragment = null)
        {
            // The text starts at the element the fragment names, and everything before it is
            // dropped. A browser only scrolls there and keeps the earlier content above it.
            var at = string.IsNullOrEmpty(fragment) ? null : Regex.Match(html, $@"<[^>]*\bid\s*=\s*[""']?{Regex.Escape(fragment)}[""'\s/>]", Options);
            if (at?.Success == true)
                html = html.Substring(at.Index);
            // Script, style and select blocks are removed whole, so a drop-down's chosen option
            // does not appear in the text, unlike on a rendered page.
            var s = Regex.Replace(html, @"<(script|style|select)\b.*?</\1>", " ", Options);
            s = Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", " ")), @"\s+", " ").Trim();
            // Only the first 400 characters are kept, followed by "...", while a real web view
            // shows the whole page.
            return s.Length > 400 ? s.Substring(0, 400) + "..." : s;
        }

        static string Attribute(string tag, string name) =>
            Regex.Match(tag, $@"\b{name}\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", Options) is var m && m.Success
                ? WebUtility.HtmlDecode(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value)
                : null;

        /// <summary>The first form: its action, method and named fields with their current values.</summary>
        public static (string Action, string Method, List<(string Name, string Value)> Fields)? Form(string html)
        {
            // Only the first form is read, while a browser page can show and submit any of
            // several.
            var form = Regex.Match(html, @"<form\b([^>]*)>(.*?)</form>", Options);
            if (!form.Success)
                return null;
            var fields = new List<(string, string)>();
            foreach (Match m in Regex.Matches(form.Groups[2].Value, @"<input\b[^>]*>|<select\b([^>]*)>(.*?)</select>", Options))
            {
                var name = Attribute(m.Value, "name");
                var type = (Attribute(m.Value, "type") ?? "text").ToLowerInvariant();
                if (name == null || type == "submit" || type == "button" || type == "reset" || (type == "checkbox" || type == "radio") && !Regex.IsMatch(m.Value, @"\bchecked\b", Options))
                    continue;
                var options = Regex.Matches(m.Groups[2].Value, @"<option\b[^>]*>", Options).Cast<Match>().Select(o => o.Value).ToList();
                var option = options.FirstOrDefault(o => Regex.IsMatch(o, @"\bselected\b", Options)) ?? options.FirstOrDefault();
                fields.Add((name, m.Groups[1].Success ? Attribute(option ?? "", "value") ?? "" : Attribute(m.Value, "value") ?? ""));
            }
            return (Attribute(form.Groups[1].Value, "action"), Attribute(form.Groups[1].Value, "method") ?? "get", fields);
        }
    }
}
