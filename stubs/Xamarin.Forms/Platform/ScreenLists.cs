namespace Xamarin.Forms.Platform.Console
{
    internal sealed partial class Walker
    {
        bool DrawItems(Element element) => false;
    }
}
