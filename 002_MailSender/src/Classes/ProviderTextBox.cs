/*
 * Suggests complete email addresses while typing. Once the text holds an '@', the part before the
 * first '@' is combined with every domain of every provider in AppInfo.Mail.Providers, without
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace MailSender.Classes
{
    public class ProviderTextBox : AutoCompleteBox
    {
        private String user = "";

        public ProviderTextBox() : base()
        {
        }

        protected override void OnPopulating(PopulatingEventArgs e)
        {
            if (this.Text.Contains("@") && this.Text.Length > 0)
            {
                String[] split = this.Text.Split('@');
                String newUser = split[0] + "@";

                // The list is rebuilt only when the user part changes or no list is set, and only
                // once a domain part is typed. For example, 'anna@g' gives user 'anna@' and one
                // suggestion per provider domain.
                if (!user.Equals(newUser) || this.ItemsSource == null)
                {
                    user = newUser;

                    if (split.Length > 1)
                    {
                        String domain = split[1];
                        if (domain.Length > 0)
                        {
                            List<String> result = resultOfInput(domain);
                            this.ItemsSource = result;
                        }
                    }
                }
            }
            else
            {
                // Text without an '@' drops the suggestions.
                this.ItemsSource = null;
            }
        }

        private List<String> resultOfInput(String inputText)
        {
            List<String> domains = new List<String>();
            inputText.ToLower();

            //Lokale E-Mail Provider
            foreach (MailSender.Interfaces.IProvider provider in AppInfo.Mail.Providers)
            {
                foreach (String domain in provider.Domains)
                {
                    if (!domains.Contains(user + domain))
                    {
                        domains.Add(user + domain);
                    }
                }
            }

            return domains;
        }

    }
}
