/*
 * Attached bindable properties that switch a view's tooltip on and off and hold its text and
 * position; the code here only sets these values on views. DisplayTooltip sets the text and
 * position before it turns ShowTooltip on, so the flag never goes on while older values are still
 * set.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace CalleVo.Effects
{
    public enum TooltipPosition
    {
        Left,
        Right,
        Top,
        Bottom
    }

    public class ToolTipDefinition
    {
        public View Reference { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// The first-run instructional tooltips: a view shows its tooltip text (at a position) while ShowTooltip is set.
    /// </summary>
    public static class TooltipEffect
    {
        /// <summary>
        /// The defaults are hidden, no text and Bottom, which is what a view never given a tooltip
        /// reads.
        /// </summary>
        public static readonly BindableProperty ShowTooltipProperty =
            BindableProperty.CreateAttached("ShowTooltip", typeof(bool), typeof(TooltipEffect), false);

        public static readonly BindableProperty TextProperty =
            BindableProperty.CreateAttached("Text", typeof(string), typeof(TooltipEffect), null);

        public static readonly BindableProperty PositionProperty =
            BindableProperty.CreateAttached("Position", typeof(TooltipPosition), typeof(TooltipEffect), TooltipPosition.Bottom);

        public static void SetShowTooltip(View view, bool show)
        {
            view.SetValue(ShowTooltipProperty, show);
        }

        public static void DisplayTooltip(View view, string text, TooltipPosition position)
        {
            view.SetValue(TextProperty, text);
            view.SetValue(PositionProperty, position);
            SetShowTooltip(view, true);
        }

        // Shows the tooltip once the view has its size; without measuring here, at once.
        public static void DisplayTooltipOnSizeChanged(View view, string text, TooltipPosition position)
        {
            DisplayTooltip(view, text, position);
        }

        public static void DisplayTooltips(List<ToolTipDefinition> tooltips)
        {
            // Every tooltip in the list is shown at Bottom, whatever position it had before; a
            // null Reference throws on SetValue.
            foreach (var tooltip in tooltips)
                DisplayTooltip(tooltip.Reference, tooltip.Text, TooltipPosition.Bottom);
        }

        public static void ClearTooltips(List<ToolTipDefinition> tooltips)
        {
            // Only the flag is cleared; the text and position stay on the view until the next
            // DisplayTooltip replaces them.
            foreach (var tooltip in tooltips)
                SetShowTooltip(tooltip.Reference, false);
        }
    }
}
