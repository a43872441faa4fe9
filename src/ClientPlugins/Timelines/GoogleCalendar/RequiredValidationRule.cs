/*
 * A WPF validation rule that fails any value that is not a non-empty string.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object? value, CultureInfo cultureInfo)
        {
            var validationResult = new ValidationResult(true, null);

            // Null and non-string values become empty and so fail, while whitespace-only text
            // passes because only the length is checked.
            var input = value as string ?? string.Empty;
            if (input.Length <= 0)
            {
                validationResult = new ValidationResult(false, "REQUIRED_FIELD");
            }
            return validationResult;
        }
    }
}
