/*
 * A WPF validation rule that accepts text ValidationChecks.IsToken approves: one trimmed word of 4
 * to 64 letters and digits.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.Util
{
    public class TokenValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return ValidationChecks.IsToken(value as string) ? ValidationResult.ValidResult : new ValidationResult(false, "Please enter the token from the e-mail.");
        }
    }
}
