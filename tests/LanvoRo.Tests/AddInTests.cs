/*
 * Checks three per-user add-in services against the temporary folder that TestDocument sets up:
 * the licence check with no licence file, translation lookup with a fallback text, and the
 * activity log that gets one tab-separated line per use.
 */
using System.IO;
using LanvoRo.LanvoRoConnect;
using LanvoRo.LemonSqueezy;
using LanvoRo.Localization;
using Xunit;

namespace LanvoRo.Tests;

public class AddInTests
{
    [Fact]
    public void CheckLicenseAndLogin_IsFalseWithoutALicenceFile()
    {
        Assert.False(File.Exists(AppConfig.Instance.Paths.AccessLicenseLsFilePath));
        Assert.False(CheckLocalLicense.CheckLicenseAndLogin());
    }

    [Fact]
    public void Translate_TakesTheLanguageFileTextElseTheFallback()
    {
        var path = AppConfig.Instance.Paths.LanguageFilePath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Only Panel_About is written, so the second lookup finds no entry and must return its
        // fallback text.
        File.WriteAllText(path, """{ "Panel_About": "Giới thiệu" }""");

        Assert.Equal("Giới thiệu", TranslationManager.Translate("Panel_About", "About"));
        Assert.Equal("Contact Support", TranslationManager.Translate("About_ContactSupport", "Contact Support"));
    }

    [Fact]
    public void PluginActivityService_AppendsOneLinePerUse()
    {
        var t = new TestDocument();
        _ = new PluginActivityService(t.UiApp, "Align View");
        _ = new PluginActivityService(t.UiApp, "Section");

        var lines = File.ReadAllLines(AppConfig.Instance.Paths.LogFilePath);
        // lines[^2] and lines[^1] are the last two lines, so the two constructions above must
        // append in call order.
        Assert.EndsWith("\tAlign View", lines[^2]);
        Assert.Contains($"\t{t.App.Username}\t{t.App.VersionNumber}\t", lines[^1]);
        Assert.EndsWith("\tSection", lines[^1]);
    }
}
