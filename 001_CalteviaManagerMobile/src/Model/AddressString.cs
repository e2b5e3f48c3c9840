namespace Caltevia.Manager.Mobile.Model
{
	/// <summary>
	///     Type to be used to differetiate between random strings and address. Helps to prevent bugs caused by plain string.
	/// </summary>
	public class AddressString
	{
		/// <summary>
		/// Wraps the string unchanged; null is accepted.
		/// </summary>
		public AddressString( string addressStrig )
		{
			Value = addressStrig;
		}

		public string Value { get; private set; }
	}
}
