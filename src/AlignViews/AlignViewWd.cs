/*
 * Code-behind for the dialog where the user picks a target sheet and the sheets to align with it.
 * The constructor loads every sheet from the document, sorts them and fills the name list that the
 * combo box binds to. Changing the combo choice turns that name back into a sheet, stores its view
 * and schedule counts, and has the view model refill the grid rows. Row and header checkboxes set
 * IsSelected on those rows. Align passes the checked sheets to the view model and then closes with
 * a true result.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using LanvoRo.LanvoRoConnect;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.ThisApp;

namespace LanvoRo.AlignViews
{
    public partial class AlignViewWd : Window
    {
        /// <summary>
        /// Also the DataContext, so the handlers and the XAML bindings read and write the same
        /// lists.
        /// </summary>
        private readonly AlignViewVm _viewModel;

        public AlignViewWd(AlignViewVm viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
            Icon = AppConfig.Instance.IconWindow;
            MainWindow.Title = "ALIGN VIEWS - " + AppConfig.AssemVersion;
            _viewModel.AllView = new FilteredElementCollector(_viewModel.Doc)
                .OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList();
            // Natural sort: each digit run is left-padded to ten digits, so "A2" becomes
            // "A0000000002" and "A10" becomes "A0000000010", which puts A2 before A10.
            _viewModel.AllView = _viewModel.AllView.OrderBy(sheet => Regex.Replace(sheet.SheetNumber, @"(\d+)",
                    match => match.Value.PadLeft(10, '0'))).ToList();
            // The "number - name" text is both the combo item and the key the selection handler
            // matches to find the sheet again.
            _viewModel.AllViewName = _viewModel.AllView
                .Select(ex => ex.SheetNumber + " - " + ex.Name).ToList();
            // Defaults the target to the first sorted sheet, or null when the document has no
            // sheets.
            _viewModel.TargetSheet = _viewModel.AllViewName.FirstOrDefault();

            // VersionNumber holds the host year as text; for example "2021" parses below 2022,
            // which hides the title alignment option.
            if (int.Parse(_viewModel.App.VersionNumber) < 2022)
            {
                AlignTitle.Visibility = Visibility.Collapsed;
            }
        }

        private void AlignSheets(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only ticked rows count; their sheets become the set the view model aligns to the
                // target.
                _viewModel.SelectedSheets = _viewModel.AllViewsData
                    .Where(ex => ex.IsSelected).Select(ex => ex.View).ToList();
                
                // With nothing ticked the dialog stays open so the user can choose again.
                if (!_viewModel.SelectedSheets.Any())
                {
                    MyMsgBox.Show("Please select at least one sheet!", "LanvoRo Notification!",
                        MessageBoxButton.OK, MessageBoxImage.None);
                    return;
                }

                _viewModel.AlignViewsMode();
                // Setting DialogResult closes a window shown as a dialog and reports success to
                // the caller.
                DialogResult = true;
            }
            catch (Exception exc)
            {
                // On any error the dialog is closed first, then the exception is shown in the
                // error window.
                Close();
                new ShowError(exc).Show();
            }
        }


        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Sheets are read again on each change, so the lookup uses the current sheet numbers
            // and names.
            _viewModel.AllView = new FilteredElementCollector(_viewModel.Doc)
                .OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList();
            var comboBox = sender as ComboBox;

            // Matches the chosen "number - name" text back to a sheet; if two sheets have the same
            // text, the first one found wins.
            _viewModel.TargetViewSheet = _viewModel.AllView
                .FirstOrDefault(sheet => sheet.SheetNumber + " - " + sheet.Name == _viewModel.TargetSheet);

            if (_viewModel.TargetViewSheet == null)
            {
                // With no match the dialog closes, and the wait cursor set above is cleared before
                // returning.
                MyMsgBox.Show("Cannot get sheet information!", "LanvoRo Notification!",
                    MessageBoxButton.OK, MessageBoxImage.None);
                Close();
                Mouse.OverrideCursor = null;
                return;
            }

            // Counts the views placed on the target, then the schedule instances on it without
            // title block revision schedules; both counts go to the view model.
            _viewModel.TargetViewCount = _viewModel.TargetViewSheet.GetAllPlacedViews().Count;
            var collector = new FilteredElementCollector(_viewModel.Doc, _viewModel.TargetViewSheet.Id)
                .OfClass(typeof(ScheduleSheetInstance))
                .WhereElementIsNotElementType()
                .Cast<ScheduleSheetInstance>()
                .Where(instance => !instance.IsTitleblockRevisionSchedule)
                .ToList();
            _viewModel.TargetScheduleCount = collector.Count;

            // The same padded natural order as when the dialog opens, so "A2" comes before "A10".
            _viewModel.AllView = _viewModel.AllView.OrderBy(sheet => Regex.Replace(sheet.SheetNumber, @"(\d+)",
                    match => match.Value.PadLeft(10, '0'))).ToList();
            _viewModel.AllViewName = _viewModel.AllView
                .Select(ex => ex.SheetNumber + " - " + ex.Name).ToList();
            // The view model refills AllViewsData from the target; the warning state below depends
            // on what it produces.
            _viewModel.FilterSheets(_viewModel.TargetViewSheet);
            Mouse.OverrideCursor = null;

            // If the list is empty and the drop-down is closed, the prompt text shows along with
            // the no-match line; if it is empty while still open, only the no-match line shows;
            // any rows hide both.
            if (!_viewModel.AllViewsData.Any() && !comboBox.IsDropDownOpen)
            {
                WarningText.Text = "Please select a target sheet!";
                NoMatch.Visibility = WarningText.Visibility = Visibility.Visible;
            }
            else if (!_viewModel.AllViewsData.Any())
            {
                NoMatch.Visibility = Visibility.Visible;
            }
            else
                NoMatch.Visibility = WarningText.Visibility = Visibility.Collapsed;
        }

        private void Cancel_btn(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void FilterViewDt_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The highlighted rows are the ones a row checkbox ticks or unticks together.
            _viewModel.SelectedViewsExtension = FilterViewDt.SelectedItems.Cast<ViewExtensionSheet>().ToList();
        }

        private void UnCheckedClick(object sender, RoutedEventArgs e)
        {
            var views = _viewModel.SelectedViewsExtension;
            // Select is lazy, so ToList is what runs the assignments, clearing IsSelected on every
            // item in SelectedViewsExtension, not only the clicked row.
            views.Select(v => v.IsSelected = false).ToList();
        }

        private void CheckedClick(object sender, RoutedEventArgs e)
        {
            var views = _viewModel.SelectedViewsExtension;
            // ToList forces the lazy Select, ticking every item in SelectedViewsExtension.
            views.Select(v => v.IsSelected = true).ToList();
        }

        private void Click_Click(object sender, RoutedEventArgs e)
        {
            // Clears the grid's row selection after a row checkbox is clicked.
            FilterViewDt.UnselectAll();
        }

        private void SelectAll_Checked(object sender, RoutedEventArgs e)
        {
            // The header checkbox ticks every listed row, whether or not it is selected in the
            // grid.
            foreach (var filter in _viewModel.AllViewsData)
            {
                filter.IsSelected = true;
            }
        }

        private void SelectNone_Checked(object sender, RoutedEventArgs e)
        {
            // Unticking the header checkbox clears every listed row.
            foreach (var filter in _viewModel.AllViewsData)
            {
                filter.IsSelected = false;
            }
        }
    }
}
