/*
 * Each IFileSystem member forwards to the matching File or Directory call and keeps its behaviour:
 * a missing file makes FileExists false, WriteAllText overwrites, and CreateDirectory succeeds
 * when the folder already exists.
 */
using System.IO;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Production IFileSystem: passes straight through to System.IO.
    /// </summary>
    public class FileSystemWrapper : IFileSystem
    {
        public bool FileExists(string path) => File.Exists(path);
        public bool DirectoryExists(string path) => Directory.Exists(path);
        public string ReadAllText(string path) => File.ReadAllText(path);
        public void WriteAllText(string path, string content) => File.WriteAllText(path, content);
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);
    }
}
