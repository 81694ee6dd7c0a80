using DataAccessLayer.DataAccess;
using DataAccessLayer.DataObjects;
using DataAccessLayer.Models;
using CalleVo.Infrastructure;
using CalleVo.Models;
using CalleVo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Views.CideryViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditCideryContentView : ContentView
    {
        public EditCideryContentView()
        {
            InitializeComponent();

            this.BindingContext = new EditCideryViewModel();
        }

        public class ShipsToCountrySelectorItem : BaseNotifyPropertyChanged
        {
            public bool IsSelected { get; set; }
            public bool UserChangedIsSelected { get; set; }
            public string Name { get; set; }

            public ShipsToCountrySelectorItem Clone()
            {
                return new ShipsToCountrySelectorItem
                {
                    IsSelected = IsSelected,
                    UserChangedIsSelected = UserChangedIsSelected,
                    Name = Name
                };
            }

        }

        public class ShipsToStateSelectorItem : BaseNotifyPropertyChanged
        {
            public bool IsSelected { get; set; }
            public bool UserChangedIsSelected { get; set; }
            public State State { get; set; }

            public ShipsToStateSelectorItem Clone()
            {
                return new ShipsToStateSelectorItem
                {
                    IsSelected = IsSelected,
                    UserChangedIsSelected = UserChangedIsSelected,
                    State = State
                };
            }
        }
    }
}
