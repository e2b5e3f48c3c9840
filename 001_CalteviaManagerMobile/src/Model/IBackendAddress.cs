/*
 * A pair of identity provider and API addresses that can be compared for equality.
 */
using System;


namespace Caltevia.Manager.Mobile.Model
{
    public interface IBackendAddress : IEquatable<IBackendAddress>
    {
        string IdpAddress { get; }
		string ApiAddress { get; }
	}
}
