/*
 * Wraps a Revit sheet as a bindable grid row for the sheet assistant, copying number, name and
 * counts from the sheet once when the row is built. The two constructors fill different fields.
 * The single-argument one sets ElementId, ViewId, the No. value, Scale and ViewCount. The one
 * taking a document fills only ScheduleCount beyond the shared number, name and label, leaving the
 * rest at their defaults.
 */
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.DB;
using LanvoRo.Others;

namespace LanvoRo.ThisApp
{
    public class ViewExtensionSheet : ViewModelBase
    {
        /// <summary>
        /// Lets a row be matched to a sheet by identity; it stays null for rows built with the
        /// document constructor.
        /// </summary>
        public ElementId ElementId;
        private SolidColorBrush _colorFg;
        private bool _isSelected;
        private string _name;

        private int _rlOrdinalNumber;
        private int _scheduleCount;
        private string _sheetNumber;
        private int _viewCount;

        public ViewExtensionSheet(ViewSheet v)
        {
            SheetNumber = v.SheetNumber;
            ViewId = v.Id.Value;
            var ordinalParameter = v.LookupParameter("No.");
            // Without a No. parameter on the sheet, the ordinal stays 0.
            if (ordinalParameter != null) RlOrdinalNumber = ordinalParameter.AsInteger();

            Name = v.Name;
            View = v;

            ElementId = v.Id;

            // Combined label, for example A101-Floor Plan; it is not rebuilt when SheetNumber or
            // Name change later.
            NameNumber = SheetNumber + "-" + Name;
            IsSelected = false;


            // A sheet scale of 100 gives 1/100, and a scale of 0 is shown as X.
            Scale = "1/" + v.Scale;
            if (v.Scale == 0) Scale = "X";

            ViewCount = v.GetAllPlacedViews().Count;
        }

        public ViewExtensionSheet(Document doc, ViewSheet v)
        {
            SheetNumber = v.SheetNumber;

            Name = v.Name;
            View = v;

            NameNumber = SheetNumber + "-" + Name;
            IsSelected = false;

            // Counts only schedule instances placed on this sheet, leaving out revision schedules
            // inside the title block; a sheet with two schedules and a title-block revision table
            // counts 2.
            ScheduleCount = new FilteredElementCollector(doc, v.Id)
                .OfClass(typeof(ScheduleSheetInstance)).WhereElementIsNotElementType().Cast<ScheduleSheetInstance>()
                .Where(instance => !instance.IsTitleblockRevisionSchedule)
                .ToList().Count;
        }

        public ViewSheet View { get; set; }

        public string Scale { get; set; }

        public int RlOrdinalNumber
        {
            get => _rlOrdinalNumber;
            set
            {
                _rlOrdinalNumber = value;
                OnPropertyChanged(nameof(RlOrdinalNumber));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public string SheetNumber
        {
            get => _sheetNumber;
            set
            {
                _sheetNumber = value;
                OnPropertyChanged(nameof(SheetNumber));
            }
        }

        public string NameNumber { get; set; }

        public long ViewId { get; set; }

        public int ViewCount
        {
            get => _viewCount;
            set
            {
                _viewCount = value;
                OnPropertyChanged(nameof(ViewCount));
            }
        }

        public int ScheduleCount
        {
            get => _scheduleCount;
            set
            {
                _scheduleCount = value;
                OnPropertyChanged(nameof(ScheduleCount));
            }
        }

        public SolidColorBrush ColorFg
        {
            get => _colorFg;
            set
            {
                _colorFg = value;
                OnPropertyChanged(nameof(ColorFg));
            }
        }
    }
}
