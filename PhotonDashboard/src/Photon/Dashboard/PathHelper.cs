using System.IO;
using System.Reflection;

namespace Photon.Dashboard
{
    public static class PathHelper
    {
        /// <summary>Resolves a path against the folder of the executing assembly; a rooted path stays as it is.</summary>
        public static string GetPathFromExecutingAssmbly(string path)
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), path);
        }
    }
}
