using System.Collections;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace GarneLor.Util
{
    public static class ResourcesUtil
    {
        /// <summary>
        /// Whether the application holds the resource at this relative path (e.g.
        /// "Resources\VoicesIcons\robot.png"), as a pack URI would find it.
        /// </summary>
        public static bool Exist(string path)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string key = path.Replace('\\', '/').ToLowerInvariant();
            using (var stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources"))
            {
                if (stream == null)
                    return false;
                using (var reader = new ResourceReader(stream))
                {
                    return reader.Cast<DictionaryEntry>().Any(entry => (string)entry.Key == key);
                }
            }
        }
    }
}
