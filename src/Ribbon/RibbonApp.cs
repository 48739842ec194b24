/*
 * Starts the add-in by hooking an assembly resolver and then building the ribbon, and unhooks the
 * resolver on shutdown. When the runtime cannot find a dependency, the resolver loads a DLL with
 * the same simple name from beside the add-in's own assembly, or returns null so normal resolution
 * failure applies.
 */
using System;
using System.IO;
using System.Reflection;
using Autodesk.Revit.UI;
using LanvoRo.Localization;

namespace LanvoRo.Ribbon
{
    public class RibbonApp : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication app)
        {
            // Registered before the ribbon is built so that any dependency loaded from then on can
            // be found in the add-in folder.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            RibbonHelpers.OnStartupHelper(app);
            RibbonHelpers.CreateRibbonPanel(app);
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication app)
        {
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
            return Result.Succeeded;
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                // Only the simple name is kept, so "Newtonsoft.Json, Culture=neutral" becomes
                // "Newtonsoft.Json.dll" and version or key details are ignored.
                var requestedName = new AssemblyName(args.Name).Name + ".dll";
                var currentAsmPath = Assembly.GetExecutingAssembly().Location;
                var dir = Path.GetDirectoryName(currentAsmPath);
                var fallback = Path.Combine(dir, requestedName);
                if (File.Exists(fallback)) return Assembly.LoadFrom(fallback);
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
