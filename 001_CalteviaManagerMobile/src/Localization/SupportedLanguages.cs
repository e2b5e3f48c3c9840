/*
 * Lists supported languages with explicit numeric values, so members can be reordered without
 * changing any number they cast to.
 */
namespace Caltevia.Manager.Mobile.Localization
{
    public enum SupportedLanguages
    {
        Finnish = 1035,
        English = 2057,
        Swedish = 1053,
        Russian = 1049,
        Chinese = 2052,
        Lithuanian = 1063,
        Danish = 1030,
        Estonian = 1061,
        German = 1031,
        SwedishFinland = 2077,
        Latvian = 1062
    }
}
