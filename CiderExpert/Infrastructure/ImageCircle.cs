/*
 * Image subclass with no members of its own, behaving as a plain Image.
 */
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public class ImageCircle : Image
    {
    }
}
