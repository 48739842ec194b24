/*
 * Creates or reuses a shared parameter in a file under the user's Documents folder and binds it as
 * an instance parameter to one category of the active document. If the file is missing, it is
 * created empty and then set as the application's shared parameter file. Within that file, the
 * group and definition are looked up by name and created only when missing. The method returns true
 * once the binding is inserted; any exception is shown in a message box and it returns false.
 */
using LanvoRo.LanvoRoMessageBox;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;
using System.Windows;
namespace LanvoRo.Sheets
{
    public class SharedParameter
    {
        public bool CreateSharedParameter(UIDocument uidoc, string fileName, string grName, string prName, ForgeTypeId forgeTypeId,
            BuiltInCategory category)
        {
            try
            {

                string myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

                // CreateDirectory returns the existing folder when it is already there, so
                // repeated calls reuse it.
                DirectoryInfo directoryInfo = Directory.CreateDirectory(Path.Combine(myDocuments, "LanvoRoRevit", "SharedParameter"));
                var fullPath = Path.Combine(directoryInfo.FullName, fileName);
                if (!File.Exists(fullPath))
                {
                    FileStream fs = File.Create(fullPath);
                    fs.Close();
                }
                Autodesk.Revit.ApplicationServices.Application app = uidoc.Application.Application;

                // This changes the application-wide shared parameter file, which stays pointed at
                // this file after the call returns.
                app.SharedParametersFilename = fullPath;
                DefinitionFile defFile = app.OpenSharedParameterFile();

                DefinitionGroup defGroup = defFile.Groups.get_Item(grName);
                if (defGroup == null)
                {
                    defGroup = defFile.Groups.Create(grName);
                }
                Definition definition = defGroup.Definitions.get_Item(prName);
                if (definition is null)
                {
                    var options = new ExternalDefinitionCreationOptions(prName, forgeTypeId);
                    definition = defGroup.Definitions.Create(options);
                }
                Category cat = uidoc.Application.ActiveUIDocument.Document.Settings.Categories.get_Item(category);
                CategorySet catSet = app.Create.NewCategorySet();
                catSet.Insert(cat);
                InstanceBinding binding = app.Create.NewInstanceBinding(catSet);
                // Changing parameter bindings modifies the document, so callers must already have
                // a transaction running, because this method starts none.
                uidoc.Application.ActiveUIDocument.Document.ParameterBindings.Insert(definition, binding);
                return true;
            }
            catch (Exception ex)
            {
                MyMsgBox.Show("Test" + ex?.ToString(), "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
            }

            return false;
        }
    }
}
