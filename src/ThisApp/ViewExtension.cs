/*
 * Wraps a Revit view as a bindable grid row whose name, view type text and sheet number are read
 * once in the constructor. Only Scale and IsSelected raise change notifications, and the
 * constructor never sets Scale, so it stays null until assigned.
 */
using Autodesk.Revit.DB;
using LanvoRo.Others;

namespace LanvoRo.ThisApp
{
    public class ViewExtension : ViewModelBase
    {
        private bool _isSelected;
        private string _scale;


        public ViewExtension(View v)
        {
            var viewSheetData = v.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_SHEET_NUMBER).AsString();
            // A null sheet-number string is stored as empty, so ViewSheetData is never null after
            // construction.
            ViewSheetData = viewSheetData ?? string.Empty;

            Name = v.Name;
            ViewType = v.ViewType.ToString();
            View = v;
            IsSelected = false;
        }

        public string ViewType { get; set; }

        public string Scale
        {
            get => _scale;
            set
            {
                _scale = value;
                OnPropertyChanged(nameof(Scale));
            }
        }

        public string ViewSheetData { get; set; }

        public View View { get; set; }

        public string Name { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
}
