// Stand-in of the Revit API for building and testing without Revit: the host's own objects — the
// running application (ApplicationServices.Application), its creation factory, the command
// attributes, the user's selection and Revit's exceptions.

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB;

    // Stand-in: `new Application()` is the running Revit. NewProjectDocument opens a document; the
    // newest one is the active document of a UIApplication over this application.
    public class Application
    {
        private readonly Dictionary<string, DefinitionFile> _sharedFiles = new(StringComparer.OrdinalIgnoreCase);

        public string VersionNumber => "2025";
        public string Username => Environment.UserName;
        public string LoginUserId => string.Empty;
        public string SharedParametersFilename { get; set; } = string.Empty;
        public Autodesk.Revit.Creation.Application Create { get; } = new();
        internal Document ActiveDocument { get; private set; }

        public Document NewProjectDocument(UnitSystem unitSystem) => ActiveDocument = new Document(this, false);

        // The file's definitions (kept in memory per file); null when no file is set or it does not exist.
        public DefinitionFile OpenSharedParameterFile()
        {
            var path = SharedParametersFilename;
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path)) return null;
            var full = System.IO.Path.GetFullPath(path);
            if (!_sharedFiles.TryGetValue(full, out var file)) _sharedFiles[full] = file = new DefinitionFile();
            return file;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Application
    {
        internal Application() { }
        public CategorySet NewCategorySet() => new();
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new(categorySet);
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1, ReadOnly = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    using Autodesk.Revit.DB;

    public enum PickBoxStyle { Crossing = 0, Enclosing = 1, Directional = 2 }

    public class PickedBox
    {
        public PickedBox(XYZ min, XYZ max) { Min = min; Max = max; }
        public XYZ Min { get; }
        public XYZ Max { get; }
    }

    public class Selection
    {
        internal Selection() { }
        public Queue<PickedBox> PickBoxAnswers { get; } = new();

        public PickedBox PickBox(PickBoxStyle style, string statusPrompt) => PickBoxAnswers.Count > 0
            ? PickBoxAnswers.Dequeue()
            : throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user cancelled the pick.");
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException(string message) : System.ApplicationException(message);
    public class ArgumentException(string message) : ApplicationException(message);
    public class ArgumentNullException(string message) : ArgumentException(message);
    public class ArgumentOutOfRangeException(string message) : ArgumentException(message);
    public class InvalidOperationException(string message) : ApplicationException(message);
    public class ModificationOutsideTransactionException(string message) : InvalidOperationException(message);
    public class InvalidObjectException(string message) : InvalidOperationException(message);
    public class OperationCanceledException(string message) : ApplicationException(message);
}
