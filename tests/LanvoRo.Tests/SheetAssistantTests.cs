/*
 * Checks the sheet-assistant view model's jobs on a small built document: renumbering sections and
 * sheets, renaming sheets from view titles or names, numbering sheets and opening a sheet list,
 * placing view titles, saving and reading options, and copying legends and schedules between
 * sheets. The first group has one test per job. The second pins the rules those jobs rest on, such
 * as how numbers without digits step and how mixed view types are named. The helpers build titled
 * views, read parameters back and describe placed elements as name@x,y text.
 */
using Autodesk.Revit.DB;
using LanvoRo.Sheets;
using Xunit;

namespace LanvoRo.Tests;

public class SheetAssistantTests
{
    // ----- one test a job -----

    [Theory]
    [InlineData(false, "A1", "A2")]
    [InlineData(true, "A1-A1", "A2-A2")]
    public void SectionMode_RenumbersEverySectionOnTheSheetsOfTheChosenViews(bool ext, string first, string second)
    {
        var t = new TestDocument();
        var chosenSheet = t.Sheet("A101");
        var otherSheet = t.Sheet("A102");
        // s1 is given a title so the test can check that SectionMode clears it. s3 sits on another
        // sheet and must keep its detail number 1 and its name.
        var s1 = Titled(t, ViewType.Section, "s1", "Old title");
        var s2 = t.View(ViewType.Section, "s2");
        var s3 = t.View(ViewType.Section, "s3");
        t.Place(chosenSheet, s1);
        t.Place(chosenSheet, s2);
        t.Place(otherSheet, s3);
        var vm = new RevitSheetAssistantVm(t.UiApp) { Ext = ext };
        // Only s1 is chosen, yet the assertions expect s2 on the same sheet to be renumbered too,
        // so choosing one view covers its whole sheet.
        vm.SelectedSectionViewsExtension = vm.AllSectionViewsData.Where(e => e.Name == "s1").ToList();

        vm.SectionMode();

        // The InlineData pair decides whether Ext gives A1 and A2 or A1-A1 and A2-A2. Each
        // renumbered section is also renamed SECTION plus its number.
        Assert.Equal([first, second, "1"], new[] { s1, s2, s3 }.Select(DetailNumber));
        Assert.Equal(["SECTION " + first, "SECTION " + second, "s3"], new[] { s1, s2, s3 }.Select(v => v.Name));
        Assert.Equal("", Title(s1));
    }

    [Fact]
    public void ReNumberMode_SwapsNumbersHeldByTheSelectedSheets()
    {
        var t = new TestDocument();
        var holdsA02 = t.Sheet("A-02");
        var holdsA01 = t.Sheet("A-01");
        // A-02 is listed first and given the start number A-01, which the second selected sheet
        // already holds. The result shows that the two swap numbers without clashing.
        var vm = new RevitSheetAssistantVm(t.UiApp) { ReNumber = true, SheetNumber = "A-01", SelectedSheets = [holdsA02, holdsA01] };

        vm.ReNumberMode();

        Assert.Equal(["A-01", "A-02"], new[] { holdsA02, holdsA01 }.Select(s => s.SheetNumber));
    }

    [Fact]
    public void ReNameMode_UsesTheTitleOfOneViewAndJoinsTitlesOfOneTypeWithLinkValue()
    {
        var t = new TestDocument();
        var single = t.Sheet("A1");
        var several = t.Sheet("A2");
        t.Place(single, Titled(t, ViewType.FloorPlan, "Plan 1", "Ground Floor"));
        t.Place(several, Titled(t, ViewType.FloorPlan, "Plan 2", "North"));
        t.Place(several, Titled(t, ViewType.FloorPlan, "Plan 3", "South"));
        // A1 has one view, so it takes that view's title. A2 has two floor plans, so their titles
        // are joined with LinkValue and a space, giving "North+ South".
        var vm = new RevitSheetAssistantVm(t.UiApp) { SheetName = true, LinkValue = "+", SelectedSheets = [single, several] };

        vm.ReNameMode();

        Assert.Equal("Ground Floor", single.Name);
        Assert.Equal("North+ South", several.Name);
    }

    [Fact]
    public void ReNameModeByViewNames_NamesEachSheetAfterItsOwnViewsPastASheetOfLegendsOnly()
    {
        var t = new TestDocument();
        var legendsOnly = t.Sheet("A1", "Keys");
        var plans = t.Sheet("A2");
        t.Place(legendsOnly, t.View(ViewType.Legend, "Key"));
        t.Place(plans, t.View(ViewType.FloorPlan, "Plan 1"));
        t.Place(plans, t.View(ViewType.FloorPlan, "Plan 2"));
        // The first sheet holds only a legend, so it keeps its name Keys. The second sheet joins
        // its view names with LinkValue.
        var vm = new RevitSheetAssistantVm(t.UiApp) { SheetName = true, LinkValue = "+", SelectedSheets = [legendsOnly, plans] };

        vm.ReNameModeByViewNames();

        Assert.Equal(["Keys", "Plan 1+ Plan 2"], new[] { legendsOnly, plans }.Select(s => s.Name));
    }

    [Fact]
    public void SheetOrdinalNumber_NumbersTheSheetsAndOpensANewSheetList()
    {
        var t = new TestDocument();
        var first = t.Sheet("A2");
        var second = t.Sheet("A1");
        // The integer parameter No. must be bound to sheets before the view model can write
        // ordinal numbers to it.
        BindOrdinalNumber(t);
        var vm = new RevitSheetAssistantVm(t.UiApp)
        {
            OrdinalNumber = true, SheetList = true, RealOrdinalNumber = 5, SelectedSheets = [first, second]
        };

        vm.SheetOrdinalNumber();

        // Numbering starts at RealOrdinalNumber and follows the SelectedSheets order, so A2 gets 5
        // and A1 gets 6, not the order of their sheet numbers.
        Assert.Equal([5, 6], new[] { first, second }.Select(s => s.LookupParameter("No.").AsInteger()));
        var list = new FilteredElementCollector(t.Doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>()
            .Single(s => s.Name == "SHEET LIST");
        var fields = list.Definition.GetFieldOrder().Select(id => list.Definition.GetField(id).GetName());
        Assert.Equal(["No.", "Sheet Number", "Sheet Name"], fields);
        Assert.Equal(list.Id, t.UiApp.ActiveUIDocument.ActiveView.Id);
    }

    [Theory]
    [InlineData(0, 0.0)]
    [InlineData(1, 0.5)]
    [InlineData(2, 1.0)]
    public void AdjustViewTitlePosition_AlignsTheTitleUnderTheViewport(int align, double share)
    {
        var t = new TestDocument();
        var sheet = t.Sheet("A1");
        var viewport = t.Place(sheet, t.View(ViewType.FloorPlan, "Plan"), 2, 3);
        // The label is first moved off to one side, so the test proves that the title is
        // repositioned rather than left where it was.
        t.Edit(() => viewport.LabelOffset = new XYZ(0.3, -0.1, 0));
        var vm = new RevitSheetAssistantVm(t.UiApp)
        {
            MoveTitleMode = true, AlignPosition = align, OffsetViewTitleValue = 20, SelectedSheets = [sheet]
        };

        vm.AdjustViewTitlePosition();

        var box = viewport.GetBoxOutline();
        var label = viewport.GetLabelOutline();
        var spare = (box.MaximumPoint.X - box.MinimumPoint.X) - (label.MaximumPoint.X - label.MinimumPoint.X);
        // spare is the box width minus the label width. AlignPosition 0, 1 and 2 put the label's
        // left edge at none, half and all of it, which gives left, centred and right alignment.
        Assert.Equal(box.MinimumPoint.X + share * spare, label.MinimumPoint.X, 9);
        // OffsetViewTitleValue is in millimetres: 20 mm / 304.8 mm per foot is about 0.0656 ft
        // below the bottom edge of the viewport box.
        Assert.Equal(box.MinimumPoint.Y - 20 / 304.8, label.MinimumPoint.Y, 9);
    }

    [Fact]
    public void SaveSetting_ThenReadSetting_RestoresTheSavedOptions()
    {
        var t = new TestDocument();
        new RevitSheetAssistantVm(t.UiApp)
        {
            SheetNumber = "B-07", SectionName = "CUT", SectionSymbol = "C3", LinkValue = "&", Ext = true, SeVtVisibility = "No"
        }.SaveSetting();
        // A fresh view model does the reading, so the options must come back from what SaveSetting
        // stored and not from the first instance.
        var read = new RevitSheetAssistantVm(t.UiApp);

        read.ReadSetting();

        Assert.Equal(("B-07", "CUT", "C3", "&", true, "No"),
            (read.SheetNumber, read.SectionName, read.SectionSymbol, read.LinkValue, read.Ext, read.SeVtVisibility));
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void CopyLsMode_PlacesTheSourceLegendsAndSchedulesOnTheOtherTickedSheets(bool legend, bool schedule)
    {
        var t = new TestDocument();
        var source = t.Sheet("A1");
        var ticked = t.Sheet("A2");
        var unticked = t.Sheet("A3");
        // The legend sits at 2,3 and the schedule at 4,5, so their copies can be told apart from
        // the floor plan at the default 1,1.
        t.Place(source, t.View(ViewType.Legend, "Key"), 2, 3);
        t.Place(source, t.View(ViewType.FloorPlan, "Plan"));
        t.PlaceSchedule(source, t.View(ViewType.Schedule, "Doors"), 4, 5);
        var vm = new RevitSheetAssistantVm(t.UiApp) { Legend = legend, Schedule = schedule, SelectedSheets = [source, ticked] };
        // The source is picked from AllSheetName by its A1- prefix, so those entries begin with
        // the sheet number and a dash.
        vm.TargetSheet = vm.AllSheetName.Single(n => n.StartsWith("A1-"));

        vm.CopyLsMode();

        // Only the flagged kind is copied, to the same point as on the source. The floor plan is
        // not copied, and the unticked A3 gets nothing.
        Assert.Equal(legend ? new[] { "Key@2,3" } : [], Placed<Viewport>(t, ticked));
        Assert.Equal(schedule ? new[] { "Doors@4,5" } : [], Placed<ScheduleSheetInstance>(t, ticked));
        Assert.Empty(Placed<Element>(t, unticked));
        // The source keeps its two viewports and its one schedule where they were.
        Assert.Equal(["Key@2,3", "Plan@1,1"], Placed<Viewport>(t, source).Order());
        Assert.Single(Placed<ScheduleSheetInstance>(t, source));
    }

    // ----- the rules they rest on -----

    [Fact]
    public void ReNumberMode_WithoutDigits_StepsTheLastLetter() =>
        Assert.Equal(["A-A", "A-B", "A-C"], Renumber("A-A", 3));

    /// <summary>
    /// Counting ten sheets from A-1 ends at A-10, and the expected A-1 to A-9 show that no zero is
    /// added to the shorter numbers.
    /// </summary>
    [Fact]
    public void ReNumberMode_DropsThePaddingWhenNumbersGrowWider() =>
        Assert.Equal(Enumerable.Range(1, 10).Select(i => $"A-{i}"), Renumber("A-1", 10));

    /// <summary>
    /// The last letter is stepped. Past Z another letter is added, so Y and Z are followed by ZA,
    /// and lowercase input stays lowercase.
    /// </summary>
    [Theory]
    [InlineData("AB", "AB", "AC", "AD")]
    [InlineData("Y", "Y", "Z", "ZA")]
    [InlineData("a", "a", "b", "c")]
    public void SectionMode_WithoutDigits_StepsTheLastLetterAndGoesOnPastZ(string symbol, string a, string b, string c)
    {
        var t = new TestDocument();
        var sheet = t.Sheet("A101");
        var views = new[] { "s1", "s2", "s3" }.Select(n => t.View(ViewType.Section, n)).ToList();
        views.ForEach(v => t.Place(sheet, v));
        var vm = new RevitSheetAssistantVm(t.UiApp) { SectionSymbol = symbol };
        vm.SelectedSectionViewsExtension = vm.AllSectionViewsData.Take(1).ToList();

        vm.SectionMode();

        Assert.Equal([a, b, c], views.Select(DetailNumber));
        Assert.Equal([$"SECTION {a}", $"SECTION {b}", $"SECTION {c}"], views.Select(v => v.Name));
    }

    /// <summary>
    /// With a floor plan placed before a section, the name comes from the plan's title, or from its
    /// name Plan when the title is empty.
    /// </summary>
    [Theory]
    [InlineData("Ground", "Ground")]
    [InlineData("", "Plan")]
    public void ReNameMode_MixedTypes_UsesTheFirstViewsTitleOrElseTheFirstViewsName(string planTitle, string expected)
    {
        var t = new TestDocument();
        var sheet = t.Sheet("A1");
        t.Place(sheet, Titled(t, ViewType.FloorPlan, "Plan", planTitle));
        t.Place(sheet, Titled(t, ViewType.Section, "Cut", "Section title"));
        var vm = new RevitSheetAssistantVm(t.UiApp) { SheetName = true, SelectedSheets = [sheet] };

        vm.ReNameMode();

        Assert.Equal(expected, sheet.Name);
    }

    /// <summary>
    /// Plan 2 has no title, so view names are joined instead of titles, and the default separator
    /// shows as "/ ".
    /// </summary>
    [Fact]
    public void ReNameMode_OneEmptyTitleInASameTypeGroup_JoinsViewNamesInstead()
    {
        var t = new TestDocument();
        var sheet = t.Sheet("A1");
        t.Place(sheet, Titled(t, ViewType.FloorPlan, "Plan 1", "North"));
        t.Place(sheet, t.View(ViewType.FloorPlan, "Plan 2"));
        var vm = new RevitSheetAssistantVm(t.UiApp) { SheetName = true, SelectedSheets = [sheet] };

        vm.ReNameMode();

        Assert.Equal("Plan 1/ Plan 2", sheet.Name);
    }

    /// <summary>
    /// Numeric strings sort by value, so 9 comes before 10, and they come before text. A and a
    /// compare equal ignoring case, and OrderBy is stable, so they keep their input order.
    /// </summary>
    [Fact]
    public void SemiNumericComparer_PutsNumbersByValueFirstThenTextIgnoringCase() =>
        Assert.Equal(["9", "10", "A", "a", "b"],
            new[] { "b", "10", "A", "9", "a" }.OrderBy(s => s, new SemiNumericComparer()));

    // ----- helpers -----

    private static List<string> Renumber(string start, int count)
    {
        // Each call builds its own document with sheets S1 to Sn in selection order, so the
        // returned numbers follow that order.
        var t = new TestDocument();
        var sheets = Enumerable.Range(1, count).Select(i => t.Sheet($"S{i}")).ToList();
        new RevitSheetAssistantVm(t.UiApp) { ReNumber = true, SheetNumber = start, SelectedSheets = sheets }.ReNumberMode();
        return sheets.Select(s => s.SheetNumber).ToList();
    }

    private static View Titled(TestDocument t, ViewType type, string name, string title)
    {
        var view = t.View(type, name);
        // VIEW_DESCRIPTION is the view's title on sheet, which the rename and section tests set
        // and read.
        t.Edit(() => view.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).Set(title));
        return view;
    }

    private static string Title(View view) => view.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).AsString();

    private static string DetailNumber(View view) => view.get_Parameter(BuiltInParameter.VIEWER_DETAIL_NUMBER).AsString();

    // "name@x,y" of each element of that class on the sheet.
    private static List<string> Placed<T>(TestDocument t, ViewSheet sheet) where T : Element =>
        new FilteredElementCollector(t.Doc, sheet.Id).OfClass(typeof(T)).Cast<T>().Select(e => e switch
        {
            // Viewports are described by their view's name and box centre, schedule instances by
            // name and insertion point, and anything else by name alone. Whole doubles print
            // without decimals, so 2.0 shows as 2.
            Viewport vp => $"{t.Doc.GetElement(vp.ViewId).Name}@{vp.GetBoxCenter().X},{vp.GetBoxCenter().Y}",
            ScheduleSheetInstance si => $"{si.Name}@{si.Point.X},{si.Point.Y}",
            _ => e.Name,
        }).ToList();

    private static void BindOrdinalNumber(TestDocument t) => t.Edit(() =>
    {
        // Each call sets a new temporary shared parameter file, so the group and the definition
        // are created from nothing.
        t.App.SharedParametersFilename = Path.GetTempFileName();
        var definition = t.App.OpenSharedParameterFile().Groups.Create("OrdinalNumber").Definitions
            .Create(new ExternalDefinitionCreationOptions("No.", SpecTypeId.Int.Integer));
        var categories = t.App.Create.NewCategorySet();
        categories.Insert(t.Doc.Settings.Categories.get_Item(BuiltInCategory.OST_Sheets));
        // An instance binding on the sheet category gives every sheet its own No. value.
        return t.Doc.ParameterBindings.Insert(definition, t.App.Create.NewInstanceBinding(categories));
    });
}
