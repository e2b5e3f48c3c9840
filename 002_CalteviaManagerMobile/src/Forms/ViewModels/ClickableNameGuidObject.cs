/*
 * Wraps a name-and-Guid item with a Clicked command that passes the item itself to the callback;
 * the second constructor copies Name and Guid from an existing object.
 */
using System;
using Caltevia.Manager.Mobile.Model;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.ViewModels
{
	public class ClickableNameGuidObject : NameGuidObject
	{
		public Command Clicked { get; set; }
		
		public ClickableNameGuidObject(Action<ClickableNameGuidObject> onClicked)
		{
			Clicked = new Command(() => 
			{
				onClicked(this);
			});
		}
		
		public ClickableNameGuidObject(NameGuidObject original, Action<ClickableNameGuidObject> onClicked) : this(onClicked)
		{
			this.Name = original.Name;
			Guid = original.Guid;
		}
	}
}
