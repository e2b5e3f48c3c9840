using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A GMEntry for numbers: it opens the numeric keyboard.
    /// </summary>
    public class GMEntryNumeric : GMEntry
    {
        public GMEntryNumeric()
        {
            Keyboard = Keyboard.Numeric;
        }
    }
}
