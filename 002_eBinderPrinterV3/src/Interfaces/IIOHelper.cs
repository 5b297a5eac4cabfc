/*
 * Puts file and directory operations behind an interface, so callers such as
 * CustomApplicationContext, which deletes a corrupt settings file through it, can be given another
 * implementation.
 */
using System.IO;

namespace eBinderPrinterV3.Interfaces
{
    public interface IIOHelper
    {
        string ReadFile(string filename);

        void WriteFile(string filename, string value);

        void DeleteFile(string filename);

        bool IsFileLocked(string filename);

        string GetExtention(string path);

        bool DirectoryExists(string directory);

        bool FileExists(string path);

        DirectoryInfo CreateDirectory(string path);

        string[] GetFiles(string path);

        string[] GetFiles(string path, string searchPattern);

        byte[] ReadAllBytes(string path);

        /// <summary>
        /// Returns an open FileStream, which the caller must dispose.
        /// </summary>
        FileStream CreateFile(string path, int bufferSize, System.IO.FileOptions option);

        FileStream OpenRead(string path);

        void FileMove(string sourceFileName, string destFileName);

        void RenameFile(string currentFileFullPath, string newFileName);
    }
}
