using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleVo.DataAccessLayer.PublicModel;
using System;

namespace CalleVo.Views.CideryViews
{
    [XamlFilePath("Views\\CideryViews\\EditCideryContentView.xaml")]
    public partial class EditCideryContentView : ContentView
    {
        public EditCideryContentView(Cidery editingCidery)
        {
            InitializeComponent();
            SaveBtn.Clicked += async (sender, e) =>
            {
                await SaveChanges(editingCidery);
            };
            CancelBtn.Clicked += async (sender, e) =>
            {
                await CancelBtn.FadeTo(0.3, 250);
                await PopPage();
            };
        }
    }
}
