/*
 * The Upgrade button: a window where the user pastes the licence key bought on the web, opens the
 * purchase page, and activates the key for this computer through the licence service. Only on the
 * service's success are the key and its instance id written to the licence file; the ribbon checks
 * the licence once, so the panel changes after Revit restarts.
 */
using System.Windows;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.LanvoRoMessageBox;

namespace LanvoRo.LemonSqueezy;

public partial class AllAccessPassWd : Window
{
    public AllAccessPassWd()
    {
        InitializeComponent();
        Icon = AppConfig.Instance.IconWindow;
    }

    private void BtnBuy_Click(object sender, RoutedEventArgs e)
    {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = AppConfig.Instance.PurchaseWeb,
            UseShellExecute = true
        });
    }

    private void BtnActivate_Click(object sender, RoutedEventArgs e)
    {
        var key = LicenseKey.Text.Trim();
        try
        {
            var answer = CheckLocalLicense.Activate(key);
            if (answer.Value<bool?>("activated") != true)
            {
                MyMsgBox.Show("The licence was not activated: " + answer.Value<string>("error"), "LanvoRo Notification!");
                return;
            }

            CheckLocalLicense.WriteLicense(new LocalLicense
            {
                LicenseKey = key,
                InstanceId = answer["instance"]?.Value<string>("id")
            });
            MyMsgBox.Show("LanvoRo Pass is active on this computer. The LanvoRo panel changes after Revit restarts.",
                "LanvoRo Notification!");
            DialogResult = true;
        }
        catch (Exception ex)
        {
            MyMsgBox.Show("The licence service could not be reached: " + ex.Message, "LanvoRo Notification!");
        }
    }
}

[Transaction(TransactionMode.Manual)]
public class AllAccessPassCmd : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var window = new AllAccessPassWd();
        new WindowInteropHelper(window).Owner = commandData.Application.MainWindowHandle;
        window.ShowDialog();
        return Result.Succeeded;
    }
}
