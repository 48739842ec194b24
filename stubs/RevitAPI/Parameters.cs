// Stand-in of the Revit API for building and testing without Revit: parameters, definitions, the
// shared parameter file (kept in memory per file name) and the document's parameter bindings.
// A Parameter is a live view of its element: it reads and writes the element's state when called.

namespace Autodesk.Revit.DB;

public class Parameter
{
    private static readonly Dictionary<BuiltInParameter, string> Names = new()
    {
        [BuiltInParameter.ID_PARAM] = "Id", [BuiltInParameter.SHEET_NAME] = "Sheet Name", [BuiltInParameter.SHEET_NUMBER] = "Sheet Number",
        [BuiltInParameter.VIEW_NAME] = "View Name", [BuiltInParameter.VIEW_DESCRIPTION] = "Title on Sheet",
        [BuiltInParameter.VIEW_SCALE] = "View Scale", [BuiltInParameter.VIEW_FAMILY] = "Family",
        [BuiltInParameter.VIEWPORT_DETAIL_NUMBER] = "Detail Number", [BuiltInParameter.VIEWER_DETAIL_NUMBER] = "Detail Number",
    };

    private readonly Func<object> _get;
    private readonly Action<object> _set;

    internal Parameter(Element element, Definition definition, ElementId id, StorageType storageType,
        Func<object> get, Action<object> set)
    {
        Element = element; Definition = definition; Id = id; StorageType = storageType;
        _get = get; _set = set;
    }

    // A built-in parameter (not in Names: one of the four sheet-number ones); no setter: read-only.
    internal static Parameter Of(Element element, BuiltInParameter p, StorageType type, Func<object> get, Action<object> set = null) =>
        new(element, new InternalDefinition(Names.GetValueOrDefault(p, "Sheet Number")), new ElementId(p), type, get, set);

    public Element Element { get; }
    public Definition Definition { get; }
    public ElementId Id { get; }
    public StorageType StorageType { get; }
    public bool IsReadOnly => _set == null;

    public string AsString() => StorageType == StorageType.String ? (string)_get() : null;
    public int AsInteger() => StorageType == StorageType.Integer ? (int)_get() : 0;
    public ElementId AsElementId() => StorageType == StorageType.ElementId ? (ElementId)_get() : ElementId.InvalidElementId;

    public bool Set(string value) => SetValue(StorageType.String, value);
    public bool Set(int value) => SetValue(StorageType.Integer, value);

    // Read-only throws, as in Revit; a value of another storage type gives false.
    private bool SetValue(StorageType type, object value)
    {
        Element.Check();
        if (IsReadOnly) throw Err.Op("The parameter is read-only.");
        if (type != StorageType) return false;
        _set(value);
        return true;
    }
}

public abstract class Definition
{
    internal Definition(string name) { Name = name; }
    public string Name { get; }
}

public class InternalDefinition : Definition
{
    internal InternalDefinition(string name) : base(name) { }
}

public class ExternalDefinition : Definition
{
    private readonly ForgeTypeId _dataType;

    internal ExternalDefinition(ExternalDefinitionCreationOptions options) : base(options.Name)
    {
        _dataType = options.GetDataType();
    }

    /// <summary>
    /// Every spec that is not an int or a string spec is stored as Double in this stub, so a yes/no
    /// spec also gets Double, where Revit stores yes/no values as integers.
    /// </summary>
    internal StorageType Storage =>
        _dataType.TypeId.StartsWith("autodesk.spec:spec.int") ? StorageType.Integer
        : _dataType.TypeId.StartsWith("autodesk.spec:spec.string") ? StorageType.String : StorageType.Double;
}

public class ExternalDefinitionCreationOptions
{
    private readonly ForgeTypeId _dataType;
    public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; _dataType = dataType; }
    public string Name { get; set; }
    public ForgeTypeId GetDataType() => _dataType;
}

public class ForgeTypeId : IEquatable<ForgeTypeId>
{
    public ForgeTypeId(string typeId) { TypeId = typeId ?? string.Empty; }
    public string TypeId { get; }
    public bool Equals(ForgeTypeId other) => other is not null && other.TypeId == TypeId;
    public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
    public override int GetHashCode() => TypeId.GetHashCode();
    public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    public override string ToString() => TypeId;
}

public static class SpecTypeId
{
    public static class Int { public static ForgeTypeId Integer => new("autodesk.spec:spec.int64-2.0.0"); }
}

// ----- the shared parameter file -----
public class DefinitionFile
{
    internal DefinitionFile() { }
    public DefinitionGroups Groups { get; } = new();
}

public class DefinitionGroups
{
    private readonly List<DefinitionGroup> _groups = new();
    internal DefinitionGroups() { }
    public DefinitionGroup get_Item(string name) => _groups.FirstOrDefault(g => g.Name == name);

    public DefinitionGroup Create(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) throw Err.Arg("The group name cannot be empty.");
        if (get_Item(name) != null) throw Err.Arg("The group already exists.");
        var group = new DefinitionGroup(name);
        _groups.Add(group);
        return group;
    }

}

public class DefinitionGroup
{
    internal DefinitionGroup(string name) { Name = name; Definitions = new Definitions(); }
    public string Name { get; }
    public Definitions Definitions { get; }
}

public class Definitions
{
    private readonly List<Definition> _items = new();
    internal Definitions() { }
    public Definition get_Item(string name) => _items.FirstOrDefault(d => d.Name == name);

    public Definition Create(ExternalDefinitionCreationOptions option)
    {
        if (string.IsNullOrWhiteSpace(option?.Name) || option.GetDataType() == null) throw Err.Arg("The name or data type is not valid.");
        if (get_Item(option.Name) != null) throw Err.Arg("The definition already exists in the group.");
        var definition = new ExternalDefinition(option);
        _items.Add(definition);
        return definition;
    }

}

// ----- bindings -----
public abstract class Binding { }

public abstract class ElementBinding : Binding
{
    internal ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
    public CategorySet Categories { get; set; }
}

public class InstanceBinding : ElementBinding
{
    public InstanceBinding(CategorySet categories) : base(categories) { }
}

// Binding a shared definition to categories gives every element of those categories, existing
// or new, a parameter of that definition, with an id of its own.
public class BindingMap
{
    private sealed record Entry(ExternalDefinition Definition, ElementBinding Binding, ElementId ParameterId);
    private readonly Document _doc;
    private readonly List<Entry> _entries = new();
    internal BindingMap(Document document) { _doc = document; }

    public bool Contains(Definition key) => _entries.Any(e => e.Definition == key);

    // False when the definition is bound already.
    public bool Insert(Definition key, Binding item)
    {
        if (key is not ExternalDefinition definition || item is not ElementBinding binding)
            throw Err.Arg("Only a shared definition with an element binding can be bound here.");
        if (Contains(key)) return false;
        var entry = new Entry(definition, binding, new ElementId(_doc.NewId()));
        _doc.Record(() => _entries.Remove(entry));
        _entries.Add(entry);
        return true;
    }

    internal Definition DefinitionOf(ElementId parameterId) => _entries.FirstOrDefault(e => e.ParameterId == parameterId)?.Definition;

    internal IEnumerable<ElementId> BoundTo(BuiltInCategory category) =>
        _entries.Where(e => e.Binding.Categories.Has(category)).Select(e => e.ParameterId);

    internal IEnumerable<Parameter> ParametersOf(Element element) =>
        _entries.Where(e => element.Category is { } c && e.Binding.Categories.Contains(c)).Select(e =>
        {
            var key = "shared:" + e.ParameterId.Value;
            var type = e.Definition.Storage;
            object none = type switch { StorageType.Integer => 0, StorageType.Double => 0.0, _ => string.Empty };
            return new Parameter(element, e.Definition, e.ParameterId, type,
                () => element.Get(key, none), v => element.Put(key, v));
        }).ToList();
}
