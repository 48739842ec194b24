/*
 * Two modal WPF dialogs and the Revit commands that open them: one renames the checked section
 * views, the other copies onto the checked sheets through the shared RevitSheetAssistantVm. Each
 * command opens a transaction group, shows a waiting window while the view model is built, then
 * shows its dialog owned by the Revit main window. The dialog calls the view-model operation and
 * sets DialogResult to true. The command then assimilates the group into one undo step and reports
 * usage. If the dialog closes with false, the command returns Cancelled and the group is disposed
 * without being assimilated.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.LanvoRoConnect;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.ThisApp;
using LanvoRo.WPF;
using MessageBoxResult = System.Windows.MessageBoxResult;


namespace LanvoRo.Sheets;

public partial class RenameSection : Window
{
    private readonly RevitSheetAssistantVm _viewModel;
    /// <summary>
    /// Set only after a rename has succeeded. Save checks it so it runs the rename only if Apply
    /// has not already done so.
    /// </summary>
    private bool clickOK;

    public RenameSection(RevitSheetAssistantVm viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        Icon = AppConfig.Instance.IconWindow;
        MainWindow.Title = "RENAME SECTION - VER: " + AppConfig.AssemVersion;

        // A failure to read saved settings is ignored, so the window still opens with the view
        // model as it was built.
        try
        {
            _viewModel.ReadSetting();
        }
        catch
        {
            // ignored
        }

        // The separator and extension parts of the preview are shown only while Ext is on.
        // Ext_OnClick keeps them in step afterwards.
        if (_viewModel.Ext)
            ExtentName2.Visibility = ExtentName.Visibility = Visibility.Visible;
        else
            ExtentName2.Visibility = ExtentName.Visibility = Visibility.Collapsed;

        clickOK = false;
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
        // Topmost is turned off before any message box or error window can appear, and turned back
        // on only after a successful rename.
        MainWindow.Topmost = false;

        // The checked rows are taken from AllSectionViewsData, the collection the grid is bound
        // to. An empty result stops here without renaming.
        _viewModel.SelectedSectionViewsExtension = _viewModel.AllSectionViewsData.Where(ex => ex.IsSelected).ToList();

        if (_viewModel.SelectedSectionViewsExtension.Any() != true)
        {
            MyMsgBox.Show("Please select at least one sheet!",
                "LanvoRo Notification!",
                MessageBoxButton.OK, MessageBoxImage.None);

            return;
        }

        try
        {
            // UniqueName picks between the two rename modes. It matches the preview, where
            // UniqueClick hides the original-name part while UniqueName is on.
            if (_viewModel.UniqueName)
                _viewModel.SectionMode();
            else
                _viewModel.SectionModePerSheet();

            clickOK = true;

            // The list is refreshed and given back to the grid so the new names show, and settings
            // are saved only after the rename succeeds.
            _viewModel.RefreshSectionViews();
            FilterViewDt.ItemsSource = _viewModel.AllSectionViewsData;
            _viewModel.SaveSetting();
            _viewModel.SelectNone = true;

            MainWindow.Topmost = true;
        }
        catch (Exception ex)
        {
            // Closing without a DialogResult makes ShowDialog return false. The command then
            // returns Cancelled, and any changes in its transaction group are not assimilated.
            Close();

            new ShowError(ex).Show();
        }
    }

    private void btnSave_Click(object sender, RoutedEventArgs e)
    {
        // If Apply has already run, clickOK is true, so Save only closes the dialog and the same
        // views are not renamed twice. It closes with true only after a rename: with no row
        // checked the dialog stays open, and after a failed rename it is already closed.
        if (clickOK != true)
        {
            btnOk_Click(sender, e);
        }

        if (clickOK) DialogResult = true;
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }


    /// <summary>
    /// With row virtualization, ContainerFromIndex returns null for a row that has not been
    /// realized, for example index 200 when only the first 20 rows have been drawn. Scrolling that
    /// item into view realizes it for the second lookup, which may still return null.
    /// </summary>
    public DataGridRow GetRow(int index)
    {
        var row = (DataGridRow)FilterViewDt.ItemContainerGenerator.ContainerFromIndex(index);
        // row isn't generated if the item is not visible (i.e. scrolled out). Bring it into view and try again
        if (row == null)
        {
            FilterViewDt.UpdateLayout();
            FilterViewDt.ScrollIntoView(FilterViewDt.Items[index]);
            row = (DataGridRow)FilterViewDt.ItemContainerGenerator.ContainerFromIndex(index);
        }

        return row;
    }

    private void Ext_OnClick(object sender, RoutedEventArgs e)
    {
        if (_viewModel.Ext)
            ExtentName2.Visibility = ExtentName.Visibility = Visibility.Visible;
        else
            ExtentName2.Visibility = ExtentName.Visibility = Visibility.Collapsed;
    }

    private void UniqueClick(object sender, RoutedEventArgs e)
    {
        if (_viewModel.UniqueName)
            OriName.Visibility = Visibility.Collapsed;
        else
            OriName.Visibility = Visibility.Visible;
    }

    private void FilterViewDt_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The highlighted rows are the ones a row checkbox ticks or unticks together.
        _viewModel.SelectedSectionViewsExtension = FilterViewDt.SelectedItems.Cast<ViewExtension>().ToList();
    }

    private void UnCheckedClick(object sender, RoutedEventArgs e)
    {
        var results = _viewModel.SelectedSectionViewsExtension;
        // Select is lazy, so ToList is what forces the assignment to run for every item.
        results.Select(v => v.IsSelected = false).ToList();
    }

    private void CheckedClick(object sender, RoutedEventArgs e)
    {
        var results = _viewModel.SelectedSectionViewsExtension;
        results.Select(v => v.IsSelected = true).ToList();
    }

    private void SelectAll_Checked(object sender, RoutedEventArgs e)
    {
        // This iterates AllSectionViewsExt, not the AllSectionViewsData list the grid shows.
        foreach (var v in _viewModel.AllSectionViewsExt) v.IsSelected = true;
    }

    private void SelectNone_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var v in _viewModel.AllSectionViewsExt) v.IsSelected = false;
    }
}

[Transaction(TransactionMode.Manual)]
public class RenameSectionCmd : IExternalCommand
{
    /// <summary>
    /// Family documents are refused before any transaction group is started.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var uiApp = commandData.Application;
        var uiDoc = uiApp.ActiveUIDocument;
        var rvtDoc = uiDoc.Document;

        // Check doc env
        if (rvtDoc.IsFamilyDocument)
        {
            MyMsgBox.Show("The add-in cannot be used in Family Document!",
                "LanvoRo Notification!",
                MessageBoxButton.OK, MessageBoxImage.None);
            return Result.Failed;
        }


        var hWnd = uiApp.MainWindowHandle;

        // The waiting window stays up while RevitSheetAssistantVm is constructed and is closed
        // just before the dialog is shown.
        var waitingWindow = new WaitingWindow();
        waitingWindow.Show();

        try
        {
            using var transGroup = new TransactionGroup(rvtDoc);
            transGroup.Start("Section");

            var dialog =
                new RenameSection(
                    new RevitSheetAssistantVm(uiApp));

            // Sets the Revit main window as the owner of the WPF dialog through its native handle.
            new System.Windows.Interop.WindowInteropHelper(dialog) { Owner = hWnd };

            waitingWindow.Close();

            var result = dialog.ShowDialog();

            if (result == false) return Result.Cancelled;

            // Assimilate merges every transaction committed while the dialog was open into a
            // single undo entry.
            transGroup.Assimilate();
        }
        catch (Exception e)
        {
            waitingWindow.Close();
            MyMsgBox.Show(e.ToString(),
                "LanvoRo Notification!",
                MessageBoxButton.OK, MessageBoxImage.None);

            return Result.Failed;
        }

        // Usage is reported only when the dialog was confirmed and no exception escaped.
        new PluginActivityService(uiApp, "Section");
        return Result.Succeeded;
    }
}

public partial class CopyLsWd : Window
{
    private readonly RevitSheetAssistantVm _viewModel;
    private readonly string LanvoRoWarning = "LanvoRo - WARNING";

    public CopyLsWd(RevitSheetAssistantVm viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;

        Icon = AppConfig.Instance.IconWindow;
        MainWindow.Title = "COPY LEGEND/SCHEDULE - VER: " + AppConfig.AssemVersion;


        // The combo box starts on the first sheet name, or null when AllSheetName is empty, before
        // saved settings are read.
        _viewModel.TargetSheet = _viewModel.AllSheetName.FirstOrDefault();

        try
        {
            _viewModel.ReadSetting();
        }
        catch
        {
            // ignored
        }
    }

    public DataGridRow GetRow(int index)
    {
        var row = (DataGridRow)FilterViewDt.ItemContainerGenerator.ContainerFromIndex(index);
        // row isn't generated if the item is not visible (i.e. scrolled out). Bring it into view and try again
        if (row == null)
        {
            FilterViewDt.UpdateLayout();
            FilterViewDt.ScrollIntoView(FilterViewDt.Items[index]);
            row = (DataGridRow)FilterViewDt.ItemContainerGenerator.ContainerFromIndex(index);
        }

        return row;
    }

    private void CopyLegendSchedule_btn(object sender, RoutedEventArgs e)
    {
        try
        {
            // SelectedSheets takes the View of each checked row in AllViewsExtension, the
            // collection bound to the grid.
            _viewModel.SelectedSheets = _viewModel.AllViewsExtension.Where(ex => ex.IsSelected)
                .Select(ex => ex.View).ToList();

            if (_viewModel.SelectedSheets.Any() == false)
            {
                MyMsgBox.Show("Please select at least one sheet!",
                    "LanvoRo Notification!",
                    MessageBoxButton.OK, MessageBoxImage.None);

                return;
            }

            _viewModel.CopyLsMode();

            // Setting DialogResult closes the dialog, and ShowDialog returns true so the command
            // assimilates the copy into one undo step.
            DialogResult = true;
        }
        catch (Exception ex)
        {
            // As in the rename dialog, closing here makes ShowDialog return false, so the command
            // returns before Assimilate.
            Close();
            new ShowError(ex).Show();
        }
    }

    private void FilterViewDt_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The highlighted rows are the ones a row checkbox ticks or unticks together.
        _viewModel.SelectedViewsExtension = FilterViewDt.SelectedItems.Cast<ViewExtensionSheet>().ToList();
    }

    private void UnCheckedClick(object sender, RoutedEventArgs e)
    {
        var results = _viewModel.SelectedViewsExtension;
        results.Select(v => v.IsSelected = false).ToList();
    }

    private void CheckedClick(object sender, RoutedEventArgs e)
    {
        var results = _viewModel.SelectedViewsExtension;
        results.Select(v => v.IsSelected = true).ToList();
    }

    /// <summary>
    /// Keeps the Select All and Select None radio buttons from contradicting the rows after a
    /// single checkbox click. For example, with Select All on, unchecking one row that appears in
    /// SelectedViewsExtension clears Select All. UnselectAll then removes the row highlight that
    /// the click left behind.
    /// </summary>
    private void Click_Click(object sender, RoutedEventArgs e)
    {
        var views = _viewModel.SelectedViewsExtension;

        if (views.Any())
            SelectNone.IsChecked = false;

        if (views.Any(v => v.IsSelected == false))
            SelectAll.IsChecked = false;

        FilterViewDt.UnselectAll();
    }

    private void SelectAll_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var v in _viewModel.AllViewsExtension) v.IsSelected = true;
    }

    private void SelectNone_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var v in _viewModel.AllViewsExtension) v.IsSelected = false;
    }
}

[Transaction(TransactionMode.Manual)]
public class CopyLsCmd : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var uiApp = commandData.Application;
        var uiDoc = uiApp.ActiveUIDocument;
        var rvtDoc = uiDoc.Document;

        // Check doc env
        if (rvtDoc.IsFamilyDocument)
        {
            MyMsgBox.Show("The add-in cannot be used in Family Document!",
                "LanvoRo Notification!",
                MessageBoxButton.OK, MessageBoxImage.None);
            return Result.Failed;
        }

        // The flow is the same as the rename command: waiting window, an owned modal dialog, and
        // then Assimilate only when the dialog returns true; the group and the log name the copy.
        var hWnd = uiApp.MainWindowHandle;

        var waitingWindow = new WaitingWindow();
        waitingWindow.Show();

        try
        {
            using var transGroup = new TransactionGroup(rvtDoc);
            transGroup.Start("Copy Legends or Schedules");

            var dialog =
                new CopyLsWd(
                    new RevitSheetAssistantVm(uiApp));

            new System.Windows.Interop.WindowInteropHelper(dialog) { Owner = hWnd };

            waitingWindow.Close();

            var result = dialog.ShowDialog();

            if (result == false) return Result.Cancelled;

            transGroup.Assimilate();
        }
        catch (Exception e)
        {
            waitingWindow.Close();
            new ShowError(e);
            return Result.Failed;
        }

        new PluginActivityService(uiApp, "Copy Legends or Schedules");
        return Result.Succeeded;
    }
}
