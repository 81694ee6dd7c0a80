// Stand-in for FFImageLoading's FFImageLoading.Helpers.MD5Helper, written from this project's call in CalleVo.Droid's
// TwitterSharing: `new MD5Helper().MD5(url)`, the name of the url's file in the disk cache
// (<CacheDir>/FFSimpleDiskCache/<MD5(url)>...).
using System.Text;

namespace FFImageLoading.Helpers
{
    public class MD5Helper
    {
        // The MD5 hash of the string's UTF-8 bytes, as 32 hex digits.
        public string MD5(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return System.Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input)));
            }
        }
    }
}
