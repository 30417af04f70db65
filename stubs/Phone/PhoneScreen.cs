// Stand-in for the phone's display: what the phone shows of the app (the top popup, the top modal page, or the
// current page of MainPage), written as text, one numbered line per visible element, so that the commands of
// PhoneSession can point at them by number.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

// One numbered line of the screen: the element, and the item of a list it belongs to.
internal sealed class ScreenEntry
{
    public Element Element;
    // The CollectionView, CarouselView or ListView whose item holds Element, with that item.
    public Element Owner;
    public object Item;
    public int ItemIndex = -1;
    // The view (or ListView cell) made from the item's template.
    public Element ItemRoot;
    public bool IsItemLine;
}

internal sealed class PhoneScreen
{
    // Item views made from templates, per list and item, so a tap reaches the same views the screen showed.
    sealed class ItemCache
    {
        public readonly Dictionary<object, (DataTemplate Template, View View)> Views =
            new Dictionary<object, (DataTemplate, View)>(new ItemComparer());
    }

    sealed class ItemComparer : IEqualityComparer<object>
    {
        public new bool Equals(object x, object y) =>
            x is ValueType || x is string ? object.Equals(x, y) : ReferenceEquals(x, y);

        public int GetHashCode(object obj) =>
            obj is ValueType || obj is string ? obj.GetHashCode() : RuntimeHelpers.GetHashCode(obj);
    }

    static readonly ConditionalWeakTable<Element, ItemCache> itemCaches = new ConditionalWeakTable<Element, ItemCache>();

    readonly StringBuilder text = new StringBuilder();
    readonly Dictionary<object, Dictionary<Element, string>> fieldNames = new Dictionary<object, Dictionary<Element, string>>();

    public readonly List<ScreenEntry> Entries = new List<ScreenEntry>();
    // Every visible element walked, with or without a line of its own (each gets its renderer as on Android).
    public readonly List<VisualElement> Shown = new List<VisualElement>();
    public Page Page { get; private set; }
    public string Text => text.ToString();

    // The page on top of what the phone shows, and where it comes from.
    public static Page TopPage(out string where)
    {
        var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
        if (popup != null)
        {
            where = "popup";
            return popup;
        }
        var main = Application.Current?.MainPage;
        if (main == null)
        {
            where = "";
            return null;
        }
        var modal = main.Navigation.ModalStack.LastOrDefault();
        if (modal != null)
        {
            where = "modal";
            return CurrentOf(modal, ref where);
        }
        where = "";
        return CurrentOf(main, ref where);
    }

    // The page a container page shows: FlyoutPage's Detail (or Flyout while presented), NavigationPage's and
    // the multi-pages' CurrentPage.
    static Page CurrentOf(Page page, ref string where)
    {
        while (true)
        {
            Page next;
            string step;
            switch (page)
            {
                case FlyoutPage flyout:
                    next = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                    step = flyout.GetType().Name + (flyout.IsPresented ? ".Flyout" : ".Detail");
                    break;
                case NavigationPage nav:
                    next = nav.CurrentPage;
                    step = nav.GetType().Name + " " + nav.Navigation.NavigationStack.Count + " deep";
                    break;
                case IPageContainer<Page> multi:
                    // CarouselPage, TabbedPage: the current one of their child pages.
                    next = multi.CurrentPage;
                    var pages = ((IElementController)page).LogicalChildren.OfType<Page>().ToList();
                    step = page.GetType().Name + " " + (pages.IndexOf(next) + 1) + "/" + pages.Count;
                    break;
                default:
                    return page;
            }
            if (next == null)
                return page;
            where = where.Length == 0 ? step : where + " > " + step;
            page = next;
        }
    }

    public static PhoneScreen Show()
    {
        var screen = new PhoneScreen();
        try
        {
            screen.Print();
        }
        catch (Exception e)
        {
            screen.text.Append("! screen: " + e.GetType().Name + ": " + e.Message + At(e) + "\n");
        }
        return screen;
    }

    void Print()
    {
        Page = TopPage(out var where);
        if (Page == null)
        {
            text.Append("(no page)");
            return;
        }
        text.Append("== ").Append(Page.GetType().Name);
        if (!string.IsNullOrEmpty(Page.Title))
            text.Append(' ').Append(Quote(Page.Title));
        if (where.Length > 0)
            text.Append("  [").Append(where).Append(']');
        if (Page.IsBusy)
            text.Append(" busy");
        text.Append('\n');
        if (Page is ContentPage content)
            Walk(content.Content, 0, null);
        else
            foreach (var child in LogicalChildren(Page))
                Walk(child, 0, null);
    }

    // Walks an element and its visible children; inItem is the entry of the list item it belongs to.
    void Walk(Element element, int depth, ScreenEntry inItem)
    {
        if (element == null)
            return;
        if (element is VisualElement visual && !visual.IsVisible)
            return;
        if (element is VisualElement walked)
            Shown.Add(walked);

        var line = Describe(element);
        if (line != null)
        {
            Add(element, depth, line, inItem);
            depth++;
        }

        switch (element)
        {
            case ListView list:
                WalkListView(list, depth);
                return;
            case CarouselView carousel:
                WalkCarousel(carousel, depth);
                return;
            case ItemsView items:
                WalkItems(items, depth);
                return;
        }
        foreach (var child in Children(element))
            Walk(child, depth, inItem);
    }

    static IEnumerable<Element> Children(Element element)
    {
        switch (element)
        {
            case ContentPage page:
                return One(page.Content);
            case ContentView view:
                return One(view.Content);
            case ScrollView scroll:
                return One(scroll.Content);
            case ContentPresenter presenter:
                return One(presenter.Content);
            case Layout<View> layout:
                return layout.Children;
            case ViewCell cell:
                return One(cell.View);
            default:
                return LogicalChildren(element);
        }
    }

    static IEnumerable<Element> One(Element element) =>
        element == null ? Enumerable.Empty<Element>() : new[] { element };

    static IEnumerable<Element> LogicalChildren(Element element) =>
        ((IElementController)element).LogicalChildren.ToList();

    void Add(Element element, int depth, string line, ScreenEntry inItem)
    {
        var entry = new ScreenEntry { Element = element };
        if (inItem != null)
        {
            entry.Owner = inItem.Owner;
            entry.Item = inItem.Item;
            entry.ItemIndex = inItem.ItemIndex;
            entry.ItemRoot = inItem.ItemRoot;
        }
        Entries.Add(entry);
        text.Append(Entries.Count.ToString().PadLeft(3)).Append(' ').Append(new string(' ', depth * 2)).Append(line);
        if (element is VisualElement visual && !visual.IsEnabled)
            text.Append(" (disabled)");
        text.Append('\n');
    }

    void AddItem(Element owner, object item, int index, int count, object made, int depth, bool selected)
    {
        var root = made as Element;
        var entry = new ScreenEntry { Element = root ?? owner, Owner = owner, Item = item, ItemIndex = index, ItemRoot = root, IsItemLine = true };
        var line = (selected ? "* " : "") + "item " + (index + 1) + "/" + count;
        // A template that throws becomes a line on the screen, with the view's other lines still
        // shown. It does not end the screen with the exception, as rendering it on Android would.
        if (made is Exception failed)
            line += " ! template failed: " + failed.GetType().Name + (index == 0 || !(owner is ItemsView) ? ": " + failed.Message + At(failed) : "");
        else if (root == null)
            line += " " + Quote(item?.ToString());
        Entries.Add(entry);
        text.Append(Entries.Count.ToString().PadLeft(3)).Append(' ').Append(new string(' ', depth * 2)).Append(line).Append('\n');
        if (root != null)
            Walk(root, depth + 1, entry);
    }

    void WalkItems(ItemsView items, int depth)
    {
        var list = Items(items.ItemsSource);
        if (items is StructuredItemsView structured)
            WalkHeaderFooter(structured.Header, structured.HeaderTemplate, items, depth);
        if (list.Count == 0)
        {
            if (items.EmptyView is View empty)
            {
                if (empty.Parent == null)
                    empty.Parent = items;
                Walk(empty, depth, null);
            }
            else if (items.EmptyView != null)
                AddText(items, depth, "(empty) " + Quote(items.EmptyView.ToString()));
        }
        var selectable = items as SelectableItemsView;
        // A grouped list shows each group's header (made from the group) and then the group's items.
        var groups = items is GroupableItemsView grouped && grouped.IsGrouped ? list : null;
        if (groups != null)
            list = groups.SelectMany(g => Items(g as IEnumerable)).ToList();
        var views = Realize(items, list, items.ItemTemplate);
        // Every item gets its line and its view, not only those that fit on the screen as on
        // Android.
        for (int i = 0, g = 0, left = 0; i <= list.Count; i++, left--)
        {
            for (; groups != null && left == 0 && g < groups.Count; left = Items(groups[g++] as IEnumerable).Count)
                WalkHeaderFooter(groups[g], ((GroupableItemsView)items).GroupHeaderTemplate, items, depth);
            if (i == list.Count)
                break;
            bool selected = selectable != null &&
                (selectable.SelectionMode == SelectionMode.Single && Equals(selectable.SelectedItem, list[i]) ||
                 selectable.SelectionMode == SelectionMode.Multiple && selectable.SelectedItems != null && selectable.SelectedItems.Contains(list[i]));
            AddItem(items, list[i], i, list.Count, views[i], depth, selected);
        }
        if (items is StructuredItemsView structured2)
            WalkHeaderFooter(structured2.Footer, structured2.FooterTemplate, items, depth);
        ReachedEnd(items, list.Count);
    }

    // The screen shows a list to its end, as a user scrolling through it would: the list's "remaining items"
    // threshold is reached once for each count of items, after this screen is shown.
    static readonly ConditionalWeakTable<ItemsView, object> endReachedAt = new ConditionalWeakTable<ItemsView, object>();

    static void ReachedEnd(ItemsView items, int count)
    {
        if (items.RemainingItemsThreshold < 0 || count == 0)
            return;
        if (endReachedAt.TryGetValue(items, out var at) && (int)at == count)
            return;
        endReachedAt.AddOrUpdate(items, count);
        Device.BeginInvokeOnMainThread(items.SendRemainingItemsThresholdReached);
    }

    void WalkHeaderFooter(object value, DataTemplate template, ItemsView items, int depth)
    {
        if (value == null)
            return;
        if (value is View view)
        {
            if (view.Parent == null)
                view.Parent = items;
            Walk(view, depth, null);
        }
        else if (template != null)
        {
            var made = Realize(items, new List<object> { value }, template)[0];
            if (made is Element element)
                Walk(element, depth, null);
        }
        else
            AddText(items, depth, Quote(value.ToString()));
    }

    void AddText(Element owner, int depth, string line)
    {
        Entries.Add(new ScreenEntry { Element = owner });
        text.Append(Entries.Count.ToString().PadLeft(3)).Append(' ').Append(new string(' ', depth * 2)).Append(line).Append('\n');
    }

    void WalkCarousel(CarouselView carousel, int depth)
    {
        var list = Items(carousel.ItemsSource);
        if (list.Count == 0)
            return;
        int position = Math.Max(0, Math.Min(carousel.Position, list.Count - 1));
        var views = Realize(carousel, new List<object> { list[position] }, carousel.ItemTemplate);
        AddItem(carousel, list[position], position, list.Count, views[0], depth, false);
    }

    void WalkListView(ListView list, int depth)
    {
        if (list.Header is View header)
            Walk(header, depth, null);
        // Unlike a grouped ListView on Android, this shows neither its rows nor its group headers,
        // only one line.
        if (list.IsGroupingEnabled)
        {
            AddText(list, depth, "(grouped list)");
            return;
        }
        var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
        int count = cells.Count;
        for (int i = 0; i < count; i++)
        {
            var cell = cells[i];
            var item = cell.BindingContext;
            var entry = new ScreenEntry { Element = cell, Owner = list, Item = item, ItemIndex = i, ItemRoot = cell, IsItemLine = true };
            var line = (list.SelectedItem != null && Equals(list.SelectedItem, item) ? "* " : "") + "row " + (i + 1) + "/" + count;
            if (cell is TextCell textCell)
                line += " " + Quote(textCell.Text) + (string.IsNullOrEmpty(textCell.Detail) ? "" : " " + Quote(textCell.Detail));
            else if (!(cell is ViewCell))
                line += " " + cell.GetType().Name;
            Entries.Add(entry);
            text.Append(Entries.Count.ToString().PadLeft(3)).Append(' ').Append(new string(' ', depth * 2)).Append(line).Append('\n');
            if (cell is ViewCell viewCell)
                Walk(viewCell.View, depth + 1, entry);
        }
        if (list.Footer is View footer)
            Walk(footer, depth, null);
    }

    static List<object> Items(IEnumerable source) =>
        source == null ? new List<object>() : source.Cast<object>().ToList();

    // The views of the items made from the template with each item as BindingContext, kept per list and item.
    // Each entry is the item's view, null without a template, or the exception its template threw.
    static List<object> Realize(Element owner, List<object> items, DataTemplate template)
    {
        var cache = itemCaches.GetOrCreateValue(owner);
        var result = new List<object>();
        foreach (var item in items)
        {
            if (template == null)
            {
                result.Add(null);
                continue;
            }
            DataTemplate chosen;
            object content;
            try
            {
                chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, owner) : template;
                if (cache.Views.TryGetValue(item, out var known) && known.Template == chosen)
                {
                    result.Add(known.View);
                    continue;
                }
                content = chosen.CreateContent();
            }
            catch (Exception e)
            {
                result.Add(e);
                continue;
            }
            var view = content as View ?? (content as ViewCell)?.View;
            if (view != null)
            {
                view.BindingContext = item;
                view.Parent = owner;
            }
            cache.Views[item] = (chosen, view);
            result.Add(view);
        }
        return result;
    }

    // The line for an element, or null for a plain container that gets no line of its own.
    string Describe(Element element)
    {
        string name = NameOf(element);
        string head = element.GetType().Name + (string.IsNullOrEmpty(name) ? "" : "#" + name);
        bool tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        string tap = tappable ? " (tap)" : "";
        switch (element)
        {
            case Label label:
                return head + " " + Quote(LabelText(label)) + tap;
            case Button button:
                return head + " " + Quote(button.Text) + (button.ImageSource != null ? " " + Source(button.ImageSource) : "");
            case ImageButton imageButton:
                return head + " " + Source(imageButton.Source);
            case Image image:
                return head + " " + Source(image.Source) + tap;
            case Entry entry:
                return head + " " + Quote(entry.IsPassword ? new string('•', (entry.Text ?? "").Length) : entry.Text) +
                    Placeholder(entry.Placeholder) + (entry.IsFocused ? " (focused)" : "");
            case Editor editor:
                return head + " " + Quote(editor.Text) + Placeholder(editor.Placeholder) + (editor.IsFocused ? " (focused)" : "");
            case SearchBar search:
                return head + " " + Quote(search.Text) + Placeholder(search.Placeholder);
            case Picker picker:
                return head + " " + Quote(picker.Title) + " = " +
                    (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? Quote(picker.Items[picker.SelectedIndex]) : "(none)") +
                    " of " + picker.Items.Count;
            case Switch toggle:
                return head + (toggle.IsToggled ? " [on]" : " [off]");
            case CheckBox check:
                return head + (check.IsChecked ? " [x]" : " [ ]") + tap;
            case RadioButton radio:
                return head + (radio.IsChecked ? " (o) " : " ( ) ") + Quote(radio.Content?.ToString());
            case WebView web:
                return head + " " + WebSource(web.Source);
            case Xamarin.Forms.Platform.Android.NativeViewWrapper wrapper:
                return head + (wrapper.NativeView is Android.Webkit.FullscreenVideoView video ? " video " + video.Video : "");
            case ActivityIndicator busy:
                return head + (busy.IsRunning ? " running" : " idle");
            case ProgressBar progress:
                return head + " " + progress.Progress.ToString("0.##");
            case Slider slider:
                return head + " " + slider.Value;
            case Stepper stepper:
                return head + " " + stepper.Value;
            case ItemsView items:
                return head + " " + Items(items.ItemsSource).Count + " items";
            case ListView list:
                return head + " " + Items(list.ItemsSource).Count + " rows";
            case RefreshView refresh:
                return refresh.IsRefreshing ? head + " refreshing" : Named(head, name, tap);
            case BoxView _:
            case Xamarin.Forms.Shapes.Shape _:
                return name != null || tappable ? head + tap : null;
        }
        var expanded = element.GetType().GetProperty("IsExpanded", typeof(bool));
        if (expanded != null)
            return head + ((bool)expanded.GetValue(element) ? " expanded" : " collapsed");
        if (element is Layout || element is ContentView || element is ContentPresenter || element is ViewCell)
            return Named(head, name, tap);
        return head + tap;
    }

    internal static string At(Exception e)
    {
        var frame = e.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0 && !l.Contains(" Xamarin.Forms.")) ?? "";
        return frame.Length > 0 ? " (" + frame + ")" : "";
    }

    static string Named(string head, string name, string tap) =>
        name != null || tap.Length > 0 ? head + tap : null;

    static string Placeholder(string placeholder) =>
        string.IsNullOrEmpty(placeholder) ? "" : " placeholder " + Quote(placeholder);

    static string LabelText(Label label)
    {
        if (label.FormattedText != null)
            return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
        return label.Text;
    }

    static string Quote(string value) =>
        "\"" + (value ?? "").Replace("\r\n", "⏎").Replace('\n', '⏎').Replace('\r', '⏎') + "\"";

    internal static string Source(ImageSource source)
    {
        switch (source)
        {
            case null:
                return "(no image)";
            case FileImageSource file:
                return file.File;
            case UriImageSource uri:
                return uri.Uri?.ToString() ?? "(no image)";
            case FontImageSource font:
                return "glyph " + Quote(font.Glyph);
            case StreamImageSource stream:
                // ImageSource.FromResource keeps the resource id in the closures behind its Stream function.
                var id = ClosureString(stream.Stream, 4);
                return id != null ? "resource " + id : "(stream image)";
            default:
                return source.ToString();
        }
    }

    static string ClosureString(Delegate function, int depth)
    {
        var target = function?.Target;
        if (target == null || depth == 0)
            return null;
        foreach (var field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            var value = field.GetValue(target);
            if (value is string text && text.Length > 0)
                return text;
            if (value is Delegate inner && ClosureString(inner, depth - 1) is string found)
                return found;
        }
        return null;
    }

    internal static string WebSource(WebViewSource source)
    {
        switch (source)
        {
            case UrlWebViewSource url:
                return url.Url;
            case HtmlWebViewSource html:
                var h = (html.Html ?? "").Replace('\n', ' ').Replace('\r', ' ');
                // A page that holds a video or picture shows it: its source is what the user sees played.
                if (System.Text.RegularExpressions.Regex.Match(h, "<(video|img)[^>]*\\ssrc=\"([^\"]*)\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase) is var media && media.Success)
                    return media.Groups[1].Value.ToLowerInvariant() + " " + System.Net.WebUtility.HtmlDecode(media.Groups[2].Value);
                return "html " + Quote(h.Length > 60 ? h.Substring(0, 60) + "…" : h);
            case null:
                return "(blank)";
            default:
                return source.ToString();
        }
    }

    // x:Name: the StyleId the XAML sets, else the field of the page or view class that holds the element,
    // else its name in a XAML name scope above it.
    string NameOf(Element element)
    {
        if (!string.IsNullOrEmpty(element.StyleId))
            return element.StyleId;
        for (Element owner = element; owner != null; owner = owner.Parent)
        {
            var assembly = owner.GetType().Assembly;
            if (assembly != typeof(Element).Assembly && owner.GetType().Namespace?.StartsWith("Xamarin.Forms") != true &&
                Fields(owner).TryGetValue(element, out var name))
                return name;
            if (NameScope.GetNameScope(owner) is NameScope scope && ScopeName(scope, element) is string scoped)
                return scoped;
        }
        return null;
    }

    Dictionary<Element, string> Fields(object owner)
    {
        if (fieldNames.TryGetValue(owner, out var map))
            return map;
        map = new Dictionary<Element, string>();
        for (var type = owner.GetType(); type != null && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(owner) is Element value && !map.ContainsKey(value))
                    map[value] = field.Name;
        fieldNames[owner] = map;
        return map;
    }

    static readonly FieldInfo scopeNames = typeof(NameScope).GetField("_names", BindingFlags.Instance | BindingFlags.NonPublic);

    static string ScopeName(NameScope scope, Element element)
    {
        if (scopeNames?.GetValue(scope) is IDictionary names)
            foreach (DictionaryEntry pair in names)
                if (ReferenceEquals(pair.Value, element))
                    return pair.Key as string;
        return null;
    }
}
