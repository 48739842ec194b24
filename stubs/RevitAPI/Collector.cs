// Stand-in of the Revit API for building and testing without Revit: FilteredElementCollector with
// its class, category, element-type and parameter filters, and ElementTransformUtils. As in Revit,
// a collector needs a filter before its elements are read. A collector over a view holds the
// elements the view owns (a sheet's viewports and schedule instances, a view's crop region) and
// the datums (levels) seen in it.

namespace Autodesk.Revit.DB;

public class FilteredElementCollector : IEnumerable<Element>
{
    private readonly Document _doc;
    private readonly View _view;
    private readonly List<Func<Element, bool>> _filters = new();

    public FilteredElementCollector(Document document) { _doc = document ?? throw Err.Null("document"); }

    public FilteredElementCollector(Document document, ElementId viewId) : this(document)
    {
        _view = document.GetElement(viewId) as View;
        if (_view == null || _view.IsTemplate) throw Err.Arg("viewId is not a view, or is a view template.");
    }

    // Elements of the type or of a type derived from it.
    public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
    public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.Cat == category);
    public FilteredElementCollector WhereElementIsNotElementType() => Where(e => e is not ElementType);
    public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.Passes);

    private FilteredElementCollector Where(Func<Element, bool> filter)
    {
        _filters.Add(filter);
        return this;
    }

    private List<Element> Run()
    {
        if (_filters.Count == 0) throw Err.Op("The collector does not have a filter applied: its elements cannot be read.");
        return _doc.Elements.Where(e => _view == null || e.OwnerViewId.Value == _view.RawId || (e is DatumPlane d && d.CanBeVisibleInView(_view)))
            .Where(e => _filters.All(f => f(e))).ToList();
    }

    public ICollection<ElementId> ToElementIds() => Run().Select(e => e.Id).ToList();
    public Element FirstElement() => Run().FirstOrDefault();
    public IEnumerator<Element> GetEnumerator() => Run().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public abstract class ElementFilter
{
    internal abstract bool Passes(Element element);
}

public class ElementParameterFilter : ElementFilter
{
    private readonly FilterRule _rule;
    public ElementParameterFilter(FilterRule rule) { _rule = rule; }
    internal override bool Passes(Element element) => _rule.Passes(element);
}

public abstract class FilterRule
{
    internal abstract bool Passes(Element element);
}

public abstract class FilterableValueProvider { }

public class ParameterValueProvider : FilterableValueProvider
{
    public ParameterValueProvider(ElementId parameter) { Parameter = parameter; }
    public ElementId Parameter { get; set; }
}

public abstract class FilterNumericRuleEvaluator
{
    internal abstract bool Test(long value, long rule);
}

public class FilterNumericEquals : FilterNumericRuleEvaluator
{
    internal override bool Test(long value, long rule) => value == rule;
}

// Passes elements whose ElementId parameter compares to the rule's id as the evaluator says.
public class FilterElementIdRule : FilterRule
{
    private readonly ParameterValueProvider _provider;
    private readonly FilterNumericRuleEvaluator _evaluator;
    private readonly ElementId _ruleValue;

    public FilterElementIdRule(FilterableValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, ElementId ruleValue)
    {
        _provider = valueProvider as ParameterValueProvider ?? throw Err.Arg("valueProvider must be a ParameterValueProvider.");
        _evaluator = evaluator; _ruleValue = ruleValue;
    }

    internal override bool Passes(Element element) =>
        element.GetParameter(_provider.Parameter) is { StorageType: StorageType.ElementId } p && _evaluator.Test(p.AsElementId().Value, _ruleValue.Value);
}

public static class ElementTransformUtils
{
    // Moves viewports (box centre), schedule instances (point) and levels (elevation).
    public static void MoveElement(Document document, ElementId elementId, XYZ translation) =>
        (document.GetElement(elementId) ?? throw Err.Arg("The element does not exist in the document.")).MoveBy(translation ?? throw Err.Null("translation"));

    // Turns a view's crop region: its crop box transform rotates about the axis.
    public static void RotateElement(Document document, ElementId elementId, Line axis, double angle) =>
        (document.GetElement(elementId) ?? throw Err.Arg("The element does not exist in the document."))
            .RotateBy(Transform.CreateRotationAtPoint((axis ?? throw Err.Null("axis")).Direction, angle, axis.Origin));
}
