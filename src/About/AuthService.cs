/*
 * Copies the Revit login id, user name, version number and active document path into static
 * properties on construction, so they can be read without an instance; each new instance
 * overwrites them.
 */
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace LanvoRo.About;

public class AuthService
{
    public AuthService(Autodesk.Revit.UI.UIApplication uiapp)
    {
        var application = uiapp.Application;
        LoginUserId = application.LoginUserId;
        UserName = application.Username;
        RvtVersion = application.VersionNumber;
        if (uiapp.ActiveUIDocument?.Document != null)
        {
            DocPath = uiapp.ActiveUIDocument.Document.PathName;
        }
        else
        {
            // Without an active document the path gets this fixed text rather than staying empty.
            DocPath = "No Document Open";
        }
    }

    public static string DocPath { get; private set; } = string.Empty;

    public static string RvtVersion { get; private set; } = string.Empty;

    public static string UserName { get; private set; } = string.Empty;

    public static string LoginUserId { get; private set; } = string.Empty;
}
