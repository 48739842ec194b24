// Stand-in of the Revit API for building and testing without Revit: views, sheets, viewports,
// schedule instances, crop regions and sheet sets, with the rules of Revit the add-in meets: view
// names unique among views of one type, sheet numbers unique, detail numbers unique on a sheet, a
// view other than a legend on one sheet only, a schedule once per sheet.
//
// Stand-in members for tests (Revit makes these through view family types or the UI):
// View.Create(doc, ViewType, name) makes a ViewPlan (FloorPlan, CeilingPlan, EngineeringPlan,
// AreaPlan), ViewSection (Section, Elevation, Detail), View3D, ViewDrafting, a legend View or a
// ViewSchedule; ScheduleSheetInstance.IsTitleblockRevisionSchedule is settable. A croppable view's
// frame is its crop box transform (BasisX right, BasisY up, BasisZ towards the viewer, Origin):
// setting CropBox turns or moves the view.

namespace Autodesk.Revit.DB;

public class View : Element
{
    internal View(Document document, ViewType viewType) : base(document) { Init("type", viewType); }

    // Stand-in: a new view of that type and name.
    public static View Create(Document document, ViewType viewType, string name) => (viewType switch
    {
        ViewType.FloorPlan or ViewType.CeilingPlan or ViewType.EngineeringPlan or ViewType.AreaPlan => new ViewPlan(document, viewType),
        ViewType.Section or ViewType.Elevation or ViewType.Detail => new ViewSection(document, viewType),
        ViewType.ThreeD => new View3D(document, viewType),
        ViewType.DraftingView => new ViewDrafting(document, viewType),
        ViewType.Legend => new View(document, viewType),
        ViewType.Schedule => new ViewSchedule(document, BuiltInCategory.INVALID),
        _ => throw Err.Arg("Views of this type cannot be made here (sheets: ViewSheet.Create)."),
    }).AddNamed(name);

    // An empty view of the same class and type, not yet in the document.
    internal virtual View Blank() => new(Document, ViewType);

    internal View AddNamed(string name)
    {
        CheckName(name);
        CheckUniqueName(name);
        Init("name", name);
        if (Croppable)
        {
            var sideways = ViewType is ViewType.Section or ViewType.Elevation or ViewType.Detail;
            var (right, up) = sideways ? (XYZ.BasisX, XYZ.BasisZ)
                : ViewType == ViewType.ThreeD ? (new XYZ(1, 1, 0).Normalize(), new XYZ(-1, 1, 2).Normalize())
                : (XYZ.BasisX, XYZ.BasisY);
            var frame = Transform.Identity;
            frame.BasisX = right; frame.BasisY = up; frame.BasisZ = right.CrossProduct(up);
            // Every new croppable view gets this same fixed crop box, 100 by 60 by 20 feet around
            // its frame's origin, whereas Revit sizes a new view's crop region from the model it
            // shows.
            Init("crop", new BoundingBoxXYZ { Min = new XYZ(-50, -30, -20), Max = new XYZ(50, 30, 0), Transform = frame });
            Init("cropActive", sideways);
            Init("cropVisible", sideways);
        }
        Document.Add(this);
        if (Croppable) Document.Add(new ViewCropRegion(this));
        return this;
    }

    public ViewType ViewType => Get<ViewType>("type");
    public bool IsTemplate => Get("isTemplate", false);
    internal override BuiltInCategory Cat => BuiltInCategory.OST_Views;

    public override string Name
    {
        get => base.Name;
        set { CheckName(value); CheckUniqueName(value); base.Name = value; }
    }

    internal virtual void CheckUniqueName(string name) =>
        CheckUnique<View>(name, v => v is not ViewSheet && v.ViewType == ViewType && v.IsTemplate == IsTemplate);

    internal string FamilyName => ViewType switch
    {
        ViewType.FloorPlan => "Floor Plan", ViewType.CeilingPlan => "Ceiling Plan", ViewType.EngineeringPlan => "Structural Plan",
        ViewType.AreaPlan => "Area Plan", ViewType.Detail => "Detail View", ViewType.ThreeD => "3D View",
        ViewType.DraftingView => "Drafting View", ViewType.DrawingSheet => "Sheet", _ => ViewType.ToString(),
    };

    public virtual int Scale
    {
        get => Get("scale", 100);
        set => Put("scale", value is >= 1 and <= 24000 ? value : throw Err.Range("The scale must be between 1 and 24000."));
    }

    // ----- crop box and frame -----
    internal bool Croppable => !IsTemplate && ViewType is ViewType.FloorPlan or ViewType.CeilingPlan or ViewType.EngineeringPlan
        or ViewType.AreaPlan or ViewType.Section or ViewType.Elevation or ViewType.Detail or ViewType.ThreeD;

    private void MustCrop() { if (!Croppable) throw Err.Op("The view cannot be cropped."); }

    // A copy, as in Revit; null for a view that cannot be cropped.
    public BoundingBoxXYZ CropBox
    {
        get => Croppable ? Get<BoundingBoxXYZ>("crop").Copy() : null;
        set
        {
            MustCrop();
            if (value == null) throw Err.Null("CropBox");
            if (value.Min.X >= value.Max.X || value.Min.Y >= value.Max.Y) throw Err.Arg("Min must be less than Max.");
            Put("crop", value.Copy());
        }
    }

    public bool CropBoxActive { get => Croppable && Get<bool>("cropActive"); set { MustCrop(); Put("cropActive", value); } }
    public bool CropBoxVisible { get => Croppable && Get<bool>("cropVisible"); set { MustCrop(); Put("cropVisible", value); } }

    private Transform Frame => Croppable ? Get<BoundingBoxXYZ>("crop").Transform : Transform.Identity;
    public XYZ ViewDirection => Frame.BasisZ;
    public XYZ RightDirection => Frame.BasisX;
    public XYZ Origin => Frame.Origin;

    internal void TurnCrop(Transform rotation)
    {
        var box = Get<BoundingBoxXYZ>("crop").Copy();
        box.Transform = rotation.Multiply(box.Transform);
        Put("crop", box);
    }

    public ViewCropRegionShapeManager GetCropRegionShapeManager() { MustCrop(); return new ViewCropRegionShapeManager(this); }

    // ----- templates, printing, overrides -----
    public ElementId ViewTemplateId
    {
        get => Get("template", ElementId.InvalidElementId);
        set
        {
            if (value == null) throw Err.Null("ViewTemplateId");
            if (value != ElementId.InvalidElementId
                && (IsTemplate || Document.GetElement(value) is not View { IsTemplate: true } t || t.ViewType != ViewType))
                throw Err.Arg("The id is not a valid view template for this view.");
            Put("template", value);
        }
    }

    // A template of this view's type and scale, named "<name> Template" (made unique).
    public View CreateViewTemplate()
    {
        if (IsTemplate || ViewType is ViewType.DrawingSheet or ViewType.Schedule) throw Err.Op("No view template can be made from this view.");
        var template = Blank();
        template.Init("isTemplate", true);
        template.Init("scale", Scale);
        var name = Name + " Template";
        for (var n = 2; Document.Elements.OfType<View>().Any(v => v.IsTemplate && v.ViewType == ViewType && v.Name == name); n++)
            name = Name + " Template " + n;
        return template.AddNamed(name);
    }

    public bool CanBePrinted => !IsTemplate && ViewType is not (ViewType.Undefined or ViewType.ProjectBrowser or ViewType.SystemBrowser or ViewType.Internal);

    public bool AreGraphicsOverridesAllowed() => Croppable || ViewType is ViewType.DraftingView or ViewType.Legend;

    public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings)
    {
        if (!AreGraphicsOverridesAllowed()) throw Err.Op("The view does not allow graphic overrides.");
        if (Document.GetElement(elementId) == null) throw Err.Arg("The element does not exist in the document.");
        Put("override:" + elementId.Value, new OverrideGraphicSettings(overrideGraphicSettings ?? throw Err.Null("overrideGraphicSettings")));
    }

    public OverrideGraphicSettings GetElementOverrides(ElementId elementId) =>
        new(Get("override:" + elementId.Value, new OverrideGraphicSettings()));

    // ----- placement on sheets -----
    internal Viewport PlacingViewport => Document.Elements.OfType<Viewport>().FirstOrDefault(v => v.View == this);

    internal string PlacedSheetNumber => (PlacingViewport?.Sheet ?? Document.Elements.OfType<ScheduleSheetInstance>()
        .FirstOrDefault(s => s.Schedule == this && !s.IsTitleblockRevisionSchedule)?.Sheet)?.SheetNumber ?? string.Empty;

    internal override Parameter BuiltIn(BuiltInParameter p)
    {
        switch (p)
        {
            case BuiltInParameter.VIEW_NAME: return Parameter.Of(this, p, StorageType.String, () => Name, v => Name = (string)v);
            case BuiltInParameter.VIEW_DESCRIPTION:
                return Parameter.Of(this, p, StorageType.String, () => Get("description", string.Empty), v => Put("description", v ?? string.Empty));
            case BuiltInParameter.VIEW_SCALE: return Parameter.Of(this, p, StorageType.Integer, () => Scale, v => Scale = (int)v);
            case BuiltInParameter.VIEW_FAMILY: return Parameter.Of(this, p, StorageType.String, () => FamilyName);
            case BuiltInParameter.VIEWER_DETAIL_NUMBER or BuiltInParameter.VIEWPORT_DETAIL_NUMBER:
                // The viewport's number while the view is placed; empty and read-only otherwise.
                return PlacingViewport is { } vp
                    ? Parameter.Of(this, p, StorageType.String, () => vp.DetailNumber, v => vp.DetailNumber = (string)v)
                    : Parameter.Of(this, p, StorageType.String, () => string.Empty);
            case BuiltInParameter.VIEWER_ANNOTATION_SHEET_NUMBER or BuiltInParameter.VIEWPORT_SHEET_NUMBER
                or BuiltInParameter.VIEW_SHEET_NUMBER or BuiltInParameter.VIEWER_SHEET_NUMBER:
                return Parameter.Of(this, p, StorageType.String, () => PlacedSheetNumber);
            default: return null;
        }
    }

    internal override void OnDeleting()
    {
        foreach (var v in Document.Elements.OfType<View>().Where(v => v.ViewTemplateId.Value == RawId).ToList())
            v.Put("template", ElementId.InvalidElementId);
    }
}

public class ViewPlan : View
{
    internal ViewPlan(Document document, ViewType viewType) : base(document, viewType) { }
    internal override View Blank() => new ViewPlan(Document, ViewType);
}

public class ViewSection : View
{
    internal ViewSection(Document document, ViewType viewType) : base(document, viewType) { }
    internal override View Blank() => new ViewSection(Document, ViewType);
}

public class View3D : View
{
    internal View3D(Document document, ViewType viewType) : base(document, viewType) { }
    internal override View Blank() => new View3D(Document, ViewType);
}

public class ViewDrafting : View
{
    internal ViewDrafting(Document document, ViewType viewType) : base(document, viewType) { }
    internal override View Blank() => new ViewDrafting(Document, ViewType);
}

// A view's crop region: category Viewers, owned by the view, named and identified (ID_PARAM) as it.
internal sealed class ViewCropRegion : Element
{
    private readonly View _view;
    internal ViewCropRegion(View view) : base(view.Document) { _view = view; }
    public override string Name { get => _view.Name; set => _view.Name = value; }
    public override ElementId OwnerViewId => _view.Id;
    internal override BuiltInCategory Cat => BuiltInCategory.OST_Viewers;
    internal override ElementId IdParamValue => _view.Id;
    internal override bool DependsOn(Element other) => other == _view;
    internal override void RotateBy(Transform rotation) => _view.TurnCrop(rotation);
}

public class ViewCropRegionShapeManager
{
    private readonly View _view;
    internal ViewCropRegionShapeManager(View view) { _view = view; }
    public bool CanHaveShape => _view.ViewType != ViewType.ThreeD;

    public void RemoveCropRegionShape()
    {
        if (!CanHaveShape) throw Err.Op("The view cannot have a crop region shape.");
        _view.Put("cropShape", false);
    }
}

public class ViewSheet : View
{
    private ViewSheet(Document document) : base(document, ViewType.DrawingSheet) { }
    internal override BuiltInCategory Cat => BuiltInCategory.OST_Sheets;

    // Numbered after the last sheet made ("A101" first), named "Unnamed". No title blocks here.
    public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
    {
        // Revit places the title block of the family type passed here and leaves the sheet without
        // one only for InvalidElementId; this stub throws for any id other than InvalidElementId.
        if (titleBlockTypeId != ElementId.InvalidElementId) throw Err.Arg("titleBlockTypeId is not a title block type.");
        var number = document.Elements.OfType<ViewSheet>().LastOrDefault()?.SheetNumber ?? "A100";
        do
        {
            var i = number.Length;
            while (i > 0 && char.IsDigit(number[i - 1])) i--;
            number = i == number.Length ? number + "1" : number[..i] + (long.Parse(number[i..]) + 1).ToString().PadLeft(number.Length - i, '0');
        } while (document.Elements.OfType<ViewSheet>().Any(s => s.SheetNumber == number));
        var sheet = new ViewSheet(document);
        sheet.Init("number", number);
        sheet.Init("name", "Unnamed");
        return document.Add(sheet);
    }

    public string SheetNumber
    {
        get => Get("number", string.Empty);
        set
        {
            if (string.IsNullOrWhiteSpace(value) || value.IndexOfAny("{}[]|;<>?`~".ToCharArray()) >= 0)
                throw Err.Arg("The sheet number is empty or contains prohibited characters.");
            if (Document.Elements.OfType<ViewSheet>().Any(s => s != this && s.SheetNumber == value)) throw Err.Arg("Sheet number is already in use.");
            Put("number", value);
        }
    }

    internal override void CheckUniqueName(string name) { } // sheet names may repeat

    // The scale its views share (legends aside); 0 when they differ, 1 when it has none.
    public override int Scale
    {
        get
        {
            var scales = Viewports.Select(v => v.View).Where(v => v.ViewType != ViewType.Legend).Select(v => v.Scale).Distinct().ToList();
            return scales.Count == 0 ? 1 : scales.Count == 1 ? scales[0] : 0;
        }
        set => throw Err.Op("The scale of a sheet cannot be set.");
    }

    internal IEnumerable<Viewport> Viewports => Document.Elements.OfType<Viewport>().Where(v => v.Sheet == this);

    // The views of its viewports; schedules are not included, as in Revit.
    public ISet<ElementId> GetAllPlacedViews() => new HashSet<ElementId>(Viewports.Select(v => v.ViewId));
    public ICollection<ElementId> GetAllViewports() => Viewports.Select(v => v.Id).ToList();

    internal override Parameter BuiltIn(BuiltInParameter p) => p switch
    {
        BuiltInParameter.SHEET_NUMBER => Parameter.Of(this, p, StorageType.String, () => SheetNumber, v => SheetNumber = (string)v),
        BuiltInParameter.SHEET_NAME => Parameter.Of(this, p, StorageType.String, () => Name, v => Name = (string)v),
        _ => null,
    };
}

public class Viewport : Element
{
    internal const double LabelHeight = 0.03;
    private Viewport(Document document) : base(document) { }

    internal View View => Get<View>("view");
    internal ViewSheet Sheet => Get<ViewSheet>("sheet");

    private static string WhyNot(Document document, ElementId viewSheetId, ElementId viewId) =>
        document.GetElement(viewSheetId) is not ViewSheet ? "viewSheetId is not a sheet."
        : document.GetElement(viewId) is not View view || view is ViewSheet || view.IsTemplate ? "viewId is not a view that can be placed."
        : view.ViewType is ViewType.Schedule or ViewType.PanelSchedule ? "Schedules are placed with ScheduleSheetInstance.Create."
        : view.ViewType != ViewType.Legend && view.PlacingViewport != null ? "The view is already placed on a sheet."
        : null;

    // The new viewport gets the lowest free detail number of the sheet.
    public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
    {
        if (!document.IsModifiable) throw Err.Outside();
        if (WhyNot(document, viewSheetId, viewId) is { } why) throw Err.Arg(why);
        var vp = new Viewport(document);
        vp.Init("view", document.GetElement(viewId));
        vp.Init("sheet", document.GetElement(viewSheetId));
        vp.Init("center", point ?? throw Err.Null("point"));
        var n = 1;
        while (vp.Sheet.Viewports.Any(v => v.DetailNumber == n.ToString())) n++;
        vp.Init("detail", n.ToString());
        return document.Add(vp);
    }

    public ElementId SheetId => Sheet.Id;
    public ElementId ViewId => View.Id;
    public override ElementId OwnerViewId => SheetId;
    internal override BuiltInCategory Cat => BuiltInCategory.OST_Viewports;
    internal override bool DependsOn(Element other) => other == View || other == Sheet;

    public XYZ GetBoxCenter() => Get<XYZ>("center");
    public void SetBoxCenter(XYZ newCenterPoint) => Put("center", newCenterPoint ?? throw Err.Null("newCenterPoint"));
    internal override void MoveBy(XYZ translation) => SetBoxCenter(GetBoxCenter() + translation);

    // The view's crop box at the view's scale, centred on the box centre; 0.25 ft square without one.
    public Outline GetBoxOutline()
    {
        var crop = View.CropBox;
        var size = crop == null ? new XYZ(0.25, 0.25, 0) : new XYZ(crop.Max.X - crop.Min.X, crop.Max.Y - crop.Min.Y, 0) / View.Scale;
        var c = GetBoxCenter();
        return new Outline(new XYZ(c.X, c.Y, 0) - size / 2, new XYZ(c.X, c.Y, 0) + size / 2);
    }

    // Offset of the label's lower-left corner from the box outline's lower-left corner (below it at first).
    public XYZ LabelOffset
    {
        get => Get("labelOffset", new XYZ(0, -LabelHeight - 0.02, 0));
        set => Put("labelOffset", value ?? throw Err.Null("LabelOffset"));
    }

    public double LabelLineLength { get => Get("labelLength", 0.2); set => Put("labelLength", value); }

    public Outline GetLabelOutline()
    {
        var min = GetBoxOutline().MinimumPoint + LabelOffset;
        return new Outline(min, min + new XYZ(Math.Abs(LabelLineLength), LabelHeight, 0));
    }

    internal string DetailNumber
    {
        get => Get("detail", string.Empty);
        set
        {
            if (string.IsNullOrWhiteSpace(value)) throw Err.Arg("The detail number cannot be empty.");
            if (Sheet.Viewports.Any(v => v != this && v.DetailNumber == value)) throw Err.Arg("The detail number is already in use on this sheet.");
            Put("detail", value);
        }
    }

    internal override Parameter BuiltIn(BuiltInParameter p) => p switch
    {
        BuiltInParameter.VIEWPORT_DETAIL_NUMBER =>
            Parameter.Of(this, p, StorageType.String, () => DetailNumber, v => DetailNumber = (string)v),
        BuiltInParameter.VIEWPORT_SHEET_NUMBER => Parameter.Of(this, p, StorageType.String, () => Sheet.SheetNumber),
        BuiltInParameter.VIEW_FAMILY => Parameter.Of(this, p, StorageType.String, () => View.FamilyName),
        _ => null,
    };
}

public class ScheduleSheetInstance : Element
{
    private ScheduleSheetInstance(Document document) : base(document) { }

    internal ViewSchedule Schedule => Get<ViewSchedule>("schedule");
    internal ViewSheet Sheet => Get<ViewSheet>("sheet");

    // A schedule may go on many sheets, but once on each.
    public static ScheduleSheetInstance Create(Document document, ElementId viewSheetId, ElementId scheduleId, XYZ origin)
    {
        if (!document.IsModifiable) throw Err.Outside();
        if (document.GetElement(viewSheetId) is not ViewSheet sheet) throw Err.Arg("viewSheetId is not a sheet.");
        if (document.GetElement(scheduleId) is not ViewSchedule { IsTemplate: false } schedule) throw Err.Arg("scheduleId is not a schedule.");
        if (document.Elements.OfType<ScheduleSheetInstance>().Any(s => s.Sheet == sheet && s.Schedule == schedule))
            throw Err.Arg("schedule that is already placed on this sheet.");
        var instance = new ScheduleSheetInstance(document);
        instance.Init("schedule", schedule);
        instance.Init("sheet", sheet);
        instance.Init("point", origin ?? throw Err.Null("origin"));
        return document.Add(instance);
    }

    public ElementId ScheduleId => Schedule.Id;
    public override ElementId OwnerViewId => Sheet.Id;
    public override string Name { get => Schedule.Name; set => Schedule.Name = value; }
    internal override BuiltInCategory Cat => BuiltInCategory.OST_ScheduleGraphics;
    internal override bool DependsOn(Element other) => other == Schedule || other == Sheet;

    public XYZ Point { get => Get<XYZ>("point"); set => Put("point", value ?? throw Err.Null("Point")); }
    internal override void MoveBy(XYZ translation) => Point += translation;

    // Settable only in the stand-in, to mark an instance as a title block's revision schedule.
    public bool IsTitleblockRevisionSchedule { get => Get("revision", false); set => Put("revision", value); }
}

/// <summary>
/// Revit's ViewSet also has members such as Size, Contains and Erase; this stub only inserts and
/// enumerates.
/// </summary>
public class ViewSet : System.Collections.IEnumerable
{
    private readonly List<View> _views = new();
    public bool Insert(View item) { if (item == null || _views.Contains(item)) return false; _views.Add(item); return true; }
    public System.Collections.IEnumerator GetEnumerator() => _views.GetEnumerator();
}

public class ViewSheetSet : Element
{
    private ViewSheetSet(Document document) : base(document) { }

    // Its views still in the document.
    public ViewSet Views
    {
        get
        {
            var set = new ViewSet();
            foreach (var v in Get<List<View>>("views").Where(v => v.IsValidObject)) set.Insert(v);
            return set;
        }
    }
}
