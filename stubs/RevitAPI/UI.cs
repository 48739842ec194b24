// Stand-in of the Revit API for building and testing without Revit: the UI side (RevitAPIUI):
// commands, applications, the active document and view, selection, the colour dialog and the
// ribbon, which keeps the tabs, panels and buttons it is asked to make.
//
// Stand-in members for tests: new UIControlledApplication(), new PickedBox(min, max) and
// Selection.PickBoxAnswers (the boxes a user would drag; with none left PickBox is cancelled).
// Only the ImageSource properties name a WPF type.
using Autodesk.Revit.DB;
using ImageSource = System.Windows.Media.ImageSource;

namespace Autodesk.Revit.UI;

public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

public interface IExternalCommand
{
    Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
}

public interface IExternalApplication
{
    Result OnStartup(UIControlledApplication application);
    Result OnShutdown(UIControlledApplication application);
}

public class ExternalCommandData
{
    public UIApplication Application { get; }
}

public class UIApplication
{
    public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { Application = application; }
    public Autodesk.Revit.ApplicationServices.Application Application { get; }

    // The application's newest document; null when none is open.
    public UIDocument ActiveUIDocument => Application.ActiveDocument is { } doc ? new UIDocument(doc) : null;

    // No Revit window here.
    public IntPtr MainWindowHandle => IntPtr.Zero;
}

public class UIDocument
{
    public UIDocument(Document document) { Document = document; }
    public Document Document { get; }
    public UIApplication Application => new(Document.Application);
    public Selection.Selection Selection => Document.Selection ??= new Autodesk.Revit.UI.Selection.Selection();

    // Cannot be changed while a transaction is open, as in Revit.
    public View ActiveView { get => Document.ActiveView; set => Document.SetActiveView(value); }
}

public enum ItemSelectionDialogResult { Confirmed = 0, Canceled = 1, Failed = 2 }

// No user here to pick a colour: Show() answers Canceled.
public class ColorSelectionDialog : IDisposable
{
    public Color SelectedColor { get; } = new(0, 0, 0);
    public ItemSelectionDialogResult Show() => ItemSelectionDialogResult.Canceled;
    public void Dispose() { }
}

// ----- ribbon -----
public class UIControlledApplication
{
    private readonly Dictionary<string, List<RibbonPanel>> _tabs = new();

    // Tab names are unique, as in Revit.
    public void CreateRibbonTab(string tabName)
    {
        if (string.IsNullOrWhiteSpace(tabName)) throw Err.Arg("The tab name cannot be empty.");
        if (_tabs.ContainsKey(tabName)) throw Err.Arg("The tab already exists.");
        _tabs[tabName] = new List<RibbonPanel>();
    }

    // Panel names are unique in a tab.
    public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
    {
        var panels = Panels(tabName);
        if (string.IsNullOrWhiteSpace(panelName) || panels.Any(p => p.Name == panelName)) throw Err.Arg("The panel name is empty or already used in the tab.");
        var panel = new RibbonPanel(panelName);
        panels.Add(panel);
        return panel;
    }

    public List<RibbonPanel> GetRibbonPanels(string tabName) => new(Panels(tabName));

    private List<RibbonPanel> Panels(string tabName) =>
        tabName != null && _tabs.TryGetValue(tabName, out var panels) ? panels : throw Err.Arg("The tab does not exist.");
}

public class RibbonPanel
{
    private readonly List<RibbonItem> _items = new();
    internal RibbonPanel(string name) { Name = name; }
    public string Name { get; set; }

    // Item names are unique in a panel.
    public RibbonItem AddItem(RibbonItemData itemData)
    {
        if (_items.Any(i => i.Name == itemData.Name)) throw Err.Arg("An item with this name is already in the panel.");
        RibbonItem item = itemData switch
        {
            SplitButtonData d => new SplitButton(d),
            PulldownButtonData d => new PulldownButton(d),
            PushButtonData d => new PushButton(d),
            _ => throw Err.Arg("This kind of item cannot be added here."),
        };
        _items.Add(item);
        return item;
    }
}

public enum ContextualHelpType { None = 0, ContextId = 1, Url = 2, ChmFile = 3 }

public class ContextualHelp
{
    public ContextualHelp(ContextualHelpType helpType, string helpPath) { }
}

public abstract class RibbonItemData
{
    private ContextualHelp _help;
    internal RibbonItemData(string name) { Name = name; }
    public string Name { get; set; }
    public string ToolTip { get; set; }
    public string LongDescription { get; set; }
    public ImageSource ToolTipImage { get; set; }
    public void SetContextualHelp(ContextualHelp contextualHelp) => _help = contextualHelp;
}

public abstract class ButtonData : RibbonItemData
{
    internal ButtonData(string name) : base(name) { }
    public ImageSource Image { get; set; }
    public ImageSource LargeImage { get; set; }
}

public class PushButtonData : ButtonData
{
    public PushButtonData(string name, string text, string assemblyName, string className) : base(name) { }
}

public class PulldownButtonData : ButtonData
{
    public PulldownButtonData(string name, string text) : base(name) { }
}

public class SplitButtonData : PulldownButtonData
{
    public SplitButtonData(string name, string text) : base(name, text) { }
}

// A button made from its data: its name is the data's.
public abstract class RibbonItem
{
    internal RibbonItem(RibbonItemData data) { Data = data; }
    internal RibbonItemData Data { get; }
    public string Name => Data.Name;
}

public abstract class RibbonButton : RibbonItem
{
    internal RibbonButton(ButtonData data) : base(data) { }
}

public class PushButton : RibbonButton
{
    internal PushButton(PushButtonData data) : base(data) { }
}

public class PulldownButton : RibbonButton
{
    private readonly List<PushButton> _buttons = new();
    internal PulldownButton(PulldownButtonData data) : base(data) { }

    // Button names are unique in a pulldown.
    public PushButton AddPushButton(PushButtonData buttonData)
    {
        if (_buttons.Any(b => b.Name == buttonData.Name)) throw Err.Arg("A button with this name is already in the pulldown.");
        var button = new PushButton(buttonData);
        _buttons.Add(button);
        return button;
    }
}

public class SplitButton : PulldownButton
{
    internal SplitButton(SplitButtonData data) : base(data) { }
}
