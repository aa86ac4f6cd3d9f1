/*
 * Puts five file and directory operations behind an interface, so that callers can swap real disk
 * access for another implementation.
 */
namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// ファイルシステム操作をカプセル化するインターフェイス
    /// </summary>
    public interface IFileSystem
    {
        bool FileExists(string path);
        bool DirectoryExists(string path);
        string ReadAllText(string path);
        void WriteAllText(string path, string content);
        void CreateDirectory(string path);
    }
}
