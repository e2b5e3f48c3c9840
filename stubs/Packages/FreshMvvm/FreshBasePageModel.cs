// Stand-in for FreshMvvm's FreshBasePageModel (package not served): the base of the page models,
// told of its page's appearing and disappearing, with the navigation it was given.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IPageModelCoreMethods CoreMethods { get; set; }

        public Page CurrentPage { get; set; }

        /// <summary>The page model that was on top when this one was pushed.</summary>
        public FreshBasePageModel PreviousPageModel { get; set; }

        /// <summary>Called once, with the data passed to the push, after the page is bound.</summary>
        public virtual void Init(object initData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        public void RaisePropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        internal void Attach(Page page)
        {
            CurrentPage = page;
            page.Appearing += ViewIsAppearing;
            page.Disappearing += ViewIsDisappearing;
        }
    }
}
