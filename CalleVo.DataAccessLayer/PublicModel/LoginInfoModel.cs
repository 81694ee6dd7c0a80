/*
 * Holds a username and password; IsValid is true only when neither is null, empty or whitespace.
 */
namespace CalleVo.DataAccessLayer.PublicModel
{
    public class LoginInfoModel
    {
        public string Username { get; set; }
        public string Password { get; set; }

        public bool IsValid()
        {
            return (!string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password));
        }
    }
}
