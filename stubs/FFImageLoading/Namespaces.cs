// Stand-in for FFImageLoading's namespaces that this project's files import without using any of their members:
// `using FFImageLoading;` (EditProfilePictureView, EditCiderView), `using FFImageLoading.Work;` (ProfilePageView) and
// `using FFImageLoading.Drawables;` (CalleVo.Droid's TwitterSharing). One type from each keeps the namespace in the assembly.
namespace FFImageLoading
{
    public class ImageService
    {
    }
}

namespace FFImageLoading.Work
{
    public class TaskParameter
    {
    }
}

namespace FFImageLoading.Drawables
{
    public class SelfDisposingBitmapDrawable
    {
    }
}
