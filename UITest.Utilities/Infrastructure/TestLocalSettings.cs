/*
 * In-memory ILocalSettings for tests, backed by a dictionary seeded with InstructionVersion "2".
 * Lookup returns null for absent keys, removal ignores absent keys, and no user emails are ever
 * listed.
 */
using System.Collections.Generic;
using CalleVo.DataAccessLayer.Interfaces;

namespace UITest.Utilities.Infrastructure
{
    public class TestLocalSettings : ILocalSettings
    {
        Dictionary<string, string> _settings;
        public TestLocalSettings()
        {
            _settings = new Dictionary<string, string>()
            {
                { "InstructionVersion", "2" }
            };
        }

        void ILocalSettings.AddSetting(string key, string value)
        {
            // The indexer overwrites an existing key instead of throwing on a duplicate.
            _settings[key] = value;
        }

        string ILocalSettings.LookupSetting(string key)
        {
            if (_settings.ContainsKey(key))
                return _settings[key];
            else
                return null;
        }

        void ILocalSettings.RemoveSetting(string key)
        {
            if (_settings.ContainsKey(key))
                _settings.Remove(key);
        }

        public List<string> GetUserEmails()
        {
            return new List<string>();
        }
    }
}
