// Stand-in of the Revit API for building and testing without Revit: ElementId and the enumerations
// the add-in uses. Built-in ids carry Revit's own negative values where they are known.

namespace Autodesk.Revit.DB;

// Builds the Revit exceptions (their names clash with System's).
internal static class Err
{
    public static Exception Arg(string m) => new Autodesk.Revit.Exceptions.ArgumentException(m);
    public static Exception Null(string m) => new Autodesk.Revit.Exceptions.ArgumentNullException(m);
    public static Exception Range(string m) => new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException(m);
    public static Exception Op(string m) => new Autodesk.Revit.Exceptions.InvalidOperationException(m);
    public static Exception Outside() => new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException(
        "Attempt to modify the model outside of transaction.");
}

public class ElementId : IEquatable<ElementId>
{
    public ElementId(long id) { Value = id; }
    public ElementId(BuiltInParameter parameterId) { Value = (long)parameterId; }

    public static ElementId InvalidElementId => new(-1);
    public long Value { get; }

    public bool Equals(ElementId other) => other is not null && other.Value == Value;
    public override bool Equals(object obj) => Equals(obj as ElementId);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => Value.ToString();
    public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ElementId a, ElementId b) => !(a == b);
}

/// <summary>
/// Lists only the parameters the add-in uses, while Revit's BuiltInParameter has thousands of
/// members.
/// </summary>
public enum BuiltInParameter : long
{
    INVALID = -1,
    ID_PARAM = -1002100,
    SHEET_NAME = -1007400,
    SHEET_NUMBER = -1007401,
    VIEW_NAME = -1005112,
    VIEW_DESCRIPTION = -1005114,
    VIEW_SCALE = -1005150,
    VIEWPORT_DETAIL_NUMBER = -1005201,
    VIEWPORT_SHEET_NUMBER = -1005206,
    VIEWER_SHEET_NUMBER = -1006601,
    VIEWER_DETAIL_NUMBER = -1006602,
    // Real values of these three not confirmed: distinct negatives.
    VIEW_FAMILY = -1005130,
    VIEWER_ANNOTATION_SHEET_NUMBER = -1006605,
    VIEW_SHEET_NUMBER = -1005232,
}

/// <summary>
/// Holds only the categories the add-in queries, while Revit's BuiltInCategory lists far more.
/// </summary>
public enum BuiltInCategory : long
{
    INVALID = -1,
    OST_Levels = -2000240,
    OST_Viewers = -2000278,
    OST_Views = -2000279,
    OST_Cameras = -2000500,
    OST_Viewports = -2000510,
    OST_ScheduleGraphics = -2000570,
    OST_Schedules = -2000573,
    OST_Sheets = -2003100,
}

public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

public enum ViewType
{
    Undefined = 0, FloorPlan = 1, CeilingPlan = 2, Elevation = 3, ThreeD = 4, Schedule = 5,
    DrawingSheet = 6, ProjectBrowser = 7, Report = 8, DraftingView = 10, Legend = 11,
    SystemBrowser = 12, EngineeringPlan = 115, AreaPlan = 116, Section = 117, Detail = 118,
    CostReport = 119, LoadsReport = 120, PresureLossReport = 121, ColumnSchedule = 122,
    PanelSchedule = 123, Walkthrough = 124, Rendering = 125, Internal = 214,
}

public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3, Pending = 4, Error = 5, Proceed = 6 }
public enum DatumExtentType { Model = 0, ViewSpecific = 1 }
public enum DatumEnds { End0 = 0, End1 = 1 }
public enum UnitSystem { Imperial = 0, Metric = 1 }
/// <summary>
/// ScheduleFieldType has just two members here, while Revit's enumeration has more, such as Count
/// and ViewBased.
/// </summary>
public enum ScheduleFieldType { Instance = 1, ElementType = 2 }
