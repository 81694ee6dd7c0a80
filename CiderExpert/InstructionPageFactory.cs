/*
 * Chooses which instruction images to show and makes them the app's root navigation. The stored
 * instruction version is read once and cached. If the first-installed setting is present, the
 * version is at least 1. Each image whose version key is above that value is shown, in list order.
 * NeedToShowInstructionPages currently returns false unconditionally.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.Infrastructure;

namespace CalleVo
{
    public static class InstructionPageFactory
    {
        /// <summary>
        /// Each image is paired with the instruction version that introduced it, and it is shown
        /// only to users whose version is below that key.
        /// </summary>
        private static readonly List<KeyValuePair<int, string>> _allInstructions =
                new List<KeyValuePair<int, string>>()
                {
                    new KeyValuePair<int, string>(1, "InstructionPageOne.png"),
                    new KeyValuePair<int, string>(1, "InstructionPageTwo.png"),
                    new KeyValuePair<int, string>(1, "InstructionPageThree.png"),
                    new KeyValuePair<int, string>(2, "InstructionPageFive.png"),
                };

        private static readonly int _latestInstalledVersion = 3;
        /// <summary>
        /// A value of -1 means the setting has not been read yet; after the first read, the result
        /// stays cached for the rest of the run.
        /// </summary>
        private static int _currentInstructionVersion = -1;

        public const string FirstInstalledSettingKey = "FirstInstalled";
        public const string InstructionVersionSettingKey = "InstructionVersion";

        public static int GetLatestVersion()
        {
            return _latestInstalledVersion;
        }

        private static int GetCurrentInstructionVersion()
        {
            if (_currentInstructionVersion > -1)
            {
                return _currentInstructionVersion;
            }

            if (App.LocalSettings.LookupSetting(InstructionVersionSettingKey) != null)
            {
                var currentVersion = App.LocalSettings.LookupSetting(InstructionVersionSettingKey);
                // A stored value that cannot be parsed counts as version 1.
                if (!int.TryParse(currentVersion, out _currentInstructionVersion))
                {
                    _currentInstructionVersion = 1;
                }
            }
            else
            {
                // If no version is stored, the result is 0, which shows every image unless the
                // first-installed setting is present.
                _currentInstructionVersion = 0;
            }
            return _currentInstructionVersion;
        }

        /// <summary>
        /// Only the stored settings are removed here; the cached version field keeps its value
        /// until the app restarts.
        /// </summary>
        public static void ClearCurrentInstructionVersion()
        {
            if (App.LocalSettings.LookupSetting(InstructionVersionSettingKey) != null)
                App.LocalSettings.RemoveSetting(InstructionVersionSettingKey);
            if (App.LocalSettings.LookupSetting(FirstInstalledSettingKey) != null)
                App.LocalSettings.RemoveSetting(FirstInstalledSettingKey);
        }

        public static void StartInstructions(IDataRepository data)
        {
            var currInstructionVersion = 0;
            var instructionsToUse = new List<string>();

            if (App.LocalSettings.LookupSetting(FirstInstalledSettingKey) != null)
            {
                currInstructionVersion = 1;
            }
            
            // With first-installed set and a stored version of 1, the effective version is 1, so
            // only the version-2 image is shown; with neither setting, it is 0 and all four images
            // are shown.
            if (GetCurrentInstructionVersion() > currInstructionVersion)
            {
                currInstructionVersion = GetCurrentInstructionVersion();
            }
            
            foreach (var instruction in _allInstructions)
            {
                if (instruction.Key > currInstructionVersion)
                {
                    instructionsToUse.Add(instruction.Value);
                }
            }

            // The sequence starts at index 0, so at least one image must have been selected.
            var page = InstructionPage.CreatePage(data, instructionsToUse.ToArray(), 0);
            NavigationPage.SetHasNavigationBar(page, false);

            var nav = new NavigationPage(page);
            // The current main page and its navigation stack are replaced.
            Application.Current.MainPage = nav;
        }

        public static bool NeedToShowInstructionPages()
        {
            return false;
        }
    }
}
