/*
 * Gives a list cell one context action whose label and destructive styling follow the bound item's
 * IsInPrivateMenu value. Tapping it resolves a Cider from the cell's binding context, either
 * directly or from a TasteMenuItem or OthersCider wrapper, and hands it to the repository to add
 * to or remove from the default menu list.
 */
using Xamarin.Forms;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;
using Xamarin.Essentials;
using Sentry;


namespace CalleVo
{
    public partial class CiderViewCell : ViewCell
    {
        private readonly MenuItem _contextMenu;
        private readonly IDataRepository _data;

        public StackLayout WrapperLayout { get; set; }

        public CiderViewCell(IDataRepository data)
        {
            InitializeComponent();
            WrapperLayout = Wrapper;

            _data = data;
            _contextMenu = new MenuItem();
            _contextMenu.SetBinding(MenuItem.TextProperty, new Binding("IsInPrivateMenu", BindingMode.OneWay, new CiderBoolToStringConverter(), "ContextActionCiderCell"));
            // When IsInPrivateMenu is true, the action is shown as destructive.
            _contextMenu.SetBinding(MenuItem.IsDestructiveProperty, "IsInPrivateMenu");
            _contextMenu.Clicked += (sender, e) =>
            {
                var menuItem = sender as MenuItem;
                var cider = menuItem?.BindingContext as Cider;

                // Checked in order: a bare Cider, then a TasteMenuItem, then an OthersCider.
                if (cider == null)
                {
                    var tasteItem = menuItem?.BindingContext as TasteMenuItem;
                    if (tasteItem != null) 
                        cider = tasteItem.Cider;
                }

                if (cider == null)
                {
                    var usersCiderItem = menuItem?.BindingContext as OthersCider;
                    if (usersCiderItem != null) 
                        cider = usersCiderItem.Cider;
                }

                // Any other binding context leaves cider null, so the tap does nothing.
                if (cider != null)
                    _data.AddToOrRemoveFromDefaultMenuList(cider);
            };

            ContextActions.Add(_contextMenu);
        }
    }
}
