/*
 * Declares plain data holders: an empty application class and public fields describing a sheet.
 */
using Autodesk.Revit.UI;
using LanvoRo.ThisApp;

namespace LanvoRo.ThisApp;

public class AppJsonClass
{
}

public class SheetJsonClass
{
    public bool Ext;
    public string LinkValue;
    public string SectionName;
    public string SectionSymbol;
    public string SeVtVisibility;
    public string SheetNumber;
}
