/*
 * Makes a cached image respond to taps and carry a bindable Command value of any type T. Assigning
 * Clicked attaches one shared TapGestureRecognizer on first use; each tap then runs the handler
 * with this button as its argument.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public class CEImageButton<T> : FFImageLoading.Forms.CachedImage
    {
        /// <summary>
        /// The generic parameter sets the property's declared type, so the default is default(T);
        /// it binds two-way by default.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            "Command",
            typeof(T),
            typeof(CEImageButton<T>),
            default(T),
            BindingMode.TwoWay);

        public T Command
        {
            get => (T)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public delegate Task OnClickFunc(CEImageButton<T> sender);

        private TapGestureRecognizer _tapRecognizer;

        /// <summary>
        /// Write-only: a handler can be added but never read back or removed through this property.
        /// </summary>
        public OnClickFunc Clicked
        {
            set
            {
                // The recognizer is created lazily and added once, so later assignments reuse it
                // instead of stacking recognizers.
                if (_tapRecognizer == null)
                {
                    _tapRecognizer = new TapGestureRecognizer();
                    GestureRecognizers.Add(_tapRecognizer);
                }
                // Each assignment adds another handler, so assigning twice makes one tap run both
                // callbacks.
                _tapRecognizer.Tapped += async (sender, args) => await value(this);
            }
        }
    }
}
