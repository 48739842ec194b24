/*
 * The LanvoRo Pass button: shows the stored licence key, partly masked, with what the licence
 * service says of it now, and offers to deactivate it on this computer. On the service's
 * deactivation the licence file is deleted; the panel changes after Revit restarts.
 */
using System.IO;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.LanvoRoMessageBox;

namespace LanvoRo.LemonSqueezy;

[Transaction(TransactionMode.Manual)]
public class LicManagerLsCmd : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            var license = CheckLocalLicense.ReadLicense();
            if (license == null)
            {
                MyMsgBox.Show("No LanvoRo Pass is activated on this computer.", "LanvoRo Notification!");
                return Result.Cancelled;
            }

            var answer = CheckLocalLicense.Validate(license);
            var status = answer["license_key"]?.Value<string>("status") ?? answer.Value<string>("error");
            var key = license.LicenseKey ?? string.Empty;
            var masked = key.Length > 4 ? new string('*', key.Length - 4) + key[^4..] : key;
            var choice = MyMsgBox.Show($"Licence key: {masked}\nStatus: {status}\n\nDeactivate it on this computer?",
                "LanvoRo Pass", MessageBoxButton.YesNo, MessageBoxImage.None);
            if (choice != MessageBoxResult.Yes) return Result.Cancelled;

            var result = CheckLocalLicense.Deactivate(license);
            if (result.Value<bool?>("deactivated") != true)
            {
                MyMsgBox.Show("The licence was not deactivated: " + result.Value<string>("error"), "LanvoRo Notification!");
                return Result.Failed;
            }

            File.Delete(AppConfig.Instance.Paths.AccessLicenseLsFilePath);
            MyMsgBox.Show("LanvoRo Pass is deactivated on this computer. The LanvoRo panel changes after Revit restarts.",
                "LanvoRo Notification!");
        }
        catch (Exception ex)
        {
            MyMsgBox.Show("The licence service could not be reached: " + ex.Message, "LanvoRo Notification!");
            return Result.Failed;
        }

        return Result.Succeeded;
    }
}
