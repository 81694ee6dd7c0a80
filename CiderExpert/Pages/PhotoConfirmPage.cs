/*
 * Loads a stored picture, resizes it, and opens a confirmation page that hands the resized bytes
 * and their dimensions to an ImageEditView. CreatePage is the entry point. It returns null instead
 * of a page when the path can't be resolved, the file is missing, the read yields null or resizing
 * yields null, so callers must check the result.
 */
namespace CalleVo.Pages
{
    using DataAccessLayer.Interfaces;
    using DataAccessLayer.PublicModel;
    using Infrastructure;
    using System;
    using Xamarin.Forms;

    public class PhotoConfirmPage : ContentPageBase
    {

        // Constructor ------------------------
        public PhotoConfirmPage(IDataRepository data,
            Cider    cider,
            PublicProfile profile,
            int    width,
            int    height,
            byte[] imageData,
            Page nextMainPage) : base("PhotoConfirmPage", data)
        {
            Title = "Confirm Photo Upload";
           
            // The page passes itself last, along with nextMainPage, so the view has its hosting
            // page.
            var imageView = new ImageEditView(data, cider, profile, width, height, imageData, nextMainPage, this);
          
            SetContentWithActivityIndicator(imageView, false);
        }

        // Public static methods -------------
        public static PhotoConfirmPage CreatePage(IDataRepository data, Cider cider, PublicProfile profile, string imageFilename, Page nextMainPage)
        {
            // Get image -------
            ILocalFile local = DependencyService.Get<ILocalFile>();
            var fullFilePath = local.GetFullPathToPicture(imageFilename);
            // Only a missing path or file is reported, as a warning that carries the file name or
            // "<null>". A null read or a null resize returns null without a report.
            if (fullFilePath == null || !local.FileExists(fullFilePath))
            {
                data.ReportException("Can't find image", new Exception(), ErrorSeverity.Warning, "imageFileName", imageFilename ?? "<null>");
                return null;
            }

            var imageData = local.ReadDataFile(fullFilePath);
            if (imageData == null) return null;

            // Resize and crop the image -------
            var resizer = DependencyService.Get<IImageResizer>();
            // The resizer gets 1200 as its size argument and returns the new dimensions through
            // out floats. The casts below truncate them, so a width of 1199.6 becomes 1199.
            var resizedData = resizer.ResizeImage(imageData, 1200, out float width, out float height);
            if (resizedData == null) return null;
            
            // Create page 
            return new PhotoConfirmPage(data, cider, profile, (int)width, (int)height, resizedData, nextMainPage);
        }

    }
}
