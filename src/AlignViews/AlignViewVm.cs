/*
 * Copies the layout of a reference sheet onto other sheets inside one Revit transaction, and
 * builds the list of candidate sheets offered for selection. FilterSheets or
 * FilterSheetsBySchedules first trims AllView and refills AllViewsData with preselected wrappers.
 * The mode methods then read SelectedSheets and TargetViewSheet, which must be set before they
 * run. Views are paired between sheets by position after SortViews orders them, while schedules
 * are paired in the order the collector returns them. ViewTitle decides whether title offsets and
 * line lengths are copied along with viewport centers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.AlignViews;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Others;
using LanvoRo.ThisApp;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace LanvoRo.AlignViews;

public class AlignViewVm : ViewModelBase
{
    public List<ViewExtensionSheet> AllViewsExtension { get; set; } = new();
    public List<ViewExtensionSheet> SelectedViewsExtension { get; set; } = new();
    public Application App;
    public Document Doc;
    public UIApplication UiApp;
    public UIDocument UiDoc;
    private int _targetViewCount;
    private int _targetScheduleCount;
    /// <summary>
    /// Reference sheet whose viewport centers and schedule points are copied; both mode methods
    /// read it, so it must be set before either runs.
    /// </summary>
    public ViewSheet TargetViewSheet;
    private ObservableCollection<ViewExtensionSheet> _allViewsData = new();
    private bool _selectAll;
    private bool _selectNone;
    private string _targetSheet;
    
    public AlignViewVm(UIApplication uiApp)
    {
        UiApp = uiApp;
        UiDoc = uiApp.ActiveUIDocument;
        Doc = UiDoc.Document;
        App = uiApp.Application;
        // Title positions are copied by default unless ViewTitle is cleared later.
        ViewTitle = true;
    }
    
    public void FilterSheets(ViewSheet targetSheet)
    {
        // Removes the reference sheet by number so it is never offered as a candidate; if no sheet
        // matches, Remove receives null and the list is left unchanged.
        var defaultSheet = AllView.SingleOrDefault(sheet => sheet.SheetNumber == targetSheet.SheetNumber);
        AllView.Remove(defaultSheet);
        AllView          = AllView.OrderBy(sheet => sheet.SheetNumber).ToList();
        // AllView is replaced by the filtered list, so a later call starts from this narrowed set
        // rather than the full list. Example: with TargetViewCount 3, a sheet holding 2 placed
        // views drops out.
        AllView          = AllView.Where(sheet => sheet.GetAllPlacedViews().Count == TargetViewCount).ToList();
        AllViewsData.Clear();
        foreach (var sheet in AllView)
        {
            var viewExtensionSheet = new ViewExtensionSheet(sheet);
            AllViewsData.Add(viewExtensionSheet);
        }

        // Select is lazy, so ToList is what actually runs the assignment and marks every listed
        // sheet as selected.
        AllViewsData.Select(sheet => sheet.IsSelected = true).ToList();
    }
    
    /// <summary>
    /// Works like FilterSheets, but matches on the schedule count from the Doc-aware wrapper, and
    /// AllView itself keeps every remaining sheet; only the displayed list is filtered.
    /// </summary>
    public void FilterSheetsBySchedules(ViewSheet targetSheet)
    {
        var defaultSheet = AllView.SingleOrDefault(sheet => sheet.SheetNumber == targetSheet.SheetNumber);
        AllView.Remove(defaultSheet);
        AllView = AllView.OrderBy(sheet => sheet.SheetNumber).ToList();
        AllViewsData.Clear();
        foreach (var sheet in AllView)
        {
            var viewExtensionSheet = new ViewExtensionSheet(Doc, sheet);
            if (viewExtensionSheet.ScheduleCount == TargetScheduleCount)
                AllViewsData.Add(viewExtensionSheet);
        }

        AllViewsData.Select(sheet => sheet.IsSelected = true).ToList();
    }

    public void AlignViewsMode()
    {
        try
        {
            using Transaction transaction = new(Doc);
            // One transaction covers every sheet, so all moves are kept or none are.
            transaction.Start("Align Views");

            AlignSheetViewports(SelectedSheets, TargetViewSheet);

            var message = new List<string>();
            var i       = 0;
            foreach (var sheet in SelectedSheets)
            {
                i++;
                message.Add($"{i}. {sheet.SheetNumber} - {sheet.Name}");
            }

            MyMsgBox.Show($"{SelectedSheets.Count} sheet are aligned:\n{string.Join(Environment.NewLine, message)}",
                          "LanvoRo Notification!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None);
            // Commit runs only after the message box call returns; an exception before it leaves
            // the transaction uncommitted, and its disposal discards the moves.
            transaction.Commit();
        }
        catch (Exception ex)
        {
            // Errors are shown with full details instead of being rethrown.
            MyMsgBox.Show(ex.ToString(), "LanvoRo Notification!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None);
        }
    }

    /// <summary>
    /// Follows the same flow as AlignViewsMode, but moves schedule instances instead of viewports.
    /// </summary>
    public void AlignSchedulesMode()
    {
        try
        {
            using Transaction transaction = new(Doc);
            transaction.Start("Align Schedules");

            AlignSheetSchedules(SelectedSheets, TargetViewSheet);

            var message = new List<string>();
            var i       = 0;
            foreach (var sheet in SelectedSheets)
            {
                i++;
                message.Add($"{i}. {sheet.SheetNumber} - {sheet.Name}");
            }

            MyMsgBox.Show($"{SelectedSheets.Count} sheet are aligned:\n{string.Join(Environment.NewLine, message)}",
                          "LanvoRo Notification!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None);
            transaction.Commit();
        }
        catch (Exception ex)
        {
            MyMsgBox.Show(ex.ToString(), "LanvoRo Notification!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None);
        }
    }

    private List<ElementId> SortViews(ISet<ElementId> allTargetViewIds)
    {
        var views = allTargetViewIds.Select(id => (View)Doc.GetElement(id)).ToList();
        // Puts the largest Scale value first, then orders by ViewType, so every sheet yields the
        // same sequence and index i pairs like views. Example: scales 50, 100, 100 give 100, 100,
        // 50; the two 100 views are then ordered by type, and exact ties keep the set's order.
        return views.OrderByDescending(view => view.Scale)
                    .ThenBy(view => view.ViewType)
                    .Select(view => view.Id)
                    .ToList();
    }

    private void AlignSheetViewports(List<ViewSheet> selectedSheets, ViewSheet targetSheet)
    {
        var allTargetViewIds = SortViews(targetSheet.GetAllPlacedViews());

        var targetViewports = new FilteredElementCollector(Doc, targetSheet.Id)
                              .OfClass(typeof(Viewport))
                              .WhereElementIsNotElementType()
                              .Cast<Viewport>()
                              .ToList();

        // Views with no Viewport on this sheet are dropped, so the indices refer only to
        // viewports, still in sorted order.
        var targetViewportsOrdered = allTargetViewIds
                                     .Select(id => targetViewports.FirstOrDefault(vp => vp.ViewId == id))
                                     .Where(vp => vp != null)
                                     .ToList();

        // There is nothing to copy when the reference sheet has no viewports.
        if (!targetViewportsOrdered.Any()) return;

        // Positions are read once from the reference and then reused for every sheet.
        var transformationPoints = targetViewportsOrdered.Select(vp => vp.GetBoxCenter()).ToList();
        var transformationOffsets = targetViewportsOrdered.Select(vp => vp.LabelOffset).ToList();
        var transformationLength = targetViewportsOrdered.Select(vp => vp.LabelLineLength).ToList();

        foreach (var sheet in selectedSheets)
        {
            // The reference sheet is left unchanged even if it was selected.
            if (sheet.Id == targetSheet.Id) continue;

            var sheetViewIds = SortViews(sheet.GetAllPlacedViews());

            var viewports = new FilteredElementCollector(Doc, sheet.Id)
                            .OfClass(typeof(Viewport))
                            .WhereElementIsNotElementType()
                            .Cast<Viewport>()
                            .ToList();

            var viewportsOrdered = sheetViewIds
                                   .Select(id => viewports.FirstOrDefault(vp => vp.ViewId == id))
                                   .Where(vp => vp != null)
                                   .ToList();

            // Only the shorter list is paired. With 4 reference viewports and 3 here, the first 3
            // move and the fourth reference position goes unused.
            var count = Math.Min(viewportsOrdered.Count, transformationPoints.Count);
            for (var i = 0; i < count; i++)
            {
                var el = viewportsOrdered[i];
                if (el == null) continue;

                // Setting the box center moves the viewport so that its center matches the paired
                // reference viewport.
                el.SetBoxCenter(transformationPoints[i]);
                // Title offset and line length are copied only when ViewTitle is on.
                if (ViewTitle)
                {
                    el.LabelOffset     = transformationOffsets[i];
                    el.LabelLineLength = transformationLength[i];
                }
            }
        }
    }

    private void AlignSheetSchedules(List<ViewSheet> selectedSheets, ViewSheet targetSheet)
    {
        // Revision schedules belonging to the title block are excluded, so only schedules placed
        // on the sheet are paired.
        var targetScheduleInstances = new FilteredElementCollector(Doc, targetSheet.Id)
                                      .OfClass(typeof(ScheduleSheetInstance))
                                      .Cast<ScheduleSheetInstance>()
                                      .Where(ins => !ins.IsTitleblockRevisionSchedule)
                                      .ToList();

        // Schedules are not sorted, so pairing follows the collector's order on each sheet.
        var transformationPoints = targetScheduleInstances.Select(s => s.Point).ToList();
        if (!transformationPoints.Any()) return;

        foreach (var sheet in selectedSheets)
        {
            if (sheet.Id == targetSheet.Id) continue;

            var scheduleInstances = new FilteredElementCollector(Doc, sheet.Id)
                                    .OfClass(typeof(ScheduleSheetInstance))
                                    .Cast<ScheduleSheetInstance>()
                                    .Where(ins => !ins.IsTitleblockRevisionSchedule)
                                    .ToList();

            var count = Math.Min(scheduleInstances.Count, transformationPoints.Count);
            for (var i = 0; i < count; i++)
            {
                var el = scheduleInstances[i];
                if (el == null) continue;

                // The instance is moved by its difference to the reference point. Example:
                // reference (2,1,0) and current (1.5,1,0) give a move of (0.5,0,0), and a
                // zero-length vector skips the call.
                var moveVector = transformationPoints[i] - el.Point;
                if (!moveVector.IsZeroLength())
                    ElementTransformUtils.MoveElement(Doc, el.Id, moveVector);
            }
        }
    }

    /// <summary>
    /// Treats a vector as zero when its length is below tol, so a length of 5e-7 counts as zero
    /// with the default 1e-6.
    /// </summary>
    private static bool IsZeroLength(XYZ xyz, double tol = 1e-6) => xyz.GetLength() < tol;

    #region Properties

    /// <summary>
    /// Sheets to align; read by both mode methods and listed in the result message.
    /// </summary>
    public List<ViewSheet> SelectedSheets { get; set; }
    public List<string> AllViewName { get; set; }
    /// <summary>
    /// Source list for the filter methods, which remove the reference sheet from it and replace it
    /// with a reordered copy.
    /// </summary>
    public List<ViewSheet> AllView { get; set; }
    public bool ViewTitle { get; set; }

    public ObservableCollection<ViewExtensionSheet> AllViewsData
    {
        get => _allViewsData;
        set
        {
            _allViewsData = value;
            // Raising the change lets bound lists pick up a replaced collection; the filter
            // methods instead clear and refill the existing one.
            OnPropertyChanged(nameof(AllViewsData));
        }
    }

    public int LegendViewCount { get; set; }

    public int TargetViewCount
    {
        get => _targetViewCount;
        set
        {
            _targetViewCount = value;
            OnPropertyChanged(nameof(TargetViewCount));
        }
    }

    public int TargetScheduleCount
    {
        get => _targetScheduleCount;
        set
        {
            _targetScheduleCount = value;
            OnPropertyChanged(nameof(TargetScheduleCount));
        }
    }

    public string TargetSheet
    {
        get => _targetSheet;
        set
        {
            // An unchanged value raises no notification.
            if (value == _targetSheet) return;
            _targetSheet = value;
            OnPropertyChanged(nameof(TargetSheet));
        }
    }

    public bool SelectAll
    {
        get => _selectAll;
        set
        {
            _selectAll = value;
            OnPropertyChanged(nameof(SelectAll));
        }
    }

    public bool SelectNone
    {
        get => _selectNone;
        set
        {
            _selectNone = value;
            OnPropertyChanged(nameof(SelectNone));
        }
    }

    #endregion
}
