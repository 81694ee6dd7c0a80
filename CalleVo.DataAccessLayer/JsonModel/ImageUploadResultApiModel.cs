/*
 * Holds what an image upload returns: the new image's id, its alt text, full and icon links, and
 * whether it became the default image.
 */
using CalleVo.DataAccessLayer.Internal;
using CalleVo.DataAccessLayer.Data;
using Newtonsoft.Json;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.JsonModel;

namespace DataAccessLayer.JsonModel
{
    public class ImageUploadResultApiModel
    {
        public int imageId { get; set; }
        public string altText { get; set; }
        public string imageLink { get; set; }
        public string iconLink { get; set; }
        public bool isNewDefault { get; set; }
    }
}
