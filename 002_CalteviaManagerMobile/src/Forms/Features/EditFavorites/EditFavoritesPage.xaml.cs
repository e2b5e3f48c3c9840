/*
 * Page code-behind that builds its compiled XAML layout and passes each tapped list item to the
 * bound page model's item-tapped command.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
namespace Caltevia.Manager.Mobile.Forms.Features.EditFavorites
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class EditFavoritesPage: CalteviaContentPage
	{
		public EditFavoritesPage ()
		{
			InitializeComponent ();
		}
		/// <summary>
		/// Taps are ignored when the binding context is null or is not an EditFavoritesPageModel.
		/// </summary>
		public async void OnTap(Object sender, ItemTappedEventArgs e)
		{
			(((BindableObject)this).BindingContext as EditFavoritesPageModel)?.ItemTappedCommand.Execute(e.Item);
		}
	}
}
