// Stand-in for Xamarin.Forms, written from this project's calls: Page, TemplatedPage, ContentPage, NavigationPage,
// MultiPage<T> and TabbedPage (stacks, tabs, Appearing/Disappearing, alerts through the platform hook).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public partial class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null, propertyChanged: (b, o, n) => PageTree.RaiseChanged());
        public static readonly BindableProperty IconImageSourceProperty =
            BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty =
            BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

        readonly ObservableCollection<ToolbarItem> _toolbarItems = new ObservableCollection<ToolbarItem>();
        bool _hasAppeared;

        public Page()
        {
            _toolbarItems.CollectionChanged += (sender, e) =>
            {
                if (e.OldItems != null)
                    foreach (ToolbarItem item in e.OldItems)
                        if (ReferenceEquals(item.Parent, this))
                            item.Parent = null;
                if (e.NewItems != null)
                    foreach (ToolbarItem item in e.NewItems)
                        item.Parent = this;
                PageTree.RaiseChanged();
            };
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public ImageSource IconImageSource
        {
            get { return (ImageSource)GetValue(IconImageSourceProperty); }
            set { SetValue(IconImageSourceProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public IList<ToolbarItem> ToolbarItems
        {
            get { return _toolbarItems; }
        }

        // True while the page is on screen (between SendAppearing and SendDisappearing).
        internal bool HasAppeared
        {
            get { return _hasAppeared; }
        }

        internal override IEnumerable<Element> ContextChildren
        {
            get { return _toolbarItems; }
        }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
        }

        protected virtual bool OnBackButtonPressed()
        {
            return CurrentChild != null && CurrentChild.SendBackButtonPressed();
        }

        // The platform's back key: true when the page handled it.
        internal bool SendBackButtonPressed()
        {
            return OnBackButtonPressed();
        }

        // The page (or a container's current page) a container passes appearing to.
        internal virtual Page CurrentChild
        {
            get { return null; }
        }

        internal void SendAppearing()
        {
            if (_hasAppeared)
                return;
            _hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            CurrentChild?.SendAppearing();
            PageTree.RaiseChanged();
        }

        internal void SendDisappearing()
        {
            if (!_hasAppeared)
                return;
            _hasAppeared = false;
            CurrentChild?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            var host = PlatformHost.Current;
            // With no PlatformHost each alert returns an already finished task (false for the
            // two-button form, cancel for the action sheet below), whereas Xamarin.Forms keeps the
            // task pending until a platform shows the dialog and it is answered.
            return host == null ? Task.CompletedTask : (Task)host.DisplayAlert(this, title, message, null, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var host = PlatformHost.Current;
            return host == null ? Task.FromResult(false) : host.DisplayAlert(this, title, message, accept, cancel);
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var host = PlatformHost.Current;
            return host == null ? Task.FromResult(cancel) : host.DisplayActionSheet(this, title, cancel, destruction, buttons);
        }
    }

    public class TemplatedPage : Page
    {
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
                propertyChanged: (b, o, n) => ((ContentPage)b).OnContentChanged((View)o, (View)n));

        public View Content
        {
            get { return (View)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public override IReadOnlyList<Element> LogicalChildren
        {
            get { return Content == null ? new Element[0] : new Element[] { Content }; }
        }

        void OnContentChanged(View oldContent, View newContent)
        {
            ReleaseChild(oldContent);
            AdoptChild(newContent);
            PageTree.RaiseChanged();
        }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty BarBackgroundColorProperty =
            BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty =
            BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty HasNavigationBarProperty =
            BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty TitleIconImageSourceProperty =
            BindableProperty.CreateAttached("TitleIconImageSource", typeof(ImageSource), typeof(NavigationPage), null);

        readonly List<Page> _stack = new List<Page>();

        public NavigationPage()
        {
        }

        public NavigationPage(Page root)
        {
            Push(root);
        }

        public Color BarBackgroundColor
        {
            get { return (Color)GetValue(BarBackgroundColorProperty); }
            set { SetValue(BarBackgroundColorProperty, value); }
        }

        public Color BarTextColor
        {
            get { return (Color)GetValue(BarTextColorProperty); }
            set { SetValue(BarTextColorProperty, value); }
        }

        public Page CurrentPage
        {
            get { return _stack.Count == 0 ? null : _stack[_stack.Count - 1]; }
        }

        public Page RootPage
        {
            get { return _stack.Count == 0 ? null : _stack[0]; }
        }

        internal IReadOnlyList<Page> LogicalChildrenPages()
        {
            return _stack.ToArray();
        }

        internal override Page CurrentChild
        {
            get { return CurrentPage; }
        }

        public override IReadOnlyList<Element> LogicalChildren
        {
            get { return _stack.ToArray(); }
        }

        public static bool GetHasNavigationBar(BindableObject page)
        {
            return (bool)page.GetValue(HasNavigationBarProperty);
        }

        public static void SetHasNavigationBar(BindableObject page, bool value)
        {
            page.SetValue(HasNavigationBarProperty, value);
        }

        public static ImageSource GetTitleIconImageSource(BindableObject bindable)
        {
            return (ImageSource)bindable.GetValue(TitleIconImageSourceProperty);
        }

        public static void SetTitleIconImageSource(BindableObject bindable, ImageSource value)
        {
            bindable.SetValue(TitleIconImageSourceProperty, value);
        }

        void Push(Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page))
                throw new InvalidOperationException("Page must not already be in the navigation stack.");
            _stack.Add(page);
            page.Parent = this;
        }

        public Task PushAsync(Page page)
        {
            return PushAsync(page, true);
        }

        /// <summary>
        /// The animated flag is ignored and the task is finished on return, as in PopAsync and
        /// PopToRootAsync below; Xamarin.Forms completes these tasks only after the platform's
        /// transition.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            var old = CurrentPage;
            Push(page);
            if (HasAppeared)
            {
                old?.SendDisappearing();
                page.SendAppearing();
            }
            OnPropertyChanged(nameof(CurrentPage));
            PageTree.RaiseChanged();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            return PopAsync(true);
        }

        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1)
                return Task.FromResult<Page>(null);
            var page = CurrentPage;
            _stack.RemoveAt(_stack.Count - 1);
            if (HasAppeared)
            {
                page.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            page.Parent = null;
            OnPropertyChanged(nameof(CurrentPage));
            PageTree.RaiseChanged();
            return Task.FromResult(page);
        }

        public Task PopToRootAsync()
        {
            return PopToRootAsync(true);
        }

        public Task PopToRootAsync(bool animated)
        {
            if (_stack.Count <= 1)
                return Task.CompletedTask;
            var top = CurrentPage;
            var removed = _stack.Skip(1).ToList();
            _stack.RemoveRange(1, _stack.Count - 1);
            if (HasAppeared)
            {
                top.SendDisappearing();
                RootPage.SendAppearing();
            }
            foreach (var page in removed)
                page.Parent = null;
            OnPropertyChanged(nameof(CurrentPage));
            PageTree.RaiseChanged();
            return Task.CompletedTask;
        }

        internal void InsertPageBefore(Page page, Page before)
        {
            int index = _stack.IndexOf(before);
            if (index < 0)
                throw new ArgumentException("before must be in the navigation stack", nameof(before));
            if (_stack.Contains(page))
                throw new ArgumentException("Cannot insert page which is already in the navigation stack", nameof(page));
            _stack.Insert(index, page);
            page.Parent = this;
            PageTree.RaiseChanged();
        }

        /// <summary>
        /// Removing the current page pops it, so a lone root page stays put, and a page not on the
        /// stack is skipped silently; Xamarin.Forms throws InvalidOperationException for the lone
        /// root and ArgumentException for a missing page.
        /// </summary>
        internal void RemovePage(Page page)
        {
            if (ReferenceEquals(page, CurrentPage))
            {
                PopAsync();
                return;
            }
            if (_stack.Remove(page))
                page.Parent = null;
            PageTree.RaiseChanged();
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
                return true;
            if (_stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return false;
        }
    }

    public abstract class MultiPage<T> : Page where T : Page
    {
        readonly ObservableCollection<T> _children = new ObservableCollection<T>();
        T _current;

        protected MultiPage()
        {
            _children.CollectionChanged += OnChildrenChanged;
        }

        public IList<T> Children
        {
            get { return _children; }
        }

        public T CurrentPage
        {
            get { return _current; }
            set
            {
                if (ReferenceEquals(_current, value))
                    return;
                var old = _current;
                OnPropertyChanging(nameof(CurrentPage));
                _current = value;
                if (HasAppeared)
                {
                    old?.SendDisappearing();
                    value?.SendAppearing();
                }
                OnPropertyChanged(nameof(CurrentPage));
                OnCurrentPageChanged();
                PageTree.RaiseChanged();
            }
        }

        internal override Page CurrentChild
        {
            get { return _current; }
        }

        public override IReadOnlyList<Element> LogicalChildren
        {
            get { return _children.ToArray(); }
        }

        public event EventHandler CurrentPageChanged;

        protected virtual void OnCurrentPageChanged()
        {
            CurrentPageChanged?.Invoke(this, EventArgs.Empty);
        }

        void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (T page in e.OldItems)
                    ReleaseChild(page);
            if (e.NewItems != null)
                foreach (T page in e.NewItems)
                    AdoptChild(page);
            if (_current == null && _children.Count > 0)
                CurrentPage = _children[0];
            else if (_current != null && !_children.Contains(_current))
                CurrentPage = _children.Count > 0 ? _children[0] : null;
            PageTree.RaiseChanged();
        }
    }

    public class TabbedPage : MultiPage<Page>
    {
        public static readonly BindableProperty SelectedTabColorProperty =
            BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty UnselectedTabColorProperty =
            BindableProperty.Create(nameof(UnselectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);

        public Color SelectedTabColor
        {
            get { return (Color)GetValue(SelectedTabColorProperty); }
            set { SetValue(SelectedTabColorProperty, value); }
        }

        public Color UnselectedTabColor
        {
            get { return (Color)GetValue(UnselectedTabColorProperty); }
            set { SetValue(UnselectedTabColorProperty, value); }
        }
    }
}
