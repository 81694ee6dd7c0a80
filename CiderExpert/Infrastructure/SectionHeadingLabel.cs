/*
 * Label preset to font size 18, with white centred text on a fixed hex background colour.
 */
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public class SectionHeadingLabel : Label
    {
        public SectionHeadingLabel() : base()
        {
            FontSize = 18;
            BackgroundColor = Color.FromHex("#ff721111");
            TextColor = Color.White;
            HorizontalTextAlignment = TextAlignment.Center;

        }
    }
}
