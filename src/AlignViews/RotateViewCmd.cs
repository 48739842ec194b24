/*
 * Rotates the active view's crop region by a quarter turn. Execute refuses family documents and
 * passes the document to RotateView. RotateView checks that the view allows graphics overrides,
 * finds the crop element with GetCropBoxFor and rotates it inside one transaction, about a
 * vertical axis through the crop box centre. A failed rotation is shown and the command fails.
 */
using System;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using LanvoRo.LanvoRoConnect;
using LanvoRo.LanvoRoMessageBox;

namespace LanvoRo.AlignViews
{
    /// <summary>
    /// Manual mode is needed because RotateView opens and commits its own transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class RotateViewCmd : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, 
            ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;
            if (doc.IsFamilyDocument)
            {
                MyMsgBox.Show("The add-in cannot be used in Family Document!", 
                    "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
                return Result.Failed;
            }

            return RotateView(doc) ? Result.Succeeded : Result.Failed;
        }
        
        private bool RotateView(Document doc)
        {
            try
            {
                var view = doc.ActiveView;
                // Views that do not allow graphics overrides are refused with a message and left
                // unchanged.
                if (!view.AreGraphicsOverridesAllowed())
                {
                    MyMsgBox.Show("Unable to rotate current view", "LanvoRo Notification!",
                        MessageBoxButton.OK, MessageBoxImage.None);
                    return true;
                }
                
                var cropSpace = GetCropBoxFor(view);
                using var trans = new Transaction(doc);
                trans.Start("Rotation");
                var cropBox = view.CropBox;
                // Midpoint of the crop box corners, taken to model coordinates by the box's
                // Transform: for Min (0,0,0) and Max (10,4,0) at the model origin, the axis runs
                // along Z through (5,2,0), and π/2 turns the region 90 degrees counterclockwise
                // about it.
                var origin = cropBox.Transform.OfPoint(0.5 * (cropBox.Max + cropBox.Min));
                var axis = Line.CreateBound(origin, origin + XYZ.BasisZ);
                ElementTransformUtils.RotateElement(doc, cropSpace, axis, Math.PI / 2);
                trans.Commit();
                return true;
            }
            catch (Exception exc)
            {
                // No crop element (a null id) or a refused rotation: the transaction is rolled
                // back and the error shown.
                new ShowError(exc);
                return false;
            }
        }
        
        private ElementId GetCropBoxFor(View view)
        {
            // Finds elements whose ID_PARAM value equals the view's id and returns the first one
            // that is not the view itself, used as its crop element; null when no other element
            // matches.
            var provider = new ParameterValueProvider(new ElementId(BuiltInParameter.ID_PARAM));
            var idRule = new FilterElementIdRule(provider, new FilterNumericEquals(), view.Id);
            var parameterFilter = new ElementParameterFilter(idRule);
            return new FilteredElementCollector(view.Document)
                .WherePasses(parameterFilter).ToElementIds().FirstOrDefault(a => a.ToString() != view.Id.ToString());
        }
    }
}
