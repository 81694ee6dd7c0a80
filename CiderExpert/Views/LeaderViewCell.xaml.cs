/*
 * List cell base that keeps the page hosting the list and a data repository, then loads its XAML
 * layout, so that subclasses can act on the row's item through them.
 */
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.Pages;


using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CalleVo.Views
{
    public partial class LeaderViewCell : ViewCell
    {
        protected IListContainer _enclosingPage;
        protected IDataRepository _data;
        public LeaderViewCell(IListContainer enclosingPage, IDataRepository data)
        {
            this._enclosingPage = enclosingPage;
            this._data = data;
            InitializeComponent();
        }
    }
}
