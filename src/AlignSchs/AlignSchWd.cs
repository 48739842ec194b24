/*
 * Code-behind for the dialog where the user picks a target sheet and the sheets whose schedules
 * are aligned with it. Choosing the target stores its schedule count (title-block revision
 * schedules left out) and has the view model list the other sheets with as many schedules. Align
 * passes the ticked sheets to the view model and closes with a true result; Cancel with false.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using LanvoRo.AlignViews;
using LanvoRo.LanvoRoConnect;
using LanvoRo.LanvoRoMessageBox;

namespace LanvoRo.AlignSchs;

public partial class AlignSchWd : Window
{
    private readonly AlignViewVm _viewModel;

    public AlignSchWd(AlignViewVm viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        Icon = AppConfig.Instance.IconWindow;
        MainWindow.Title = "ALIGN SCHEDULES - " + AppConfig.AssemVersion;
        // Natural sort of the sheet numbers, as in the align views dialog.
        _viewModel.AllView = new FilteredElementCollector(_viewModel.Doc)
            .OfClass(typeof(ViewSheet)).Cast<ViewSheet>()
            .OrderBy(sheet => Regex.Replace(sheet.SheetNumber, @"(\d+)", match => match.Value.PadLeft(10, '0')))
            .ToList();
        _viewModel.AllViewName = _viewModel.AllView.Select(sheet => sheet.SheetNumber + " - " + sheet.Name).ToList();
        _viewModel.TargetSheet = _viewModel.AllViewName.FirstOrDefault();
    }

    private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _viewModel.AllView = new FilteredElementCollector(_viewModel.Doc)
            .OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList();
        _viewModel.TargetViewSheet = _viewModel.AllView
            .FirstOrDefault(sheet => sheet.SheetNumber + " - " + sheet.Name == _viewModel.TargetSheet);
        if (_viewModel.TargetViewSheet == null)
        {
            MyMsgBox.Show("Cannot get sheet information!", "LanvoRo Notification!",
                MessageBoxButton.OK, MessageBoxImage.None);
            Close();
            return;
        }

        _viewModel.TargetScheduleCount = new FilteredElementCollector(_viewModel.Doc, _viewModel.TargetViewSheet.Id)
            .OfClass(typeof(ScheduleSheetInstance))
            .WhereElementIsNotElementType()
            .Cast<ScheduleSheetInstance>()
            .Count(instance => !instance.IsTitleblockRevisionSchedule);
        _viewModel.FilterSheetsBySchedules(_viewModel.TargetViewSheet);
        NoMatch.Visibility = _viewModel.AllViewsData.Any() ? Visibility.Collapsed : Visibility.Visible;
    }

    private void AlignSchedules(object sender, RoutedEventArgs e)
    {
        try
        {
            _viewModel.SelectedSheets = _viewModel.AllViewsData
                .Where(ex => ex.IsSelected).Select(ex => ex.View).ToList();
            if (!_viewModel.SelectedSheets.Any())
            {
                MyMsgBox.Show("Please select at least one sheet!", "LanvoRo Notification!",
                    MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            _viewModel.AlignSchedulesMode();
            DialogResult = true;
        }
        catch (Exception exc)
        {
            Close();
            new ShowError(exc).Show();
        }
    }

    private void Cancel_btn(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void SelectAll_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var sheet in _viewModel.AllViewsData) sheet.IsSelected = true;
    }

    private void SelectNone_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var sheet in _viewModel.AllViewsData) sheet.IsSelected = false;
    }
}
