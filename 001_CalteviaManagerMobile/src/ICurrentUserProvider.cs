/*
 * Describes the current user: settable name, nullable id, read-only display name.
 */
using System;

namespace Caltevia.Manager.Mobile
{
    public interface ICurrentUserProvider
    {
        string Username { get; set; }
        string DisplayName { get; }
        Guid? UserId { get; set; }
    }
}
