/*
 * Shows a modal list of US states where the user marks which ones a business ships to, by flipping
 * the Ships flag on state items supplied by one of two view models. Whichever constructor runs
 * sets only one of the two view model fields. Saving notifies that view model so its shipping
 * display refreshes, then closes the modal page.
 */
using CalleVo.DataAccessLayer.PublicModel;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickStatesView : ContentView
    {
        private PickStatesPage _page;
        private EditCideryViewModel _editCideryViewModel;
        private AddShippingBusinessViewModel _shippingBusinessViewModel;
        /// <summary>
        /// This is the same set given to the list's ItemsSource, so the bulk buttons below change
        /// exactly the items shown.
        /// </summary>
        private HashSet<EditCideryViewModel.ShipsToStateViewModel> _allUSStates;

        public PickStatesView(PickStatesPage page, EditCideryViewModel editCideryViewModel)
        {
            _page = page;
            InitializeComponent();
            _editCideryViewModel = editCideryViewModel;
            StateList.ItemsSource = _allUSStates = editCideryViewModel.AllUSStatesList;
        }

        public PickStatesView(PickStatesPage page, AddShippingBusinessViewModel shippingBusinessViewModel)
        {
            _page = page;
            InitializeComponent();
            HeaderText.Text = "WHICH US STATES CAN THIS RETAILER SHIP TO?";

            _shippingBusinessViewModel = shippingBusinessViewModel;
            StateList.ItemsSource = _allUSStates = shippingBusinessViewModel.AllUSStatesList;
        }

        async void SaveBtn_Clicked(System.Object sender, System.EventArgs e)
        {
            // The cidery field is null when the retailer constructor was used, so the other view
            // model is notified instead.
            if (_editCideryViewModel != null)
                _editCideryViewModel.CallPropertyChangedOnShippingPropertiesToDisplay();
            else
                _shippingBusinessViewModel.CallPropertyChangedOnShippingPropertiesToDisplay();

            await _page.Navigation.PopModalAsync();
        }

        void StateList_Selected(System.Object sender, System.EventArgs e)
        {
            var stackLayout = sender as StackLayout;
            // Each row's StackLayout carries its state item as binding context, so tapping a row
            // flips that state's Ships flag.
            var item = stackLayout.BindingContext as EditCideryViewModel.ShipsToStateViewModel;
            item.Ships = !item.Ships;
        }

        void SelectAll_Clicked(System.Object sender, System.EventArgs e)
        {
            foreach (var item in _allUSStates)
                item.Ships = true;
        }

        void UnselectAll_Clicked(System.Object sender, System.EventArgs e)
        {
            foreach (var item in _allUSStates)
                item.Ships = false;
        }

        void CommonStates_Clicked(System.Object sender, System.EventArgs e)
        {
            // Ships becomes true for common states and false for every other state, which replaces
            // any earlier picks.
            foreach (var item in _allUSStates)
                item.Ships = item.IsCommonStates;
        }
    }
}
