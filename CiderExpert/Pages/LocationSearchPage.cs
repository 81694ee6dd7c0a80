/*
 * Builds a location search screen in one of two forms, chosen at construction. In the plain form,
 * a LocationSearchView fills the whole page. In the cider spot form, a header and a row of three
 * tab-like labels sit above an embedded LocationSearchView. Each tap on a label colors that label
 * active and the other two inactive, then forwards the tap to the matching method on the view. The
 * label fields and _searchContent are set only while the cider spot layout is built, and the
 * static factories are what choose the form.
 */
namespace CalleVo.Pages
{
    using DataAccessLayer.Interfaces;
    using Infrastructure;
    using System;
    using Xamarin.Forms;

    public class LocationSearchPage : ContentPageBase
    {
        // Private Variables ------------------
        private Label _labelName;
        /// <summary>
        /// These labels and _searchContent stay null in the plain form. The tap handlers set the
        /// label colors directly, so they need CreateCiderSpotLayout to have run first, and public
        /// Name_Tapped should be called only on the cider spot form.
        /// </summary>
        private Label _labelDistance;
        private Label _labelCidery;
        private LocationSearchView _searchContent;

        // Constructor ------------------------
        public LocationSearchPage(IDataRepository data, bool isCiderSpotPage = false) : base("LocationSearchPage", data)
        {
            View layout = null;
            if (isCiderSpotPage)
            {
                layout = CreateCiderSpotLayout();
            }
            else
            {
                // The third argument to LocationSearchView is false here and true when the view is
                // embedded under the cider spot labels.
                layout = new LocationSearchView(data, this, false);
            } 

            SetContentWithActivityIndicator(layout, false);
        }

        // Private Methods --------------------         
        private StackLayout CreateCiderSpotLayout()
        {
            // Header Label ----------
            var headerLayout = new AbsoluteLayout
            {
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BrightGreen"],
                Padding = 5
            };

            var topLabel = new Label
            {
                Text = "CIDER SPOT",
                TextColor = Color.White,
                FontFamily = (OnPlatform<string>)Xamarin.Forms.Application.Current.Resources["RalewayBold"],
                FontSize = 17,
            };
            // PositionProportional makes the 0.5,0.5 position mean the middle of the header, and
            // AutoSize sizes the label to its text, so the title sits centered.
            AbsoluteLayout.SetLayoutFlags(topLabel, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(topLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            headerLayout.Children.Add(topLabel);
           
            // Buttons for search possibilities              
            _labelDistance = new Label 
            { 
                Text = "NEAR ME", 
                TextColor = Color.White, 
                FontSize = 13, 
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["ActiveBackgroundColor"],
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = (OnPlatform<string>)Xamarin.Forms.Application.Current.Resources["RalewaySemiBold"],
            };
           
            _labelName = new Label
            {
                Text = "SEARCH",
                TextColor = Color.White,
                FontSize = 13,
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["InactiveBackgroundColor"],
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = (OnPlatform<string>)Xamarin.Forms.Application.Current.Resources["RalewaySemiBold"],
            };
            
            _labelCidery = new Label
            {
                Text = "LOCAL CIDERIES",
                TextColor = Color.White,
                FontSize = 13,
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["InactiveBackgroundColor"],
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = (OnPlatform<string>)Xamarin.Forms.Application.Current.Resources["RalewaySemiBold"],
            };

            // Add gesture recognizers ------------
            var distanceGesture = new TapGestureRecognizer();
            // Labels have no click event, so each label gets its own tap recognizer wired to its
            // own handler.
            distanceGesture.Tapped += this.Distance_Tapped;
            _labelDistance.GestureRecognizers.Add(distanceGesture);

            var nameGesture = new TapGestureRecognizer();
            nameGesture.Tapped += this.Name_Tapped;
            _labelName.GestureRecognizers.Add(nameGesture);

            var cideryGesture = new TapGestureRecognizer();
            cideryGesture.Tapped += this.Cidery_Tapped;
            _labelCidery.GestureRecognizers.Add(cideryGesture);

            // Relative layout for buttons ---------------
            var relativeButtonLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 2, 0, 0),
                Padding = 0, 
                VerticalOptions = LayoutOptions.Center
            };

            // Each label is a third of the parent width minus 1, and 34 high. With a 300-wide
            // parent, NEAR ME covers 0 to 99, SEARCH starts at 101 and ends at 200, and LOCAL
            // CIDERIES starts at 202. The 2-unit gaps let the MediumGray page background show
            // through as dividers.
            relativeButtonLayout.Children.Add(_labelDistance,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width / 3 - 1; }),
                Constraint.Constant(34)
                );

            relativeButtonLayout.Children.Add(_labelName,
                Constraint.RelativeToParent((parent) => { return parent.Width / 3 + 1; }),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width / 3 - 1; }),
                Constraint.Constant(34)
                );

            relativeButtonLayout.Children.Add(_labelCidery,
                Constraint.RelativeToParent((parent) => { return parent.Width * 2 / 3 + 2; }),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width / 3 - 1; }),
                Constraint.Constant(34)
                );

            // Add search layout -------------
            _searchContent = new LocationSearchView(_data, this, true)
            {
                Margin = new Thickness(8, 0, 8,0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Spacing 0 stacks the header, label row and search view flush, so the only gap is the
            // label row's 2-unit top margin, which shows MediumGray.
            StackLayout layout = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["MediumGray"]
            };
            layout.Children.Add(headerLayout);
            layout.Children.Add(relativeButtonLayout);
            layout.Children.Add(_searchContent);

            return layout;
        }

        // Event Handlers ---------------------
        public void Name_Tapped(object sender, EventArgs e)
        {
            // SEARCH becomes active and the other two inactive. The original sender and args then
            // go to the view; ?. skips that call when no search view exists.
            _labelName.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["ActiveBackgroundColor"];
            _labelDistance.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["InactiveBackgroundColor"];
            _labelCidery.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["InactiveBackgroundColor"];
            _searchContent?.SearchByName_Tapped(sender, e);
        }
      
        void Distance_Tapped(object sender, EventArgs e)
        {
            // The same pattern as Name_Tapped, with NEAR ME active and the tap forwarded to
            // SearchByDistance_Tapped.
            _labelDistance.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["ActiveBackgroundColor"];
            _labelName.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["InactiveBackgroundColor"];
            _labelCidery.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["InactiveBackgroundColor"];
            _searchContent?.SearchByDistance_Tapped(sender, e);
        }

        void Cidery_Tapped(object sender, EventArgs e)
        {
            // LOCAL CIDERIES becomes active, and its tap maps to CideriesNearMe_Tapped on the
            // view.
            _labelDistance.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["InactiveBackgroundColor"];
            _labelName.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["InactiveBackgroundColor"];
            _labelCidery.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["ActiveBackgroundColor"];
            _searchContent?.CideriesNearMe_Tapped(sender, e);
        }

        // Public static methods ---------------
        public static LocationSearchPage CreateSearchLocByNamePage(IDataRepository data)
        {
            return new LocationSearchPage(data, false);
        }

        /// <summary>
        /// The two factories differ only in the flag they pass to the constructor.
        /// </summary>
        public static LocationSearchPage CreateCiderSpotPage(IDataRepository data)
        {
            return new LocationSearchPage(data, true);
        }
    }
}
