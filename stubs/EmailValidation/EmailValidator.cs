// Stand-in for the EmailValidation package, written from this project's calls:
// `using EmailValidation;` (SettingsPage, SettingsView.2) and `EmailValidator.EmailIsValid(email)` (CreateAccountPage).
using System;

namespace EmailValidation
{
    public static class EmailValidator
    {
        // True when the address has a local part, exactly one '@', and a domain with a dot
        // between non-empty labels; no whitespace anywhere.
        public static bool EmailIsValid(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return false;
            }
            // Accepts any non-space character; EmailValidation rejects non-ASCII unless
            // international addresses are allowed.
            foreach (char c in email)
            {
                if (char.IsWhiteSpace(c) || char.IsControl(c))
                {
                    return false;
                }
            }
            int at = email.IndexOf('@');
            if (at <= 0 || at != email.LastIndexOf('@'))
            {
                return false;
            }
            string local = email.Substring(0, at);
            string domain = email.Substring(at + 1);
            if (local.StartsWith(".") || local.EndsWith(".") || local.Contains(".."))
            {
                return false;
            }
            string[] labels = domain.Split('.');
            if (labels.Length < 2)
            {
                return false;
            }
            foreach (string label in labels)
            {
                if (label.Length == 0 || label.StartsWith("-") || label.EndsWith("-"))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
