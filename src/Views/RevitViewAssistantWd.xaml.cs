/*
 * Drives a dialog that lists views in a grid, applies view-model operations to the checked rows,
 * and deletes or renames them in Revit transactions. Checked state lives on the FilterView items,
 * so every action reads IsSelected from there, and every FilterViews call is followed by resetting
 * the grid's ItemsSource. The command wraps the whole dialog in a transaction group: transactions
 * committed while the window is open are merged on OK and rolled back when the dialog is
 * cancelled.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using LanvoRo.DataGridLib;
using LanvoRo.LanvoRoConnect;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Others;
using LanvoRo.ThisApp;

namespace LanvoRo.Views;

public partial class RevitViewAssistantWd
{
    private readonly RevitViewAssistantVm _viewModel;


    private readonly bool clickOK;
    /// <summary>
    /// Set when an Apply fails; that Apply has already closed the window.
    /// </summary>
    private bool applyFailed;

    private readonly string LanvoRoWarning = "LanvoRo - WARNING";
    /// <summary>
    /// Success and failure counts of the latest delete or rename; both are reset when either
    /// starts.
    /// </summary>
    private int doneCount = 0;
    private int failedCount = 0;

    public RevitViewAssistantWd(RevitViewAssistantVm viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        Icon = AppConfig.Instance.IconWindow;
        MainWindow.Title = "VIEW ASSISTANT - VER: " + AppConfig.AssemVersion;
        clickOK = false;
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            MainWindow.Topmost = false;
            _viewModel.SelectedViews = _viewModel.FilterView.Where(ex => ex.IsSelected)
                .Select(ex => ex.View).ToList();
            // Checked flags are captured by position so they can be restored after FilterViews;
            // Zip stops at the shorter list, so if the list changes length, the extra rows keep
            // the state FilterViews gave them.
            var isSelectedList = _viewModel.FilterView.Select(it => it.IsSelected).ToList();
            if (!_viewModel.SelectedViews.Any())
            {
                MyMsgBox.Show("Please select at least one view!");
                return;
            }

            if (_viewModel.SelectedViews.Any())
            {
                _viewModel.CopyCropBox();
                _viewModel.SetViewScale();
                _viewModel.SetViewTemplate();
                _viewModel.OverrideCropBox();
                _viewModel.AdjustLevelsToCrop();
                _viewModel.SetCropBox();
                _viewModel.FilterViews();
                //change back selected views
                _ = _viewModel.FilterView
                    .Zip(isSelectedList, (v, b) => v.IsSelected = b)
                    .ToList();
                FilterViewDt.ItemsSource = _viewModel.FilterView;
            }

            // Topmost is off while working so message boxes show above the window, and it is
            // restored only on success; after an exception the window is closed instead.
            MainWindow.Topmost = true;
        }
        catch (System.Exception ex)
        {
            applyFailed = true;
            Close();
            new ShowError(ex).Show();
        }
    }

    private void btnSave_Click(object sender, RoutedEventArgs e)
    {
        // clickOK is only ever set to false, so OK always applies first, then closes with
        // DialogResult true, even when no view was checked, unless the Apply failed.
        if (!clickOK)
        {
            btnOk_Click(sender, e);
        }

        if (!applyFailed) DialogResult = true;
    }

    private void ColorPicker(object sender, RoutedEventArgs e)
    {
        MainWindow.Topmost = false;

        // Topmost is restored only when ColorPicker returns true; after a cancelled pick the
        // window stays non-topmost.
        var isSelect = _viewModel.ColorPicker();
        if (isSelect)
        {
            MainWindow.Topmost = true;
        }
    }

    private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _viewModel.FilterViews();
        FilterViewDt.ItemsSource = _viewModel.FilterView;
        // If Select All is already checked its Checked event does not fire again, so the loop
        // checks every rebuilt row itself.
        SelectAll.IsChecked = true;
        foreach (var row in _viewModel.FilterView)
        {
            row.IsSelected = true;
        }
    }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel.FilterViews();
        FilterViewDt.ItemsSource = _viewModel.FilterView;
    }

    private void DeleteViews(object sender, RoutedEventArgs e)
    {
        _viewModel.SelectedViews = _viewModel.FilterView.Where(ex => ex.IsSelected)
            .Select(ex => ex.View).ToList();
        if (!_viewModel.SelectedViews.Any())
        {
            MyMsgBox.Show("Please select at least one view!");
        }
        else if (_viewModel.SelectedViews.Any())
        {
            using var trans = new Transaction(_viewModel.Doc);
            trans.Start("Delete Views");
            doneCount = failedCount = 0;
            // Each Delete is tried on its own so one failure does not stop the rest of the loop.
            foreach (var view in _viewModel.SelectedViews)
            {
                try
                {
                    _viewModel.Doc.Delete(view.Id);
                    doneCount++;
                }
                catch (System.Exception ex)
                {
                    // A view that is no longer valid when its turn comes is counted neither as
                    // deleted nor as failed; any other exception shows a warning for 2000 ms and
                    // counts as a failure.
                    if (ex is not InvalidObjectException)
                    {
                        _ = new AutoClosingMessageBox("Deleting all open views in a project is not allowed!", LanvoRoWarning, 2000);
                        failedCount++;
                    }
                }
            }

            // Committed even when some deletions failed; the successful ones are kept only if the
            // dialog later ends with OK.
            trans.Commit();
            _viewModel.FilterViews();
            FilterViewDt.ItemsSource = _viewModel.FilterView;
            _viewModel.SelectNone = true;
            MyMsgBox.Show($"{doneCount} views were deleted\n{failedCount} views can not be deleted");
        }
    }

    /// <summary>
    /// New names are read from the View Name textboxes, because their binding is OneWay and the
    /// typed text exists only in the cell.
    /// </summary>
    private void ReNameMode(object sender, RoutedEventArgs e)
    {
        using (var trans = new Transaction(_viewModel.Doc))
        {
            var viewList = _viewModel.FilterView.Where(ex => ex.IsSelected).ToList();
            if (!viewList.Any())
            {
                MyMsgBox.Show("Please select at least one view!");
                return;
            }

            // Index 3 is the View Name column, after the checkbox, View Type and Scale columns;
            // reordering columns breaks this lookup.
            var colNameIndex = 3;
            trans.Start("Rename Sheet");
            doneCount = failedCount = 0;
            foreach (var item in viewList)
            {
                try
                {
                    // The item's index in the grid's items, which follow any column sort.
                    var indexRow = FilterViewDt.Items.IndexOf(item);
                    var row = GetRow(indexRow);
                    var cell = FilterViewDt.GetCell(row, colNameIndex);
                    var presenter = cell.Content as ContentPresenter;
                    var dataTemplate = presenter.ContentTemplate;
                    // A null result is counted neither as renamed nor as failed.
                    var textbox = (TextBox)dataTemplate.FindName("ViewName", presenter);
                    if (textbox != null)
                    {
                        item.View.Name = textbox.Text;
                        doneCount++;
                    }
                }
                catch(System.Exception ex)
                {
                    failedCount++;
                    MyMsgBox.Show("Can not rename view: " + item.Name + "\n" + ex.Message);
                }
            }

            trans.Commit();
            MyMsgBox.Show($"{doneCount} views were renamed\n{failedCount} can not be renamed");
        }
    }

    public DataGridRow GetRow(int index)
    {
        // Virtualized rows have no container until realized, so on null the grid is laid out and
        // scrolled to the item before asking again; the result can still be null.
        var row = (DataGridRow)FilterViewDt.ItemContainerGenerator.ContainerFromIndex(index);
        if (row == null)
        {
            FilterViewDt.UpdateLayout();
            FilterViewDt.ScrollIntoView(FilterViewDt.Items[index]);
            row = (DataGridRow)FilterViewDt.ItemContainerGenerator.ContainerFromIndex(index);
        }

        return row;
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void FilterViewDt_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The highlighted rows are the ones a row checkbox ticks or unticks together.
        _viewModel.SelectedViewsExtension = FilterViewDt.SelectedItems.Cast<ViewExtension>().ToList();
    }

    private void UnCheckedClick(object sender, RoutedEventArgs e)
    {
        var list = _viewModel.SelectedViewsExtension;
        // ToList forces the lazy Select to run, so the IsSelected assignments actually happen.
        _ = list.Select(v => v.IsSelected = false).ToList();
    }

    private void CheckedClick(object sender, RoutedEventArgs e)
    {
        var list = _viewModel.SelectedViewsExtension;
        _ = list.Select(v => v.IsSelected = true).ToList();
    }

    private void Click_Click(object sender, RoutedEventArgs e)
    {
        // A row click clears Select None when the list has items and clears Select All when any
        // item is unchecked, then drops the grid's row highlight.
        var list = _viewModel.SelectedViewsExtension;
        if (list.Any())
        {
            SelectNone.IsChecked = false;
        }

        if (list.Any(v => v.IsSelected == false))
        {
            SelectAll.IsChecked = false;
        }

        FilterViewDt.UnselectAll();
    }

    private void SelectAll_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var row in _viewModel.FilterView)
        {
            row.IsSelected = true;
        }
    }

    private void SelectNone_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var row in _viewModel.FilterView)
        {
            row.IsSelected = false;
        }
    }
}

[Transaction(TransactionMode.Manual)]
public class RevitViewAssistantCmd : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;

            // Family documents are rejected before any transaction group starts.
            if (doc.IsFamilyDocument)
            {
                MyMsgBox.Show("The add-in cannot be used in Family Document!");
                return Result.Failed;
            }

            using (var transGroup = new TransactionGroup(doc))
            {
                transGroup.Start("RevitViewAssistantTransGr");
                var viewModel = new RevitViewAssistantVm(uiapp);
                var viewModelWindow = new RevitViewAssistantWd(viewModel);
                new WindowInteropHelper(viewModelWindow).Owner = uiapp.MainWindowHandle;
                // Returning here disposes the started group without assimilating, rolling back
                // everything committed while the window was open.
                if (viewModelWindow.ShowDialog() == false) return Result.Cancelled;
                transGroup.Assimilate();
            }

            // Activity is recorded only after OK; the constructor is called for its effect alone.
            new PluginActivityService(uiapp, "SheetAss");
            
            return Result.Succeeded;
        }
    }
}
