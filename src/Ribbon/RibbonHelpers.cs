/*
 * Builds the add-in's ribbon: a tab, a view tools panel with two pulldown groups and three
 * standalone buttons, and an About panel whose buttons depend on licence state. Each button is
 * bound to a command by its full class name inside the add-in DLL. Those strings are not checked
 * at startup, so they must match the command classes exactly. Tab name and paths come from
 * AppConfig.Instance, and RibbonUtils builds the buttons and loads their icons.
 */
using System.IO;
using System.Linq;
using System.Windows;
using LanvoRo.AlignViews;
using LanvoRo.WPF;
using Autodesk.Revit.UI;
using LanvoRo.Sheets;
using LanvoRo.About;
using System;
using LanvoRo.LemonSqueezy;
using LanvoRo.Views;

namespace LanvoRo.Ribbon
{
    public static class RibbonHelpers
    {
        public static void CreateRibbonPanel(UIControlledApplication a)
        {
            var utils = new RibbonUtils();
            // The ribbon name is used both as the tab name and as the tab argument of
            // CreateRibbonPanel, so every panel lands on this tab.
            string namespaceName = AppConfig.Instance.RibbonName;
            string tabName = AppConfig.Instance.RibbonName;
            // This is already a full path; RibbonUtils combines it with its DLL folder again, and
            // Path.Combine returns the second argument unchanged when it is rooted, so the full
            // path survives when DllFolder is absolute.
            string dllPath = Path.Combine(AppConfig.Instance.DllFolder, AppConfig.Instance.AppName + ".dll");

            try
            {
                // CreateRibbonTab throws when the tab already exists, and the empty catch lets
                // panel creation continue on the existing tab.
                a.CreateRibbonTab(tabName);
            }
            catch { }

            // --- Panel 1: Views Tools ---
            string panelViewsName = "View Assistant";
            var panelViews = a.CreateRibbonPanel(namespaceName, panelViewsName);

            var alignViewsGroup = utils.CreatePulldownButton(panelViews, "AlignView",
                "Alignment",
                "Quick Align Views in sheets",
                "AlignSheet.png");

            // The first argument is the internal button name and must be unique within the panel;
            // the fourth is the command's full class name.
            var alignViewInSheetData = utils.CreatePushButtonData("AlignViewport", "Align Views", dllPath, "LanvoRo.AlignViews.AlignViewCmd", "AlignSheet.png", "Quick Align View in Sheets", AppConfig.Instance.HelperPath);
            alignViewsGroup.AddPushButton(alignViewInSheetData);

            var alignSchedulesInSheetData = utils.CreatePushButtonData("AlignSchedules", "Align Schedules", dllPath, "LanvoRo.AlignViews.AlignSchedulesCmd", "AlignSheet.png", "Quick Align schedules in Sheets", AppConfig.Instance.HelperPath);
            alignViewsGroup.AddPushButton(alignSchedulesInSheetData);

            var renameGroup = utils.CreatePulldownButton(panelViews, "RenameLanvoro", "Rename", "Quick rename sheets and sections", "Views to sheet 32x32.png");
            var renameSection = utils.CreatePushButtonData("RenameSection", "Rename Sections", dllPath, "LanvoRo.Sheets.RenameSectionCmd", "Views to sheet 32x32.png", "Support tools for sections", AppConfig.Instance.HelperPath);
            renameGroup.AddPushButton(renameSection);

            var sheetRenameButton = utils.CreatePushButtonData("SheetAssistant", "Sheets Tools (Rename, renumber, etc)", dllPath, "LanvoRo.Sheets.RevitSheetAssistantCmd", "SheetAssistant 32x32.png", "Support tools for Revit Sheets", AppConfig.Instance.HelperPath);
            renameGroup.AddPushButton(sheetRenameButton);

            var copyLsData = utils.CreatePushButtonData("CopyLs", "Copy Legends or Schedules", dllPath, "LanvoRo.Sheets.CopyLsCmd", "ViewAss32x32.png", "Copy legends or schedules", AppConfig.Instance.HelperPath);
            renameGroup.AddPushButton(copyLsData);

            var viewAssData = utils.CreatePushButtonData("ViewAssistant", "View tools", dllPath, "LanvoRo.Views.RevitViewAssistantCmd", "CreateSheet32x32.png", "Copy crop region from view to views", AppConfig.Instance.HelperPath);
            panelViews.AddItem(viewAssData);

            // This command sits in the LanvoRo.Quick_Crop_View namespace, unlike the other view
            // tools, and the class name here has to follow it.
            var cropViewBtn = utils.CreatePushButtonData("CropView", "Crop View", dllPath, "LanvoRo.Quick_Crop_View.RevitViewToolCmd", "CropIcon32x32.png", "Quick Crop any view by rectangle", AppConfig.Instance.HelperPath);
            panelViews.AddItem(cropViewBtn);

            var rotateView = utils.CreatePushButtonData("RotateView", "Rotate View", dllPath, "LanvoRo.AlignViews.RotateViewCmd", "Rotate View.png", "Rotate clockwise current view", AppConfig.Instance.HelperPath);
            panelViews.AddItem(rotateView);

            // --- Panel 2: About / Information ---
            string panelAboutName = Localization.TranslationManager.Translate("Panel_About", "About");
            // Reuses an About panel with the translated name if the tab already has one, since
            // creating a second panel with the same name throws.
            var panelInfo = a.GetRibbonPanels(namespaceName).FirstOrDefault(p => p.Name == panelAboutName);
            if (panelInfo == null)
            {
                panelInfo = a.CreateRibbonPanel(namespaceName, panelAboutName);
            }

            try
            {
                // The licence is checked only once, when the ribbon is built, so the About panel
                // keeps these buttons until the application restarts.
                if (CheckLocalLicense.CheckLicenseAndLogin())
                {
                    string activeLicenseText = "LanvoRo Pass";
                    string activeLicenseTooltip = "Manage your LANVORO access pass.";
                    // The class name is built from the ribbon name, so it resolves only while the
                    // ribbon name equals the add-in's root namespace.
                    var licenseButtonData = utils.CreatePushButtonData("LanvoroLicense", activeLicenseText, dllPath, $"{namespaceName}.LemonSqueezy.LicManagerLsCmd", "LanvoRo_Logo_32.png", activeLicenseTooltip);
                    panelInfo.AddItem(licenseButtonData);
                }
                else
                {
                    var upgradeLanvoRoButton = utils.CreatePushButtonData("UpgradeLanvoRo", "Upgrade", dllPath, "LanvoRo.LemonSqueezy.AllAccessPassCmd", "LanvoRo_Logo_32.png", "Upgrade to pro version");
                    panelInfo.AddItem(upgradeLanvoRoButton);

                    // The About button is added only in the unlicensed branch.
                    var aboutButtonData = utils.CreatePushButtonData("InformationLanvoRo5", "LanvoRo", dllPath, "LanvoRo.About.AboutWindowCmd", "AboutMe32x32.png", Localization.TranslationManager.Translate("Panel_About", "About"));
                    panelInfo.AddItem(aboutButtonData);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Called by RibbonApp.OnStartup just before the ribbon is built.
        /// </summary>
        public static void OnStartupHelper(UIControlledApplication app)
        {
        }

        public static void OnShutdownHelper(UIControlledApplication app)
        {
        }
    }
}
