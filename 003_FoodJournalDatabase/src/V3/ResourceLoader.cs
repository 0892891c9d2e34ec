using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace FoodJournal.Database.V3
{
    public static class ResourceLoader
    {
        /// <summary>
        /// Opens the manifest resource whose name ends with the file name, e.g. "thumbnails.zip".
        /// </summary>
        public static Stream GetEmbeddedResourceStream(Assembly assembly, string resourceFileName)
        {
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(resourceFileName, StringComparison.OrdinalIgnoreCase));
            if (name == null)
                throw new FileNotFoundException("Embedded resource not found", resourceFileName);
            return assembly.GetManifestResourceStream(name);
        }
    }
}
