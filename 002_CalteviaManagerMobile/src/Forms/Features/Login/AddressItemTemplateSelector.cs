/*
 * Chooses the list cell template for each address row: a null item gets no template, a
 * footer-typed item gets FooterTemplate, and every other item gets AddressTemplate.
 */
using System;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Login
{
    public class AddressItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AddressTemplate { get; set; }
        public DataTemplate FooterTemplate { get; set; }
        
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item == null)
            {
                return null;
            }
            if ((item as AddressItemVM).Type == AddressItemVM.ItemType.Footer)
            {
                return FooterTemplate;
            }
            return AddressTemplate;
        }
    }
}
