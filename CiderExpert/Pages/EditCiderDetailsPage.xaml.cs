using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.JsonModel;
using static CalleVo.DataAccessLayer.JsonModel.EnumConverter;
using CalleVo.DataAccessLayer.PublicModel;
using Xamarin.Forms;

namespace CalleVo.Pages
{
    public partial class EditCiderDetailsPage : ContentPage
    {

        private EditCiderModel _deltas;
        private MoreCiderDetails _details;
        private EditCiderView _containingView;
        private User _currentUser;


            //Set the default selected index for each of the pickers on the entry based on the delta or the original index
            private void InitializePicker<T> (Picker picker, T? deltaValue, T origValue, TemplatizedConverter<T> converter) where T : struct
        {
            // A non-null delta is an earlier, unsaved edit and wins over the stored cider value.
            T origOrDeltaValue = deltaValue ?? origValue;
            // Items are appended in the converter's string order, and SelectedIndex uses the same
            // converter's display order, so both must follow one ordering. Items are never
            // cleared, so calling this twice on one picker would duplicate them.
            foreach (string s in converter.GetStrings()) picker.Items.Add(s);
            // Set only after the items exist, so the index falls inside the item list.
            picker.SelectedIndex = converter.DisplayOrder(origOrDeltaValue);
        }

        /// <summary>
        /// The deltas object belongs to the caller and is changed in place. Nothing is copied back.
        /// </summary>
        public EditCiderDetailsPage(MoreCiderDetails ciderDetails, User currentUser, 
            EditCiderModel deltas, EditCiderView containingView)
        {
            InitializeComponent ();
            Header.Text = "EDITING CIDER DETAILS";
            _deltas = deltas;
            _details = ciderDetails;
            _currentUser = currentUser;
            _containingView = containingView;
            

            //Initialize the pickers based on delta and existing cider details
            this.InitializePicker<SweetnessKind>(SweetnessPicker, _deltas.Sweetness, ciderDetails.CideryReportedSweetness, Sweetness);
            this.InitializePicker<OrganicKind>(OrganicPicker, _deltas.Organic, ciderDetails.Organic, Organic);
            this.InitializePicker<SulfiteKind>(SulfitesPicker, _deltas.Sulfites, ciderDetails.Sulfites, Sulfites);
            this.InitializePicker<GlutenKind>(GlutenPicker, _deltas.Gluten, ciderDetails.Gluten, Gluten);
            this.InitializePicker<AvailabilityKind>(AvailabilityPicker, _deltas.Availability, ciderDetails.Availability, Availability);
            this.InitializePicker<JuiceSourceKind>(JuicePicker, _deltas.JuiceSource, ciderDetails.JuiceSource, JuiceSource);
            this.InitializePicker<SweetenerKind>(SweetenerPicker, _deltas.Sweetener, ciderDetails.Sweetener, Sweetener);
            this.InitializePicker<ArtificialIngredientKind>(ArtificalPicker, _deltas.Artificial, ciderDetails.Artificial, Artificial);

            //Initialize the "RetiredSwitch"
            RetiredSwitch.IsToggled = ciderDetails.IsRetired;
            HomebrewSwitch.IsToggled = ciderDetails.IsHomebrew;

            //If they are not a moderator or admin, remove the retired and homebrew switch
            if (!currentUser.IsAdmin && !currentUser.IsModerator)
            {
                // Hidden switches keep their initial values. SaveChanges repeats the role check,
                // so hidden switches never reach the deltas.
                EntrySection.Remove(RetiredLayout);
                EntrySection.Remove(HomeBrewLayout);
            }
            

            //Hook up buttons
            CancelBtn.Clicked += CancelBtn_Clicked;
            SaveBtn.Clicked += SaveBtn_Clicked;

        }

        /// <summary>
        /// Deltas are updated before RegisterChange so the containing view reloads with the new
        /// values. The page is popped last.
        /// </summary>
        private async void SaveBtn_Clicked(object sender, EventArgs e)
        {
            //Save changes
            this.SaveChanges();
            //Register that changes were saved to trigger a reload of the containing edit view
            _containingView.RegisterChange(sender, e);
            //Pop the page
            await this.PopPage();
        }

        private async void CancelBtn_Clicked(object sender, EventArgs e)
        {
            await this.PopPage();
        }

        private async Task PopPage()
        {
            var topOfStack = Navigation.ModalStack.LastOrDefault();
            // Pop only when this page is the top modal page. A second tap after the page has
            // already closed, or another modal page above it, leaves the navigation stack
            // untouched.
            if (topOfStack == this) await Navigation.PopModalAsync();
        }

        private void SaveChanges()
        {

            //Set deltas - if the saved value is the same as the original value, that means that that detail
            //was not changed and should  not be part of the deltas - leave as is
            var newSweetness = Sweetness.DisplayOrderToEnum(SweetnessPicker.SelectedIndex);
            // A value is written into the shared deltas only when it differs from the stored
            // details. A picker left at its original value leaves that delta as it was.
            if (newSweetness != _details.CideryReportedSweetness)
                _deltas.Sweetness = newSweetness;

            var newOrganic = Organic.DisplayOrderToEnum(OrganicPicker.SelectedIndex);
            if (newOrganic != _details.Organic)
                _deltas.Organic = newOrganic;

            var newSulfites = Sulfites.DisplayOrderToEnum(SulfitesPicker.SelectedIndex);
            if (newSulfites != _details.Sulfites)
                _deltas.Sulfites = newSulfites;

            var newGluten = Gluten.DisplayOrderToEnum(GlutenPicker.SelectedIndex);
            if (newGluten != _details.Gluten)
                _deltas.Gluten = newGluten;

            var newAvailability = Availability.DisplayOrderToEnum(AvailabilityPicker.SelectedIndex);
            if (newAvailability != _details.Availability)
                _deltas.Availability = newAvailability;

            var newJuiceSource = JuiceSource.DisplayOrderToEnum(JuicePicker.SelectedIndex);
            if (newJuiceSource != _details.JuiceSource)
                _deltas.JuiceSource = newJuiceSource;

            var newSweetener = Sweetener.DisplayOrderToEnum(SweetenerPicker.SelectedIndex);
            if (newSweetener != _details.Sweetener)
                _deltas.Sweetener = newSweetener;

            var newArtificial = Artificial.DisplayOrderToEnum(ArtificalPicker.SelectedIndex);
            if(newArtificial != _details.Artificial)
                _deltas.Artificial = newArtificial;

            //Only moderators and admins can modify retirement and homebrew status
            if(_currentUser.IsAdmin || _currentUser.IsModerator)
            {
                //The IsRetired or IsHomebrew properties in JsonModel.MoreCiderDetails are booleans, and not nullable
                //booleans - thus, there is no way to check if the delta should be included in a submission or not.
                //Thus, if the current value is the same the original value, keep deltas to null.  If the current value
                //is not the same as the original value, set the deltas to the current value.
                var newRetiredStatus = RetiredSwitch.IsToggled;
                if (newRetiredStatus != _details.IsRetired)
                    _deltas.IsRetired = newRetiredStatus;

                var newHomebrewStatus = HomebrewSwitch.IsToggled;
                if (newHomebrewStatus != _details.IsHomebrew)
                    _deltas.IsHomebrew = newHomebrewStatus;
            }

        }
    }
}
