/*
 * Checks the view-assistant view model's batch edits: listing views by whether they sit on sheets,
 * copying crop boxes, and setting the scale, the template, and the crop-region line style and
 * visibility, plus trimming levels to a section's crop. Each job acts only when its flag is set
 * and only on SelectedViews, which each test shows by leaving another view unchanged.
 */
using Autodesk.Revit.DB;
using LanvoRo.Views;
using Xunit;

namespace LanvoRo.Tests;

public class ViewAssistantTests
{
    // The view model as the command makes it, with the views the window would pass as ticked.
    private static RevitViewAssistantVm Vm(TestDocument t, params View[] selected) =>
        new(t.UiApp) { SelectedViews = [.. selected] };

    private static void Near(XYZ expected, XYZ actual) =>
        Assert.True(expected.IsAlmostEqualTo(actual), $"{actual} is not {expected}");

    [Fact]
    public void FilterViews_ListsPlacedOrUnplacedViewsOrTheActiveSheetsViews()
    {
        var t = new TestDocument();
        var loosePlan = t.View(ViewType.FloorPlan, "Gamma");
        t.View(ViewType.Section, "Delta");
        t.Place(t.Sheet("A101"), t.View(ViewType.Section, "Beta"));
        var second = t.Sheet("A102");
        t.Place(second, t.View(ViewType.FloorPlan, "Alpha"));
        t.UiApp.ActiveUIDocument.ActiveView = loosePlan;
        var vm = Vm(t);
        // Listed reruns FilterViews each time, so every assertion sees the flags and the active
        // view set just before it.
        string[] Listed() { vm.FilterViews(); return vm.FilterView.Select(row => row.Name).ToArray(); }

        vm.UnUsed = false;
        // With UnUsed off, placed views are listed by sheet number, so Beta on A101 comes before
        // Alpha on A102.
        Assert.Equal(["Beta", "Alpha"], Listed()); // by sheet number
        vm.OnSheet = false;
        vm.UnUsed = true;
        Assert.Equal(["Gamma", "Delta"], Listed()); // by type, then name; no sheets
        vm.OnSheet = true;
        t.UiApp.ActiveUIDocument.ActiveView = second;
        // When the active view is a sheet and OnSheet is set, only that sheet's views are listed.
        Assert.Equal(["Alpha"], Listed());
    }

    [Fact]
    public void CopyCropBox_GivesTheChosenSourcesRectangleToParallelViewsOnly()
    {
        var t = new TestDocument();
        // FilterView lists the plan first (type order), the crop-source names put "A" first.
        var plan = t.View(ViewType.FloorPlan, "B");
        var source = t.View(ViewType.Section, "A");
        var target = t.View(ViewType.Section, "C");
        t.Edit(() => plan.CropBoxActive = true);
        // The source's crop runs from -10 to 20 in x. The target's crop transform is shifted by 5
        // in x, so a copy of the same rectangle reads -15 to 15 in the target's own coordinates.
        var box = source.CropBox;
        (box.Min, box.Max) = (new XYZ(-10, -5, -20), new XYZ(20, 15, 0));
        t.Edit(() => source.CropBox = box);
        var moved = target.CropBox;
        moved.Transform.Origin = new XYZ(5, 0, 0);
        t.Edit(() => target.CropBox = moved);

        var vm = Vm(t, plan, source, target);
        vm.CopyCropView = true;
        // SelectedTargetView names the crop source, not the target; "A" is the source section.
        vm.SelectedTargetView = "A";
        vm.CopyCropBox();

        Near(new XYZ(-15, -5, -20), target.CropBox.Min);
        Near(new XYZ(15, 15, 0), target.CropBox.Max);
        Near(new XYZ(-10, -5, -20), source.CropBox.Min);
        // The plan is not parallel to the sections, so it keeps its -50 to 50 by -30 to 30
        // rectangle even though its crop is on.
        Near(new XYZ(-50, -30, -20), plan.CropBox.Min);
        Near(new XYZ(50, 30, 0), plan.CropBox.Max);
    }

    [Fact]
    public void SetViewScale_WritesTheScaleToSelectedViewsOnlyWhenAsked()
    {
        var t = new TestDocument();
        var chosen = t.View(ViewType.FloorPlan, "Chosen");
        var other = t.View(ViewType.FloorPlan, "Other");
        var vm = Vm(t, chosen);
        vm.ScaleValue = 20;

        vm.SetViewScale();
        // Without SetScale the call changes nothing, and the scale stays at 100.
        Assert.Equal(100, chosen.Scale);
        vm.SetScale = true;
        vm.SetViewScale();
        Assert.Equal([20, 100], new[] { chosen.Scale, other.Scale });
    }

    [Fact]
    public void SetViewTemplate_AssignsTheChosenTemplateToSelectedViews()
    {
        var t = new TestDocument();
        var chosen = t.View(ViewType.FloorPlan, "P1");
        var other = t.View(ViewType.FloorPlan, "P2");
        var beforeAnyTemplate = Vm(t, chosen);
        beforeAnyTemplate.ViewTemplate = true;
        beforeAnyTemplate.SetViewTemplate();
        // With no template in the document yet, the call leaves the view without one.
        Assert.Equal(ElementId.InvalidElementId, chosen.ViewTemplateId);
        var templates = t.Edit(() => new[] { chosen.CreateViewTemplate(), other.CreateViewTemplate() });

        var vm = Vm(t, chosen);
        vm.ViewTemplate = true;
        // The chosen template was made from the other view, so the name alone selects it.
        vm.SeViewTemplate = "P2 Template";
        vm.SetViewTemplate();

        Assert.Equal(templates[1].Id, chosen.ViewTemplateId);
        Assert.Equal(ElementId.InvalidElementId, other.ViewTemplateId);
    }

    [Fact]
    public void OverrideCropBox_SetsPatternAndWeightOnSelectedViewsCropRegions()
    {
        var t = new TestDocument();
        var chosen = t.View(ViewType.Section, "S1");
        var other = t.View(ViewType.Section, "S2");
        t.Edit(() => LinePatternElement.Create(t.Doc, new LinePattern("Dash")));
        var dot = t.Edit(() => LinePatternElement.Create(t.Doc, new LinePattern("Dot")));
        // The crop region is the OST_Viewers element in the view, and its overrides are read per
        // view.
        OverrideGraphicSettings CropOverrides(View view) => view.GetElementOverrides(
            new FilteredElementCollector(t.Doc, view.Id).OfCategory(BuiltInCategory.OST_Viewers).FirstElement().Id);

        var vm = Vm(t, chosen);
        vm.Override = true;
        vm.SelectedLPL = "Dot";
        vm.SelectedLW = 5;
        vm.OverrideCropBox();

        Assert.Equal(dot.Id, CropOverrides(chosen).ProjectionLinePatternId);
        Assert.Equal(5, CropOverrides(chosen).ProjectionLineWeight);
        // The unselected view keeps InvalidPenNumber, so it has no weight override.
        Assert.Equal(OverrideGraphicSettings.InvalidPenNumber, CropOverrides(other).ProjectionLineWeight);
    }

    [Fact]
    public void AdjustLevelsToCrop_EndsUnpinnedLevelsAtTheCropPastItAtTheBubble()
    {
        var t = new TestDocument();
        var section = t.View(ViewType.Section, "S");
        var plan = t.View(ViewType.FloorPlan, "P");
        var free = t.Edit(() => Level.Create(t.Doc, 0));
        var pinned = t.Edit(() => Level.Create(t.Doc, 10));
        t.Edit(() => pinned.Pinned = true);
        t.Edit(() => section.Scale = 50);
        // The section's crop runs from -20 to 30 in x, at scale 1:50.
        var box = section.CropBox;
        (box.Min, box.Max) = (new XYZ(-20, -30, -20), new XYZ(30, 30, 0));
        t.Edit(() => section.CropBox = box);
        (double, double) Ends(Level level)
        {
            var line = level.GetCurvesInView(DatumExtentType.ViewSpecific, section)[0];
            return (Math.Round(line.GetEndPoint(0).X, 6), Math.Round(line.GetEndPoint(1).X, 6));
        }

        var vm = Vm(t, section, plan);
        vm.AdjustLevelsToCropBoolean = true;
        vm.CustomOffsetLevel = 30.48; // 0.1 ft on paper, 5 ft at 1:50
        vm.AdjustLevelsToCrop();

        // Worked through: 30.48 mm / 304.8 is 0.1 ft, times 50 is 5 ft, so the bubble end lands at
        // 30 + 5 = 35, while the other end stops at the crop edge, -20.
        Assert.Equal((-20, 35), Ends(free)); // the bubble is at End1, the right end
        // The pinned level keeps its full -50 to 50 extent.
        Assert.Equal((-50, 50), Ends(pinned));
        Assert.False(plan.CropBoxActive);
    }

    [Fact]
    public void SetCropBox_ShowsOrHidesTheCropRegionOfSelectedViews()
    {
        var t = new TestDocument();
        var hidden = t.View(ViewType.Section, "S1");
        var other = t.View(ViewType.Section, "S2");
        var plan = t.View(ViewType.FloorPlan, "P");
        var vm = Vm(t, hidden);
        vm.CropRegionOnOff = true;

        vm.CropBooleanIndex = 1;
        vm.SetCropBox();
        // CropBooleanIndex 1 hides the crop region of the selected S1 only. S2 stays visible, and
        // the plan stays hidden as before.
        Assert.Equal([false, true, false], new[] { hidden.CropBoxVisible, other.CropBoxVisible, plan.CropBoxVisible });
        // With the plan selected instead, index 0 shows its crop region, and S1 stays hidden.
        vm.SelectedViews = [plan];
        vm.CropBooleanIndex = 0;
        vm.SetCropBox();
        Assert.Equal([false, true, true], new[] { hidden.CropBoxVisible, other.CropBoxVisible, plan.CropBoxVisible });
    }
}
