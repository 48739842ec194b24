/*
 * Records one use of a command: the time, the user, the Revit version, the document and the
 * command's name, appended as one tab-separated line to the add-in's activity log.
 */
using System.IO;
using Autodesk.Revit.UI;
using LanvoRo.About;

namespace LanvoRo.LanvoRoConnect;

public class PluginActivityService
{
    public PluginActivityService(UIApplication uiapp, string commandName)
    {
        _ = new AuthService(uiapp);
        var line = string.Join("\t", DateTime.Now.ToString("s"), AuthService.UserName, AuthService.RvtVersion,
            AuthService.DocPath, commandName);
        File.AppendAllText(AppConfig.Instance.Paths.LogFilePath, line + Environment.NewLine);
    }
}
