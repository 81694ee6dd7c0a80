/*
 * Holds a contact form and checks it before it is submitted. Validation collects every problem it
 * finds rather than stopping at the first, and an empty list means the form can be submitted.
 */
using System.Collections.Generic;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.DataAccessLayer.JsonModel
{
    public class ContactRequestModel
    {
        public string Username { get; set; }

        public string Email { get; set; }

        public string Message { get; set; }

        public List<string> ValidateForSubmission(User currentUser)
        {
            List<string> errors = new List<string>();
            // Anonymous senders must give a name and an email. Each may be up to 50 characters; a
            // length of 51 adds an error.
            if (currentUser == null)
            {
                if (string.IsNullOrWhiteSpace(Username))
                {
                    errors.Add("A name is required");
                }
                else if (Username.Length > 50)
                {
                    errors.Add("The name must be less than 50 characters");
                }

                if (string.IsNullOrWhiteSpace(Email))
                {
                    errors.Add("An email address is required");
                }
                else if (Email.Length > 50)
                {
                    errors.Add("The email address must be less than 50 characters");
                }
            }
            else
            {
                // For a signed-in user, any name and email typed in are cleared, so later code
                // sees null for both.
                Username = null;
                Email = null;
            }

            // The message is checked in both cases: 950 characters pass and 951 fail.
            if (string.IsNullOrWhiteSpace(Message))
            {
                errors.Add("Please include a non-empty message");
            }
            else if (Message.Length > 950)
            {
                errors.Add("The message must be less than 950 characters");
            }

            return errors;
        }
    }
}
