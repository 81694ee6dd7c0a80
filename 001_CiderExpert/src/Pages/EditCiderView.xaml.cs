using FFImageLoading.Forms;
using CalleVo.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditCiderView : ScrollView
	{
		public EditCiderView ()
		{
			InitializeComponent();
		}
	}
}
