// Stands in for the phone's screen and touch: a person drives the headless app with lines of text,
// naming views by their AutomationId or by what they show (`show` lists them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Caltevia.Manager.Mobile.Forms.Services;
using Caltevia.Manager.Mobile.Services;
using FreshMvvm;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;
using AppCheckBox = Caltevia.Manager.Mobile.Forms.Controls.CheckBox;

namespace Caltevia.Manager.Mobile.Host
{
    public class UserInput
    {
        private readonly HeadlessForms forms;

        // The views a CollectionView shows for its items, made as its renderer makes them.
        private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> rows = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        public UserInput(HeadlessForms forms) => this.forms = forms;

        /// <summary>
        /// `show`, `tap NAME`, `type NAME TEXT`, `back`, `pull [NAME]`, `scroll [NAME]` or
        /// `push JSON`, `network ACCESS`; false for any other line, which is then an answer to the next alert.
        /// A NAME is an AutomationId or a shown text ("quoted" where `type` needs it), with `#n`
        /// for the n-th shown view of that name.
        /// </summary>
        public bool Handle(string line)
        {
            var words = line.Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            Action action;
            switch (words[0])
            {
                case "show":
                    action = Show;
                    break;
                case "tap" when rest != "":
                    action = () => Tap(Find(rest));
                    break;
                case "type" when rest != "":
                    var quoted = rest.StartsWith("\"") ? rest.IndexOf('"', 1) : -1;
                    var end = rest.IndexOf(' ', Math.Max(quoted, 0));
                    var name = end < 0 ? rest : rest.Substring(0, end);
                    action = () => { if (Find(name) is InputView input && Enabled(input)) input.Text = end < 0 ? "" : rest.Substring(end + 1); };
                    break;
                case "back":
                    action = Back;
                    break;
                case "pull":
                    action = () => Pull(List(rest));
                    break;
                case "scroll":
                    action = () => Scroll(List(rest));
                    break;
                case "push" when rest != "":
                    action = () => Push(rest);
                    break;
                case "network" when Enum.TryParse(rest, true, out Xamarin.Essentials.NetworkAccess access):
                    // The phone's network comes or goes (the device stand-in's own call).
                    action = () => typeof(Xamarin.Essentials.Connectivity).GetMethod("SetNetworkAccess").Invoke(null, new object[] { access });
                    break;
                default:
                    return false;
            }
            forms.Loop.Invoke(action);
            return true;
        }

        /// <summary>A map's pin, which is no view of its own.</summary>
        private class MapPin
        {
            public Map Map;
            public Pin Pin;
        }

        private void Show()
        {
            forms.Print($"show: {forms.TopPage?.GetType().Name} \"{forms.TopPage?.Title}\"");
            foreach (var view in Views(forms.TopPage).Where(Shown))
            {
                var text = view switch
                {
                    Entry e => $"entry \"{e.Text}\" ({e.Placeholder})",
                    Editor e => $"editor \"{e.Text}\" ({e.Placeholder})",
                    Button b => $"button \"{b.Text}\" {Quoted(File(b.ImageSource))}",
                    ImageButton b => $"image button {Quoted(File(b.Source))}",
                    Image i => $"image {Quoted(File(i.Source))}",
                    Label l when l.FormattedText == null => $"label \"{l.Text}\"",
                    Span s => $"span \"{s.Text}\"",
                    TextCell c => $"row \"{c.Text}\" ({c.Detail})",
                    ToolbarItem t => $"toolbar \"{t.Text}\" {Quoted(File(t.IconImageSource))}",
                    Picker p => $"picker \"{p.Title}\" = \"{Selected(p)}\"",
                    DatePicker d => $"date picker \"{d.Date:d}\"",
                    Xamarin.Forms.CheckBox c => $"check box {(c.IsChecked ? "[x]" : "[ ]")}",
                    Switch s => $"switch {(s.IsToggled ? "on" : "off")}",
                    MapPin p => $"pin \"{p.Pin.Label}\" ({p.Pin.Address}) {p.Pin.Position.Latitude}, {p.Pin.Position.Longitude}",
                    _ => null
                };
                var id = (view as Element)?.AutomationId;
                if (text != null || !string.IsNullOrEmpty(id))
                    forms.Print($"  [{id}] {text?.TrimEnd() ?? view.GetType().Name}" + (Enabled(view) ? "" : " (disabled)"));
            }
        }

        // Shown when it and every view around it is visible.
        private static bool Shown(object view) => view is MapPin pin ? Shown(pin.Map) : Shown(view as Element);

        private static bool Shown(Element element) =>
            element == null || ((element as VisualElement)?.IsVisible != false && Shown(element.Parent));

        // Enabled when it and every view around it is: a disabled view takes the touches of the views in it.
        private static bool Enabled(object view) => view is MapPin pin ? Enabled(pin.Map) : Enabled(view as Element);

        private static bool Enabled(Element element) =>
            element == null || ((element as VisualElement)?.IsEnabled != false && (element as MenuItem)?.IsEnabled != false && Enabled(element.Parent));

        private static string Quoted(string text) => string.IsNullOrEmpty(text) ? "" : $"\"{text}\"";

        private static string File(ImageSource source) => source switch
        {
            FileImageSource file => file.File,
            // An embedded image (ImageSource.FromResource) keeps its resource name only in the
            // delegates that open it: "A.B.Images.name.png" shows as "name.png".
            StreamImageSource stream => string.Join(".", Captured(stream.Stream, 3)?.Split('.').TakeLast(2) ?? new string[0]),
            _ => null
        };

        private static string Captured(Delegate opener, int depth) => opener?.Target == null || depth == 0 ? null :
            opener.Target.GetType().GetFields().Select(f => f.GetValue(opener.Target))
                .Select(v => v as string ?? Captured(v as Delegate, depth - 1)).FirstOrDefault(v => v != null);

        private static string Selected(Picker picker) => picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null;

        /// <summary>What the eye sees of a view: its texts, placeholder, title or image file, and its kind.</summary>
        private static IEnumerable<string> Texts(object view) => Shows(view).Append(Kind(view)).Where(t => !string.IsNullOrEmpty(t));

        /// <summary>The kind of view the eye sees, which names it too.</summary>
        private static string Kind(object view) => view switch
        {
            Button _ => "button",
            ImageButton _ => "image button",
            Image _ => "image",
            Picker _ => "picker",
            DatePicker _ => "date picker",
            Xamarin.Forms.CheckBox _ => "check box",
            Switch _ => "switch",
            Entry _ => "entry",
            Editor _ => "editor",
            SearchBar _ => "search bar",
            _ => null
        };

        private static IEnumerable<string> Shows(object view) => view switch
        {
            Button b => new[] { b.Text, File(b.ImageSource) },
            ImageButton b => new[] { File(b.Source) },
            Image i => new[] { File(i.Source) },
            Label l => new[] { l.Text },
            Span s => new[] { s.Text },
            InputView i => new[] { i.Text, (i as Entry)?.Placeholder ?? (i as Editor)?.Placeholder },
            TextCell c => new[] { c.Text, c.Detail },
            ToolbarItem t => new[] { t.Text, File(t.IconImageSource) },
            Picker p => new[] { p.Title, Selected(p) },
            MapPin p => new[] { p.Pin.Label },
            AppCheckBox c => new[] { c.Text },
            _ => new string[0]
        };

        /// <summary>The n-th shown view (NAME#n, from 1) whose AutomationId or shown text is the name.</summary>
        private object Find(string name)
        {
            var hash = name.LastIndexOf('#');
            var n = 1;
            var numbered = hash > 0 && int.TryParse(name.Substring(hash + 1), out n);
            var wanted = (numbered ? name.Substring(0, hash) : name).Trim('"');
            var found = Views(forms.TopPage).Where(Shown)
                .Where(v => (v as Element)?.AutomationId == wanted || Texts(v).Contains(wanted))
                .Skip(n - 1).FirstOrDefault();
            if (found == null)
                forms.Print($"not found: {name}");
            return found;
        }

        /// <summary>
        /// A touch as the platform delivers it: a wrapping view passes it to its content, an
        /// input-transparent one to the view it lies on; a disabled view takes it and does nothing;
        /// a button clicks, a picker opens, a check box or switch toggles, a pin clicks its info
        /// window; else the nearest tap gesture, the app's check box or list row on the view or
        /// around it takes it.
        /// </summary>
        private void Tap(object view)
        {
            while (view is ContentView { Content: { } content } wrapper && wrapper.GestureRecognizers.Count == 0)
                view = content;
            // An input-transparent view lets the touch through to the view it lies on.
            while (view is VisualElement { InputTransparent: true } transparent)
                view = transparent.Parent;
            if (view == null || !Enabled(view))
            {
                if (view != null)
                    forms.Print("disabled");
                return;
            }
            switch (view)
            {
                case IButtonController button:
                    button.SendClicked();
                    return;
                case MenuItem item:
                    ((IMenuItemController)item).Activate();
                    return;
                case VisualElement picker when picker is Picker || picker is DatePicker:
                    picker.Focus();
                    return;
                case Xamarin.Forms.CheckBox box:
                    box.IsChecked = !box.IsChecked;
                    return;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return;
                case MapPin pin:
                    pin.Map.SendInfoWindowClicked(pin.Pin);
                    return;
            }
            for (var e = (Element)view; e != null; e = e.Parent)
            {
                var tap = (e as IGestureRecognizers)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped(FindView(e));
                    return;
                }
                if (e is AppCheckBox checkBox)
                {
                    Tap(((IElementController)checkBox).LogicalChildren.OfType<Xamarin.Forms.CheckBox>().First());
                    return;
                }
                if (e.Parent is ViewCell cell && cell.Parent is ListView || e is Cell && e.Parent is ListView)
                {
                    var row = e as Cell ?? (Cell)e.Parent;
                    var list = (ListView)row.Parent;
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    list.NotifyRowTapped(cells.GetGlobalIndexOfItem(row.BindingContext), row);
                    return;
                }
                if (e.Parent is SelectableItemsView items && e is View)
                {
                    if (items.SelectionMode == SelectionMode.Single)
                        items.SelectedItem = e.BindingContext;
                    else if (items.SelectionMode == SelectionMode.Multiple && !items.SelectedItems.Remove(e.BindingContext))
                        items.SelectedItems.Add(e.BindingContext);
                    return;
                }
            }
        }

        private static View FindView(Element element) => element == null ? null : element as View ?? FindView(element.Parent);

        /// <summary>The list that the named view is or lies in, else the first shown on the page.</summary>
        private View List(string name)
        {
            for (var e = name == "" ? null : Find(name) as Element; e != null; e = e.Parent)
                if (e is ListView || e is ItemsView || e is RefreshView)
                    return (View)e;
            return name == "" ? Views(forms.TopPage).Where(Shown).OfType<View>().FirstOrDefault(v => v is ListView || v is ItemsView || v is RefreshView) : null;
        }

        /// <summary>Pull-to-refresh, where the list or refresh view allows one.</summary>
        private static void Pull(View view)
        {
            for (var e = (Element)view; e != null; e = e.Parent)
            {
                if (e is RefreshView refresh && refresh.IsEnabled && refresh.Command?.CanExecute(refresh.CommandParameter) != false)
                {
                    refresh.IsRefreshing = true;
                    return;
                }
                if (e is ListView { IsPullToRefreshEnabled: true, RefreshAllowed: true, IsEnabled: true } list)
                {
                    list.SendRefreshing();
                    return;
                }
            }
        }

        /// <summary>Scrolls a list to its end: its rows appear, a CollectionView reaches its threshold.</summary>
        private static void Scroll(View view)
        {
            switch ((view as RefreshView)?.Content ?? view)
            {
                case ListView list:
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (var i = 0; i < cells.Count; i++)
                        list.SendCellAppearing(cells[i]);
                    return;
                case ItemsView items:
                    var count = items.ItemsSource?.Cast<object>().Count() ?? 0;
                    items.SendScrolled(new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = 0, LastVisibleItemIndex = count - 1, CenterItemIndex = count / 2 });
                    if (items.RemainingItemsThreshold >= 0)
                        items.SendRemainingItemsThresholdReached();
                    return;
            }
        }

        /// <summary>Android's Back button: the top page's handler, then a pop where it lets one happen.</summary>
        private void Back()
        {
            var main = forms.FollowedApp?.MainPage;
            var root = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            if (root == null || root.SendBackButtonPressed())
                return;
            if (root is PopupPage)
                PopupNavigation.Instance.PopAsync();
            else if (root != main)
                main.Navigation.PopModalAsync();
            else
                DependencyService.Get<IAndroidMethods>().CloseApp();
        }

        /// <summary>
        /// A push message's payload, as FcmNotificationService.OnMessageReceived hands it to the
        /// running app, which then shows it in the notification bar.
        /// </summary>
        private async void Push(string payload)
        {
            try
            {
                var notification = await FreshIOC.Container.Resolve<INotificationService>().ProcessNotification(payload);
                forms.Print($"notification: {notification.CodedObjectName}: {notification.Message}");
            }
            catch (Exception e)
            {
                forms.Print("push dropped: " + e.Message);
            }
        }

        /// <summary>
        /// The page's views depth first, with the spans of formatted labels, the cells a list
        /// shows, the views a CollectionView shows for its items, a map's pins and the toolbar's items.
        /// </summary>
        private static IEnumerable<object> Views(Element element)
        {
            if (element == null)
                yield break;
            yield return element;
            if (element is Page page)
                foreach (var item in page.ToolbarItems)
                    yield return item;
            if (element is Label { FormattedText: { } text })
                foreach (var span in text.Spans)
                    yield return span;
            if (element is Map map)
                foreach (var pin in map.Pins.ToList())
                    yield return new MapPin { Map = map, Pin = pin };
            var children = ((IElementController)element).LogicalChildren.AsEnumerable();
            if (element is ListView list)
            {
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                children = children.Concat(Enumerable.Range(0, cells.Count).Select(i => (Element)cells[i]));
            }
            if (element is ItemsView items)
                children = Rows(items);
            foreach (var child in children.ToList())
            {
                foreach (var descendant in Views(child is ViewCell cell ? cell.View : child))
                    yield return descendant;
            }
        }

        private static IEnumerable<Element> Rows(ItemsView list)
        {
            var shown = rows.GetOrCreateValue(list);
            var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            foreach (var gone in shown.Keys.Except(items).ToList())
            {
                list.RemoveLogicalChild(shown[gone]);
                shown.Remove(gone);
            }
            foreach (var item in items.Where(i => !shown.ContainsKey(i)))
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                list.AddLogicalChild(view);
                shown[item] = view;
            }
            return items.Select(i => shown[i]);
        }
    }
}
