/*
 * The add-in's configuration, one instance for the whole add-in. Creating it makes sure the
 * add-in's folder under LocalAppData exists, since AppPaths creates nothing and the settings and
 * the activity log are written there. Only IconWindow touches WPF, so the view models that read
 * the paths stay usable without a window.
 */
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LanvoRo;

public class AppConfig : AppConfigBase
{
    public static AppConfig Instance { get; } = new();

    public static string AssemVersion => Assembly.GetExecutingAssembly().GetName().Version?.ToString();

    private AppConfig()
    {
        Directory.CreateDirectory(Paths.AppFolderPath);
    }

    public override string AppName => "LanvoRo";

    /// <summary>
    /// Also the add-in's root namespace: the licence button's class name is built from it.
    /// </summary>
    public override string RibbonName => "LanvoRo";

    /// <summary>
    /// The buttons' help file, attached only when one is installed beside the DLL.
    /// </summary>
    public string HelperPath
    {
        get
        {
            var helpFile = Path.Combine(DllFolder, "LanvoRo.chm");
            return File.Exists(helpFile) ? helpFile : null;
        }
    }

    public string DonateWeb => "https://plugins.example/donate/";

    /// <summary>
    /// Where the LanvoRo Pass licence key is bought.
    /// </summary>
    public string PurchaseWeb => "https://plugins.example/pass/";

    /// <summary>
    /// The licence service (Lemon Squeezy's licence API): activate, validate and deactivate.
    /// </summary>
    public string LicenseApi => "https://api.lemonsqueezy.com/v1/licenses/";

    public ImageSource IconWindow => new BitmapImage(new Uri(Path.Combine(ImageFolder, "LanvoRo_Logo_32.png")));
}
