/*
 * Binding validation rule that accepts a port number of 1 to 5 digits in the range 0 to 65535. It
 * gives separate messages for text that is not a number and for numbers out of range.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using System.Text.RegularExpressions;

namespace MailSender.Classes.ValidationRules
{
    public class PortValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            string input = (value ?? string.Empty).ToString();

            // Limiting input to five digits keeps Convert.ToInt32 from overflowing. "70000" passes
            // this pattern but fails the range check, while "-1" or "8a" fail here.
            string pattern = @"^[0-9]{1,5}$";
            if(Regex.IsMatch(input, pattern))
            {
                int port = Convert.ToInt32(input);
                if(port < 0 || port > 65535)
                {
                    result = new ValidationResult(false, "Port not in range");
                }
            }
            else
            {
                result = new ValidationResult(false, "No valid Port");
            }

            return result;
        }
    }
}
