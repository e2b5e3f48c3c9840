/*
 * Minimal user model that holds only a name.
 */
using Newtonsoft.Json;

namespace Caltevia.Manager.Mobile.ServerIntegration.Models
{
    public class User
    {
        public string Name { get; set; }
    }
}
