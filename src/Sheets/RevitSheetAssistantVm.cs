/*
 * Drives the sheet-editing commands from a view model that reads sheets and section views from the
 * active Revit document and writes changes back inside transactions. The constructor fills the
 * sheet and section lists and exposes them through observable collections. Each command then works
 * on SelectedSheets or SelectedSectionViewsExtension, which must be filled first, and on option
 * properties such as SheetNumber, SectionSymbol and LinkValue. Every editing command opens and
 * commits its own transaction. The text settings persist as JSON through SaveSetting and
 * ReadSetting.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.Others;
using LanvoRo.ThisApp;
using Newtonsoft.Json;

namespace LanvoRo.Sheets;

public class RevitSheetAssistantVm : ViewModelBase
{
    #region PARAMETER
    /// <summary>
    /// Temporary suffix that SectionModePerSheet appends to detail numbers and view names so the
    /// interim values differ from the final ones. The last pass strips exactly one trailing character, so
    /// this must stay one character long.
    /// </summary>
    private const string TempSuffix = "M";
    public Application App;
    public Document Doc;
    public UIApplication UiApp;
    public UIDocument UiDoc;

    /// <summary>
    /// Filled from outside. Every sheet command iterates it in list order, and that order decides
    /// the numbering.
    /// </summary>
    public List<ViewSheet> SelectedSheets { get; set; }
    public List<ViewSheet> SelectedViews { get; set; }
    public List<ViewExtensionSheet> AllViewsExtension { get; set; } = [];
    public List<ViewExtension> AllSectionViewsExt{ get; set; } = [];
    public List<ViewExtensionSheet> SelectedViewsExtension { get; set; } = [];
    /// <summary>
    /// Sole input of SectionMode and SectionModePerSheet. Both read each entry's ViewSheetData as a
    /// sheet number.
    /// </summary>
    public List<ViewExtension> SelectedSectionViewsExtension { get; set; } = [];
    public List<string> AllViewName{ get; set; }
    /// <summary>
    /// Holds the NameNumber of each entry of AllViewsExtension in the same order. CopyLsMode relies
    /// on this to map TargetSheet back to a sheet by index.
    /// </summary>
    public List<string> AllSheetName{ get; set; }
    public List<ViewSheet> AllView { get; set; }
    public List<View> AllSectionView{ get; set; }

    /// <summary>
    /// The setter always notifies. The refresh methods instead keep this instance and replace its
    /// items, so listeners see the change through the collection itself.
    /// </summary>
    private ObservableCollection<ViewExtensionSheet> _allViewsData = [];
    public ObservableCollection<ViewExtensionSheet> AllViewsData
    {
        get => _allViewsData;
        set
        {
            _allViewsData = value;
            OnPropertyChanged(nameof(AllViewsData));
        }
    }
    private ObservableCollection<ViewExtension> _allSectionViewsData = [];
    public ObservableCollection<ViewExtension> AllSectionViewsData
    {
        get => _allSectionViewsData;
        set
        {
            // Assigning the same instance again raises no notification.
            if (Equals(value, _allSectionViewsData)) return;
            _allSectionViewsData = value;
            OnPropertyChanged(nameof(AllSectionViewsData));
        }
    }

    private string _allSheets = "All Sheets";
    private bool _selectNone;
    private bool _selectAll;
    private string _sectionSymbol;
    private int _targetViewCount;
    private int _targetScheduleCount;
    private string _selectedSheetSet;
    /// <summary>
    /// Choices for SeVtVisibility. The constructor picks the first entry as the default.
    /// </summary>
    public List<string> VtVisibility { get; set; } = ["Yes", "No", "When Multiple Viewport"];
    public List<ViewSheetSet> ViewSheetSets;
    public List<string> SheetSetList { get; set; } = [];

    public bool SelectAll
    {
        get => _selectAll;
        set
        {
            _selectAll = value;
            OnPropertyChanged(nameof(SelectAll));
        }
    }
    public bool SelectNone
    {
        get => _selectNone;
        set
        {
            _selectNone = value;
            OnPropertyChanged(nameof(SelectNone));
        }
    }

    public bool ReNumber { get; set; }
    public string SheetNumber { get; set; }
    public bool SheetName { get; set; }
    public string LinkValue { get; set; }
    public bool Section { get; set; }
    public string SectionName { get; set; }
    public string SectionSymbol
    {
        get => _sectionSymbol;
        set
        {
            _sectionSymbol = value;
            OnPropertyChanged(nameof(SectionSymbol));
        }
    }
    public bool Ext { get; set; }
    public bool LockViewport { get; set; }
    public bool TargetSheetAl { get; set; }
    public int AlignPosition { get; set; }
    public double OffsetViewTitleValue { get; set; }
    public bool MoveTitleMode { get; set; }
    public int TargetViewCount
    {
        get => _targetViewCount;
        set
        {
            _targetViewCount = value;
            OnPropertyChanged(nameof(TargetViewCount));
        }
    }
    public int TargetScheduleCount
    {
        get => _targetScheduleCount;
        set
        {
            _targetScheduleCount = value;
            OnPropertyChanged(nameof(TargetScheduleCount));
        }
    } 
    public bool CopyLs { get; set; }
    public string TargetSheet { get; set; }
    public bool Legend { get; set; }
    public bool Schedule { get; set; }
    public bool DuplicateSheet { get; set; }
    public int Quantity { get; set; }
    public bool VtVisible { get; set; }
    public string SeVtVisibility { get; set; }
    public bool LegendVt { get; set; }
    public bool ViewVt { get; set; }
    public bool AdjustLineLength { get; set; }
    public int TitleLineLengthIndex { get; set; }
    public bool OrdinalNumber { get; set; }
    public bool SheetList { get; set; }
    public int RealOrdinalNumber { get; set; }
    public bool UniqueName { get; set; }
    public bool AutoSelection { get; set; }
    public bool CustomSelection { get; set; }
    public string SelectedSheetSet {
        get => _selectedSheetSet;
        set {
            if (value == _selectedSheetSet) return;
            _selectedSheetSet = value;
            OnPropertyChanged(nameof(SelectedSheetSet));
        } }
    #endregion

    #region VIEWMODEL

    /// <summary>
    /// Doc must be set before the two refresh calls, which query it. The values below are the
    /// defaults until ReadSetting replaces the text fields.
    /// </summary>
    public RevitSheetAssistantVm(UIApplication uiapp)
    {
        UiApp = uiapp;
        App = uiapp.Application;
        UiDoc = uiapp.ActiveUIDocument;
        Doc = UiDoc.Document;
        RefreshView();
        RefreshSectionViews();   
        SheetNumber = "A-01";
        SectionName = "SECTION";
        SectionSymbol = "A1";
        LinkValue = "/";
        Legend = true;
        Schedule = true;
        Quantity = 1;
        SeVtVisibility = VtVisibility.FirstOrDefault();
        ViewVt = true;
        RealOrdinalNumber = 1;
        AutoSelection = true;
        LockViewport = true;
        TargetSheetAl = true;
        SelectAll = true;
        UniqueName = true;
        AlignPosition = 0;
        OffsetViewTitleValue = 10;
        TitleLineLengthIndex = 0;
    }

    public void ReloadViews()
    {
        // Re-reads every sheet but keeps only those already listed in AllViewsData, matched by
        // ViewId. Sheets deleted since the last load drop out, and newly created ones are not
        // added.
        AllView = new FilteredElementCollector(Doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList();
        AllViewsExtension.Clear();
        foreach (var sheet in AllView)
        {
            var vex = new ViewExtensionSheet(sheet);
            if (AllViewsData.Select(s => s.ViewId).Contains(vex.ViewId))
            {
                AllViewsExtension.Add(vex);
            }
        }
        // Natural sort: each digit run is left-padded to 10 characters. "A-2" compares as
        // "A-0000000002" and lands before "A-10" ("A-0000000010"), an order a plain string sort
        // would reverse.
        AllViewsExtension = AllViewsExtension.OrderBy(sheet => Regex.Replace(sheet.SheetNumber, @"(\d+)", match => match.Value.PadLeft(10, '0'))).ToList();
        AllSheetName = AllViewsExtension.Select(ex => ex.NameNumber).ToList();
        
        // The collection is emptied and refilled rather than replaced, so the same instance stays
        // in use.
        AllViewsData.Clear();
        foreach (var row in AllViewsExtension)
        {
            AllViewsData.Add(row);
        }
    }
    
    /// <summary>
    /// Same rebuild as ReloadViews but without the AllViewsData filter, so every sheet in the
    /// document is listed.
    /// </summary>
    public void RefreshView()
    {
        AllView = new FilteredElementCollector(Doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList();
        AllViewsExtension.Clear();
        foreach (var sheet in AllView)
        {
            var vex = new ViewExtensionSheet(sheet);
            AllViewsExtension.Add(vex);
        }
        AllViewsExtension = AllViewsExtension.OrderBy(sheet => Regex.Replace(sheet.SheetNumber, @"(\d+)", match => match.Value.PadLeft(10, '0'))).ToList();
        AllSheetName = AllViewsExtension.Select(ex => ex.NameNumber).ToList();
        
        AllViewsData.Clear();
        foreach (var row in AllViewsExtension)
        {
            AllViewsData.Add(row);
        }
    }
    
    public void RefreshSectionViews()
    {
        AllSectionView = new FilteredElementCollector(Doc).OfClass(typeof(View)).Cast<View>()
            .Where(view => view.ViewType == ViewType.Section)
            .ToList();
        AllSectionViewsExt.Clear();
        foreach (var view in AllSectionView)
        {
            var vex = new ViewExtension(view);
            // Only section views with a ViewSheetData value are listed. The sort below and the
            // sheet lookups in SectionMode treat that value as a sheet number.
            if (string.IsNullOrEmpty(vex.ViewSheetData))
            {
                continue;
            }
            AllSectionViewsExt.Add(vex);
        }
        // Sorted by ViewSheetData with the same digit padding, so views fall into natural sheet
        // order. AllViewName stays parallel to this list.
        AllSectionViewsExt = AllSectionViewsExt.OrderBy(sheet => Regex.Replace(sheet.ViewSheetData, @"(\d+)", match => match.Value.PadLeft(10, '0'))).ToList();
        AllViewName = AllSectionViewsExt.Select(ex => ex.View.Name).ToList();
        
        AllSectionViewsData.Clear();
        foreach (var row in AllSectionViewsExt)
        {
            AllSectionViewsData.Add(row);
        }
    }
    
    /// <summary>
    /// Renumbers SelectedSheets in list order, starting from SheetNumber. When SheetNumber has
    /// digits, its numeric part counts up; otherwise its last character counts up.
    /// </summary>
    public void ReNumberMode()
    {
        if (!ReNumber) return;
        using var trans = new Transaction(Doc);
        trans.Start("Change Sheet Number");
        
        // An empty SheetNumber returns with the started transaction uncommitted, and its disposal
        // discards it.
        if (!SheetNumber.Any())
        {
            LanvoRoMessageBox.MyMsgBox.Show("Sheet number is empty!", "LanvoRo Notification!");
            return;
        }
        
        var sheetNum = new string(SheetNumber.Where(char.IsNumber).ToArray());
        // sheetNum keeps only the digits and numberLength their count, which sets the zero
        // padding. "A-01" gives digits "01", width 2 and start 1, and the non-digits form the
        // prefix "A-".
        var numberLength = sheetNum.Length;
        if (sheetNum.Any())
        {
            int firstNumber = int.Parse(sheetNum);
            var onlyLetters = new string(SheetNumber.Where(c => c is < '0' or > '9').ToArray());
            // Range's second argument is a count, so this yields more numbers than there are
            // sheets. The Zip calls below stop at the shorter list and use one number per sheet.
            List<int> numbers = new(Enumerable.Range(firstNumber, SelectedSheets.Count + firstNumber));
            var properties = new List<Parameter>();
            foreach (var sheet in SelectedSheets)
            {
                var sheetProperty = sheet.get_Parameter(BuiltInParameter.SHEET_NUMBER);
                properties.Add(sheetProperty);
            }

            // Every sheet first gets a throwaway number. This frees a final number such as "A-02"
            // even when another selected sheet holds it now, since sheet numbers must be unique in
            // the document.
            properties.Zip(numbers, (a, b) => a.Set($"LanvoRo{b}")).ToList();
            
            try
            {
                // Pads each number with zeros to the typed width: "A-01" with three sheets gives
                // A-01, A-02, A-03. When a number grows wider, for example 10 from "A-1", the zero
                // count goes negative and the string constructor throws. The catch then redoes
                // every sheet without padding (A-1 to A-10).
                properties.Zip(numbers,
                    (a, b) => a.Set(
                        @$"{onlyLetters}{
                            new string('0', numberLength - b.ToString().Length)}{b}")).ToList();
            }
            catch
            {
                properties.Zip(numbers, (a, b) => a.Set(@$"{onlyLetters}{b}")).ToList();
            }
        }
        else
        {
            var cleanedNumber = Regex.Replace(SheetNumber, @"[\]\:{}|;<>?`~[]+", string.Empty);
            if (string.IsNullOrEmpty(cleanedNumber))
            {
                LanvoRoMessageBox.MyMsgBox.Show("Cannot rename the sheets, please check your setting again.", "LanvoRo Notification!");
                return;
            }
            // The last remaining character steps once per sheet, and the rest of SheetNumber is
            // kept as the prefix. "A-A" with three sheets gives A-A, A-B, A-C.
            var lastChar = cleanedNumber.LastOrDefault();
            var prefix = SheetNumber.Remove(SheetNumber.Length - 1);
            List<Parameter> properties = [];
            foreach (var sheet in SelectedSheets)
            {
                var sheetProperty = sheet.get_Parameter(BuiltInParameter.SHEET_NUMBER);
                properties.Add(sheetProperty);
            }
            var letters = new List<char>();
            for (var i = 0; i < SelectedSheets.Count; i++)
            {
                letters.Add(lastChar++);
            }
        
            // Same throwaway numbering as the digit case, so the final numbers cannot clash with
            // those held by other selected sheets.
            properties.Zip(letters, (a, b) => a.Set($"LanvoRo{b}")).ToList();
        
            try
            {
                // A failure shows its message and returns before the commit, so disposal discards
                // all renumbering, including the throwaway numbers.
                properties.Zip(letters, (a, b) => a.Set($"{prefix}{b}")).ToList();
            }
            catch (Exception e)
            {
                LanvoRoMessageBox.MyMsgBox.Show(e.Message, "LanvoRo Notification!");
                return;
            }
        }
        trans.Commit();
    }

    /// <summary>
    /// Renumbers every section view placed on the sheets that the selected section views belong to,
    /// not only the selected views. Sheets are taken in semi-numeric order, and views within a
    /// sheet in the order GetAllPlacedViews returns them.
    /// </summary>
    public void SectionMode()
    {
        var vList = new List<View>();
        var numberList = SelectedSectionViewsExtension.Select(ex => ex.ViewSheetData).Distinct().ToList();
        var sheets = new FilteredElementCollector(Doc).OfClass(typeof(ViewSheet)).WhereElementIsNotElementType().Cast<ViewSheet>()
            .Where(sheet => numberList.Contains(sheet.SheetNumber)).OrderBy(sheet => sheet.SheetNumber, new SemiNumericComparer()).ToList();
        foreach (var sheet in sheets)
        {
            var placedViews = sheet.GetAllPlacedViews();
            foreach (var viewId in placedViews)
            {
                if (Doc.GetElement(viewId) is not View view) continue;
                if (view.ViewType != ViewType.Section) continue;
                vList.Add(view);
            }
        }

        // With nothing to renumber, the method leaves before any transaction opens.
        if (!vList.Any())
        {
            LanvoRoMessageBox.MyMsgBox.Show("No Section Views in your selected sheets", "LanvoRo Notification!");
            return;
        }

        using var trans = new Transaction(Doc);
        trans.Start("ReSymbol Section View");
        var digits = new string(SectionSymbol.Where(char.IsNumber).ToArray());
        var onlyLetters = new string(SectionSymbol.Where(c => c is < '0' or > '9').ToArray());
        // Digits in SectionSymbol: the number counts up across all collected views. "A1" gives
        // A1M, A2M and so on, or A1-A1M with Ext. The trailing M keeps these interim values apart
        // from the final ones.
        if (digits.Any()) // Case 1
        {
            var num = int.Parse(digits);

            foreach (var view in vList)
            {
                var i = num++;
                
                var temp = Ext ? $"{onlyLetters}{i}-{onlyLetters}{i}M" : $"{onlyLetters}{i}M";
                view.get_Parameter(BuiltInParameter.VIEWER_DETAIL_NUMBER).Set(temp);
                view.get_Parameter(BuiltInParameter.VIEW_NAME).Set($"{SectionName} {temp}");
            }
        }
        else // Case 2
        {
            // Letters only: the last character steps through the alphabet, with the other letters
            // as prefix. On reaching Z it stays Z and a second letter counts up from A, so "Y"
            // gives Y, Z, ZA, ZB.
            var lastChar = SectionSymbol.LastOrDefault();
            var startChar = 'A';
            var prefix = onlyLetters.Remove(onlyLetters.Length - 1);
            foreach (var view in vList)
            {
                var letter = "";
                if (lastChar == '[') letter = $"Z{startChar++}";
                else letter = (lastChar++).ToString();

                var temp = Ext ? $"{prefix}{letter}-{prefix}{letter}M" : $"{prefix}{letter}M"; 
                view.get_Parameter(BuiltInParameter.VIEWER_DETAIL_NUMBER).Set(temp);
                view.get_Parameter(BuiltInParameter.VIEW_NAME).Set($"{SectionName} {temp}");
            }
        }

        // Second pass drops the last character, the M, from both name and detail number, giving
        // for example A1 and "SECTION A1". Final values are written only after every view has left
        // its old value, so values swapped between views do not collide. The description is
        // cleared, so the sheet title falls back to the view name.
        foreach (var view in vList)
        {
            var tempTitle = view.Name;
            var title = tempTitle.Remove(tempTitle.Length - 1);
            var tempId = view.get_Parameter(BuiltInParameter.VIEWER_DETAIL_NUMBER).AsString();
            var id = tempId.Remove(tempId.Length - 1);
            view.get_Parameter(BuiltInParameter.VIEWER_DETAIL_NUMBER).Set(id);
            view.get_Parameter(BuiltInParameter.VIEW_NAME).Set(title);
            view.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).Set(string.Empty);
        }

        trans.Commit();
    }

    
    
    /// <summary>
    /// Renumbers only the selected section views, grouped by ViewSheetData. Numbering restarts from
    /// SectionSymbol in each group, while the counter in the view names runs on across all groups.
    /// </summary>
    public void SectionModePerSheet()
    {
        if (!SelectedSectionViewsExtension.Any())
        {
            LanvoRoMessageBox.MyMsgBox.Show("No Section Views are available", "LanvoRo Notification!");
            return;
        }
        
        var groupsBySheet = SelectedSectionViewsExtension.GroupBy(ext => ext.ViewSheetData)
            .Select(g => g.ToList()).ToList();
        using var trans = new Transaction(Doc);
        trans.Start("ReSymbol Section View");
        var digits = new string(SectionSymbol.Where(char.IsNumber).ToArray());
        var onlyLetters = new string(SectionSymbol.Where(c => c is < '0' or > '9').ToArray());
        var viewCounter = 1;
        foreach (var viewExtensions in groupsBySheet)
        {
            if (digits.Any()) // Case 1
            {
                var num = int.Parse(digits);
                // First throws when no sheet has this number.
                var groupSheet = new FilteredElementCollector(Doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>()
                    .First(sheet => sheet.SheetNumber == viewExtensions.First().ViewSheetData);
                var placedViews = groupSheet.GetAllPlacedViews().ToList();
                var allPlacedViewNumbers = new List<string>();
                // Collects the detail numbers of the sheet's non-section views. Section views are
                // skipped, so their own current numbers never count as taken.
                foreach (var viewId in placedViews)
                {
                    if (Doc.GetElement(viewId) is not View view) continue;
                    if (view.ViewType == ViewType.Section) continue;
                    allPlacedViewNumbers.Add(view.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).AsString());
                }

                foreach (var viewExtension in viewExtensions)
                {
                    var view = viewExtension.View;
                    var detailNumber = Ext ? $"{onlyLetters}{num}-{onlyLetters}{num}" : $"{onlyLetters}{num}"; 
                    
                    // When a candidate is already used on this sheet, the user is asked. Yes stops
                    // numbering the rest of this group and moves on. Any other answer returns
                    // without commit, so disposal discards every change made so far.
                    if (allPlacedViewNumbers.Contains(detailNumber))
                    {
                        var msgResult = LanvoRoMessageBox.MyMsgBox.Show(
                            $"The detail number already exists in sheet {viewExtension.ViewSheetData}, do you want to skip?\n" + 
                            "Yes = SKIP\n" + "No = STOP", string.Empty,
                            System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.None);
                        if (msgResult == System.Windows.MessageBoxResult.Yes) break;
                        return;
                    }
                    
                    // The detail number gets TempSuffix and the description gets the plain value:
                    // "A1" with Ext off gives A1M and "SECTION A1".
                    view.get_Parameter(BuiltInParameter.VIEWER_DETAIL_NUMBER).Set(detailNumber + TempSuffix);
                    view.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).Set($"{SectionName} {detailNumber}");
                    num++;
                }
            }
            else // Case 2
            {
                // Letters only: the last character steps once per view and restarts from
                // SectionSymbol in each group.
                var lastChar = SectionSymbol.LastOrDefault();
                var prefix = onlyLetters.Remove(onlyLetters.Length - 1);
                foreach (var viewExtension in viewExtensions)
                {
                    var view = viewExtension.View;
                    var detailNumber = Ext ? $"{prefix}{lastChar}-{prefix}{lastChar}" : $"{prefix}{lastChar}";

                    view.get_Parameter(BuiltInParameter.VIEWER_DETAIL_NUMBER).Set($"{detailNumber}{TempSuffix}");
                    view.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).Set($"{SectionName} {detailNumber}");
                    lastChar++;
                }
            }

            foreach (var viewExtension in viewExtensions)
            {
                var view = viewExtension.View;
                var tempSheetNumber = viewExtension.ViewSheetData;
                // Names carry the running counter and the sheet number: counter 3 on sheet A-01
                // gives "SECTION 3-(A-01)M", which the next pass trims.
                string sheetNumber = $"-({tempSheetNumber})";
                if (string.IsNullOrEmpty(tempSheetNumber)) sheetNumber = string.Empty;
                view.get_Parameter(BuiltInParameter.VIEW_NAME).Set($"{SectionName} {viewCounter++}{sheetNumber}{TempSuffix}");
            }
            
            // Strips TempSuffix from name and detail number as in SectionMode, from a detail number
            // only where it carries it, so views skipped above keep theirs. The description
            // set above is kept.
            foreach (var viewExtension in viewExtensions)
            {
                var view = viewExtension.View;
                var tempTitle = view.Name;
                var title = tempTitle.Remove(tempTitle.Length - 1);
                var tempId = view.get_Parameter(BuiltInParameter.VIEWER_DETAIL_NUMBER).AsString();
                var id = tempId.EndsWith(TempSuffix) ? tempId.Remove(tempId.Length - 1) : tempId;
                view.get_Parameter(BuiltInParameter.VIEWER_DETAIL_NUMBER).Set(id);
                view.get_Parameter(BuiltInParameter.VIEW_NAME).Set(title);
            }
        }

        trans.Commit();
    }

    /// <summary>
    /// Names sheets after the views placed on them, joined with LinkValue plus a space. Views "Plan
    /// 1" and "Plan 2" with "/" give "Plan 1/ Plan 2".
    /// </summary>
    public void ReNameModeByViewNames()
    {
        if (!SheetName) return;
        var allViewsCollection = new List<Element>();
        var sheetCollections = new List<ViewSheet>();
        string specialChar = @"\[{}[]|;<>?`~]\";
        
        foreach(var sheet in SelectedSheets)
        {
            var placedViewIds = sheet.GetAllPlacedViews();
            if (!placedViewIds.Any()) continue;
            foreach (var viewId in placedViewIds)
            {
                var view = Doc.GetElement(viewId);
                if (view.Name.Any(c => specialChar.Contains(c)))
                {
                    LanvoRoMessageBox.MyMsgBox.Show("Skip View Name: " + view.Name + System.Environment.NewLine + "Name cannot contain any of the following characters:\\n[{}[]|;<>?`~]\\nor any of the non-printable characters.", "LanvoRo Notification!");
                    continue;
                }
                allViewsCollection.Add(view);
            }
            // Sheets without placed views are skipped before this Add and get no name. The Zip
            // below pairs the remaining sheets with names by position, so sheets that end up with
            // no group of views are dropped first.
            sheetCollections.Add(sheet);
        }
        // Legends, schedules, panel schedules and undefined views are left out. The rest are
        // grouped by their viewport's sheet number, in order of first appearance.
        var groupsBySheet = allViewsCollection.Cast<View>().Where(view => view.ViewType != ViewType.Undefined && view.ViewType != ViewType.Legend && view.ViewType != ViewType.Schedule && view.ViewType != ViewType.PanelSchedule)
            .GroupBy(view => view.get_Parameter(BuiltInParameter.VIEWPORT_SHEET_NUMBER).AsString()).Select(grp => grp.ToList()).ToList();
        sheetCollections = sheetCollections.Where(sheet => groupsBySheet.Any(views =>
            views[0].get_Parameter(BuiltInParameter.VIEWPORT_SHEET_NUMBER).AsString() == sheet.SheetNumber)).ToList();
        using var trans = new Transaction(Doc);
        trans.Start("Rename Sheet");
        List<string> viewNames = [];
        foreach (var views in groupsBySheet)
        { 
            string joinString = string.Join(LinkValue + " ", views.Select(view => view.Name));
            viewNames.Add(joinString);
        }

        try
        {
            // Zip stops at the shorter list. A failed assignment shows its message, and names
            // already set are still committed.
            sheetCollections.Zip(viewNames, (sheet, name) => sheet.Name = name).ToList();
        }

        catch (Exception e)
        {
            LanvoRoMessageBox.MyMsgBox.Show(e.Message, "LanvoRo Notification!");
        }

        trans.Commit();
    }
    
    /// <summary>
    /// Names each selected sheet from its placed views. The Title on Sheet value (VIEW_DESCRIPTION)
    /// is preferred over the view name.
    /// </summary>
    public void ReNameMode() 
    {
        if (!SheetName) return;
        using var trans = new Transaction(Doc);
        trans.Start("Rename Sheet");
        // A view whose name contains any character of this set is skipped with a message.
        string specialChar = @"\[{}[]|;<>?`~]\";
        foreach(var sheet in SelectedSheets)
        {
            var elemCollection = new List<Element>(); 
            var placedViewIds = sheet.GetAllPlacedViews();
            if (placedViewIds.Any())
            {
                foreach (var viewId in placedViewIds)
                {
                    var view = Doc.GetElement(viewId);
                    if (view.Name.Any(c => specialChar.Contains(c)))
                    {
                        LanvoRoMessageBox.MyMsgBox.Show("Skip View Name: " + view.Name + System.Environment.NewLine + "Name cannot contain any of the following characters:\\n[{}[]|;<>?`~]\\nor any of the non-printable characters.", "LanvoRo Notification!");
                        continue;
                    }
                    elemCollection.Add(view);
                }
            }
            // A sheet left with no usable views keeps its name and is reported on its own.
            if (!elemCollection.Any())
            {
                LanvoRoMessageBox.MyMsgBox.Show("Unable to rename an empty sheet!" + "\n" + sheet.SheetNumber + " - " + sheet.Name, "LanvoRo Notification!");
                continue;
            }
            // One view: its title on sheet, or its name when the title is empty.
            if (elemCollection.Count == 1)
            {
                var title = elemCollection.First().get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).AsString();
                if (string.IsNullOrEmpty(title))
                {
                    sheet.Name = elemCollection.First().Name;
                }
                else
                {
                    sheet.Name = title;
                }
                continue;
            }
            var views = elemCollection.Cast<View>().ToList();
            // All views of one type: the titles are joined with LinkValue plus a space, but a
            // single empty title switches the whole join to view names.
            if (views.All(el => el.ViewType == views.First().ViewType))
            {
                var titleName = views.Select(view => view.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).AsString())
                    .ToList();
                if (titleName.Any(string.IsNullOrEmpty))
                {
                    sheet.Name = string.Join(LinkValue + " ", views.Select(view => view.Name));
                }
                else
                {
                    sheet.Name = string.Join(LinkValue + " ", titleName);
                }
            }
            else
            {
                // Mixed types: only the first view that is not a schedule, panel schedule or
                // undefined is used. Its title becomes the sheet name or, when empty, the name of
                // the first placed view, which may be a different view.
                var temp = views.Where(view =>
                    view.ViewType != ViewType.Undefined && view.ViewType != ViewType.Schedule &&
                    view.ViewType != ViewType.PanelSchedule).ToList();
                var tempValue = temp.First().get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).AsString();
                if (string.IsNullOrEmpty(tempValue))
                {
                    sheet.Name = elemCollection.First().Name;
                    continue;
                }
                        
                sheet.Name = tempValue;
            }
        }
        trans.Commit();
    }
    
    /// <summary>
    /// The sheet named by TargetSheet is the source, and its legends and schedules are placed on
    /// every other selected sheet. The name maps to a sheet by index because AllSheetName and
    /// AllViewsExtension are built in the same order. A name missing from the list gives index -1,
    /// and the indexer throws.
    /// </summary>
    public void CopyLsMode()
    {
        using var trans = new Transaction(Doc, "Copy Legend Schedules");
        trans.Start();
        var sourceSheet = AllViewsExtension[AllSheetName.IndexOf(TargetSheet)].View;
        if (Legend) CopyLegends(sourceSheet);
        if (Schedule) CopySchedules(sourceSheet);
        
        trans.Commit();
    }
    
    private void CopyLegends(ViewSheet targetSheet)
    {
        // Legend viewports are found by the VIEW_FAMILY text "Legend". Each is recreated at the
        // same box centre on every sheet, so the layout matches the source.
        var allViewports = new FilteredElementCollector(Doc, targetSheet.Id).OfClass(typeof(Viewport)).Cast<Viewport>()
            .Where(vp => vp.get_Parameter(BuiltInParameter.VIEW_FAMILY)?.AsString() == "Legend").ToList();
        
        var idList = allViewports.Select(vp => vp.ViewId).ToList();
        var posList = allViewports.Select(vp => vp.GetBoxCenter()).ToList();

        foreach (var sheet in SelectedSheets)
        {
            // The source itself is skipped, matched by sheet number.
            if (sheet.SheetNumber == targetSheet.SheetNumber) continue;
            try
            {
               // Viewport.Create runs once per legend. A failure ends this sheet's copying with a
               // message, and the loop moves to the next sheet.
               idList.Zip(posList, (id, pos) => Viewport.Create(Doc, sheet.Id, id, pos)).ToList();
            }
            catch (Exception e)
            {
                LanvoRoMessageBox.MyMsgBox.Show("Cannot copy legends to the sheet \"" + sheet.Name + "\":\n" + e.Message, "LanvoRo Notification!");
            }
        }
    }
    
    private void CopySchedules(ViewSheet targetSheet)
    {
        // Title-block revision schedules are left out. Every other schedule instance is placed at
        // its source Point on each other selected sheet.
        var allSchedule = new FilteredElementCollector(Doc, targetSheet.Id).OfClass(typeof(ScheduleSheetInstance))
            .Cast<ScheduleSheetInstance>()
            .Where(si => !si.IsTitleblockRevisionSchedule)
            .ToList();
        
        var idList = allSchedule.Select(s => s.ScheduleId).ToList();
        var posList = allSchedule.Select(s => s.Point).ToList();

        foreach (var sheet in SelectedSheets)
        {
            if (sheet.SheetNumber == targetSheet.SheetNumber) continue;
            try
            {
                idList.Zip(posList, (id, pos) => ScheduleSheetInstance.Create(Doc, sheet.Id, id, pos)).ToList();
            }
            catch (Exception e)
            {
                LanvoRoMessageBox.MyMsgBox.Show("The sheet " + "\"" + targetSheet.Name + "\"" + " contains a " + e.Message, "LanvoRo Notification!");
                break;
            }
        }
    }

    /// <summary>
    /// Writes a running integer into the "No." parameter of SelectedSheets in list order. The
    /// shared parameter is created first when the first sheet lacks it. With SheetList set, a
    /// sheet-list schedule of No., Sheet Number and Sheet Name is also built.
    /// </summary>
    public void SheetOrdinalNumber()
    {
        ViewSchedule schedule = null;
        using var trans = new Transaction(Doc);
        trans.Start("Create Share Parameter");
        if (OrdinalNumber)
        {
            var parameterName = "No.";
            var property = SelectedSheets.FirstOrDefault().LookupParameter(parameterName);
            if (property == null)
            {
                var sharedParameter = new SharedParameter();
                sharedParameter.CreateSharedParameter(UiDoc, "SheetOrdinalNumber.txt", "OrdinalNumber", parameterName,
                    SpecTypeId.Int.Integer, BuiltInCategory.OST_Sheets);
            }
            
            // Starts one below RealOrdinalNumber because the loop increments before each Set. A
            // value of 5 with three sheets writes 5, 6, 7.
            var temp = RealOrdinalNumber;
            temp--;
            
            // These hold the last sheet's parameters after the loop. The schedule code uses only
            // their Ids to pick fields.
            Parameter ordinalParameter = null;
            Parameter sheetNumberParameter = null;
            Parameter sheetNameParameter = null;
            foreach (var sheet in SelectedSheets)
            {
                temp++;
                ordinalParameter = sheet.LookupParameter(parameterName);
                sheetNumberParameter = sheet.get_Parameter(BuiltInParameter.SHEET_NUMBER);
                sheetNameParameter = sheet.get_Parameter(BuiltInParameter.SHEET_NAME);
                ordinalParameter.Set(temp);
            }
 
            if (SheetList)
            {
                var scheduleName = "SHEET LIST";
                // An existing "SHEET LIST" schedule is left as it is: the numbers are committed
                // and the method returns without opening it.
                schedule = new FilteredElementCollector(Doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().FirstOrDefault(el => el.Name == scheduleName);
                if (schedule != null)
                {
                    trans.Commit();
                    return; 
                }
                schedule = ViewSchedule.CreateSheetList(Doc);
                schedule.Name = scheduleName;
  
                var parameters = new List<Parameter>
                {
                    ordinalParameter, sheetNumberParameter, sheetNameParameter
                };
                ScheduleSortGroupField sf = null;
                var scheduleFields = schedule.Definition.GetSchedulableFields();
                IList<ScheduleField> scheduledFields = new List<ScheduleField>();

                // Adds each schedulable field whose ParameterId matches one of the three
                // parameters. The Sheet Number field also becomes the sort key.
                foreach (var field in scheduleFields)
                {
                    if (CheckField(field, parameters))
                    {
                        var newField = schedule.Definition.AddField(field);
                        scheduledFields.Add(newField);
                        if (field.ParameterId == sheetNumberParameter.Id)
                        {
                            sf = new ScheduleSortGroupField(newField.FieldId);
                            schedule.Definition.AddSortGroupField(sf);
                        }
                    }
                }

                schedule.Definition.SetSortGroupField(0, sf);
                var parameterIds = parameters.Select(p => p.Id).ToList();
                // Field order follows the parameters list, giving No., Sheet Number, Sheet Name
                // regardless of the order in which the fields were found.
                scheduledFields = scheduledFields.OrderBy(f => parameterIds.IndexOf(f.ParameterId)).ToList();
                schedule.Definition.SetFieldOrder(scheduledFields.Select(field => field.FieldId).ToList());
            }
        }
        trans.Commit();
        // The new schedule is opened only after the commit, outside the transaction.
        if (SheetList && schedule != null)
        {
            UiDoc.ActiveView = schedule;
        }
    }
    
    /// <summary>
    /// Moves each viewport title on SelectedSheets to a set gap above or below its viewport,
    /// aligned left, centre or right. It can also resize the title line first.
    /// </summary>
    public void AdjustViewTitlePosition()
    {
        if (!MoveTitleMode) return;
        using var trans = new Transaction(Doc, "Adjust View Title");
        trans.Start();
        
        // Revit works in feet, so millimetre values are divided by 304.8: the default offset of 10
        // is about 0.0328 ft. The title line is 10 mm plus 3 mm per character.
        var offsetUnit = OffsetViewTitleValue / 304.8;
        var lengthUnit = 10 / 304.8;
        var charUnit = 3 / 304.8;
        
        foreach (var sheet in SelectedSheets)
        {
            var viewports = sheet.GetAllViewports();
            foreach (var vpId in viewports)
            {
                if (Doc.GetElement(vpId) is not Viewport viewport)
                {
                    continue;
                }
                if (Doc.GetElement(viewport.ViewId) is not View view)
                {
                    continue;
                }
                var vpOutline = viewport.GetBoxOutline();
                var vpMin = vpOutline.MinimumPoint;
                // vpMin keeps the real box-outline corner because LabelOffset is measured from it.
                // viewportMin and viewportMax may be replaced below by the crop rectangle.
                var viewportMin = vpOutline.MinimumPoint;
                var viewportMax = vpOutline.MaximumPoint;
                var viewportCentre = (viewportMin + viewportMax) / 2.0;
                var viewportWidthInSheet = viewportMax.X - viewportMin.X;
                
                // Override when crop box active
                if (view.CropBoxActive && view.CropBoxVisible)
                {
                    // Crop box size is in model feet, and dividing by the view scale gives the
                    // size on the sheet: a 5 ft crop at 1:50 is 0.1 ft. The rectangle is centred
                    // on the box centre.
                    var cropBox = view.CropBox;
                    var cropWidth  = (cropBox.Max.X - cropBox.Min.X) / view.Scale;
                    var cropHeight = (cropBox.Max.Y - cropBox.Min.Y) / view.Scale;

                    var vpCenter = viewport.GetBoxCenter();

                    viewportMin = new XYZ(vpCenter.X - cropWidth / 2.0,
                        vpCenter.Y - cropHeight / 2.0,
                        0);
                    viewportMax = new XYZ(vpCenter.X + cropWidth / 2.0, vpCenter.Y + cropHeight / 2.0,
                        0);

                    viewportCentre = vpCenter;
                    viewportWidthInSheet = cropWidth;
                }
                
                // Check Adjust View Line Length
                if (AdjustLineLength)
                {
                    // Index 1 sizes the line to the viewport width. Index 0 sizes it to the text:
                    // name "Level 1" (7 characters) plus detail number "3" gives 10 + 8 × 3 = 34
                    // mm. A missing detail number counts as one character.
                    if (TitleLineLengthIndex == 1)
                    {
                        // length to Viewport
                        viewport.LabelLineLength = viewportWidthInSheet;
                    }
                    else if (TitleLineLengthIndex == 0)
                    {
                        // length to ViewName
                        var characterCount = view.Name.Length;
                        var detailNumber = viewport.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER)?.AsString() ?? "1";
                        characterCount += detailNumber.Length;
                        var nameLength = lengthUnit + characterCount * charUnit;
                        viewport.LabelLineLength = nameLength;
                    }
                }
                
                // The label outline is read after any line-length change, so its width reflects
                // the new length.
                var lo = viewport.GetLabelOutline();
                var loMin = lo.MinimumPoint; 
                var loMax = lo.MaximumPoint;
                var loCentre = (loMin + loMax) / 2.0;
                var titleWidthInSheet = loMax.X - loMin.X;

                // The title stays on its current side: above when its centre is above the viewport
                // centre, otherwise below.
                var aboveViewport = loCentre.Y > viewportCentre.Y;
                double finalY;
                if (aboveViewport)
                {
                    finalY = viewportMax.Y + offsetUnit;
                }
                else
                {
                    finalY = viewportMin.Y - offsetUnit;
                }

                // AlignPosition 0 lines up left edges, 1 centres the title and 2 lines up right
                // edges. Any other value keeps the left alignment.
                var finalX = viewportMin.X;
                switch (AlignPosition)
                {
                    case 0:
                        finalX = viewportMin.X;
                        break;
                    case 1:
                        finalX = viewportCentre.X - titleWidthInSheet / 2.0;
                        break;
                    case 2:
                        finalX = viewportMax.X - titleWidthInSheet;
                        break;
                }
                
                // Turns the target position into an offset from vpMin.
                var finalOffset = new XYZ(finalX - vpMin.X, finalY - vpMin.Y, 0);
                viewport.LabelOffset = finalOffset;
            }
        }
        trans.Commit();
    }
    #endregion

    #region METHODS
    /// <summary>
    /// Returns true when the field's ParameterId equals that of any given parameter. An exception
    /// on any parameter ends the search with false.
    /// </summary>
    private bool CheckField(SchedulableField field, List<Parameter> parameters)
    {
        foreach (var parameter in parameters)
        {
            try
            {
                if (parameter.Id == field.ParameterId) return true;
            }
            catch
            {
                return false;
            }
        }

        return false;
    }

    #endregion

    #region CONFIG

    /// <summary>
    /// Only six option values are saved, as indented JSON at the AppConfig path, and the file is
    /// overwritten each time.
    /// </summary>
    public void SaveSetting()
    {
        var info = new SheetJsonClass();
        info.SheetNumber = SheetNumber;
        info.SectionName = SectionName;
        info.SectionSymbol = SectionSymbol;
        info.LinkValue = LinkValue;
        info.Ext = Ext;
        info.SeVtVisibility = SeVtVisibility;

        var json = JsonConvert.SerializeObject(info, Formatting.Indented);
        File.WriteAllText(AppConfig.Instance.Paths.SheetAssistant, json); 
    }

    /// <summary>
    /// File.ReadAllText throws when the settings file does not exist, and nothing here catches it.
    /// Loaded values replace the current ones, but only SectionSymbol raises a change notification.
    /// </summary>
    public void ReadSetting()
    {
        var json = File.ReadAllText(AppConfig.Instance.Paths.SheetAssistant);
        var settings = JsonConvert.DeserializeObject<SheetJsonClass>(json);
        SheetNumber = settings.SheetNumber;
        SectionName = settings.SectionName;
        SectionSymbol = settings.SectionSymbol;
        LinkValue = settings.LinkValue;
        SeVtVisibility = settings.SeVtVisibility;
        Ext = settings.Ext;
    }

    #endregion
}
