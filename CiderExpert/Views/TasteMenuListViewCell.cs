using System.Collections.Generic;
using Xamarin.Forms;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.Views.Sliders;

namespace CalleVo.Views
{
    // Cider Cell to use with cider menu List View
    public class TasteMenuListViewCell : CiderViewCell
    {
        // additional items beyond the image, vintage and name
        // item description
        private Label _addlInfoLabel;


        public TasteMenuListViewCell(IDataRepository data)
            : base(data)
        {
            _addlInfoLabel = new Label() { FontSize = 15 };

            // Appended after the base cell's content; the binding context must expose
            // Item.ItemDesc and HasDescription.
            _addlInfoLabel.SetBinding(Label.TextProperty, new Binding () { Path ="Item.ItemDesc" });
			_addlInfoLabel.SetBinding(Label.IsVisibleProperty, new Binding() { Path = "HasDescription" });
            WrapperLayout.Children.Add(_addlInfoLabel);
        }
    }
}
