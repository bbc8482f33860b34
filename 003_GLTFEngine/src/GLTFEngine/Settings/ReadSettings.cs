/*
 * Resolves a file path to an absolute one, relative to the current working directory, and records
 * that path and its directory, both fixed at construction.
 */
using GLTFEngine.Extension;

namespace GLTFEngine.Settings
{
    internal class ReadSettings
    {
        internal ReadSettings(string pathTofile)
        {
            PathToFile = System.IO.Path.GetFullPath(pathTofile);
            DocumentLoadingDirectory = PathToFile.GetDirectoryName();
        }

        internal string PathToFile { get; }
        internal string DocumentLoadingDirectory { get; }
    }
}
