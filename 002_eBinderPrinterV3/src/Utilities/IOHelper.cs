/*
 * Exceptions from System.IO reach the caller unchanged in every method except IsFileLocked, which
 * turns an IOException into a result. The only logic beyond passing arguments through is there and
 * in RenameFile, which builds the target path.
 */
using System.IO;
using eBinderPrinterV3.Interfaces;

namespace eBinderPrinterV3.Utilities
{
    /// <summary>
    /// File system calls behind IIOHelper, each handed straight to System.IO.
    /// </summary>
    public class IOHelper : IIOHelper
    {
        public string ReadFile(string filename)
        {
            return File.ReadAllText(filename);
        }

        /// <summary>
        /// Replaces any existing content, and creates the file when it is missing.
        /// </summary>
        public void WriteFile(string filename, string value)
        {
            File.WriteAllText(filename, value);
        }

        /// <summary>
        /// A file that does not exist is not an error for File.Delete.
        /// </summary>
        public void DeleteFile(string filename)
        {
            File.Delete(filename);
        }

        /// <summary>
        /// True while the file cannot be opened for exclusive read and write (another writer has it).
        /// </summary>
        public bool IsFileLocked(string filename)
        {
            // FileShare.None makes the open fail while any other handle is open on the file. The
            // using block closes the probe handle at once, so the check itself leaves no lock. A
            // missing file also throws an IOException subtype, so it reports true as well.
            try
            {
                using (File.Open(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// The result keeps the leading dot: "report.pdf" gives ".pdf", and a name without an
        /// extension gives "".
        /// </summary>
        public string GetExtention(string path)
        {
            return Path.GetExtension(path);
        }

        public bool DirectoryExists(string directory)
        {
            return Directory.Exists(directory);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }

        public string[] GetFiles(string path)
        {
            return Directory.GetFiles(path);
        }

        public string[] GetFiles(string path, string searchPattern)
        {
            return Directory.GetFiles(path, searchPattern);
        }

        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public FileStream CreateFile(string path, int bufferSize, FileOptions option)
        {
            return File.Create(path, bufferSize, option);
        }

        public FileStream OpenRead(string path)
        {
            return File.OpenRead(path);
        }

        public void FileMove(string sourceFileName, string destFileName)
        {
            File.Move(sourceFileName, destFileName);
        }

        /// <summary>
        /// newFileName is a bare file name; the file stays in its folder.
        /// </summary>
        public void RenameFile(string currentFileFullPath, string newFileName)
        {
            // Example: C:\q\job.tmp with "job.pdf" moves to C:\q\job.pdf. As with FileMove, an
            // existing file of that name makes the move throw.
            File.Move(currentFileFullPath, Path.Combine(Path.GetDirectoryName(currentFileFullPath), newFileName));
        }
    }
}
