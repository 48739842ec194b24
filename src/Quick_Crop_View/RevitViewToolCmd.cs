/*
 * Crops the active view to a rectangle the user drags on screen. Execute refuses family documents
 * and then calls PickBox. PickBox checks that the view can be cropped and asks for a box; then, in
 * one transaction, it converts the box corners into the crop box's own frame, keeps the old depth,
 * clears any custom crop shape and applies the new box. A view template is detached for the edit
 * and reattached before commit. Cancelling the pick leaves the view unchanged, and Execute reports
 * success for any non-family document.
 */
using LanvoRo.LanvoRoMessageBox;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Windows;

namespace LanvoRo.Quick_Crop_View
{
    [Transaction(TransactionMode.Manual)]
    public class RevitViewToolCmd : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var uiapp = commandData.Application;
            var uidoc = uiapp.ActiveUIDocument;
            var doc = uidoc.Document;

            if (doc.IsFamilyDocument)
            {
                MyMsgBox.Show("The add-in cannot be used in Family Document!", "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
                return Result.Failed;
            }
            PickBox(uidoc, doc);
            return Result.Succeeded;
        }
        public void PickBox(UIDocument uidoc, Document doc)
        {
            var activeView = doc.ActiveView;
            if (activeView == null)
            {
                MyMsgBox.Show("Không lấy được active view.", "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            // Templates and views without a crop box are refused before the user is asked to pick,
            // so no selection is wasted.
            if (activeView.IsTemplate || activeView.CropBox == null)
            {
                MyMsgBox.Show($"View \"{activeView.Name}\" (Type: {activeView.ViewType}) không hỗ trợ crop.", "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

           
            PickedBox pickedBox = null;
            try
            {
                pickedBox = uidoc.Selection.PickBox(PickBoxStyle.Enclosing, "Select Crop Region ♥");
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Cancelling the pick throws this exception; it is treated as a silent exit, and
                // nothing has changed because no transaction has started yet.
                return;
            }
            catch (Exception ex)
            {
                MyMsgBox.Show("Lỗi khi quét vùng chọn: " + ex.Message, "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            if (pickedBox == null) return;

            try
            {
                using (Transaction t = new Transaction(doc, "Crop Region by PickBox"))
                {
                    t.Start();

                    // 1. Tắt View Template (Bắt buộc phải tắt mới sửa được CropBoxActive)
                    ElementId templateId = activeView.ViewTemplateId;
                    bool hasTemplate = (templateId != ElementId.InvalidElementId);
                    if (hasTemplate)
                    {
                        activeView.ViewTemplateId = ElementId.InvalidElementId;
                    }

                    // 2. Tính toán tọa độ mới (Chuyển đổi World -> View Coordinate)
                    BoundingBoxXYZ currentCropBox = activeView.CropBox;
                    if (currentCropBox == null)
                    {
                        MyMsgBox.Show("Crop box hiện tại không hợp lệ.", "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
                        // Rolling back also undoes the template removal made just above.
                        t.RollBack();
                        return;
                    }

                    // The crop box Transform maps crop-box coordinates to model coordinates, so
                    // its inverse brings the picked model points into the crop box's frame, where
                    // X and Y run across the view.
                    Transform cropTransform = currentCropBox.Transform;
                    Transform viewInverse = cropTransform.Inverse;

                    XYZ v1 = viewInverse.OfPoint(pickedBox.Min);
                    XYZ v2 = viewInverse.OfPoint(pickedBox.Max);

                    // Min and max are recomputed because a box dragged in any direction can give
                    // swapped corners; for example, v1 = (5, 2) and v2 = (1, 8) give X from 1 to 5
                    // and Y from 2 to 8.
                    double minX = Math.Min(v1.X, v2.X);
                    double maxX = Math.Max(v1.X, v2.X);
                    double minY = Math.Min(v1.Y, v2.Y);
                    double maxY = Math.Max(v1.Y, v2.Y);

                    // Giữ lại chiều sâu cũ để tránh crop bị dẹt
                    double minZ = Math.Min(currentCropBox.Min.Z, currentCropBox.Max.Z);
                    double maxZ = Math.Max(currentCropBox.Min.Z, currentCropBox.Max.Z);

                    // Reusing the old Transform changes only the extents, not the orientation of
                    // the crop region.
                    BoundingBoxXYZ newCropBox = new BoundingBoxXYZ
                    {
                        Transform = cropTransform,
                        Min = new XYZ(minX, minY, minZ),
                        Max = new XYZ(maxX, maxY, maxZ)
                    };

                    // 3. Sửa lỗi Crop Region: Xóa shape (hình crop) đang tồn tại nếu có
                    // Vì cập nhật CropBox mà giữ nguyên shape bo góc cũ thì kích thước sẽ bị sai
                    ViewCropRegionShapeManager shapeManager = activeView.GetCropRegionShapeManager();
                    if (shapeManager.CanHaveShape)
                    {
                        shapeManager.RemoveCropRegionShape();
                    }

                    // 4. Bật Crop Visibility & Gán giá trị
                    activeView.CropBoxVisible = true;
                    // The crop must be active for the new extents to cut the view, and making it
                    // visible shows the border so the result can be checked.
                    activeView.CropBoxActive = true;
                    activeView.CropBox = newCropBox;

                    // 5. Khôi phục lại View Template (Nếu có)
                    if (hasTemplate)
                    {
                        // Reattached inside the same transaction, so the view ends with the
                        // template it started with.
                        activeView.ViewTemplateId = templateId;
                    }

                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                // An exception leaves the transaction disposed without commit, which rolls back
                // every change in it, including the template removal.
                MyMsgBox.Show("Lỗi trong quá trình cập nhật Crop Box: " + ex.Message, "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
            }
        }
    }
}
