// Stand-in of the Revit API for building and testing without Revit: elements, categories, levels,
// line patterns and graphic overrides. An element keeps its state in one property bag whose every
// write goes through the document's journal (Document.Record), so a rollback restores it.

namespace Autodesk.Revit.DB;

public class Element
{
    private readonly Dictionary<string, object> _state = new();
    internal long RawId;
    internal bool Alive;

    internal Element(Document document) { Document = document; }

    public Document Document { get; }
    public bool IsValidObject => Alive;
    public ElementId Id { get { Check(); return new ElementId(RawId); } }
    public virtual string Name { get => Get("name", string.Empty); set => Put("name", value); }
    public bool Pinned { get => Get("pinned", false); set => Put("pinned", value); }
    public virtual ElementId OwnerViewId => ElementId.InvalidElementId;
    public Category Category => Document.Settings.Categories.get_Item(Cat);
    internal virtual BuiltInCategory Cat => BuiltInCategory.INVALID;

    public Parameter get_Parameter(BuiltInParameter parameterId)
    {
        Check();
        return parameterId == BuiltInParameter.ID_PARAM
            ? Parameter.Of(this, parameterId, StorageType.ElementId, () => IdParamValue)
            : BuiltIn(parameterId);
    }

    // The first parameter with this name: built-in ones first, then bound shared ones.
    public Parameter LookupParameter(string name) =>
        Enum.GetValues<BuiltInParameter>().Select(get_Parameter).FirstOrDefault(p => p?.Definition.Name == name)
        ?? Document.ParameterBindings.ParametersOf(this).FirstOrDefault(p => p.Definition.Name == name);

    internal Parameter GetParameter(ElementId id) =>
        Enum.IsDefined(typeof(BuiltInParameter), id.Value)
            ? get_Parameter((BuiltInParameter)id.Value)
            : Document.ParameterBindings.ParametersOf(this).FirstOrDefault(p => p.Id == id);

    // ----- what subclasses give -----
    internal virtual ElementId IdParamValue => Id;
    internal virtual Parameter BuiltIn(BuiltInParameter p) => null;
    internal virtual bool DependsOn(Element other) => false;
    internal virtual void OnDeleting() { }
    internal virtual void MoveBy(XYZ translation) => throw Err.Arg("The element cannot be moved.");
    internal virtual void RotateBy(Transform rotation) => throw Err.Arg("The element cannot be rotated.");

    // ----- state -----
    internal void Check()
    {
        if (!Alive && RawId != 0) throw new Autodesk.Revit.Exceptions.InvalidObjectException(
            "The referenced object is not valid, possibly because it has been deleted from the database, or its creation was undone.");
    }

    internal T Get<T>(string key, T fallback = default) { Check(); return _state.TryGetValue(key, out var v) ? (T)v : fallback; }
    internal bool Has(string key) => _state.ContainsKey(key);

    internal void Put(string key, object value)
    {
        Check();
        var had = _state.TryGetValue(key, out var old);
        Document.Record(() => { if (had) _state[key] = old; else _state.Remove(key); });
        _state[key] = value;
    }

    // State of an element not yet added to the document (nothing to undo).
    internal void Init(string key, object value) => _state[key] = value;

    internal static void CheckName(string name, string what = "Name")
    {
        if (string.IsNullOrWhiteSpace(name)) throw Err.Arg(what + " cannot be empty.");
        if (name.IndexOfAny(@"\:{}[]|;<>?`~".ToCharArray()) >= 0)
            throw Err.Arg(what + " cannot contain any of the following characters: \\ : { } [ ] | ; < > ? ` ~");
    }

    // Names unique among the elements that compete with this one.
    internal void CheckUnique<T>(string name, Func<T, bool> competes) where T : Element
    {
        if (Document.Elements.OfType<T>().Any(e => e != this && competes(e) && e.Name == name)) throw Err.Arg("Name must be unique.");
    }
}

public class ElementType : Element
{
    internal ElementType(Document document) : base(document) { }
}

public class Category
{
    internal Category(BuiltInCategory builtInCategory) { BuiltInCategory = builtInCategory; }
    public BuiltInCategory BuiltInCategory { get; }
}

public class Categories
{
    /// <summary>
    /// Only these eight categories exist in this stub, so get_Item gives null for any other, such
    /// as walls, which Revit project documents do hold.
    /// </summary>
    private readonly Dictionary<BuiltInCategory, Category> _all = new[]
    {
        BuiltInCategory.OST_Levels, BuiltInCategory.OST_Viewers, BuiltInCategory.OST_Views,
        BuiltInCategory.OST_Cameras, BuiltInCategory.OST_Viewports,
        BuiltInCategory.OST_ScheduleGraphics, BuiltInCategory.OST_Schedules,
        BuiltInCategory.OST_Sheets,
    }.ToDictionary(c => c, c => new Category(c));

    internal Categories() { }
    public Category get_Item(BuiltInCategory categoryId) => _all.GetValueOrDefault(categoryId);
}

public class Settings
{
    internal Settings(Document document) { }
    public Categories Categories { get; } = new();
}

public class CategorySet
{
    private readonly List<Category> _items = new();
    public bool Contains(Category item) => item != null && Has(item.BuiltInCategory);
    internal bool Has(BuiltInCategory category) => _items.Any(c => c.BuiltInCategory == category);

    public bool Insert(Category item)
    {
        if (item == null) throw Err.Null("item");
        if (Contains(item)) return false;
        _items.Add(item);
        return true;
    }
}

/// <summary>
/// This stub's ElementSet is an empty class, unlike Revit's ElementSet, which is a set of elements
/// with members such as Insert, Contains, Erase and Size.
/// </summary>
public class ElementSet
{
}

// A datum, seen in sections, elevations and detail views as a horizontal line along the view's
// right direction. SetCurveInView(ViewSpecific) changes its extent in that view only; the bubble
// shows at End1.
public abstract class DatumPlane : Element
{
    internal DatumPlane(Document document) : base(document) { }
    internal abstract double Height { get; }

    public bool CanBeVisibleInView(View view) =>
        view is { IsTemplate: false, ViewType: ViewType.Section or ViewType.Elevation or ViewType.Detail }
        && Math.Abs(view.ViewDirection.Z) < 1e-9;

    private string ExtentKey(DatumExtentType type, View view) =>
        type == DatumExtentType.ViewSpecific ? "extent:" + view.RawId : "extent";

    public IList<Curve> GetCurvesInView(DatumExtentType extentType, View view)
    {
        Check();
        if (!CanBeVisibleInView(view)) return new List<Curve>();
        var key = Has(ExtentKey(extentType, view)) ? ExtentKey(extentType, view) : "extent";
        var (s0, s1) = Get(key, (-50.0, 50.0)); // positions along the view's right direction
        var right = view.RightDirection;
        var basePoint = view.Origin - right * view.Origin.DotProduct(right);
        XYZ At(double s) { var p = basePoint + right * s; return new XYZ(p.X, p.Y, Height); }
        return new List<Curve> { Line.CreateBound(At(s0), At(s1)) };
    }

    public void SetCurveInView(DatumExtentType extentType, View view, Curve curve)
    {
        Check();
        if (!CanBeVisibleInView(view)) throw Err.Arg("The datum is not visible in the view.");
        if (curve is not Line line) throw Err.Arg("The curve must be a bound line.");
        var right = view.RightDirection;
        XYZ p0 = line.GetEndPoint(0), p1 = line.GetEndPoint(1);
        if (Math.Abs(Math.Abs(line.Direction.DotProduct(right)) - 1) > 1e-9 || Math.Abs(p0.Z - Height) > 1e-9 || Math.Abs(p1.Z - Height) > 1e-9)
            throw Err.Arg("The curve is not parallel to the datum's curve in the view, or not in its plane.");
        Put(ExtentKey(extentType, view), (p0.DotProduct(right), p1.DotProduct(right)));
    }

    /// <summary>
    /// The answer is fixed in this stub: End1 is true and End2 is false in every view. Revit
    /// reports each end's own bubble state, which ShowBubbleInView and HideBubbleInView change.
    /// </summary>
    public bool IsBubbleVisibleInView(DatumEnds datumEnd, View view) =>
        CanBeVisibleInView(view) ? datumEnd == DatumEnds.End1 : throw Err.Arg("The datum is not visible in the view.");
}

public class Level : DatumPlane
{
    private Level(Document document) : base(document) { }

    internal override BuiltInCategory Cat => BuiltInCategory.OST_Levels;
    internal override double Height => Elevation;
    public double Elevation { get => Get("elevation", 0.0); set => Put("elevation", value); }
    internal override void MoveBy(XYZ translation) => Elevation += translation.Z;

    // Named "Level N" with the first free N, as Revit does.
    public static Level Create(Document document, double elevation)
    {
        var level = new Level(document);
        var n = 1;
        while (document.Elements.OfType<Level>().Any(l => l.Name == "Level " + n)) n++;
        level.Init("elevation", elevation);
        level.Init("name", "Level " + n);
        return document.Add(level);
    }

}

public class LinePattern
{
    public LinePattern(string name) { Name = name; }
    public string Name { get; set; }
}

public class LinePatternElement : Element
{
    private LinePatternElement(Document document) : base(document) { }

    // Line pattern names are unique in a document.
    public static LinePatternElement Create(Document document, LinePattern linePattern)
    {
        var element = new LinePatternElement(document);
        // A null linePattern reaches this check as a null name and fails with the empty-name
        // error, where Revit's API raises an ArgumentNullException for a null argument.
        CheckName(linePattern?.Name);
        element.CheckUnique<LinePatternElement>(linePattern.Name, _ => true);
        element.Init("name", linePattern.Name);
        return document.Add(element);
    }
}

public class Color
{
    private readonly byte _r, _g, _b;
    private Color() { }
    public Color(byte red, byte green, byte blue) { _r = red; _g = green; _b = blue; IsValid = true; }

    public static Color InvalidColorValue => new();
    public bool IsValid { get; }
    public byte Red => IsValid ? _r : throw Err.Op("The color is invalid.");
    public byte Green => IsValid ? _g : throw Err.Op("The color is invalid.");
    public byte Blue => IsValid ? _b : throw Err.Op("The color is invalid.");
}

public class OverrideGraphicSettings
{
    public OverrideGraphicSettings() { }

    public OverrideGraphicSettings(OverrideGraphicSettings other)
    {
        ProjectionLinePatternId = other.ProjectionLinePatternId;
        ProjectionLineWeight = other.ProjectionLineWeight;
        ProjectionLineColor = other.ProjectionLineColor;
    }

    public const int InvalidPenNumber = -1;
    public ElementId ProjectionLinePatternId { get; private set; } = ElementId.InvalidElementId;
    public int ProjectionLineWeight { get; private set; } = InvalidPenNumber;
    public Color ProjectionLineColor { get; private set; } = Color.InvalidColorValue;

    public OverrideGraphicSettings SetProjectionLinePatternId(ElementId linePatternId)
    {
        ProjectionLinePatternId = linePatternId ?? throw Err.Null("linePatternId");
        return this;
    }

    public OverrideGraphicSettings SetProjectionLineWeight(int lineWeight)
    {
        if (lineWeight != InvalidPenNumber && lineWeight is < 1 or > 16) throw Err.Range("The line weight must be 1 to 16, or InvalidPenNumber.");
        ProjectionLineWeight = lineWeight;
        return this;
    }

    public OverrideGraphicSettings SetProjectionLineColor(Color color)
    {
        ProjectionLineColor = color ?? throw Err.Null("color");
        return this;
    }
}
