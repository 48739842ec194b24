// Stand-in of the Revit API for building and testing without Revit: the document, its undo journal and the transactions over it.
//
// Every change of the document goes through Document.Record: it refuses a change when no Transaction
// is started (ModificationOutsideTransactionException, as in Revit) and keeps an undo action. Rolling
// back a transaction, group or sub-transaction, also by disposing it unfinished, runs the undo actions
// back to the mark taken when it started.
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB;

public class Document
{
    private readonly SortedList<long, Element> _elements = new();
    private readonly List<Action> _undo = new();
    private readonly List<object> _scopes = new();
    private View _activeView;
    private long _nextId = 1000;

    internal Document(Application application, bool isFamily)
    {
        Application = application; IsFamilyDocument = isFamily;
        Settings = new Settings(this);
        ParameterBindings = new BindingMap(this);
    }

    public Application Application { get; }
    public bool IsFamilyDocument { get; }
    /// <summary>
    /// A fixed empty string in this stub, while Revit gives the document's file path and is empty
    /// only when the document has never been saved.
    /// </summary>
    public string PathName => string.Empty;
    public bool IsModifiable => Transaction != null;
    public Settings Settings { get; }
    public BindingMap ParameterBindings { get; }
    internal Transaction Transaction { get; private set; }
    internal Autodesk.Revit.UI.Selection.Selection Selection { get; set; }

    // The view set through UIDocument.ActiveView; until then the first view (Revit always shows one).
    public View ActiveView => _activeView is { IsValidObject: true }
        ? _activeView
        : _elements.Values.OfType<View>().FirstOrDefault(v => v.CanBePrinted);

    internal void SetActiveView(View view)
    {
        if (view == null) throw Err.Null("view");
        if (!view.IsValidObject || view.Document != this || view.IsTemplate) throw Err.Arg("The view is not a valid view of the document, or is a template.");
        if (IsModifiable) throw Err.Op("The active view cannot be changed while a transaction is open.");
        _activeView = view;
    }

    public Element GetElement(ElementId id) => id != null && _elements.TryGetValue(id.Value, out var e) ? e : null;

    /// <summary>
    /// Only checks for an open transaction and updates nothing, while Revit recomputes the model
    /// here.
    /// </summary>
    public void Regenerate() { if (!IsModifiable) throw Err.Outside(); }

    // Deletes the element and what depends on it (a view's viewports and crop region...).
    public ICollection<ElementId> Delete(ElementId elementId)
    {
        if (!IsModifiable) throw Err.Outside();
        var element = GetElement(elementId) ?? throw Err.Arg("The element does not exist in the document.");
        var doomed = new List<Element>();
        void Collect(Element e)
        {
            if (doomed.Contains(e)) return;
            doomed.Add(e);
            foreach (var d in _elements.Values.Where(x => x.DependsOn(e)).ToList()) Collect(d);
        }
        Collect(element);
        if (doomed.Contains(ActiveView)) throw Err.Arg("The active view of the document cannot be deleted.");
        foreach (var e in doomed) e.OnDeleting();
        foreach (var e in doomed)
        {
            Record(() => { _elements.Add(e.RawId, e); e.Alive = true; });
            _elements.Remove(e.RawId);
            e.Alive = false;
        }
        return doomed.Select(e => new ElementId(e.RawId)).ToList();
    }

    // ----- store and journal -----
    internal IEnumerable<Element> Elements => _elements.Values;
    internal long NewId() => _nextId++;

    internal T Add<T>(T element) where T : Element
    {
        Record(() => { _elements.Remove(element.RawId); element.Alive = false; });
        element.RawId = NewId();
        element.Alive = true;
        _elements.Add(element.RawId, element);
        return element;
    }

    // The one door for every change: needs a started transaction and keeps the undo.
    internal void Record(Action undo)
    {
        if (!IsModifiable) throw Err.Outside();
        _undo.Add(undo);
    }

    internal int Open(object scope)
    {
        if (scope is Transaction t) Transaction = t;
        _scopes.Add(scope);
        return _undo.Count;
    }

    internal void Close(object scope, int rollBackTo)
    {
        if (_scopes.Count == 0 || _scopes[^1] != scope) throw Err.Op("A nested transaction or sub-transaction is still open.");
        for (var i = _undo.Count - 1; rollBackTo >= 0 && i >= rollBackTo; i--)
        {
            var undo = _undo[i];
            _undo.RemoveAt(i);
            undo();
        }
        _scopes.RemoveAt(_scopes.Count - 1);
        if (scope is Transaction) Transaction = null;
        // Revit keeps committed transactions in its undo history, but this stub drops every undo
        // action once the outermost scope closes, so nothing committed can be undone later.
        if (_scopes.Count == 0) _undo.Clear(); // nothing open can roll back any more
    }
}

// Shared life of Transaction, TransactionGroup and SubTransaction.
internal sealed class Scope
{
    private readonly Document _doc;
    private readonly object _owner;
    private int _mark;
    public Scope(Document doc, object owner) { _doc = doc; _owner = owner; }
    public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

    public TransactionStatus Start(string name, bool named)
    {
        if (named && name == null) throw Err.Null("name");
        if (named && name.Length == 0) throw Err.Arg("The name argument is an empty string.");
        if (Status == TransactionStatus.Started) throw Err.Op("It has already been started.");
        switch (_owner)
        {
            case Transaction when _doc.Transaction != null:
                throw Err.Op("Starting a new transaction is not permitted: another transaction is open.");
            case TransactionGroup when _doc.Transaction != null:
                throw Err.Op("A transaction group cannot be started while a transaction is open.");
            case SubTransaction when _doc.Transaction == null:
                throw Err.Op("A sub-transaction can only be started inside an open transaction.");
        }
        _mark = _doc.Open(_owner);
        return Status = TransactionStatus.Started;
    }

    public TransactionStatus End(bool rollBack)
    {
        if (Status != TransactionStatus.Started) throw Err.Op("It has not been started.");
        _doc.Close(_owner, rollBack ? _mark : -1);
        return Status = rollBack ? TransactionStatus.RolledBack : TransactionStatus.Committed;
    }

    public void Dispose() { if (Status == TransactionStatus.Started) End(true); }
}

public class Transaction : IDisposable
{
    private readonly Scope _scope;
    private string _name;
    public Transaction(Document document) : this(document, null) { }
    public Transaction(Document document, string name) { _scope = new Scope(document, this); _name = name; }

    public TransactionStatus Start() => string.IsNullOrEmpty(_name)
        ? throw Err.Op("The transaction does not have a valid name assigned yet.") : Start(_name);
    public TransactionStatus Start(string name) { var s = _scope.Start(name, true); _name = name; return s; }
    public TransactionStatus Commit() => _scope.End(false);
    public TransactionStatus RollBack() => _scope.End(true);
    public void Dispose() => _scope.Dispose();
}

/// <summary>
/// Only Start and Assimilate are here, while Revit's TransactionGroup also has Commit and RollBack.
/// </summary>
public class TransactionGroup : IDisposable
{
    private readonly Scope _scope;
    public TransactionGroup(Document document) { _scope = new Scope(document, this); }

    public TransactionStatus Start(string name) => _scope.Start(name, true);
    public TransactionStatus Assimilate() => _scope.End(false);
    public void Dispose() => _scope.Dispose();
}

/// <summary>
/// There is no RollBack, unlike Revit's SubTransaction, so here its changes are undone only by
/// disposing it unfinished.
/// </summary>
public class SubTransaction : IDisposable
{
    private readonly Scope _scope;
    public SubTransaction(Document document) { _scope = new Scope(document, this); }

    public TransactionStatus Start() => _scope.Start(null, false);
    public TransactionStatus Commit() => _scope.End(false);
    public void Dispose() => _scope.Dispose();
}
