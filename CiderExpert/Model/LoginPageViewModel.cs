/*
 * Adds login-page text to the shared login model. The alternative login option is turned off on
 * iOS, and the email instructions change wording depending on whether that option is shown.
 */
using Xamarin.Forms;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.Model
{
    public class LoginPageViewModel : LoginInfoModel
    {
        public bool NoFacebookLogin { get => !AllowFacebookLogin; }
        public string EmailLoginInstructions
        {
            get => AllowFacebookLogin ? "Or log in with SelmeLor.com username and password" :
                                        "Log in with SelmeLor.com username and password";
        }

#pragma warning disable CA1822 // Mark members as static
        public bool AllowFacebookLogin { get; private set; } = Device.RuntimePlatform != Device.iOS;
#pragma warning restore CA1822 // Mark members as static
    }
}
