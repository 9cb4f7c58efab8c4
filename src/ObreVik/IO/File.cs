/*
 * Wraps common file operations under the ObreVik.IO namespace. Each method passes its arguments
 * unchanged to System.IO.File or a FileStream, with no shared state and no required call order.
 */
using System.IO;

namespace ObreVik.IO
{
    public class File 
    {
        public static bool Exists(string file)
        {
            // The full System.IO prefix is needed because this class is also named File, so a bare
            // File would refer to itself.
            return System.IO.File.Exists(file);
        }

        public static void Move(string source, string destination)
        {
            System.IO.File.Move(source, destination);
        }

        /// <summary>
        /// With overwrite left false, copying onto an existing destination throws instead of
        /// replacing it.
        /// </summary>
        public static void Copy(string source,string destination, bool overwrite = false)
        {
            System.IO.File.Copy(source, destination, overwrite);
        }

        public static void Delete(string path)
        {
            System.IO.File.Delete(path);
        }

        public static Stream OpenRead(string path)
        {
            return System.IO.File.OpenRead(path);
        }

        public static Stream Create(string path)
        {
            return System.IO.File.Create(path);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, so shorter data leaves no old bytes.
        /// </summary>
        public static void CreateAndWriteAllBytes(string path, byte[] data)
        {
            // The using blocks dispose the writer and then the stream, which flushes the written
            // bytes and closes the file.
            using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (BinaryWriter writer = new BinaryWriter(fileStream))
            {
                // Writes raw bytes with no length prefix.
                writer.Write(data);
            }
        }
    }
}
