/*
 * Finds a cell of a DataGrid by its row and column index. A cell that has not been drawn yet is
 * brought into view and looked up once more, so the result can still be null.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace LanvoRo.DataGridLib;

public static class DataGridExtensions
{
    public static DataGridCell GetCell(this DataGrid grid, DataGridRow row, int column)
    {
        if (row == null) return null;
        var presenter = FindChild<DataGridCellsPresenter>(row);
        if (presenter == null)
        {
            grid.ScrollIntoView(row.Item, grid.Columns[column]);
            presenter = FindChild<DataGridCellsPresenter>(row);
        }

        var cell = (DataGridCell)presenter?.ItemContainerGenerator.ContainerFromIndex(column);
        if (cell == null && presenter != null)
        {
            grid.ScrollIntoView(row.Item, grid.Columns[column]);
            cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
        }

        return cell;
    }

    private static T FindChild<T>(Visual parent) where T : Visual
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = (Visual)VisualTreeHelper.GetChild(parent, i);
            if (child is T found) return found;
            var inner = FindChild<T>(child);
            if (inner != null) return inner;
        }

        return null;
    }
}
