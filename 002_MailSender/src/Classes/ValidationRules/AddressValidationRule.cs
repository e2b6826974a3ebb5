/*
 * Binding validation rule that accepts a value only when its text has the form of an email
 * address; otherwise it returns a localized error message.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Globalization;
using Ash_Lang2.Interop;

namespace MailSender.Classes.ValidationRules
{
    public class AddressValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            // A null value is treated as empty text, which fails the pattern.
            string input = (value ?? string.Empty).ToString();

            string pattern = @"^[0-9a-zA-Z][-.\w]*@([0-9a-zA-Z][-.\w]*\.)+([a-zA-Z]{2,9})$";
            if (!Regex.IsMatch(input, pattern))
            {
                result = new ValidationResult(false, Lang._("mailsender.error.email", "Email is wrong."));
            }

            return result;
        }
    }
}
