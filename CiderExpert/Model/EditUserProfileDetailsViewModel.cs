/*
 * Holds a user's editable blog link and about text.
 */
namespace CalleVo.Model
{
    public class EditUserProfileDetailsViewModel
    {
        public string BlogUrl { get; set; }

        public string About { get; set; }
    }
}
