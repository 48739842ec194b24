/*
 * Drives the sheet assistant dialog and the Revit command that opens it. The window fills the
 * sheet-set list from the document and lets the user check rows by hand or by set, or shift
 * highlighted rows. On Apply it hands the checked sheets to the view model's renumber, rename,
 * ordinal and title steps. The command runs the whole dialog inside one transaction group, so
 * every Apply before OK is merged into one undo entry and Cancel rolls them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using LanvoRo.LanvoRoMessageBox;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.LanvoRoConnect;
using LanvoRo.ThisApp;
using LanvoRo.WPF;


namespace LanvoRo.Sheets
{
    public partial class RevitSheetAssistantWd
    {
        /// <summary>
        /// Extra last entry of the sheet-set list that stands for choosing sheets by hand; it has
        /// no ViewSheetSet behind it.
        /// </summary>
        private readonly string _default = "-Default-";
        private readonly RevitSheetAssistantVm _viewModel;

        /// <summary>
        /// Becomes true only when all four Apply steps finish without an exception. OK then closes
        /// without applying again, so checks changed after that Apply are not processed.
        /// </summary>
        private bool clickOK;

        private List<ViewExtensionSheet> _extensionSheets;

        public RevitSheetAssistantWd(RevitSheetAssistantVm viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
            Icon = AppConfig.Instance.IconWindow;
            MainWindow.Title = "SHEET ASSISTANT - VER: " + AppConfig.AssemVersion;
            viewModel.ViewSheetSets = new FilteredElementCollector(viewModel.Doc).OfClass(typeof(ViewSheetSet))
                .Cast<ViewSheetSet>().ToList();
            foreach (var vss in viewModel.ViewSheetSets)
            {
                var name = vss.Name;
                viewModel.SheetSetList.Add(name);
            }

            // Set names are added in ViewSheetSets order with the default after them, so a name's
            // index in SheetSetList is its index in ViewSheetSets for every entry but the last.
            viewModel.SheetSetList.Add(_default);

            viewModel.SelectedSheetSet = viewModel.SheetSetList.LastOrDefault();
            try
            {
                // A failure while reading saved settings is swallowed, so the window still opens.
                _viewModel.ReadSetting();
            }
            catch
            {
            }

            clickOK = false;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Uses the check boxes, not the grid's highlighted rows, to decide which sheets are
            // processed.
            _viewModel.SelectedSheets = _viewModel.AllViewsData.Where(ex => ex.IsSelected).Select(ex => ex.View)
                .ToList();

            // With nothing checked, no step runs and clickOK stays false, so OK leaves the dialog
            // open.
            if (!_viewModel.SelectedSheets.Any())
            {
                MyMsgBox.Show("Please select at least one sheet to process!", "LanvoRo Notification!");
                return;
            }


            try
            {
                _viewModel.ReNumberMode();
                _viewModel.ReNameMode();
                _viewModel.SheetOrdinalNumber();
                _viewModel.AdjustViewTitlePosition();
                clickOK = true;
                _viewModel.SelectNone = true;
            }
            catch (Exception ex)
            {
                Close();
                new ShowError(ex).Show();
            }

            _viewModel.ReloadViews();
            _viewModel.SaveSetting();
            MainWindow.Topmost = true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!clickOK) btnOk_Click(sender, e);
            // A failed Apply has already closed the window, so only a successful one closes it
            // with true.
            if (clickOK) DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void SelectAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var sheet in _viewModel.AllViewsData)
                sheet.IsSelected = true;
        }

        private void SelectNone_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var sheet in _viewModel.AllViewsData)
                sheet.IsSelected = false;
        }

        private void SheetSetControl_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Only choices made through the open drop-down act, so the constructor's choice of the
            // default entry and changes made while the list is closed are ignored.
            if (!SheetSetControl.IsDropDownOpen) return;
            // Choosing the default entry checks Select All, which selects every row only if the
            // box was not already checked, since Checked fires only on a change.
            if (_viewModel.SelectedSheetSet == _viewModel.SheetSetList.LastOrDefault())
                MultiSelect.IsChecked = true;
            else SelectBySheetSet();
        }

        private void SelectBySheetSet()
        {
            var sheetSet = _viewModel.ViewSheetSets[_viewModel.SheetSetList.IndexOf(_viewModel.SelectedSheetSet)];
            var viewSheets = sheetSet.Views;

            var sheetList = new List<ViewExtensionSheet>();
            foreach (var v in viewSheets)
                if (v is ViewSheet viewSheet)
                    sheetList.Add(_viewModel.AllViewsData.FirstOrDefault(sheet => sheet.ElementId == viewSheet.Id));

            // Rows outside the set are unchecked, so the set replaces the earlier checks.
            foreach (var s in _viewModel.AllViewsData)
                if (sheetList.Contains(s))
                    s.IsSelected = true;
                else
                    s.IsSelected = false;
        }

        private void MoveUpMulti()
        {
            if (FilterViewDt.SelectedItems.Count > 0)

            {
                _extensionSheets = FilterViewDt.SelectedItems.Cast<ViewExtensionSheet>().ToList();

                // Each row moves one place, top row first, and a row at the top stays, as does a
                // row under one that stayed. Example: with rows A, B, C and B, C highlighted, the
                // order becomes B, C, A.
                var top = 0;
                foreach (var selectView in _extensionSheets.OrderBy(s => _viewModel.AllViewsData.IndexOf(s)))
                {
                    var currentIdx = _viewModel.AllViewsData.IndexOf(selectView);
                    if (currentIdx > top)
                        _viewModel.AllViewsData.Move(currentIdx, currentIdx - 1);
                    else top++;
                }
            }
            else
            {
                MyMsgBox.Show("Please select any line(s)!", "LanvoRo Notification!");
            }
        }

        private void MoveDownMulti()
        {
            if (FilterViewDt.SelectedItems.Count > 0)
            {
                // Rows move starting from the lowest in the list, and a bottom row stays, as does a
                // row over one that stayed. Example: with A, B, C and A, B highlighted, B moves
                // first, giving A, C, B, then C, A, B.
                _extensionSheets = FilterViewDt.SelectedItems.Cast<ViewExtensionSheet>()
                    .OrderByDescending(s => _viewModel.AllViewsData.IndexOf(s))
                    .ToList();
                var bottom = _viewModel.AllViewsData.Count - 1;
                foreach (var selectView in _extensionSheets)
                {
                    var currentIdx = _viewModel.AllViewsData.IndexOf(selectView);
                    if (currentIdx < bottom)
                        _viewModel.AllViewsData.Move(currentIdx, currentIdx + 1);
                    else bottom--;
                }
            }
            else
            {
                MyMsgBox.Show("Please select any line(s)!", "LanvoRo Notification!");
            }
        }

        private void MoveUpGen_Click(object sender, RoutedEventArgs e)
        {
            MoveUpMulti();
            _viewModel.AllViewsExtension = _viewModel.AllViewsData.ToList();
            _extensionSheets?.ForEach(sheet => FilterViewDt.SelectedItems.Add(sheet));
        }

        private void MoveDownGen_Click(object sender, RoutedEventArgs e)
        {
            MoveDownMulti();
            _viewModel.AllViewsExtension = _viewModel.AllViewsData.ToList();
            _extensionSheets?.ForEach(sheet => FilterViewDt.SelectedItems.Add(sheet));
        }

        private void ResetGen_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.RefreshView();
        }
    }


    [Transaction(TransactionMode.Manual)]
    public class RevitSheetAssistantCmd : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var uiApp = commandData.Application;
            var uiDoc = uiApp.ActiveUIDocument;
            var doc = uiDoc.Document;

            if (doc.IsFamilyDocument)
            {
                MyMsgBox.Show("The add-in cannot be used in Family Document!",
                    "LanvoRo Notification!");
                return Result.Failed;
            }

            var hWndRevit = uiApp.MainWindowHandle;

            // The waiting window stays up while the view model and dialog are built, and it is
            // closed before the dialog shows.
            var waitingWindow = new WaitingWindow();
            waitingWindow.Show();
            try
            {
                using (var transGroup = new TransactionGroup(doc))
                {
                    transGroup.Start("SheetAss");
                    var wpfWindow = new RevitSheetAssistantWd(new RevitSheetAssistantVm(uiApp));
                    new WindowInteropHelper(wpfWindow).Owner = hWndRevit;
                    waitingWindow.Close();

                    // Returning here disposes the group without assimilating it, so Revit rolls
                    // back every transaction the dialog committed. Closing the window with its
                    // title-bar button also yields false.
                    if (wpfWindow.ShowDialog() == false) return Result.Cancelled;
                    transGroup.Assimilate();
                }
            }
            catch (Exception ex)
            {
                waitingWindow.Close();
                MyMsgBox.Show(ex.ToString(), "LanvoRo Notification!");
                return Result.Failed;
            }

            new PluginActivityService(uiApp, "SheetAss");

            return Result.Succeeded;
        }
    }
}
