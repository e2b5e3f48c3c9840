// Stands in for the phone's screen and touch: a person drives the headless app with lines of text,
// naming views by their AutomationId (`show` lists them).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Caltevia.Manager.Mobile.Host
{
    public class UserInput
    {
        private readonly HeadlessForms forms;

        public UserInput(HeadlessForms forms) => this.forms = forms;

        /// <summary>
        /// `show`, `tap ID[#n]` or `type ID[#n] TEXT` (n counts views with the same id from 1);
        /// false for any other line, which is then an answer to the next alert.
        /// </summary>
        public bool Handle(string line)
        {
            var words = line.Split(new[] { ' ' }, 3);
            switch (words[0])
            {
                case "show":
                    forms.Loop.Invoke(Show);
                    return true;
                case "tap" when words.Length >= 2:
                    forms.Loop.Invoke(() => Tap(Find(words[1])));
                    return true;
                case "type" when words.Length >= 2:
                    forms.Loop.Invoke(() => { if (Find(words[1]) is InputView input) input.Text = words.Length > 2 ? words[2] : ""; });
                    return true;
                default:
                    return false;
            }
        }

        private void Show()
        {
            forms.Print($"show: {forms.TopPage?.GetType().Name} \"{forms.TopPage?.Title}\"");
            foreach (var element in Elements(forms.TopPage).Where(Shown))
            {
                var text = element switch
                {
                    Entry e => $"entry \"{e.Text}\" ({e.Placeholder})",
                    Editor e => $"editor \"{e.Text}\"",
                    Button b => $"button \"{b.Text}\"",
                    Label l when l.FormattedText == null => $"label \"{l.Text}\"",
                    Span s => $"span \"{s.Text}\"",
                    ToolbarItem t => $"toolbar \"{t.Text}\"",
                    _ => null
                };
                if (text != null || !string.IsNullOrEmpty(element.AutomationId))
                    forms.Print($"  [{element.AutomationId}] {text ?? element.GetType().Name}");
            }
        }

        // Shown when it and every view around it is visible.
        private static bool Shown(Element element) =>
            element == null || ((element as VisualElement)?.IsVisible != false && Shown(element.Parent));

        private Element Find(string name)
        {
            var parts = name.Split('#');
            var index = parts.Length > 1 && int.TryParse(parts[1], out var n) ? n - 1 : 0;
            var found = Elements(forms.TopPage).Where(e => e.AutomationId == parts[0]).Skip(index).FirstOrDefault();
            if (found == null)
                forms.Print($"not found: {name}");
            return found;
        }

        private static void Tap(Element element)
        {
            switch (element)
            {
                case IButtonController button:
                    button.SendClicked();
                    return;
                case MenuItem item:
                    ((IMenuItemController)item).Activate();
                    return;
            }
            // The nearest tap gesture, on the view or a view around it, as a finger's touch.
            for (var e = element; e != null; e = e.Parent)
            {
                var tap = (e as IGestureRecognizers)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap == null)
                    continue;
                if (tap.Command != null)
                    tap.Command.Execute(tap.CommandParameter);
                else
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(tap, new object[] { e as View ?? element.Parent as View });
                return;
            }
        }

        /// <summary>
        /// The page's views depth first, with the spans of formatted labels, the cells a list
        /// shows and the toolbar's items.
        /// </summary>
        private static IEnumerable<Element> Elements(Element element)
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
            var children = ((IElementController)element).LogicalChildren.AsEnumerable();
            if (element is ListView list)
            {
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                children = children.Concat(Enumerable.Range(0, cells.Count).Select(i => (Element)cells[i]));
            }
            foreach (var child in children.ToList())
            {
                foreach (var descendant in Elements(child is ViewCell cell ? cell.View : child))
                    yield return descendant;
            }
        }
    }
}
