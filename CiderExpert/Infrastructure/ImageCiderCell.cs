/*
 * Content view whose whole content is a CiderImageLayout built from the given size.
 */
using CalleVo.Infrastructure;
using CalleVo.Pages.NewVersion;
using Xamarin.Forms;
using CalleVo.DataAccessLayer.Interfaces;

namespace CalleVo.Infrastructure
{
    public class ImageCiderCell : ContentView
    {
        public ImageCiderCell(int width, int height)
        {
            // The layout's constructor takes height before width, the reverse of this
            // constructor's order.
            Content = new CiderImageLayout(null, ".", height, width);
        }
    }
}
