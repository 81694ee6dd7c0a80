/*
 * A Xamarin.Forms scroll view that acts as the form for adding a new cider or for editing (or
 * suggesting changes to) an existing one. The constructor fills the entries and pickers from the
 * given Cider and MoreCiderDetails and wires the button handlers. On save, each field is compared
 * with the loaded details and differences are recorded in an EditCiderModel of deltas, which
 * EditCiderDetailsPage can also fill. The deltas are then submitted either as a new cider through
 * its cidery or as an edit. One SemaphoreSlim, taken with a zero timeout, keeps the save, photo
 * and merge-lookup actions from overlapping, and the containing EditCiderPage shows alerts and the
 * activity indicator and is the modal page that gets popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.Interfaces;
using CalleVo.DataAccessLayer.Infrastructure;

namespace CalleVo.Pages
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class EditCiderView : ScrollView
    {
        /// <summary>
        /// Maps picker display names to the unit abbreviation stored on a cider. It is static, so
        /// units added by SetUpServingSizePicker stay for every later view. The save checks assume
        /// the picker lists the keys in the order they were added: index 0 is "none", 1 is
        /// milliliters and 2 is ounces.
        /// </summary>
        private static Dictionary<string, string> _servingSizeUnitsDictionary = new Dictionary<string, string>
        {
            { "none", "none" },
            { "milliliters", "ml" },
            { "ounces", "oz" }
        };

        /// <summary>
        /// HandlePhotoButtonClick compares the chosen text with chooseOptionString and
        /// cameraOptionString, so these entries must match those constants exactly.
        /// </summary>
        private static readonly string[] takePhotoActionSheetOptions = new string[]
        {
            "Choose from device",
            "Use Camera"
        };

        bool _isAddingCider;
        IDataRepository _data;
        Cider _cider; // the cider page we got here from, even if adding cider, so we can get to cidery. May have blank info for cider if adding
        Cider _newCider; // the finished state of _cider after adding. Will be null if we're only editing a cider.
        MoreCiderDetails _details;
        /// <summary>
        /// Picker index i corresponds to _orderedCategories[i], so this array and the picker items
        /// must stay in the same order.
        /// </summary>
        CiderCategory[] _orderedCategories;
        /// <summary>
        /// Single slot; each handler calls Wait(0), which returns false at once if another action
        /// holds it, so the tap is dropped instead of queued.
        /// </summary>
        SemaphoreSlim _saveLock = new SemaphoreSlim(1);
        public EditCiderPage _containingPage;

        /// <summary>
        /// Collects changed fields for one submit; it is handed to EditCiderDetailsPage, which can
        /// set the nullable fields read by AnyChangesFromDetailsPage.
        /// </summary>
        EditCiderModel _deltas;

        Cider _mergeWithCider;

        private const string chooseOptionString = "Choose from device";
        private const string cameraOptionString = "Use Camera";

        public EditCiderView(User currentUser, Cider cider, IDataRepository data, MoreCiderDetails ciderDetails, CiderCategoryMetaData categories, EditCiderPage containingPage)
        {
            InitializeComponent();
            _cider = cider;
            _data = data;
            _details = ciderDetails;
            _containingPage = containingPage;
            _deltas = new EditCiderModel();

            // set layout to different options depending on if we're adding or updating a cider
            if(cider.Name != null)
            {
                _isAddingCider = false;
                NameEntry.Text = cider.Name;
                // UserCanEditCider only changes the header wording; the save path is the same
                // either way.
                if (ciderDetails.UserCanEditCider) Header.Text = "EDIT CIDER";
                else Header.Text = "SUGGEST CHANGES";
            }
            else
            {
                _isAddingCider = true;
                Header.Text = "NEW CIDER";
                // The merge option is hidden when adding a cider.
                MergeWithLayout.IsVisible = false;
            }

               // fill in prepopulated info
               ABVEntry.Text = ciderDetails.ABV.ToString();
            int categoryPickerIndex = 0;
            _orderedCategories = categories.Properties.OrderBy(p => p.DisplayOrder).ToArray(); // ciders categories should have same ordering EVERY time, in case categories added or something
            bool setPicked = false;
            foreach(CiderCategory cat in _orderedCategories)
            {
                CategoryPicker.Items.Add(cat.Name);
                // Selects the category whose id matches the stored one. If none matches, setPicked
                // stays false and index 0 is chosen below.
                if(cat.CategoryId == ciderDetails.Category)
                {
                    CategoryPicker.SelectedIndex = categoryPickerIndex;
                    setPicked = true;
                }
                ++categoryPickerIndex;
            }
            if (!setPicked)
                CategoryPicker.SelectedIndex = 0;
            // Must run after the items and SelectedIndex are set, because it indexes
            // _orderedCategories with SelectedIndex; the handler on the next line keeps the
            // details cell in step with later picks.
            EnableOrDisableCategoryDetails();
            CategoryPicker.PropertyChanged += (s, e) => { if (e.PropertyName == "SelectedIndex") EnableOrDisableCategoryDetails(); };
            CategoryDetailsEntry.Text = ciderDetails.CategoryDetails;

            // for Serving Size Units, initially just show options in the ditionary, then add on any ones from the server-sent details that we don't have
            // add any new ones to the dictionary.
            SetUpServingSizePicker();

            // set up servings info
            CaloriesEntry.Text = _details.KCalPerServing.ToString();
            SugarEntry.Text = _details.SugarGramsPerServing.ToString();

            // set up button handlers
            EditDetailsBtn.Clicked += async (sender, args) =>
            {
                var editCiderDetailsPage = new EditCiderDetailsPage(_details, currentUser, _deltas, this);
                await this.Navigation.PushModalAsync(editCiderDetailsPage);
            };
            // Saves first and goes on to the photo only if the save succeeded. A save with no
            // changes also returns true. The lock is released by HandleSaveBtnClick before
            // HandlePhotoButtonClick takes it.
            PhotoBtn.Clicked += async (s, e) => { if (await HandleSaveBtnClick()) await HandlePhotoButtonClick(); };
            // Skips saving and goes straight to the photo flow.
            PhotoOnlyBtn.Clicked += async (s, e) => { await HandlePhotoButtonClick(); };
            SaveBtn.Clicked += async (s, e) => { if (await HandleSaveBtnClick()) await PopPage(); };
            CancelBtn.Clicked += async (s, e) => { await PopPage(); }; // just pop the page, which will end up calling to background mode if necessary (by calling AppearingAsync)

            // Starts in the unchanged layout, which RegisterChange switches. PhotoOnlyBtn is
            // hidden again on the next line for new ciders because SetUnchanged makes it visible.
            SetUnchanged();
            if (_isAddingCider) PhotoOnlyBtn.IsVisible = false;
        }

        async Task HandlePhotoButtonClick()
        {
            // Only one of save, photo or merge lookup may run at a time.
            if (!_saveLock.Wait(0)) return; // ignore button press while another action is processing
            bool success = false;
            try
            {
                string result = await _containingPage.DisplayActionSheet("Add Photo", "Cancel", null, takePhotoActionSheetOptions);
                if (result == chooseOptionString)
                {
                    // After an add, the photo goes to the cider returned by the server. When
                    // editing, _newCider is null and the existing cider is used.
                    success = await DependencyService.Get<IPhotoOptions>().TakeOrChoosePicture(_containingPage, _data, _newCider ?? _cider, null, "cider");
                }
                else if (result == cameraOptionString)
                {
                    success = await DependencyService.Get<IPhotoOptions>().TakeOrChoosePicture(_containingPage, _data, _newCider ?? _cider, null, "cider", true);
                }
            }
            catch (Exception ex)
            {
                _containingPage.ReportException("EditCiderView.HandlePhotoButtonClickFailure", ex);
            }
            finally
            {
                _saveLock.Release();
                // A cancelled sheet, a failed picture or an exception leaves success false, and
                // the page is popped. On success the page stays open.
                if (!success) await PopPage();
            }
        }

        private async void LookupCiderToMergeWithBtn_Clicked(object sender, EventArgs e)
        {
            if (!_saveLock.Wait(0)) return; // ignore button press while another action is processing
            try
            {
                // CreatePage returns null when the ciders could not be loaded, which is reported
                // to the user as a server contact failure.
                var ciderSearchPage = await SearchCiderToMergeWithPage.CreatePage(_data, _cider);
                if (ciderSearchPage == null)
                    await _containingPage.DisplayAlert("Error loading Ciders", "Unable to contact server, please try again", "Ok");
                else
                    await _containingPage.Navigation.PushModalAsync(ciderSearchPage);
            }
            finally
            {
                _saveLock.Release();
            }
        }

        void SetUnchanged()
        {
            // Unchanged layout: only the photo-only button and a Cancel button spanning both grid
            // columns are shown.
            PhotoOnlyBtn.IsVisible = true;
            PhotoBtn.IsVisible = false;
            SaveBtn.IsVisible = false;
            Grid.SetColumnSpan(CancelBtn, 2);
        }

        // any edit form field added here needs a vent chunk in XAML
        public void RegisterChange(object sender, EventArgs e)
        {
            // Changed layout: Save and Save-with-photo are shown and Cancel shrinks to one column.
            // Calling it repeatedly has no further effect.
            PhotoOnlyBtn.IsVisible = false;
            PhotoBtn.IsVisible = true;
            SaveBtn.IsVisible = true;
            Grid.SetColumnSpan(CancelBtn, 1);
        }

        async Task<bool> HandleSaveBtnClick()
        {
            // Returning false when busy keeps the PhotoBtn and SaveBtn handlers from going on.
            if (!_saveLock.Wait(0)) return false; // ignore button press while another action is processing
            bool success = false;
            try
            {
                // Each early return inside the try still releases the lock through the finally
                // block.
                if(String.IsNullOrWhiteSpace(NameEntry.Text))
                {
                    await _containingPage.DisplayAlert("What's the name?", "Looks like you forgot to enter the cider name.", "Ok");
                    return false;
                }
                else if(NameEntry.Text?.Length > 50)
                {
                    await _containingPage.DisplayAlert("Name is too long", "The cider name can be up to 50 characters.", "Ok");
                    return false;
                }

                // A null entry passes, because null?.Length compared with 30 is false.
                if(CategoryDetailsEntry.Text?.Length > 30)
                {
                    await _containingPage.DisplayAlert("Flavor info long", "The flavor details has a maximum length of 30 characters. You probably don't need to include 'apple' or 'cider', just the things that are unusual.", "Ok");
                    return false;
                }

                // check serving size because it's often entered wrong
                if (ServingSizeUnitsPicker.SelectedIndex > 0)
                {
                    decimal servingSize = 0;
                    // Range checks apply only when the text parses and differs from the stored
                    // size. For example, 200 with ounces (index 2) is rejected as too large, 12
                    // with milliliters (index 1) as too small, and 0 in milliliters is allowed.
                    if (decimal.TryParse(ServingSizeEntry.Text, out servingSize) && servingSize != _details.ServingSize)
                    {
                        if (servingSize > 150 && ServingSizeUnitsPicker.SelectedIndex == 2)
                        {
                            await _containingPage.DisplayAlert("Serving size too large", "You entered " + servingSize.ToString() + " ounces for serving size units, you might have meant " + servingSize.ToString() + " mililiters"  , "Ok");
                            return false;
                        }

                        if(servingSize > 0 && servingSize < 20 && ServingSizeUnitsPicker.SelectedIndex == 1)
                        {
                            await _containingPage.DisplayAlert("Serving size too small", "You entered " + servingSize.ToString() + " mililiters for serving size units, you might have meant " + servingSize.ToString() + " ounces", "Ok");
                            return false;
                        }
                    }
                }
                

                _containingPage.StartActivityIndicatorOnPage();
                success = await SaveChanges();
                _containingPage.StopActivityIndicatorOnPage();

                // Also sent when nothing changed, since SaveChanges then returns true. After an
                // add, SaveChanges has already copied the new id into _cider.BasicInfo.
                if (success) MessagingCenter.Send<EditCiderPage, int>(_containingPage, "CiderCreated", _cider.CiderId); // used to update all edit cider pages open in app
            }
            finally
            {
                _saveLock.Release();
            }

            return success;
        }

        async Task PopPage()
        {
            try
            {
                // Pops only when the containing page is on top of the modal stack, so a second
                // call, or one made while another modal is on top, pops nothing. Failures are
                // reported, not rethrown.
                var topOfStack = Navigation.ModalStack.LastOrDefault();
                if (topOfStack == _containingPage)
                    await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                _data.ReportException("PopAsyncAfterEditingCider", ex);
            }
        }

        private void EnableOrDisableCategoryDetails()
        {
            // Assumes SelectedIndex is a valid index; the constructor always sets one before the
            // first call.
            CiderCategory category = _orderedCategories[CategoryPicker.SelectedIndex];
            if (category.HasCategoryDetails)
            {
                // The cell is inserted just after the category cell, and only if it is absent, so
                // repeated calls never duplicate it. When it is removed, the entry keeps its text.
                if(!MainLayout.Children.Any(c => c == CategoryDetailsEntryCell))
                {
                    int categoryEntryCellIndex = MainLayout.Children.IndexOf(CategoryEntryCell);
                    MainLayout.Children.Insert(categoryEntryCellIndex + 1, CategoryDetailsEntryCell);
                }
                CategoryDetailsEntryLabel.Text = category.DetailsInfo;
            }
            else
            {
                if(MainLayout.Children.Any(c => c == CategoryDetailsEntryCell))
                {
                    MainLayout.Children.Remove(CategoryDetailsEntryCell);
                }
            }
        }

        /// <summary>
        /// Sets up the serving size picker items and initial value and adds to view containing items in the dictionary.
        /// </summary>
        private void SetUpServingSizePicker()
        {
            // A stored unit that is not a known abbreviation is added as both key and value, so
            // "pint" would appear as a picker item named "pint". The same dictionary entry then
            // maps back to it when saving.
            string abbreviatedServingSizeUnits = "";
            if (!String.IsNullOrWhiteSpace(_cider.ServingSizeUnits))
            {
                abbreviatedServingSizeUnits = _cider.ServingSizeUnits;
                ServingSizeEntry.Text = _cider.ServingSize.ToString();
                if (!_servingSizeUnitsDictionary.ContainsValue(abbreviatedServingSizeUnits))
                    _servingSizeUnitsDictionary.TryAdd(abbreviatedServingSizeUnits, abbreviatedServingSizeUnits);
            }
            int servingSizePickerIndex = 0;
            // Selects the item whose abbreviation equals the stored unit; for example, "oz"
            // selects index 2. With no stored unit, index 0 ("none") is selected below.
            foreach (var item in _servingSizeUnitsDictionary)
            {
                ServingSizeUnitsPicker.Items.Add(item.Key);
                if (item.Value == abbreviatedServingSizeUnits)
                    ServingSizeUnitsPicker.SelectedIndex = servingSizePickerIndex;
                servingSizePickerIndex++;
            }

            if (String.IsNullOrWhiteSpace(abbreviatedServingSizeUnits))
            {
                ServingSizeUnitsPicker.SelectedIndex = 0;
            }

            // Attached after the initial selection, so setting SelectedIndex above does not zero
            // out the entries.
            ServingSizeUnitsPicker.SelectedIndexChanged += ServingSizeUnitsPicker_SelectedIndexChanged;
        }

        private void ServingSizeUnitsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Choosing "none" sets serving size, sugar and calories to "0.0" and disables them.
            // Choosing another unit enables them again but does not restore earlier values.
            if(ServingSizeUnitsPicker.SelectedIndex == 0)
            {
                ServingSizeEntry.Text = "0.0";
                ServingSizeEntry.IsEnabled = false;
                SugarEntry.Text = "0.0";
                SugarEntry.IsEnabled = false;
                CaloriesEntry.Text = "0.0";
                CaloriesEntry.IsEnabled = false;
            }
            else
            {
                ServingSizeEntry.IsEnabled = true;
                SugarEntry.IsEnabled = true;
                CaloriesEntry.IsEnabled = true;
            }
        }

        bool AnyChangesFromDetailsPage()
        {
            // True if any of the eight nullable fields set by the details page has a value.
            return _deltas.Sweetness.HasValue || _deltas.Organic.HasValue || _deltas.Sulfites.HasValue 
                || _deltas.Gluten.HasValue || _deltas.Availability.HasValue || _deltas.JuiceSource.HasValue
                || _deltas.Sweetener.HasValue || _deltas.Artificial.HasValue;
        }

        /// <summary>
        /// Builds the deltas model to send to the server indicating what fields changed on this page and submits it.
        /// </summary>
        /// <returns>True if sucessfull or if there are no field changes to submit, false if not</returns>
        async Task<bool> SaveChanges()
        {
            bool anyChanges = false;

            // Repeats the name check from HandleSaveBtnClick.
            if (String.IsNullOrWhiteSpace(NameEntry.Text))
            {
                await _containingPage.DisplayAlert("Incomplete information", "The cider name must be filled in", "Ok");
                return false;
            }
            else if (NameEntry.Text != _cider.Name)
            {
                _deltas.Name = NameEntry.Text;
                anyChanges = true;
            }

            decimal newABV;
            // Text that does not parse is ignored rather than reported, so "abc" leaves ABV
            // unchanged.
            if (decimal.TryParse(ABVEntry.Text, out newABV) && newABV != _details.ABV)
            {
                _deltas.ABV = newABV;
                anyChanges = true;
            }

            if (_orderedCategories[CategoryPicker.SelectedIndex].CategoryId != _details.Category)
            {
                _deltas.Category = _orderedCategories[CategoryPicker.SelectedIndex].CategoryId;
                anyChanges = true;
            }

            // The text is compared even while the details cell is hidden. An empty entry and a
            // null stored value count as different.
            if (CategoryDetailsEntry.Text != _details.CategoryDetails)
            {
                _deltas.CategoryDetails = CategoryDetailsEntry.Text;
                anyChanges = true;
            }

            decimal servingSize = 0;
            if (decimal.TryParse(ServingSizeEntry.Text, out servingSize) && servingSize != _details.ServingSize)
            {
                _deltas.ServingSize = servingSize;
                anyChanges = true;
            }
            // Sends "none" when the picker is on "none" or the size is 0, including size text that
            // did not parse, since servingSize stays 0. For example, milliliters with size 0 sends
            // "none". It counts as a change only if the stored unit was not blank.
            if (ServingSizeUnitsPicker.SelectedIndex == 0 || servingSize == 0)
            {
                _deltas.ServingSizeUnits = "none";
                if(!String.IsNullOrWhiteSpace(_details.ServingSizeUnits))
                {
                    anyChanges = true;
                }
            }
            else
            {
                // we're confident all items in the units picker are serving size items because we ordered it that way when setting up the view
                string selectedUnit = ServingSizeUnitsPicker.Items[ServingSizeUnitsPicker.SelectedIndex];
                // Works because the picker items are exactly the dictionary keys, added in
                // SetUpServingSizePicker.
                string selectedUnitAbbrev = _servingSizeUnitsDictionary[selectedUnit];
                _deltas.ServingSizeUnits = selectedUnitAbbrev;
                if(selectedUnitAbbrev != _details.ServingSizeUnits)
                {
                    anyChanges = true;
                }

                decimal sugarServing = 0;
                if(decimal.TryParse(SugarEntry.Text, out sugarServing) && sugarServing != _details.SugarGramsPerServing)
                {
                    _deltas.SugarGramsPerServing = sugarServing;
                    anyChanges = true;
                }
                int calServing = 0;
                // Calories are parsed as an integer, so "120.5" or "0.0" fails to parse and is
                // left unchanged.
                if(Int32.TryParse(CaloriesEntry.Text, out calServing) && calServing != _details.KCalPerServing)
                {
                    _deltas.KCalPerServing = calServing;
                    anyChanges = true;
                }
            }
            
            if(AnyChangesFromDetailsPage()) anyChanges = true;

            // Returns success without any server call; callers treat this like a completed save.
            if (!anyChanges) return true; // just return - nothing to save

            bool saved = false;
            bool conflict = false;
            string successMsg = "";

            if(_isAddingCider)
            {
                // A new cider is submitted through its cidery. On success the new id and name are
                // copied into _cider, and the returned cider is kept in _newCider for the photo
                // upload.
                var cidery = await _cider.GetCideryAsync();
                _deltas.CideryId = cidery.CideryId; // cidery should already exist and get updated with new cidery
                var result = await cidery.AddCider(_deltas);
                saved = result.Succeeded;
                if (saved) 
                {
                    _cider.BasicInfo.CideryId = cidery.CideryId;
                    _cider.BasicInfo.Id = result.Result.BasicInfo.Id;
                    _cider.BasicInfo.Name = result.Result.BasicInfo.Name;
                    _newCider = result.Result;
                }
                // Recorded whether or not the add succeeded; it is only read when saved is false.
                conflict = result.ErrorCode == CEReturnCode.httpConflict;
                successMsg = "Thanks for letting everyone know about this cider. You're awesome!";
            }
            else
            {
                var result = await _cider.SubmitEdit(_deltas);
                saved = result.Succeeded;
                // For edits, the server's result text is shown as the success message.
                successMsg = result.Result;
                conflict = result.ErrorCode == CEReturnCode.httpConflict;
            }

            if (!saved)
            {
                string errorMsg;
                // A conflict code means the cidery already has a cider with this name; any other
                // failure gets the connectivity message.
                if (conflict) errorMsg = "This cidery already has a cider listed with that name.";
                else errorMsg = "The changes could not be saved. Ensure you have network connectivity and try again.";
                await _containingPage.DisplayAlert("Error saving", errorMsg, "Ok");
                return false;
            }

            await _containingPage.DisplayAlert("Success!", successMsg, "Ok");
            return true;
        }
    }
}
