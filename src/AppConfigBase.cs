/*
 * What every LanvoRo add-in knows of itself: its name, the name of its ribbon tab, and the folders
 * it is installed in. DllFolder is the folder of the add-in's own DLL, and the ribbon's images are
 * read from its Images folder. Paths builds the per-user file paths over this config.
 */
using System.IO;
using LanvoRo.ThisApp;

namespace LanvoRo;

public abstract class AppConfigBase
{
    protected AppConfigBase()
    {
        Paths = new AppPaths(this);
    }

    public abstract string AppName { get; }

    public abstract string RibbonName { get; }

    public AppPaths Paths { get; }

    public string DllFolder => Path.GetDirectoryName(GetType().Assembly.Location);

    public string ImageFolder => Path.Combine(DllFolder, "Images");
}
