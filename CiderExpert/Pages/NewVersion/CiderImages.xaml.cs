/*
 * Shows a cider's name and its images. Once the view has a real width, it builds either a single
 * image or a horizontal gallery, sized from the view height (half on iOS, 70% elsewhere) and
 * inserted into ImgLayout. The image list is first reordered so the image flagged IsDefault comes
 * first. Scrolling tracks the centred item index, which drives the default label, the set-default
 * button and the reset of zoom on the image that leaves the centre. Handlers hand closing, adding
 * photos and setting the default image to the enclosing page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Pages.NewVersion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CiderImages
    {
        private readonly CiderImagesPage _enclosingPg;
        private readonly List<ImageCider> _imgs;
        /// <summary>
        /// SizeChanged can fire many times, so this flag lets each layout be built only once.
        /// </summary>
        private bool _imageLayoutInitialized = false;
        private readonly Button? _setAsDefaultImageBtn;
        private readonly List<ImageSource> _imgSources = new();
        private CollectionView? _imgGallery;
        /// <summary>
        /// The index of the centred gallery item. It also indexes _imgs, because _imgSources is
        /// filled in the same order after the reordering.
        /// </summary>
        private int _currentImageScrollPosition;

        public CiderImages(string name, ImageSource img, List<ImageCider>? imgs, CiderImagesPage enclosingPage)
        {
            InitializeComponent();
            _enclosingPg = enclosingPage;
            // The null-forgiving operator only silences the compiler: the checks below still treat
            // a null list as having no images. The caller's list itself is kept, so the reordering
            // changes it in place.
            _imgs = imgs!;
            if (_imgs != null && _imgs.Count > 0)
                PopulateImageSourceList();
            Header.Text = name;
            ImgLayout.Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 20, 0, 0) : 0;
            // With no images or one image, a single image is shown: the one image's LargeUrl, or
            // the img argument when the list is null or empty.
            if (_imgs == null || _imgs.Count <= 1)
            {
                var imageSource = _imgSources.Count == 0
                    ? img
                    : _imgSources[0];

                // Width is negative until the view is first measured, so the layout waits for a
                // real size before using Width and Height.
                SizeChanged += (a, b) =>
                {
                    // Prevent extra layout changes.
                    if (Width < 0 || _imageLayoutInitialized)
                        return;

                    SetImageLayout(imageSource);
                };
            }
            else
            {
                // The button starts disabled because position 0 holds the default image when the
                // gallery opens.
                if (enclosingPage.CanSetDefaultImage())
                {
                    _setAsDefaultImageBtn = new Button
                    {
                        Text = " Set default ",
                        Style = (Style)Application.Current.Resources["btnStyleSecondary"],
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        IsEnabled = false
                    };

                    _setAsDefaultImageBtn.Clicked += SetDefaultImage_Clicked;

                    // Inserting at index 0 puts the button before any buttons already in
                    // LayoutBtns.
                    LayoutBtns.Children.Insert(0, _setAsDefaultImageBtn);
                }

                SizeChanged += (a, b) => 
                {
                    // Prevent extra layout changes.
                    if (Width < 0 || _imageLayoutInitialized)
                        return;

                    SetMultipleImageLayout();
                };
            }
        }

        private async void SetDefaultImage_Clicked(object sender, EventArgs e)
        {
            // This works because _imgs is in the same order as the gallery, so the centred index
            // picks the matching ImageCider.
            await _enclosingPg.SetImageAsDefault(_imgs[_currentImageScrollPosition]);
        }

        private void SetImageLayout(ImageSource imageSource)
        {
            _imageLayoutInitialized = true;

            // For example, a height of 800 gives 400 on iOS and 560 on other platforms.
            var imgHeight = Device.RuntimePlatform == Device.iOS ? Height * 0.5 : Height * 0.7;
            var imgWidth = Width;

            // Inserting at index 4 needs ImgLayout to already hold at least four children, or the
            // insert throws.
            ImgLayout.Children.Insert(4,
                new CiderImageLayout(imageSource, null, (int)imgHeight, (int)imgWidth));
        }

        private void SetMultipleImageLayout()
        {
            _imageLayoutInitialized = true;
            
            var imgHeight = Device.RuntimePlatform == Device.iOS ? Height * 0.5 : Height * 0.7;
            var imgWidth = Width;

            _imgGallery = new CollectionView
            {
                ItemsSource = _imgSources,
                ItemTemplate = new DataTemplate(() => new ImageCiderCell((int)imgWidth, (int)imgHeight)),
                HeightRequest = imgHeight,
                WidthRequest = imgWidth,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
            };

            _imgGallery.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == "Position")
                {
                    // Set the scale back to one on the previously visible image because its position is about to be changed.
                    // Otherwise, it would be wrongly "rescaled" on the wrong place.
                    CiderImageLayout.SetImageToDefaultSize?.Invoke();
                }
            };

            _imgGallery.Scrolled += (sender, e) =>
            {
                if (_currentImageScrollPosition != e.CenterItemIndex)
                    CiderImageLayout.SetImageToDefaultSize?.Invoke(); // another image comes to the middle: the one zoomed goes back to its scale
                _currentImageScrollPosition= e.CenterItemIndex;

                // Index 0 is the image moved to the front as default, so it shows the label and
                // cannot be set as default again.
                if (_currentImageScrollPosition == 0)
                {
                    LabelDefault.IsVisible = true;

                    if (_setAsDefaultImageBtn != null) 
                        _setAsDefaultImageBtn.IsEnabled = false;
                }
                else
                {
                    LabelDefault.IsVisible = false;

                    if (_setAsDefaultImageBtn != null)
                        _setAsDefaultImageBtn.IsEnabled = true;
                }
            };

            ImgLayout.Children.Insert(4, _imgGallery);
        }

        private void PopulateImageSourceList()
        {
            // The default image is only moved when there are several images. For example, [A, B*,
            // C] becomes [B, A, C]. If no image is flagged, the order stays as it is.
            if (_imgs.Count > 1)
            {
                var defaultImg = _imgs.FirstOrDefault(i => i.IsDefault);

                if (defaultImg != null)
                {
                    _imgs.Remove(defaultImg);
                    _imgs.Insert(0, defaultImg);
                }
            }

            foreach (var img in _imgs)
            {
                _imgSources.Add(img.LargeUrl);
            }
        }

        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            // Closes the modal through the enclosing page's navigation, which implies this view is
            // shown inside a modally pushed page.
            await _enclosingPg.Navigation.PopModalAsync();
        }

        private async void AddPhotoBtnClicked(object sender, EventArgs e)
        {
            await _enclosingPg.HandlePhotoButtonClick();
        }
    }
}
