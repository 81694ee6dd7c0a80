/*
 * Records per-device whether named instructional tooltips have been shown, using local settings
 * keyed by the three tooltip key strings.
 */
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public static class InstructionalTooltipMgr
    {
        public static string CiderHomeTooltips = "MainPageTips";
        public static string CiderDefaultViewTooltips = "CiderDefaultTips";
        public static string CiderRateViewTooltips = "CiderRateTips";

        public static void MarkTooltipSeen(string tooltip)
        {
            // Stores "true" under the tooltip key. Marking it again just overwrites the same
            // entry.
            CEServiceResolver.LocalSettings.AddSetting(tooltip,"true");
        }

        public static bool HasTooltipBeenSeen(string tooltip)
        {
            // Presence decides the result: any non-null stored string counts as seen, whatever its
            // value.
            return CEServiceResolver.LocalSettings.LookupSetting(tooltip) != null;
        }
    }
}
