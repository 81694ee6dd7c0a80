/*
 * Holds a screen width and height that callers set, and calls the device wide when the width
 * exceeds 500.
 */
using CalleVo.DataAccessLayer.Interfaces;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public class DeviceCharactheristics : IDeviceCharactheristics
    {
        public int Width { get; set; }
        public int Height { get; set; }
        

        public bool IsWide
        {
            get
            {
                // A strict comparison: a width of exactly 500 is not wide.
                return Width > 500;
            }
        }
    }
}
