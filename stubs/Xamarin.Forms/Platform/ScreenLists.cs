// Stand-in for Xamarin.Forms' platform (the renderer), written from this project's calls: list views, collection
// views and table views on screen; each item a numbered row with its cell's texts, its context actions below it.
using System;
using System.Linq;

namespace Xamarin.Forms.Platform.Console
{
    internal sealed partial class Walker
    {
        bool DrawItems(Element element)
        {
            switch (element)
            {
                case ListView listView:
                    DrawList(listView);
                    return true;
                default:
                    return false;
            }
        }

        void DrawList(ListView listView)
        {
            var cells = listView.RealizedCells;
            var state = listView.IsRefreshing ? ", refreshing" : listView.IsPullToRefreshEnabled ? ", tap to pull to refresh" : "";
            Line("list", listView, cells.Count(c => !c.IsGroupHeader) + " items" + state, listView.IsPullToRefreshEnabled ? listView.SendRefreshing : null);
            _indent++;
            HeaderOrFooter("header", listView.Header);
            foreach (var cell in cells)
                DrawCell(cell, cell.IsGroupHeader ? null : (Action)(() => listView.NotifyRowTapped(cell)));
            HeaderOrFooter("footer", listView.Footer);
            _indent--;
        }

        void HeaderOrFooter(string kind, object content)
        {
            if (content is Element element)
                Walk(element);
            else if (content != null)
                Line(kind, null, content.ToString());
        }

        // A list row: the texts of its cell; tapping it taps the list's item. Its context actions follow it.
        void DrawCell(Cell cell, Action tap)
        {
            AddNames(cell);
            if (cell is ViewCell viewCell && (viewCell.View == null || !viewCell.View.IsVisible))
                return;
            var row = Row(tap == null ? "group" : "item", cell, tap);
            row.Text = Merged(cell, c => CellContent((Cell)c));
            _indent++;
            foreach (var action in cell.ContextActions)
                Line("action", action, action.Text, action.SendClicked);
            _indent--;
        }

        void CellContent(Cell cell)
        {
            switch (cell)
            {
                case TextCell textCell:
                    Line("label", textCell, textCell.Text);
                    Line("label", textCell, textCell.Detail);
                    break;
                case ViewCell viewCell:
                    Walk(viewCell.View);
                    break;
                default:
                    Children(cell);
                    break;
            }
        }
    }
}
