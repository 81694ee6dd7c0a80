using CalleVo.DataAccessLayer.Interfaces;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    /// <summary>
    /// Local settings are kept locally on the device until uninstalled or cleared by the user.
    /// 
    /// These settings are a combination of user settings and application settings that are expected to
    /// changed throughout the uses of the app.
    /// </summary>
    public class LocalSettings : ILocalSettings
    {
        public void AddSetting(string key, string value)
        {
            // Overwrites any value already stored under the key.
            Application.Current.Properties[key] = value;
        }

        public string LookupSetting(string key)
        {
            if (Application.Current.Properties.ContainsKey(key))
                return Application.Current.Properties[key] as string;

            return null;
        }

        public void RemoveSetting(string key)
        {
            if (Application.Current.Properties.ContainsKey(key))
                Application.Current.Properties.Remove(key);
        }

        public List<string> GetUserEmails()
        {
            // Always returns a new, empty list.
            return new List<string>();
        }
    }
}
