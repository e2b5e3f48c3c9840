/*
 * Basic contact details of a person: first and last name, email, phone and job title.
 */
namespace Caltevia.Manager.Model.RestModel.OHP
{
    public class PersonSimpleRm
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string JobTitle { get; set; }
    }
}
