/*
 * Checks that AlignViewVm narrows its sheet list to sheets that match the target's count of views
 * or schedules, leaves out the target itself, and ticks every row it keeps.
 */
using Autodesk.Revit.DB;
using LanvoRo.AlignViews;
using Xunit;

namespace LanvoRo.Tests;

public class AlignViewsTests
{
    [Fact]
    public void FilterSheets_ListsAndTicksOtherSheetsWithAsManyViews()
    {
        var t = new TestDocument();
        var target = t.Sheet("A1");
        var same = t.Sheet("A2");
        var fewer = t.Sheet("A3");
        // The target and A2 get two floor plans each and A3 gets one, so with TargetViewCount 2
        // only A2 may remain.
        foreach (var (sheet, count) in new[] { (target, 2), (same, 2), (fewer, 1) })
            for (var i = 0; i < count; i++)
                t.Place(sheet, t.View(ViewType.FloorPlan, $"{sheet.SheetNumber} plan {i}"));

        var vm = new AlignViewVm(t.UiApp)
        {
            AllView = new FilteredElementCollector(t.Doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList(),
            TargetViewCount = 2
        };
        vm.FilterSheets(target);

        var row = Assert.Single(vm.AllViewsData);
        Assert.Equal("A2", row.SheetNumber);
        Assert.True(row.IsSelected);
    }

    [Fact]
    public void FilterSheetsBySchedules_CountsSchedulesButNotTitleBlockRevisionSchedules()
    {
        var t = new TestDocument();
        var schedule = t.View(ViewType.Schedule, "Doors");
        var target = t.Sheet("A1");
        var same = t.Sheet("A2");
        var withRevision = t.Sheet("A3");
        t.PlaceSchedule(target, schedule);
        t.PlaceSchedule(same, schedule);
        t.PlaceSchedule(withRevision, schedule);
        // A3 holds Doors plus a revision schedule. Once that schedule is flagged as a title-block
        // revision schedule it is not counted, so A3 still counts one, like the target.
        var revisions = t.PlaceSchedule(withRevision, t.View(ViewType.Schedule, "Revisions"));
        t.Edit(() => revisions.IsTitleblockRevisionSchedule = true);
        // A4 holds no schedule, so its count of zero keeps it out of the list.
        t.Sheet("A4");

        var vm = new AlignViewVm(t.UiApp)
        {
            AllView = new FilteredElementCollector(t.Doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList(),
            TargetScheduleCount = 1
        };
        vm.FilterSheetsBySchedules(target);

        Assert.Equal(["A2", "A3"], vm.AllViewsData.Select(row => row.SheetNumber));
        Assert.All(vm.AllViewsData, row => Assert.True(row.IsSelected));
    }
}
