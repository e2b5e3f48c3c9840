/*
 * Subclasses the Xamarin.Forms Frame; its own code declares only an empty constructor.
 */
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    public class MaterialFrame: Frame
    {
        public MaterialFrame()
        {
        }
    }
}
