/*
 * XAML markup extension that translates Text and puts the current culture's currency symbol, after
 * ConvertToCurrencySymbol, into placeholder {0}.
 */
using System;
using Caltevia.Manager.Mobile.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Xaml
{
	[ContentProperty("Text")]
	public class TranslateWithMoneyExtension : TranslateExtension, IMarkupExtension
	{
		public TranslateWithMoneyExtension()
		{

		}
		/// <summary>
		/// Listing IMarkupExtension again maps the interface call to this hiding method; empty Text
		/// returns an empty string.
		/// </summary>
		public new object ProvideValue(IServiceProvider serviceProvider)
		{
			if (string.IsNullOrEmpty(Text))
				return string.Empty;

			return string.Format(resources.GetText(Text), App.CurrentApp.SelectedCulture.NumberFormat.CurrencySymbol.ConvertToCurrencySymbol());
		}
	}
}
