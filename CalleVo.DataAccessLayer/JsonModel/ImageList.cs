/*
 * JSON wrapper that holds the list of pictures for a cider.
 */
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    public class ImageList
    {
        public List<ImageCider> Images { get; set; }
    }
}
