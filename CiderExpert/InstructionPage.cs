/*
 * Shows one image from a sequence of instruction images. The whole array and the current index are
 * passed to an InstructionPageTemplate along with the page itself, so the template can show or
 * hide the base activity indicator through the two public methods.
 */
using Xamarin.Forms;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.Infrastructure;

namespace CalleVo
{
    public class InstructionPage : ContentPageBase
    {
        public InstructionPage(IDataRepository data, string[] instructionImages, int pageNumber)
            : base(instructionImages[pageNumber], data)
        {
            Title = "Instructions";
            var instProvider = new InstructionPageTemplate(data, instructionImages, pageNumber, this);

            SetContentWithActivityIndicator(instProvider);
        }

        public static InstructionPage CreatePage(IDataRepository data, string[] instructionImages, int pageNumber)
        {
            return new InstructionPage(data, instructionImages, pageNumber);
        }

        public void StartActivityIndicatorForPage()
        {
            StartActivityIndicator();
        }

        public void StopActivityIndicatorForPage()
        {
            StopActivityIndicator();
        }

    }
}
