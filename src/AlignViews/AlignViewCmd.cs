/*
 * Opens the align views dialog over the main window and wraps all its edits in one transaction
 * group, so they form a single undo step. A waiting window stays up while the view model and
 * dialog are built and is closed before the modal dialog opens. If the dialog returns false, the
 * group is disposed without being assimilated, which rolls back its transactions; otherwise they
 * are merged. Errors are shown through ShowError.
 */
using System;
using System.Windows;
using LanvoRo.LanvoRoMessageBox;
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
    public class AlignViewCmd : IExternalCommand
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
                    transGr.Start("AlignViewTransGr");
                    var viewModel = new AlignViewVm(uiapp);
                    var alignViewWd = new AlignViewWd(viewModel);
                    // Setting the owner to the main window handle keeps the dialog in front of the
                    // main window and tied to it.
                    new WindowInteropHelper(alignViewWd)
                    {
                        Owner = revitWindow
                    };
                    waitingWindow.Close();
                    var dialogResult = alignViewWd.ShowDialog();
                    if (dialogResult == false) return Result.Cancelled;
                    transGr.Assimilate();
                }
            }
            catch (Exception exception)
            {
                // Closed here as well, because the exception may come before the close above.
                waitingWindow.Close();
                new ShowError(exception);
                return Result.Failed;
            }
            // Runs only after a confirmed dialog; an error or a cancelled dialog skips it.
            new PluginActivityService(uiapp, "Align View");
            return Result.Succeeded;
        }
    }
}
