/*
 * Shows a modal window of localized texts and link buttons, plus the command that opens it over
 * Revit's main window. Addresses go to the shell so the default browser opens them, and OpenUrl
 * turns a launch failure into a message.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Navigation;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.Localization;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace LanvoRo.About;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
        Icon = AppConfig.Instance.IconWindow;
        SetupLanguage();
    }

    /// <summary>
    /// Must run after InitializeComponent, because the named controls it writes to are created
    /// there.
    /// </summary>
    private void SetupLanguage()
    {
        Title = TranslationManager.Translate("About_Title", "LanvoRo ♥ U");
        TxtDevelopedBy.Text = TranslationManager.Translate("About_DevelopedBy", "Developed by LANVORO");
        
        TxtDescription.Text = TranslationManager.Translate("About_Description", "Simplify basic Revit workflows");
        BtnContactSupport.Content = TranslationManager.Translate("About_ContactSupport", "Contact Support");
        BtnDonate.Content = TranslationManager.Translate("About_Donate", "♥ Donate");
        BtnDonate.ToolTip = TranslationManager.Translate("About_DonateTip", "Support the developer - Get a code!");
        
        TxtLicenseDesc.Text = TranslationManager.Translate("About_LicenseDesc", "This software is provided free of charge for personal and commercial use");
    }

    private void BtnBuy_Click(object sender, RoutedEventArgs e)
    {
        OpenUrl(AppConfig.Instance.DonateWeb);
    }

    private void BtnContact_OnClick(object sender, RoutedEventArgs e)
    {
        // Starts the shell directly rather than through OpenUrl, so an exception from this launch
        // is not turned into a message here.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = "https://plugins.example/contact/",
            UseShellExecute = true
        });
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        OpenUrl(e.Uri.AbsoluteUri);
        // Marking the event handled stops it from routing further once the shell has opened the
        // address.
        e.Handled = true;
    }

    private void OpenUrl(string url)
    {
        try
        {
            // UseShellExecute must be true for a URL; with the .NET default of false,
            // Process.Start would treat the text as an executable path and throw.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch (System.Exception ex)
        {
            LanvoRoMessageBox.MyMsgBox.Show($"Could not open browser: {ex.Message}");
        }
    }
}

[Transaction(TransactionMode.Manual)]
public class AboutWindowCmd : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        UIApplication uiapp = commandData.Application;
        nint revitWindow = uiapp.MainWindowHandle;

        AboutWindow aboutWindow = new AboutWindow();
        // Making Revit's main window the owner keeps the dialog above it and lets the CenterOwner
        // placement center it there.
        new WindowInteropHelper(aboutWindow).Owner = revitWindow;
        aboutWindow.ShowDialog();

        return Result.Succeeded;
    }
}
