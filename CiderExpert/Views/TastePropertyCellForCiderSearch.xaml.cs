using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.Views.Sliders;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TastePropertyCellForCiderSearch : ContentView
    {
        // this is set isntead of the bindingcontext so the "bidningcontext" stays intact and this works on creation instead of on show
        public string PropName { get; set; }

        public int Rating
        {
            // Reads 0 until the slider exists; 0 is the unrated value the search table leaves out.
            get { return _sliderTasteRating?.NewRating ?? 0;  }
        }

        private CiderTasteSearchSlider _sliderTasteRating;

        public TastePropertyCellForCiderSearch(CiderTasteSearchMetadata  tasteSearchData)
        {
            PropName = tasteSearchData.QueryName;
            BindingContext = tasteSearchData;

            // Must run before tasteRatingLabel and ratingLayout are used below, since the XAML
            // creates them.
            InitializeComponent();


            // Options needs at least one entry, or this throws.
            tasteRatingLabel.Text = tasteSearchData.Options[0];
            _sliderTasteRating = new CiderTasteSearchSlider(tasteRatingLabel, tasteSearchData)
            {
                // expanding horizontally here so it ends up getting the rest of the space
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Rating = 0
            };
            ratingLayout.Children.Insert(0, _sliderTasteRating);

        }


    }
}
