/*
 * Describes a language by its code, two-letter ISO name, native name, id and right-to-left flag.
 */
namespace Caltevia.Manager.Model.RestModel.SYS
{
    public class LanguageRm
    {
        public string Code { get; set; }
        public string TwoLetterISOName { get; set; }
        public string NativeName { get; set; }
        public int Id { get; set; }
        public bool IsRightToLeft { get; set; }
    }
}
