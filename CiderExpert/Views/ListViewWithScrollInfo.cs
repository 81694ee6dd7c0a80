/*
 * A ListView that records whether its last item has come into view and raises RefreshList when
 * that end is reached, at most once per 250 ms. It also exposes a two-way bindable
 * scroll-direction string, with three string constants for its values.
 */
using System;
using Xamarin.Forms;

namespace CalleVo.Views
{
    public class ListViewWithScrollInfo : ListView
    {
        /// <summary>
        /// The item caching strategy comes from App.ListElementCaching. When any item other than
        /// the last appears, AtEndOfList is reset to false. A source that is not an IList never
        /// counts as being at the end.
        /// </summary>
        public ListViewWithScrollInfo() : base(App.ListElementCaching)
        {
            // the end of the list is reached when its last item shows
            ItemAppearing += (sender, e) => AtEndOfList = ItemsSource is System.Collections.IList items && e.ItemIndex == items.Count - 1;
        }

        public const string NoPreviousScroll = "None";
        public const string ScrollToStart = "Towards start";
        public const string ScrollToEnd = "Towards end";

        public static readonly BindableProperty LastScrollDirectionProperty =
       BindableProperty.Create("LastScrollDirection", typeof(string), typeof(ListViewWithScrollInfo),
       default(string), BindingMode.TwoWay, null, null, null, null, null);    
       
        public string LastScrollDirection

        
        {
            get
            {
                return (string)GetValue(LastScrollDirectionProperty);
            }
            set
            {
                SetValue(LastScrollDirectionProperty, value);
            }
        }

        /// <summary>
        /// This is the earliest UTC time RefreshList may fire again. It starts at
        /// DateTime.MinValue, so the first time the end is reached always fires.
        /// </summary>
        private DateTime _nextRefreshTime;
        public static readonly BindableProperty AtEndOfListProperty =
       BindableProperty.Create("AtEndOfList", typeof(bool), typeof(ListViewWithScrollInfo),
           false, BindingMode.TwoWay, null, null, null, null, null);
        public event Action RefreshList;
        public bool AtEndOfList
        {
            get
            {
                return (bool)GetValue(AtEndOfListProperty);
            }
            set
            {
                SetValue(AtEndOfListProperty, value);
                // For example, reaching the end at t=0 fires and pushes the next allowed time to
                // 250 ms. A second true at 100 ms only stores the property, while one at 300 ms
                // fires again.
                if (value && _nextRefreshTime <= DateTime.UtcNow)
                {
                    _nextRefreshTime = DateTime.UtcNow.AddMilliseconds(250);
                    RefreshList?.Invoke();
                }
            }
        }
    }
}
