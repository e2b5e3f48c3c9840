/*
 * Wraps a name-and-id item with a Clicked command that passes the item itself to the callback; the
 * second constructor copies Name and Id from an existing object.
 */
using System;
using Caltevia.Manager.Mobile.Model;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.ViewModels
{
	public class ClickableNameIdObject : NameIdObject
	{
		public Command Clicked { get; set; }

		public ClickableNameIdObject(Action<ClickableNameIdObject> onClicked)
		{
			Clicked = new Command(() =>
			{
				onClicked(this);
			});
		}

		public ClickableNameIdObject(NameIdObject original, Action<ClickableNameIdObject> onClicked) : this(onClicked)
		{
			this.Name = original.Name;
			Id = original.Id;
		}
	}
}
