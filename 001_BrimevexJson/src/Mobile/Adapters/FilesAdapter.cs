/*
 * Turns a cache file name into a full path by joining it onto the one folder given at
 * construction. Callers reach it through the IFilesAdapter interface, and only the path string is
 * built, so no folder or file is created or checked.
 */
using System.IO;

namespace Brimevex.Mobile.Adapters
{
    public interface IFilesAdapter
    {
        FilePath GetCacheFilePath(string fileName);
    }

    public class FilePath
    {
        public string Absolute { get; set; }
    }

    /// <summary>
    /// Places cache files in one folder given by the platform.
    /// </summary>
    public class FilesAdapter : IFilesAdapter
    {
        private readonly string _cacheFolder;

        public FilesAdapter(string cacheFolder)
        {
            _cacheFolder = cacheFolder;
        }

        public FilePath GetCacheFilePath(string fileName)
        {
            return new FilePath { Absolute = Path.Combine(_cacheFolder, fileName) };
        }
    }
}
