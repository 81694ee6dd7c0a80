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
                case ItemsView itemsView:
                    DrawItemsView(itemsView);
                    return true;
                case TableView tableView:
                    DrawTable(tableView);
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
                DrawCell(cell, cell.IsGroupHeader ? "group" : "item", cell.IsGroupHeader ? null : (Action)(() => listView.NotifyRowTapped(cell)));
            HeaderOrFooter("footer", listView.Footer);
            _indent--;
        }

        // A collection view: one row per item view; tapping a row selects its item (unless SelectionMode is None).
        void DrawItemsView(ItemsView itemsView)
        {
            var views = itemsView.RealizedItems;
            Line("list", itemsView, views.Count + " items");
            _indent++;
            var selectable = itemsView is SelectableItemsView selectableView && selectableView.SelectionMode != SelectionMode.None;
            foreach (var view in views)
            {
                if (!view.IsVisible)
                    continue;
                var row = Row("item", view, selectable ? () => itemsView.NotifyItemTapped(view.BindingContext) : (Action)null);
                row.Text = Merged(view, Walk);
            }
            _indent--;
        }

        // A table view: its sections' titles, then their cells (a ViewCell's view drawn as any view).
        void DrawTable(TableView tableView)
        {
            foreach (var section in tableView.Root)
            {
                if (!string.IsNullOrEmpty(section.Title))
                    Line("section", null, section.Title);
                _indent++;
                foreach (var cell in section)
                {
                    AddNames(cell);
                    if (cell is ViewCell viewCell)
                        Walk(viewCell.View);
                    else
                        DrawCell(cell, "cell", null);
                }
                _indent--;
            }
        }

        void HeaderOrFooter(string kind, object content)
        {
            if (content is Element element)
                Walk(element);
            else if (content != null)
                Line(kind, null, content.ToString());
        }

        // A list row: the texts of its cell; tapping it taps the list's item. Its context actions follow it.
        void DrawCell(Cell cell, string kind, Action tap)
        {
            AddNames(cell);
            if (cell is ViewCell viewCell && (viewCell.View == null || !viewCell.View.IsVisible))
                return;
            var row = Row(kind, cell, tap);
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
