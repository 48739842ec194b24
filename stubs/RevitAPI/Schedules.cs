// Stand-in of the Revit API for building and testing without Revit: schedule views and their
// definition (fields, field order, sorting). A schedule offers as fields the parameters of its
// category's elements: for a sheet list, Sheet Number, Sheet Name and the shared parameters bound
// to sheets.

namespace Autodesk.Revit.DB;

public class TableView : View
{
    internal TableView(Document document, ViewType viewType) : base(document, viewType) { }
}

public class ViewSchedule : TableView
{
    internal ViewSchedule(Document document, BuiltInCategory category) : base(document, ViewType.Schedule)
    {
        Init("category", category);
        Init("fields", new List<FieldRecord>());
        Init("sort", new List<ScheduleSortGroupField>());
    }

    internal override View Blank() => new ViewSchedule(Document, Get<BuiltInCategory>("category"));
    internal override BuiltInCategory Cat => BuiltInCategory.OST_Schedules;

    // Named "Sheet List", or "Sheet List 2"... when taken.
    public static ViewSchedule CreateSheetList(Document document)
    {
        if (!document.IsModifiable) throw Err.Outside();
        var name = "Sheet List";
        for (var n = 2; document.Elements.OfType<ViewSchedule>().Any(s => s.Name == name); n++) name = "Sheet List " + n;
        return (ViewSchedule)new ViewSchedule(document, BuiltInCategory.OST_Sheets).AddNamed(name);
    }

    public ScheduleDefinition Definition => new(this);
    public override int Scale { get => 1; set => throw Err.Op("The scale of a schedule cannot be set."); }
}

internal sealed record FieldRecord(int Id, ScheduleFieldType FieldType, ElementId ParameterId, string Name);

public class ScheduleDefinition
{
    private readonly ViewSchedule _schedule;
    internal ScheduleDefinition(ViewSchedule schedule) { _schedule = schedule; }

    private List<FieldRecord> Fields => _schedule.Get<List<FieldRecord>>("fields");
    private List<ScheduleSortGroupField> Sorts => _schedule.Get<List<ScheduleSortGroupField>>("sort");
    internal FieldRecord Record(int id) => Fields.FirstOrDefault(f => f.Id == id);
    private bool IsField(ScheduleFieldId id) => id != null && Record(id.IntegerValue) != null;

    public IList<SchedulableField> GetSchedulableFields()
    {
        var category = _schedule.Get<BuiltInCategory>("category");
        var ids = new List<ElementId>();
        // A sheet list offers only these two built-in fields plus the shared parameters bound to
        // sheets in this stub, while Revit also lists other sheet parameters such as Drawn By and
        // Current Revision.
        if (category == BuiltInCategory.OST_Sheets) ids.AddRange(new[] { new ElementId(BuiltInParameter.SHEET_NUMBER), new ElementId(BuiltInParameter.SHEET_NAME) });
        ids.AddRange(_schedule.Document.ParameterBindings.BoundTo(category));
        return ids.Select(id => new SchedulableField(ScheduleFieldType.Instance, id)).ToList();
    }

    public ScheduleField AddField(SchedulableField schedulableField)
    {
        if (schedulableField == null) throw Err.Null("schedulableField");
        if (!GetSchedulableFields().Contains(schedulableField)) throw Err.Arg("The field cannot be added to this schedule.");
        var id = Fields.Count == 0 ? 0 : Fields.Max(f => f.Id) + 1;
        _schedule.Put("fields", new List<FieldRecord>(Fields)
        {
            new(id, schedulableField.FieldType, schedulableField.ParameterId, schedulableField.GetName(_schedule.Document)),
        });
        return new ScheduleField(_schedule, id);
    }

    public ScheduleField GetField(ScheduleFieldId fieldId) => IsField(fieldId) ? new(_schedule, fieldId.IntegerValue) : throw Err.Arg("fieldId is not a field of this schedule.");
    public IList<ScheduleFieldId> GetFieldOrder() => Fields.Select(f => new ScheduleFieldId(f.Id)).ToList();

    // Must name every field of the schedule once.
    public void SetFieldOrder(IList<ScheduleFieldId> fieldIds)
    {
        var ids = fieldIds?.Select(f => f.IntegerValue).ToList() ?? throw Err.Null("fieldIds");
        if (ids.Count != Fields.Count || ids.Distinct().Count() != ids.Count || ids.Any(i => Record(i) == null))
            throw Err.Arg("fieldIds must hold every field of the schedule once.");
        _schedule.Put("fields", ids.Select(Record).ToList());
    }

    public void AddSortGroupField(ScheduleSortGroupField sortGroupField) =>
        _schedule.Put("sort", new List<ScheduleSortGroupField>(Sorts) { Checked(sortGroupField) });

    public void SetSortGroupField(int indexToSet, ScheduleSortGroupField sortGroupField)
    {
        var sorts = new List<ScheduleSortGroupField>(Sorts);
        if (indexToSet < 0 || indexToSet >= sorts.Count) throw Err.Range("indexToSet is not a valid sort/group index.");
        sorts[indexToSet] = Checked(sortGroupField);
        _schedule.Put("sort", sorts);
    }

    private ScheduleSortGroupField Checked(ScheduleSortGroupField field) =>
        field == null ? throw Err.Null("sortGroupField")
        : IsField(field.FieldId) ? new ScheduleSortGroupField(field.FieldId) : throw Err.Arg("The sort/group field is not a field of this schedule.");
}

public class SchedulableField : IEquatable<SchedulableField>
{
    public SchedulableField(ScheduleFieldType fieldType, ElementId parameterId) { FieldType = fieldType; ParameterId = parameterId; }
    public ScheduleFieldType FieldType { get; set; }
    public ElementId ParameterId { get; set; }

    public string GetName(Document document) => ParameterId.Value switch
    {
        (long)BuiltInParameter.SHEET_NUMBER => "Sheet Number",
        (long)BuiltInParameter.SHEET_NAME => "Sheet Name",
        _ => document.ParameterBindings.DefinitionOf(ParameterId)?.Name ?? string.Empty,
    };

    public bool Equals(SchedulableField other) => other is not null && other.FieldType == FieldType && other.ParameterId == ParameterId;
    public override bool Equals(object obj) => Equals(obj as SchedulableField);
    public override int GetHashCode() => HashCode.Combine(FieldType, ParameterId);
}

public class ScheduleField
{
    private readonly ViewSchedule _schedule;
    private readonly int _id;
    internal ScheduleField(ViewSchedule schedule, int id) { _schedule = schedule; _id = id; }

    private FieldRecord Record => _schedule.Definition.Record(_id) ?? throw Err.Op("The field is no longer in the schedule.");
    public ScheduleFieldId FieldId => new(_id);
    public ElementId ParameterId => Record.ParameterId;
    public string GetName() => Record.Name;
}

public class ScheduleFieldId : IEquatable<ScheduleFieldId>
{
    public ScheduleFieldId(int id) { IntegerValue = id; }
    public int IntegerValue { get; }
    public bool Equals(ScheduleFieldId other) => other is not null && other.IntegerValue == IntegerValue;
    public override bool Equals(object obj) => Equals(obj as ScheduleFieldId);
    public override int GetHashCode() => IntegerValue;
    public static bool operator ==(ScheduleFieldId a, ScheduleFieldId b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ScheduleFieldId a, ScheduleFieldId b) => !(a == b);
    public override string ToString() => IntegerValue.ToString();
}

public class ScheduleSortGroupField
{
    public ScheduleSortGroupField(ScheduleFieldId fieldId) { FieldId = fieldId; }
    public ScheduleFieldId FieldId { get; set; }
}
