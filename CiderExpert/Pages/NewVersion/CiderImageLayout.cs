namespace CalleVo.Pages.NewVersion
{
	using System;
	using FFImageLoading.Forms;
	using Xamarin.Forms;
    using Image = Xamarin.Forms.Image;

    /// <summary>
    /// A stacklayout of Image that can be bounded to.
    /// </summary>
    public class CiderImageLayout : StackLayout
	{
		/// <summary>
		/// Shared reset hook: every instance adds its own handler in the constructor, so one Invoke
		/// puts every live image back to scale 1. CiderImagesPage sets it to null when it
		/// disappears, which drops all of those handlers.
		/// </summary>
		public static Action SetImageToDefaultSize = null; 
		/// <summary>
		/// Each tap multiplies the scale by 1.2 or 0.8, so the steps are not symmetric. For
		/// example, 1.0 zooms in to 1.2 and then 1.44, but zooming out from 1.44 gives 1.152, not
		/// 1.2.
		/// </summary>
		private const double _deltaZoom = .2;
		private int _layHeight;
		private int _layWidth;
		private int _minimumScale;
		private double _maximumScale;
		private int _imgDim;
		private CachedImage _img;

		/// <summary>
		/// Initializes a new instance of the <see cref="CiderImageLayout"/> class.
		/// </summary>
		/// <param name="imgSource">An image source or a bindable string containing a URL</param>
		/// <param name="imgSourceBind">An image source bindable path if creating the image as a bindable image source. Examples imgSource = image.png source = imgSource and imgSourceBind = URL.</param>
		/// <param name="layHeight">height of the layout</param>
		/// <param name="layWidth">width of the layout</param>
		public CiderImageLayout(ImageSource imgSource, string imgSourceBind, int layHeight, int layWidth)
		{
			_minimumScale = 1; // or else scale might go below 1
			_layHeight = layHeight;
			HeightRequest = _layHeight; 
			_layWidth = layWidth;
			WidthRequest = _layWidth; 
			// Side length of the image in both directions. It is also the divisor for
			// _maximumScale below.
			_imgDim = Device.RuntimePlatform == Device.iOS ? 250 : 300;

		    // set image
		    _img = new CachedImage
		    {
		        HeightRequest = _imgDim,
		        WidthRequest = _imgDim,
		        Aspect = Aspect.AspectFit,
                RetryDelay = 500,
		        RetryCount = 3,
		        CacheDuration = TimeSpan.FromDays(30),
                VerticalOptions = LayoutOptions.CenterAndExpand,
		    };

			// An explicit source takes precedence over the binding path. If both are null or
			// blank, no source is set.
			if (imgSource != null)
                _img.Source = imgSource;
			else if (!String.IsNullOrWhiteSpace(imgSourceBind)) //bindable URL
				_img.SetBinding(CachedImage.SourceProperty, imgSourceBind);

			// for some reason iOS will freak out if you only set scale of image
			// but if you first request the size and then scale, it works. xamarin bug.
			if (Device.RuntimePlatform == Device.iOS)
			{
				_img.HeightRequest = _imgDim;
				_img.WidthRequest = _imgDim; 
			}

			// calculated by the dimension of the image that fits height of frame minus 50
			// consider this the zoomed in mode for images
			_maximumScale = ((layHeight - 50.0)/_imgDim);
			// Example on Android: layHeight 400 gives (400 - 50) / 300 = 1.167. A short layout
			// such as 300 gives 0.833, which becomes 1.833, so the maximum always ends up above
			// the minimum of 1.
			if (_maximumScale <= 1)
				_maximumScale += 1; 

			// This subscription keeps the instance reachable through the static hook until the
			// hook is cleared.
			SetImageToDefaultSize += SetImgToOriginalSize; 

			// create the buttons for zoom in and out and add imgs to them
			StackLayout btnsStk = new StackLayout();
			btnsStk.Orientation = StackOrientation.Horizontal;
			Image zoomInBtn = new Image
			{
				Source = "zoomInImg.png",
				WidthRequest = 50,
				HeightRequest = 50,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			TapGestureRecognizer zoomInTap = new TapGestureRecognizer();
			zoomInTap.Tapped += ZoomIn; 
			zoomInBtn.GestureRecognizers.Add(zoomInTap);

			Image zoomOutBtn = new Image
			{
				Source = "zoomOutImg.png",
				WidthRequest = 50,
				HeightRequest = 50,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			TapGestureRecognizer zoomOutTap = new TapGestureRecognizer();
			zoomOutTap.Tapped += ZoomOut;
			zoomOutBtn.GestureRecognizers.Add(zoomOutTap);

			// Zoom-out is added first so it sits on the left.
			btnsStk.Children.Add(zoomOutBtn);
			btnsStk.Children.Add(zoomInBtn);

			Children.Add(_img);
			Children.Add(btnsStk);
		}

		private void SetImgToOriginalSize()
		{
            if (_img != null)
				_img.Scale = _minimumScale;
		}

		/// <summary>
		/// event handler to zoom out images
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ZoomOut(object sender, EventArgs e)
		{
			// If the result falls below the minimum, it snaps to 1.
			var newSize = _img.Scale * (1 - _deltaZoom);
			if (newSize >= _minimumScale && newSize <= _maximumScale)
			{
				_img.Scale = newSize;
			}
			else if (newSize < _minimumScale)
			{
				_img.Scale = 1;
			}
		}

		/// <summary>
		/// event handler to zoom in images
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ZoomIn(object sender, EventArgs e)
		{
			// An overshoot clamps to the maximum, so the last step can be smaller than 20%. With a
			// maximum of 1.167, zooming in from 1.0 gives 1.2, which is set to 1.167.
			var newSize = _img.Scale * (1 + _deltaZoom);
			if (newSize >= _minimumScale && newSize <= _maximumScale)
			{
				_img.Scale = newSize;
			}
			else if (newSize > _maximumScale)
			{
				_img.Scale = _maximumScale;
			}
		}
	}
}
