/*
 * Immutable holder for a single new address string, set once at construction.
 */
namespace Caltevia.Manager.Mobile.Services.Login
{
    public class AddressMigrationData
    {
        public string NewAddress { get; }

        public AddressMigrationData(string newAddress)
        {
            NewAddress = newAddress;
        }
    }
}
