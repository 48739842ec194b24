// Builds a small document on the Revit stand-in (stubs/RevitAPI) for the tests, and points the
// add-in's per-user folder (LocalAppData) at a temporary folder, so no test touches the real one.
using System.Runtime.CompilerServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace LanvoRo.Tests;

public sealed class TestDocument
{
    [ModuleInitializer]
    internal static void UseTemporaryAppData() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("lanvoro").FullName);

    public TestDocument()
    {
        Doc = App.NewProjectDocument(UnitSystem.Metric);
        UiApp = new UIApplication(App);
    }

    public Application App { get; } = new();
    public Document Doc { get; }
    public UIApplication UiApp { get; }

    /// <summary>Runs a change of the document inside a committed transaction, as Revit requires.</summary>
    public T Edit<T>(Func<T> change)
    {
        using var transaction = new Transaction(Doc, "test setup");
        transaction.Start();
        var result = change();
        transaction.Commit();
        return result;
    }

    public ViewSheet Sheet(string number, string name = "Sheet") => Edit(() =>
    {
        var sheet = ViewSheet.Create(Doc, ElementId.InvalidElementId);
        sheet.SheetNumber = number;
        sheet.Name = name;
        return sheet;
    });

    public View View(ViewType type, string name) => Edit(() => Autodesk.Revit.DB.View.Create(Doc, type, name));

    public Viewport Place(ViewSheet sheet, View view, double x = 1, double y = 1) =>
        Edit(() => Viewport.Create(Doc, sheet.Id, view.Id, new XYZ(x, y, 0)));

    public ScheduleSheetInstance PlaceSchedule(ViewSheet sheet, View schedule, double x = 1, double y = 1) =>
        Edit(() => ScheduleSheetInstance.Create(Doc, sheet.Id, schedule.Id, new XYZ(x, y, 0)));
}
