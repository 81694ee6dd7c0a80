// Stand-in for Xamarin.Forms, written from this project's calls: Application (Current, MainPage, Properties kept
// by the platform, Resources, lifecycle).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        // Set by the platform: where Properties come from and go to.
        internal static Func<IDictionary<string, object>> PropertiesLoader;
        internal static Action<IDictionary<string, object>> PropertiesSaver;

        static Application s_current;
        Page _mainPage;
        IDictionary<string, object> _properties;
        ResourceDictionary _resources;
        bool _started;

        public Application()
        {
            s_current = this;
        }

        public static Application Current
        {
            get { return s_current; }
            set { s_current = value; }
        }

        public Page MainPage
        {
            get { return _mainPage; }
            set
            {
                // Null is accepted, and it clears the main page and every modal page;
                // Xamarin.Forms throws ArgumentNullException for a null main page.
                if (ReferenceEquals(_mainPage, value))
                    return;
                OnPropertyChanging(nameof(MainPage));
                // A new main page replaces the whole window, its modal pages too.
                var modals = NavigationProxy.Modals;
                for (int i = modals.Count - 1; i >= 0; i--)
                {
                    var modal = modals[i];
                    modals.RemoveAt(i);
                    modal.SendDisappearing();
                    modal.Parent = null;
                }
                var old = _mainPage;
                old?.SendDisappearing();
                _mainPage = value;
                ReleaseChild(old);
                AdoptChild(value);
                if (value != null && (_started || PlatformHost.Current != null))
                    value.SendAppearing();
                OnPropertyChanged(nameof(MainPage));
                PageTree.RaiseChanged();
            }
        }

        public IDictionary<string, object> Properties
        {
            get { return _properties ?? (_properties = PropertiesLoader?.Invoke() ?? new Dictionary<string, object>()); }
        }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        public override IReadOnlyList<Element> LogicalChildren
        {
            get { return _mainPage == null ? new Element[0] : new Element[] { _mainPage }; }
        }

        public event EventHandler<ModalPushedEventArgs> ModalPushed;
        public event EventHandler<ModalPushedEventArgs> ModalPushing;
        public event EventHandler<ModalPoppedEventArgs> ModalPopped;
        public event EventHandler<ModalPoppedEventArgs> ModalPopping;

        public Task SavePropertiesAsync()
        {
            // PropertiesSaver is called before this returns, and the returned task is always
            // already complete, whereas Xamarin.Forms awaits an asynchronous write of the
            // properties.
            PropertiesSaver?.Invoke(Properties);
            return Task.CompletedTask;
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        // Called by the platform once it runs the app: OnStart, then the main page appears.
        internal void SendStart()
        {
            _started = true;
            OnStart();
            PageTree.CurrentRootPage?.SendAppearing();
        }

        internal void SendSleep()
        {
            OnSleep();
            SavePropertiesAsync();
        }

        internal void SendResume()
        {
            OnResume();
        }

        internal void SendModalPushing(Page page)
        {
            ModalPushing?.Invoke(this, new ModalPushedEventArgs(page));
        }

        internal void SendModalPushed(Page page)
        {
            ModalPushed?.Invoke(this, new ModalPushedEventArgs(page));
        }

        internal void SendModalPopping(Page page)
        {
            ModalPopping?.Invoke(this, new ModalPoppedEventArgs(page));
        }

        internal void SendModalPopped(Page page)
        {
            ModalPopped?.Invoke(this, new ModalPoppedEventArgs(page));
        }
    }
}
