/*
 * Lists the document's printable views and applies batch edits to the views the user has selected.
 * FilterViews builds the list from the active sheet or the whole model and fills FilterView, which
 * the window binds to. Each public batch method runs only when its flag property is true and works
 * on SelectedViews. SelectedViews is never assigned in this class, so the caller must set it
 * before any batch method runs. The picked colour and the line-pattern and template lists are
 * loaded here and later read by OverrideCropBox and SetViewTemplate.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.ThisApp;
using System.Collections.ObjectModel;
using System.Diagnostics;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

#pragma warning disable IDE1005

namespace LanvoRo.Views;

public class RevitViewAssistantVm : Others.ViewModelBase
{
    /// <summary>
    /// Line pattern elements loaded once in the constructor; OverrideCropBox looks them up by the
    /// name chosen in LinePatternList.
    /// </summary>
    private readonly List<LinePatternElement> _linePatterns;
    /// <summary>
    /// Template views kept in the same order as ViewTemplates, so an index into one list is valid
    /// in the other.
    /// </summary>
    private readonly List<View> _templateViews;
    private Autodesk.Revit.DB.View _activeView;
    public List<Autodesk.Revit.DB.View> AllView;

    public Document Doc;
    public UIApplication UiApp;
    public UIDocument UiDoc;
    public List<Autodesk.Revit.DB.View> SelectedViews;
    private SolidColorBrush _colorBackground;
    /// <summary>
    /// Black until ColorPicker confirms a choice; OverrideCropBox reads it as the crop line colour.
    /// </summary>
    private Color _color = new Color(0, 0, 0);
    private bool _selectAll;
    private bool _selectNone;
    private bool _setScale;
    public List<ViewExtension> SelectedViewsExtension { get; set; } = [];
    private ObservableCollection<ViewExtension> _filterView = [];

    private int _angle;
    /// <summary>
    /// Line weights offered for the crop override, 1 to 10 inclusive.
    /// </summary>
    public List<int> LineWeight { get; set; } = Enumerable.Range(1, 10).ToList();
    /// <summary>
    /// Index into CropBooleanList: 0 ("Yes") shows crop regions in SetCropBox and any other value
    /// hides them.
    /// </summary>
    public int CropBooleanIndex { get; set; } = 0;
    public List<string> CropBooleanList { get; set; } = ["Yes", "No"];

    public RevitViewAssistantVm(UIApplication uiapp)
    {
        UiApp = uiapp;
        UiDoc = uiapp.ActiveUIDocument;
        Doc = UiDoc.Document;
        // Both flags start true so that the first FilterViews call keeps every candidate view.
        OnSheet = true;
        UnUsed = true;
        // FilterViews must run before the active view's name is read below, because it is what
        // assigns _activeView.
        FilterViews();
        // A snapshot of the list at construction; later FilterViews calls do not refresh the
        // crop-source choices.
        AllViewExtensionsForCrop = FilterView.OrderBy(v => v.Name).ToList();
        AllViewNameForCrop = AllViewExtensionsForCrop.Select(ex => ex.Name).ToList();
        // The active view is the default crop source when it is one of the listed views; otherwise
        // the first name alphabetically is used, or null if the list is empty.
        if (AllViewNameForCrop.Contains(_activeView.Name))
        {
            SelectedTargetView = _activeView.Name;
        }
        else
        {
            SelectedTargetView = AllViewNameForCrop.FirstOrDefault();
        }

        ScaleValue = 50;
        // Templates are collected in collector order and never re-sorted, which keeps
        // _templateViews and ViewTemplates aligned.
        _templateViews = new FilteredElementCollector(Doc).OfClass(typeof(View)).Cast<View>().Where(v => v.IsTemplate)
            .ToList();
        ViewTemplates = _templateViews.Select(v => v.Name).ToList();
        SeViewTemplate = ViewTemplates.FirstOrDefault();

        CustomOffsetLevel = 25.0;

        _linePatterns = new FilteredElementCollector(Doc)
            .OfClass(typeof(LinePatternElement))
            .WhereElementIsNotElementType()
            .Cast<LinePatternElement>()
            .ToList();

        LinePatternList = _linePatterns
            .Select(l => l.Name)
            .OrderBy(s => s)
            .ToList();

        SelectedLPL = LinePatternList.FirstOrDefault();
        SelectedLW = LineWeight.FirstOrDefault();

        // Raises a change notification so that the window starts with every view selected.
        SelectAll = true;
    }

    /// <summary>
    /// Rebuilds AllView and FilterView from the current OnSheet and UnUsed flags; call it again
    /// whenever either flag changes.
    /// </summary>
    public void FilterViews()
    {
        _activeView = Doc.ActiveView;

        // Sheets themselves are excluded, and so are views that cannot be printed.
        AllView = new FilteredElementCollector(Doc)
            .OfClass(typeof(View))
            .Cast<View>()
            .Where(static v => v.ViewType != ViewType.DrawingSheet && v.CanBePrinted)
            .ToList();

        // When a sheet is active, only the views placed on that sheet are kept and the model-wide
        // list is discarded.
        if (_activeView.ViewType == ViewType.DrawingSheet)
        {
            var viewSheet = _activeView as ViewSheet;

            if (viewSheet != null)
                AllView = viewSheet.GetAllPlacedViews()
                    .Select(id => Doc.GetElement(id) as View)
                    .Where(static v => v.CanBePrinted)
                    .ToList();
        }

        // Both flags set means no placement filter. Neither flag set yields an empty list.
        if (OnSheet && UnUsed)
        {
            AllView = OrderByName(AllView);
        }
        else if (OnSheet)
        {
            // A view counts as placed when its sheet-number parameter holds a non-empty string.
            // Placed views are ordered by sheet number, then by view type.
            AllView = AllView
                .Where(v =>
                {
                    var sheetParameter = v.get_Parameter(BuiltInParameter.VIEW_SHEET_NUMBER);
                    return sheetParameter is not null && !string.IsNullOrEmpty(sheetParameter.AsString());
                })
                .OrderBy(GetSheetNumber)
                .ThenBy(static v => v.ViewType.ToString())
                .ToList();
        }
        else if (UnUsed)
        {
            // Keeps views whose sheet-number parameter is missing or empty, then sorts them by
            // type and natural name order.
            AllView = AllView
                .Where(v =>
                {
                    var sheetParameter = v.get_Parameter(BuiltInParameter.VIEW_SHEET_NUMBER);
                    return sheetParameter is null || string.IsNullOrEmpty(sheetParameter.AsString());
                }).ToList();
            AllView = OrderByName(AllView);
        }
        else
        {
            AllView = [];
        }

        // The existing collection is cleared and refilled rather than replaced, so the bound
        // collection instance stays the same.
        FilterView.Clear();
        foreach (var l in AllView)
        {
            FilterView.Add(new ViewExtension(l));
        }
    }

    private static string GetSheetNumber(View v)
    {
        // Missing parameters sort as an empty string, placing them first.
        return v.get_Parameter(BuiltInParameter.VIEW_SHEET_NUMBER)?.AsString() ?? string.Empty;
    }

    private static List<View> OrderByName(IEnumerable<View> views)
    {
        return views
            .OrderBy(static v => v.ViewType.ToString())
            .ThenBy(static v => NameForSorting(v.Name))
            .ToList();
    }

    /// <summary>
    /// Pads every run of digits to ten characters so that numbers compare by value. For example,
    /// "View 2" becomes "View 0000000002" and sorts before "View 0000000010".
    /// </summary>
    private static string NameForSorting(string name)
    {
        return System.Text.RegularExpressions.Regex.Replace(
            name,
            @"(\d+)",
            static m => m.Value.PadLeft(10, '0'));
    }

    /// <summary>
    /// Copies the source view's crop rectangle onto every selected view that looks along the same
    /// or the opposite direction, all inside a single transaction.
    /// </summary>
    public void CopyCropBox()
    {
        if (!CopyCropView) return;
        // SelectedTargetView names the source view, and its position in AllViewNameForCrop indexes
        // the parallel AllViewExtensionsForCrop list.
        var sourceView = AllViewExtensionsForCrop[AllViewNameForCrop.IndexOf(SelectedTargetView)].View;
        if (!sourceView.CropBoxActive)
        {
            LanvoRoMessageBox.MyMsgBox.Show(
                "Source view '" + sourceView.Name + "' does not have an active crop box.", "LanvoRo Notification!");
            return;
        }

        var sourceCrop = sourceView.CropBox;
        if (sourceCrop is null)
            return;

        using Transaction transaction = new(Doc, "Copy Crop Box to Multiple Views");
        transaction.Start();
        foreach (var targetView in SelectedViews)
        {
            // The source view itself is skipped, along with non-printable views and views that
            // have no crop box.
            if (targetView.Id == sourceView.Id || !targetView.CanBePrinted || targetView.CropBox is null)
                continue;
            if (!sourceView.ViewDirection.IsAlmostEqualTo(targetView.ViewDirection) &&
                !sourceView.ViewDirection.IsAlmostEqualTo(targetView.ViewDirection.Negate()))
                continue;
            // An assigned template can control crop settings, so it is detached for the edit
            // and restored afterwards, also when the edit fails.
            var originalTemplate = targetView.ViewTemplateId;
            var changeTemplate = originalTemplate != ElementId.InvalidElementId;
            // A failure on one view is reported and the loop continues, so the remaining views are
            // still changed and committed.
            try
            {
                if (changeTemplate)
                    targetView.ViewTemplateId = ElementId.InvalidElementId;

                var sourceTransform = sourceCrop.Transform;
                var targetTransform = targetView.CropBox.Transform;
                var p1 = sourceCrop.Min;
                var p2 = sourceCrop.Max;
                // The source corners are mapped to model coordinates and then into the target's
                // crop frame, which lets views with different origins share the same region.
                XYZ originalP1 = sourceTransform.OfPoint(p1);
                XYZ originalP2 = sourceTransform.OfPoint(p2);
                XYZ adjustP1 = targetTransform.Inverse.OfPoint(originalP1);
                XYZ adjustP2 = targetTransform.Inverse.OfPoint(originalP2);
                // Only X and Y come from the source; the target keeps its own depth range.
                var z1 = targetView.CropBox.Min.Z;
                var z2 = targetView.CropBox.Max.Z;
                // Min and Max are re-sorted because the inverse transform of a view facing the
                // opposite way flips the X order.
                var newBbox = new BoundingBoxXYZ
                {
                    Transform = targetTransform,
                    Min = new XYZ(Math.Min(adjustP1.X, adjustP2.X), Math.Min(adjustP1.Y, adjustP2.Y), Math.Min(z1, z2)),
                    Max = new XYZ(Math.Max(adjustP1.X, adjustP2.X), Math.Max(adjustP1.Y, adjustP2.Y), Math.Max(z1, z2))
                };

                var shapeManager = targetView.GetCropRegionShapeManager();
                // Any non-rectangular crop shape is removed so that the rectangular box below
                // defines the region.
                if (shapeManager.CanHaveShape)
                {
                    shapeManager.RemoveCropRegionShape();
                }

                targetView.CropBox = newBbox;
                targetView.CropBoxActive = sourceView.CropBoxActive;
                targetView.CropBoxVisible = sourceView.CropBoxVisible;
                if (changeTemplate)
                    targetView.ViewTemplateId = originalTemplate;
            }
            catch (Exception ex)
            {
                if (changeTemplate)
                    targetView.ViewTemplateId = originalTemplate;
                LanvoRoMessageBox.MyMsgBox.Show(
                    "Cannot copy crop box to " + targetView.Name + ":\n" + ex.Message, "LanvoRo Notification!");
            }
        }

        transaction.Commit();
    }

    public void SetCropBox()
    {
        if (CropRegionOnOff)
        {
            using Transaction transaction = new(Doc);
            transaction.Start("Crop Region ON OFF");
            try
            {
                // Select is lazy, and ToList forces it to run the property assignment on every
                // view.
                if (CropBooleanIndex == 0)
                {
                    SelectedViews.Select(v => v.CropBoxVisible = true).ToList();
                }
                else
                {
                    SelectedViews.Select(v => v.CropBoxVisible = false).ToList();
                }

                // Exceptions are logged and shown, and the transaction is committed either way.
                Doc.Regenerate();
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
                LanvoRoMessageBox.MyMsgBox.Show("Cannot switch the crop region:\n" + e.Message, "LanvoRo Notification!");
            }

            transaction.Commit();
        }
    }

    /// <summary>
    /// Trims or extends each unpinned, straight level line in selected sections and elevations so
    /// that it ends at the crop region's left and right edges. A level line is pushed past an edge
    /// by the offset at any end that shows a bubble.
    /// </summary>
    public void AdjustLevelsToCrop()
    {
        if (!AdjustLevelsToCropBoolean)
            return;

        // CustomOffsetLevel is in paper millimetres: dividing by 304.8 gives feet, and multiplying
        // by the view scale gives model length. For example, 25 mm at 1:50 is about 0.082 × 50 =
        // 4.1 ft.
        var offsetFeet = CustomOffsetLevel / 304.8;

        foreach (var view in SelectedViews)
        {
            if (view.ViewType != ViewType.Section &&
                view.ViewType != ViewType.Elevation) continue;
            // Each view gets its own transaction, so views processed earlier stay committed even
            // if a later one fails.
            using var transaction = new Transaction(Doc, "Adjust Levels to Crop Region");
            transaction.Start();

            // Ensure crop box is active and visible
            if (!view.CropBoxActive) view.CropBoxActive = true;
            if (!view.CropBoxVisible) view.CropBoxVisible = true;

            // Regeneration makes sure the crop box that was just activated is current before it is
            // read.
            Doc.Regenerate();

            var bbox = view.CropBox;
            var cropMinX = bbox.Min.X;
            var cropMaxX = bbox.Max.X;
            var adjust = offsetFeet * view.Scale;

            // Collect all levels
            var collector = new FilteredElementCollector(Doc, view.Id)
                .OfClass(typeof(Level));

            var count = 0;
            // The collector is limited to levels visible in this view.
            foreach (Level level in collector)
            {
                // Skip pinned levels
                if (level.Pinned)
                    continue;

                var curves = level.GetCurvesInView(DatumExtentType.ViewSpecific, view);
                if (curves == null || curves.Count == 0)
                    continue;

                // Only the first view-specific curve is used, and only when it is a straight line.
                if (curves[0] is not Line line)
                    continue;

                // Project endpoints onto view-right direction
                var p0 = line.GetEndPoint(0);
                var p1 = line.GetEndPoint(1);
                var lineDir = line.Direction;
                var viewRight = view.RightDirection;
                var origin = view.Origin;

                // d0 and d1 are the positions of the two ends along the view's right direction,
                // measured from the view origin.
                var d0 = (p0 - origin).DotProduct(viewRight);
                var d1 = (p1 - origin).DotProduct(viewRight);

                // An end with a visible bubble is extended past the crop region by the offset;
                // an end without a bubble stops at the crop region.
                var bubbleStart = level.IsBubbleVisibleInView(DatumEnds.End0, view);
                var bubbleEnd = level.IsBubbleVisibleInView(DatumEnds.End1, view);

                // Whichever end lies further left decides whether the left edge gets the offset.
                // For example, if d0 = -10 and d1 = 12, End0 is the left end.
                var leftController = d0 < d1 ? bubbleStart : bubbleEnd;
                var rightController = d0 < d1 ? bubbleEnd : bubbleStart;

                var newCropMin = cropMinX - (leftController ? adjust : 0);
                var newCropMax = cropMaxX + (rightController ? adjust : 0);

                // A line perpendicular to the view's right direction has no horizontal extent, and
                // dividing by a near-zero projection would blow up.
                var dirProj = lineDir.DotProduct(viewRight);
                if (Math.Abs(dirProj) < 1e-6)
                    continue;

                // Solve for new endpoints: find t1, t2 such that
                //   (P0 + t1 * Dir) . ViewRight = newCropMin
                //   (P0 + t2 * Dir) . ViewRight = newCropMax
                // and map them back to 3D along the level line.
                var t1 = (newCropMin - d0) / dirProj;
                var t2 = (newCropMax - d0) / dirProj;

                var newP0 = p0 + t1 * lineDir;
                var newP1 = p0 + t2 * lineDir;

                // Keep the endpoints in ascending parameter order
                Autodesk.Revit.DB.Line newLine;
                // A negative dirProj makes t1 larger than t2, so the ends are swapped.
                if (t1 > t2)
                {
                    (newP0, newP1) = (newP1, newP0);
                }

                newLine = Autodesk.Revit.DB.Line.CreateBound(newP0, newP1);

                // Resize datum in this view only
                try
                {
                    // Only this view's extent changes; the level's extents in other views are left
                    // as they are.
                    level.SetCurveInView(DatumExtentType.ViewSpecific, view, newLine);
                    count++;
                }
                catch (Exception)
                {
                    // Skip levels whose extents cannot be changed
                }
            }

            transaction.Commit();
        }
    }

    public void SetViewScale()
    {
        if (SetScale)
        {
            using Transaction transaction = new(Doc);
            transaction.Start("View Scale");
            try
            {
                // ToList forces the lazy Select to assign ScaleValue to every view. An exception
                // stops it with a message, and the transaction is still committed.
                SelectedViews.Select(v => v.Scale = ScaleValue).ToList();
            }
            catch (Exception e)
            {
                LanvoRoMessageBox.MyMsgBox.Show("Cannot set the view scale:\n" + e.Message, "LanvoRo Notification!");
            }

            transaction.Commit();
        }
    }

    /// <summary>
    /// Always returns true. If the dialog is cancelled, the previous colour and swatch are kept.
    /// </summary>
    public bool ColorPicker()
    {
        ColorSelectionDialog dialog = new();
        ItemSelectionDialogResult result = dialog.Show();

        if (result == ItemSelectionDialogResult.Confirmed)
        {
            _color = dialog.SelectedColor;
            // Mirrors the Revit colour into the brush that the window shows as a swatch.
            ColorBackground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(_color.Red,
                _color.Green, _color.Blue));
        }

        return true;
    }

    public void SetViewTemplate()
    {
        // With no template in the model none is chosen, and nothing is set.
        if (ViewTemplate && ViewTemplates.Contains(SeViewTemplate))
        {
            using Transaction transaction = new(Doc);
            transaction.Start("Set View Template");
            // Relies on _templateViews and ViewTemplates sharing one order, so the chosen name's
            // index selects the template element.
            var viewTemplate = _templateViews[ViewTemplates.IndexOf(SeViewTemplate)];
            // ToArray forces the lazy Select so that every assignment actually runs.
            SelectedViews.Select(v => v.ViewTemplateId = viewTemplate.Id).ToArray();
            transaction.Commit();
        }
    }


    /// <summary>
    /// Applies the chosen line pattern, weight and colour to each selected view's crop boundary
    /// element. Any exception skips the commit and reports the error through the message box.
    /// </summary>
    public void OverrideCropBox()
    {
        if (!Override) return;
        try
        {
            using Transaction transaction = new(Doc, "Override Crop Region Graphic");
            transaction.Start();

            var lpElement = _linePatterns.FirstOrDefault(lp => lp.Name == SelectedLPL);
            // If no pattern has the selected name, the invalid id is passed on.
            ElementId lineId = lpElement?.Id ?? ElementId.InvalidElementId;

            var ogs = new OverrideGraphicSettings();
            ogs.SetProjectionLinePatternId(lineId);
            ogs.SetProjectionLineWeight(SelectedLW);
            ogs.SetProjectionLineColor(new Color(_color.Red, _color.Green, _color.Blue));

            foreach (var view in SelectedViews)
            {
                // The template is detached so that per-view overrides can be set, then reattached
                // for the view.
                var originalTemplate = view.ViewTemplateId;
                var changeTemplate = originalTemplate != ElementId.InvalidElementId;
                if (changeTemplate)
                    view.ViewTemplateId = ElementId.InvalidElementId;

                // reset crop preview so it refreshes
                using (SubTransaction subTransaction = new(Doc))
                {
                    subTransaction.Start();
                    view.CropBoxActive = false;
                    view.CropBoxVisible = false;
                    Doc.Regenerate();

                    view.CropBoxActive = true;
                    view.CropBoxVisible = true;
                    Doc.Regenerate();

                    subTransaction.Commit();
                }

                // find the crop box element named like the view
                var el = new FilteredElementCollector(Doc, view.Id)
                    .OfCategory(BuiltInCategory.OST_Viewers)
                    .FirstOrDefault(v => v.Name == view.Name);

                el ??= new FilteredElementCollector(Doc, view.Id)
                    .OfCategory(BuiltInCategory.INVALID)
                    .FirstOrDefault(v => v.Name == view.Name);

                el ??= new FilteredElementCollector(Doc, view.Id)
                    .OfCategory(BuiltInCategory.OST_Cameras)
                    .FirstOrDefault(v => v.Name == view.Name);

                // Views where no matching element is found are left without an override.
                if (el != null)
                {
                    view.SetElementOverrides(el.Id, ogs);
                }

                if (changeTemplate)
                    view.ViewTemplateId = originalTemplate;
            }

            transaction.Commit();
        }
        catch (Exception ex)
        {
            LanvoRoMessageBox.MyMsgBox.Show(
                "Failed to override crop box graphics.\n" +
                "Reason: " + ex.Message, "LanvoRo Notification!");
        }
    }


    /// <summary>
    /// Returns the id of the first element whose parameter with that id equals the view's id,
    /// excluding the view itself; returns null when there is none.
    /// </summary>
    private ElementId GetCropBoxFor(View view)
    {
        var provider = new ParameterValueProvider(new ElementId(BuiltInParameter.ID_PARAM));
        FilterElementIdRule rule = new(provider, new FilterNumericEquals(), view.Id);
        ElementParameterFilter filter = new(rule);
        var collector = new FilteredElementCollector(view.Document).WherePasses(filter);
        var ids = collector.ToElementIds();
        // Ids are compared through their string form.
        return ids.FirstOrDefault(a => a.ToString() != view.Id.ToString());
    }

    #region Properties

    public SolidColorBrush ColorBackground
    {
        get => _colorBackground;
        set
        {
            _colorBackground = value;
            OnPropertyChanged("ColorBackground");
        }
    }


    /// <summary>
    /// Plain auto-properties raise no change notification, so the window only picks up values set
    /// before binding; the properties backed by fields notify.
    /// </summary>
    public List<string> AllViewName { get; set; }

    public string SelectedTargetView { get; set; }
    /// <summary>
    /// Replacing the collection notifies the binding, while FilterViews changes its contents in
    /// place.
    /// </summary>
    public ObservableCollection<ViewExtension> FilterView
    {
        get => _filterView;
        set
        {
            _filterView = value;
            OnPropertyChanged("FilterView");
        }
    }

    public static List<Autodesk.Revit.DB.View> AllViews { get; set; }

    public bool SelectAll
    {
        get => _selectAll;
        set
        {
            _selectAll = value;
            OnPropertyChanged("SelectAll");
        }
    }

    public bool SelectNone
    {
        get => _selectNone;
        set
        {
            _selectNone = value;
            OnPropertyChanged("SelectNone");
        }
    }

    public bool CopyCropView { get; set; }

    public bool SetScale
    {
        get => _setScale;
        set
        {
            _setScale = value;
            OnPropertyChanged("SetScale");
        }
    }

    /// <summary>
    /// The scale denominator (50 means 1:50). The constructor sets it to 50, and SetViewScale
    /// applies it.
    /// </summary>
    public int ScaleValue { get; set; }

    public List<string> LinePatternList { get; set; }

    public string SelectedLPL { get; set; }

    public int SelectedLW { get; set; }

    public bool Override { get; set; }

    public bool OnSheet { get; set; }

    public bool UnUsed { get; set; }

    public bool ViewTemplate { get; set; }

    public List<string> ViewTemplates { get; set; }

    public string SeViewTemplate { get; set; }

    public bool CrVisible { get; set; }
    /// <summary>
    /// Paired by index with AllViewNameForCrop, which holds the same views' names sorted by name.
    /// </summary>
    public List<ViewExtension> AllViewExtensionsForCrop { get; set; }
    public List<string> AllViewNameForCrop { get; set; }

    public bool CropRegionOnOff { get; set; }

    public bool AdjustLevelsToCropBoolean { get; set; }
    /// <summary>
    /// Paper offset in millimetres, defaulting to 25, used by AdjustLevelsToCrop.
    /// </summary>
    public double CustomOffsetLevel { get; set; }

    #endregion
}
