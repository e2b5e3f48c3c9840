/*
 * Base for view models that raise PropertyChanged; the calling member's name fills propertyName
 * when none is passed, and nothing happens without subscribers.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.ViewModels
{
    public class NotifyPropertyChangedVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged( [System.Runtime.CompilerServices.CallerMemberName]string propertyName = null )
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }
    }
}
