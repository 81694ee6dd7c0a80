/*
 * String key/value settings store with add, remove and lookup, plus a list of stored user emails.
 */
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.Interfaces
{
    public interface ILocalSettings
    {
        void AddSetting(string key, string value);
        void RemoveSetting(string key);
        string LookupSetting(string key);

        List<string> GetUserEmails();
    }
}
