/*
 * Builds ribbon button data by filling in names, tooltips, icons and contextual help on push,
 * pulldown and split buttons. Image names are resolved against the configured image folder and DLL
 * names against the configured DLL folder, both read once from AppConfig.Instance in the
 * constructor. A missing or unloadable image yields null rather than an exception, so a bad icon
 * name leaves a button without an icon instead of stopping ribbon creation.
 */
using Autodesk.Revit.UI;
using System.IO;
using System;

namespace LanvoRo.Ribbon
{
    public class RibbonUtils
    {
        private readonly string _dllFolder;
        private readonly string _imageFolder;

        public RibbonUtils()
        {
            // Khởi tạo các đường dẫn qua AppConfig
            _imageFolder = AppConfig.Instance.ImageFolder;
            _dllFolder = AppConfig.Instance.DllFolder;
        }

        public PushButtonData CreatePushButtonData(string name, string displayName, string dllName, string fullClassName, string imageName, string tooltip, string helperPath = null, string longDescription = null, string tooltipImageName = null, string linkYoutube = null)
        {
            // Path.Combine returns dllName unchanged when it is rooted, so callers may pass either
            // a bare file name or a full path.
            var dllPath = Path.Combine(_dllFolder, dllName);

            // The same file supplies both the large and the small image, so how the icon looks at
            // each size depends on the source bitmap.
            var btnData = new PushButtonData(name, displayName, dllPath, fullClassName)
            {
                ToolTip = tooltip,
                LargeImage = CreateBitmapImage(imageName),
                Image = CreateBitmapImage(imageName)
            };

            if (!string.IsNullOrEmpty(longDescription))
            {
                btnData.LongDescription = longDescription;
            }
            if (!string.IsNullOrEmpty(tooltipImageName))
            {
                btnData.ToolTipImage = CreateBitmapImage(tooltipImageName);
            }

            // A video link, if given, takes precedence over the help file path.
            SetContextualHelp(btnData, helperPath, linkYoutube);
            return btnData;
        }

        public PulldownButtonData CreatePulldownButtonData(string name, string displayName, string tooltip, string imageName, string helperPath = null, string linkYoutube = null, string tooltipImageName = null)
        {
            // Pulldown data carries no assembly or class; its entries are added later as separate
            // push buttons.
            var pullDownBtn = new PulldownButtonData(name, displayName) { ToolTip = tooltip };

            if (!string.IsNullOrEmpty(imageName))
            {
                pullDownBtn.Image = CreateBitmapImage(imageName);
                pullDownBtn.LargeImage = CreateBitmapImage(imageName);
            }
            if (!string.IsNullOrEmpty(tooltipImageName))
            {
                pullDownBtn.ToolTipImage = CreateBitmapImage(tooltipImageName);
            }

            SetContextualHelp(pullDownBtn, helperPath, linkYoutube);
            return pullDownBtn;
        }

        public PulldownButton CreatePulldownButton(RibbonPanel ribbonPanel, string name, string displayName, string tooltip, string imageName, string tooltipImageName = null, string helperPath = null, string linkYoutube = null)
        {
            var btnData = CreatePulldownButtonData(name, displayName, tooltip, imageName, helperPath, linkYoutube, tooltipImageName);
            // The as cast yields null if the panel returns some other item type, and callers then
            // fail on their first AddPushButton.
            return ribbonPanel.AddItem(btnData) as PulldownButton;
        }

        public SplitButton CreateSplitButton(RibbonPanel ribbonPanel, string name, string displayName, string tooltip, string helperPath = null, string linkYoutube = null)
        {
            // Split buttons get no image here.
            var btnData = new SplitButtonData(name, displayName) { ToolTip = tooltip };
            SetContextualHelp(btnData, helperPath, linkYoutube);
            return ribbonPanel.AddItem(btnData) as SplitButton;
        }

        private void SetContextualHelp(RibbonItemData itemData, string helperPath, string linkYoutube)
        {
            // A URL wins when both are given; the CHM help file is used only when no URL is
            // passed, and with neither value set no help is attached.
            if (!string.IsNullOrEmpty(linkYoutube))
            {
                itemData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, linkYoutube));
            }
            else if (!string.IsNullOrEmpty(helperPath))
            {
                itemData.SetContextualHelp(new ContextualHelp(ContextualHelpType.ChmFile, helperPath));
            }
        }

        /// <summary>
        /// Returns null for an empty name, a file missing from the image folder, or any error while
        /// creating the bitmap.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage CreateBitmapImage(string imageName)
        {
            if (string.IsNullOrEmpty(imageName)) return null;
            try
            {
                var imagePath = Path.Combine(_imageFolder, imageName);
                // Checking that the file exists first turns the common missing-icon case into null
                // without an exception.
                if (!File.Exists(imagePath)) return null;

                var uri = new Uri(imagePath, UriKind.Absolute);
                return new System.Windows.Media.Imaging.BitmapImage(uri);
            }
            catch
            {
                return null;
            }
        }
    }
}
