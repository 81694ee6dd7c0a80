// Stand-in for Xamarin.Forms, written from this project's calls: INavigation, the navigation each element gets
// (its NavigationPage's stack, the global modal stack) and the modal event args.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
        // Application.ModalPopped, reachable from here as one caller expects.
        event EventHandler<ModalPoppedEventArgs> ModalPopped;
    }

    public class ModalEventArgs : EventArgs
    {
        public ModalEventArgs(Page modal)
        {
            Modal = modal;
        }

        public Page Modal { get; }
    }

    public class ModalPushedEventArgs : ModalEventArgs
    {
        public ModalPushedEventArgs(Page modal) : base(modal)
        {
        }
    }

    public class ModalPoppedEventArgs : ModalEventArgs
    {
        public ModalPoppedEventArgs(Page modal) : base(modal)
        {
        }
    }

    // The INavigation of an element: the nearest NavigationPage above it (or below a page) and the global modal stack.
    internal sealed class NavigationProxy : INavigation
    {
        // One modal stack for the application window; PageTree exposes it.
        internal static readonly List<Page> Modals = new List<Page>();
        static readonly Page[] NoPages = new Page[0];
        readonly Element _owner;

        public NavigationProxy(Element owner)
        {
            _owner = owner;
        }

        NavigationPage FindNavigationPage()
        {
            for (var element = _owner; element != null; element = element.Parent)
                if (element is NavigationPage up)
                    return up;
            for (var page = _owner as Page; page != null; page = page.CurrentChild)
                if (page is NavigationPage down)
                    return down;
            return null;
        }

        NavigationPage RequireNavigationPage()
        {
            var navigationPage = FindNavigationPage();
            if (navigationPage == null)
                throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            return navigationPage;
        }

        public IReadOnlyList<Page> ModalStack
        {
            get { return Modals.ToArray(); }
        }

        public IReadOnlyList<Page> NavigationStack
        {
            get
            {
                var navigationPage = FindNavigationPage();
                return navigationPage == null ? (IReadOnlyList<Page>)NoPages : navigationPage.LogicalChildrenPages();
            }
        }

        public void InsertPageBefore(Page page, Page before)
        {
            RequireNavigationPage().InsertPageBefore(page, before);
        }

        public Task<Page> PopAsync()
        {
            return PopAsync(true);
        }

        /// <summary>
        /// Without a NavigationPage this returns a finished task holding null, and PopToRootAsync
        /// below just completes, whereas Xamarin.Forms on Android throws InvalidOperationException
        /// for both.
        /// </summary>
        public Task<Page> PopAsync(bool animated)
        {
            var navigationPage = FindNavigationPage();
            return navigationPage == null ? Task.FromResult<Page>(null) : navigationPage.PopAsync(animated);
        }

        public Task PopToRootAsync()
        {
            return PopToRootAsync(true);
        }

        public Task PopToRootAsync(bool animated)
        {
            var navigationPage = FindNavigationPage();
            return navigationPage == null ? Task.CompletedTask : navigationPage.PopToRootAsync(animated);
        }

        public Task PushAsync(Page page)
        {
            return PushAsync(page, true);
        }

        public Task PushAsync(Page page, bool animated)
        {
            return RequireNavigationPage().PushAsync(page, animated);
        }

        public void RemovePage(Page page)
        {
            RequireNavigationPage().RemovePage(page);
        }

        public Task PushModalAsync(Page page)
        {
            return PushModalAsync(page, true);
        }

        /// <summary>
        /// The animated flag is ignored and the returned task is already complete, as is every task
        /// PopModalAsync returns here; in Xamarin.Forms these tasks finish only once the platform
        /// has shown or removed the page.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            var app = Application.Current;
            var below = PageTree.CurrentRootPage;
            app?.SendModalPushing(page);
            Modals.Add(page);
            page.Parent = app;
            below?.SendDisappearing();
            page.SendAppearing();
            app?.SendModalPushed(page);
            PageTree.RaiseChanged();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync()
        {
            return PopModalAsync(true);
        }

        public Task<Page> PopModalAsync(bool animated)
        {
            if (Modals.Count == 0)
                return Task.FromException<Page>(new InvalidOperationException("PopModal must not be called if ModalStack is empty"));
            var app = Application.Current;
            var page = Modals[Modals.Count - 1];
            app?.SendModalPopping(page);
            Modals.RemoveAt(Modals.Count - 1);
            page.SendDisappearing();
            PageTree.CurrentRootPage?.SendAppearing();
            page.Parent = null;
            app?.SendModalPopped(page);
            PageTree.RaiseChanged();
            return Task.FromResult(page);
        }

        public event EventHandler<ModalPoppedEventArgs> ModalPopped
        {
            add
            {
                if (Application.Current != null)
                    Application.Current.ModalPopped += value;
            }
            remove
            {
                if (Application.Current != null)
                    Application.Current.ModalPopped -= value;
            }
        }
    }
}

namespace Xamarin.Forms.Internals
{
    // What the platform shows: the top modal page, else the main page, descended through navigation and tabs.
    public static class PageTree
    {
        public static event Action Changed;

        public static IReadOnlyList<Page> ModalStack
        {
            get { return NavigationProxy.Modals.ToArray(); }
        }

        // The top modal page if any, else Application.Current.MainPage.
        public static Page CurrentRootPage
        {
            get
            {
                var modals = NavigationProxy.Modals;
                return modals.Count > 0 ? modals[modals.Count - 1] : Application.Current?.MainPage;
            }
        }

        public static Page CurrentTopPage
        {
            get
            {
                var page = CurrentRootPage;
                while (page?.CurrentChild != null)
                    page = page.CurrentChild;
                return page;
            }
        }

        // The device's back key: the top page or its containers handle it, else the top modal page is popped.
        // Returns false when nothing was there to go back from.
        public static bool GoBack()
        {
            var root = CurrentRootPage;
            if (root == null)
                return false;
            if (root.SendBackButtonPressed())
                return true;
            if (NavigationProxy.Modals.Count > 0)
            {
                new NavigationProxy(root).PopModalAsync();
                return true;
            }
            return false;
        }

        internal static void RaiseChanged()
        {
            Changed?.Invoke();
        }
    }
}
