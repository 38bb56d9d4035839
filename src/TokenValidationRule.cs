/*
 * Accepts a sign-in token only when, after trimming, it is non-empty and made up of letters and
 * digits; anything else gets the invalid-token message.
 */
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// A mailed sign-in token: letters and digits only.
    /// </summary>
    public class TokenValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string token = (value as string)?.Trim();
            // Trimming first lets surrounding spaces pass, so " ABC123 " is valid while "AB-12"
            // fails on the hyphen; a null value becomes null and fails.
            return !string.IsNullOrEmpty(token) && token.All(char.IsLetterOrDigit)
                ? ValidationResult.ValidResult
                : new ValidationResult(false, Texts.InvalidToken);
        }
    }
}
