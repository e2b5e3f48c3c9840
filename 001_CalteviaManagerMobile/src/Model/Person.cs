/*
 * Contact details: name, phone and email.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class Person
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
    }
}
