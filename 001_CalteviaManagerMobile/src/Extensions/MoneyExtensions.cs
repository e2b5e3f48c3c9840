/*
 * Formats an amount as currency in a given culture, swapping in a symbol derived from a currency
 * code. It copies the culture's number format, puts ConvertToCurrencySymbol's result into that
 * copy, and then formats with a "c" specifier whose precision is built by
 * CreateCurrencyFormatTemplate.
 */
using System.Globalization;

namespace Caltevia.Manager.Mobile.Extensions
{
    public static class MoneyExtensions
    {
        public static string FormatMoney<T>(this CultureInfo culture, string currency, T amount, int? decimals = null)
                where T : struct
        {
            if (string.IsNullOrEmpty(currency)) return string.Empty;
            // Clone gives a writable copy, so setting CurrencySymbol leaves the culture's own
            // format untouched.
            var formatter = (NumberFormatInfo)culture.NumberFormat.Clone();
            formatter.CurrencySymbol = ConvertToCurrencySymbol(currency);
            var formatterTemplate = CreateCurrencyFormatTemplate(formatter, decimals);
            return string.Format(formatter, formatterTemplate, amount);
        }

        private static string CreateCurrencyFormatTemplate(NumberFormatInfo formatter, int? decimals)
        {
            // The doubled braces are escapes, so 2 decimals produces the template "{0:c2}". With
            // en-GB and "EUR", 12.5 then formats as "€12.50".
            return string.Format("{{0:c{0}}}",
                decimals ?? formatter.CurrencyDecimalDigits);
        }

        public static string ConvertToCurrencySymbol(this string currencyCode)
        {
            if (string.IsNullOrEmpty(currencyCode)) return string.Empty;
            switch (currencyCode)
            {
                case "EUR":
                    return "€";
                case "USD":
                    return "$";
                case "GBP":
                    return "£";
                default:
                    // Codes without a mapped symbol are shown as the code plus a space, for
                    // example "SEK " before the number.
                    return currencyCode + " ";
            }
        }
    }
}
