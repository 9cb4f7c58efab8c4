/*
 * Thin wrappers that pass each call straight to System.IO.Directory, so their paths, results and
 * errors are that class's own.
 */
namespace ObreVik.IO
{
    public class Directory
    {
        public static bool Exists(string path)
        {
            return System.IO.Directory.Exists(path);
        }

        public static void CreateDirectory(string path)
        {
            System.IO.Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Full paths of the folders directly inside path (not recursive).
        /// </summary>
        public static string[] GetDirectories(string path)
        {
            return System.IO.Directory.GetDirectories(path);
        }

        /// <summary>
        /// With recursive false, a folder that still holds entries makes the call throw.
        /// </summary>
        public static void Delete(string path, bool recursive)
        {
            System.IO.Directory.Delete(path, recursive);
        }
    }
}
