/*
 * Carries the email address a password reset is requested for.
 */
namespace CalleVo.DataAccessLayer.PublicModel
{
    public class PasswordResetRequestModel
    {
        public string Email { get; set; }
    }
}
