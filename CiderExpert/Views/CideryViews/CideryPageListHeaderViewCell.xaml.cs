/*
 * Adds a new cider to the cidery shown on the enclosing details page by opening a modal editor
 * that is pre-filled with the cidery's id and name. Before opening, it flags that page as creating
 * and subscribes it to the editor's "CiderCreated" message, so the page can record the new cider's
 * id.
 */
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Pages.CideryPages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Views.CideryViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CideryPageListHeaderViewCell : ViewCell
    {
        private CideryDetailsPage _enclosingPage;
        private Cidery _cidery;
        private IDataRepository _data;

        public CideryPageListHeaderViewCell(CideryDetailsPage enclosingPage, Cidery cidery, IDataRepository data)
        {
            _enclosingPage = enclosingPage;
            _cidery = cidery;
            _data = data;

            InitializeComponent();
        }

        private async void AddCiderBtn_Clicked(object sender, EventArgs e)
        {
            EditCiderPage addPage = await EditCiderPage.CreatePage(new Cider(new CalleVo.DataAccessLayer.JsonModel.CiderListEntryModel { CideryId = _cidery.CideryId, CideryName = _cidery.Name }, _data), _data);

            if (addPage != null && _enclosingPage != null)
            {
                _enclosingPage.IsCreatingCider = true;

                // The page is the subscriber, not this cell, and the sender check keeps only the
                // id sent by this click's editor.
                MessagingCenter.Subscribe<EditCiderPage, int>(_enclosingPage, "CiderCreated", (editSender, ciderId) =>
                {
                    if (editSender == addPage) //We don't want to heard one from another if a user clicks add more than once.
                        _enclosingPage.CreatedCiderId = ciderId;
                });
                // The page subscribes first so that it can receive the editor's message.
                await _enclosingPage.Navigation.PushModalAsync(addPage);  
            }
            else
            {
                await _enclosingPage.DisplayAlert("Oops", "We ran into a problem trying to help you add a new cider. Please try again or use the website until we can update the app. Sorry!", "Ok");
            }
        }
    }
}
