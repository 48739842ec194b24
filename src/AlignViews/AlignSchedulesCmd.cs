/*
 * Opens the schedule alignment dialog, using the same view model as view alignment, inside one
 * transaction group. The group is merged into a single undo step when the dialog is confirmed and
 * rolled back when it returns false. A waiting window covers building the view model and the
 * dialog. Unlike the view command, an exception is rethrown after the waiting window closes, so
 * the activity record is written only when the dialog is confirmed.
 */
using System;
using System.Windows;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.AlignSchs;
using LanvoRo.LanvoRoConnect;
using LanvoRo.WPF;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Transaction = Autodesk.Revit.DB.Transaction;
using System.Windows.Interop;

namespace LanvoRo.AlignViews
{
    [Transaction(TransactionMode.Manual)]
    public class AlignSchedulesCmd : IExternalCommand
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
            var revitWindow = uiapp.MainWindowHandle;
            WaitingWindow waitingWindow = new WaitingWindow();
            waitingWindow.Show();
            try 
            {
                using (TransactionGroup transGr = new TransactionGroup(doc))
                {
                    transGr.Start("AlignScheduleTransGr");
                    // AlignViewVm is shared with the view alignment command; only the window built
                    // on it differs.
                    var viewModel = new AlignViewVm(uiapp);
                    var alignSchsWd = new AlignSchWd(viewModel);
                    // Parents the dialog to the main window so it stays in front of it.
                    new WindowInteropHelper(alignSchsWd)
                    {
                        Owner = revitWindow
                    };
                    waitingWindow.Close();
                    var dialogResult = alignSchsWd.ShowDialog();
                    if (dialogResult == false) return Result.Cancelled;
                    transGr.Assimilate();
                }
            }
            catch (Exception exception)
            {
                // Closed before rethrowing so the waiting window does not stay open while the
                // exception propagates out of Execute.
                waitingWindow.Close();
                throw exception;
            }
            new PluginActivityService(uiapp, "Align Schedules");
            return Result.Succeeded;
        }
    }
}
