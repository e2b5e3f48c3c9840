/*
 * Listens for changes to the device's main display info and responds by nudging the scroll view
 * one unit right and down, waiting half a second, then scrolling back to its clamped original
 * offset, which leaves the position where it was.
 */
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LongTermPlanningActionPage : CalteviaContentPage
    {
        public LongTermPlanningActionPage()
        {
            InitializeComponent();
            // The template is attached after InitializeComponent because the XAML-named documents
            // element is only assigned there.
            BindableLayout.SetItemTemplate(documents, CreateActionDocumentTemplate());
            DeviceDisplay.MainDisplayInfoChanged += OnMainDisplayInfoChanged;
        }

        private void OnMainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            OnOrientationChanged();
        }

        public void OnOrientationChanged()
        {
            double scrollX = 0;
            double scrollY = 0;
            // Reading ScrollX/ScrollY and calling ScrollToAsync both touch the view, so the work
            // is queued onto the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                double TimeInMilliseconds = 500;
                // Negative offsets are clamped to zero: a ScrollX of -12 gives a target of 0, a
                // nudge to 1, then a return to 0.
                if (scroll.ScrollX < 0)
                {
                    scrollX = 0;
                }
                else
                {
                    scrollX = scroll.ScrollX;
                }

                if (scroll.ScrollY < 0)
                {
                    scrollY = 0;
                }
                else
                {
                    scrollY = scroll.ScrollY;
                }
                await scroll.ScrollToAsync(scrollX + 1, scrollY + 1, animated: false);

                await Task.Delay(TimeSpan.FromMilliseconds(TimeInMilliseconds));
                // Restores the clamped offset, undoing the one-unit nudge.
                await scroll.ScrollToAsync(scrollX, scrollY, animated: false);

            });
        }
    }
}
