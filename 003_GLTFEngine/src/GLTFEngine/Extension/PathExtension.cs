/*
 * Resolves a string to a full path only when it looks like a file path, creates a fresh folder
 * named after a file, and finds a path's directory. Each returns an empty string on null, blank or
 * rejected input.
 */
using System;
using System.IO;

namespace GLTFEngine.Extension
{
    internal static class PathExtension
    {
        public static bool TryGetFullPath(string path, out string result)
        {
            // Starting with an empty result means every false return leaves result empty.
            result = string.Empty;

            // As on Windows, a colon is valid only after a drive letter, so a data URI is never taken for a path.
            if (path == null || path.IndexOf(':', Math.Min(2, path.Length)) > -1)
            {
                return false;
            }
            
            try
            {
                result = Path.GetFullPath(path);
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string CreateSubdirectoryNamedAsFile(string saveFilePath)
        {
            if (string.IsNullOrWhiteSpace(saveFilePath))
            {
                return string.Empty;
            }

            var newDir = new DirectoryInfo(Path.Combine(new FileInfo(saveFilePath).DirectoryName,
                Path.GetFileNameWithoutExtension(saveFilePath)));

            // For C:\out\model.gltf, this deletes any existing C:\out\model with all its contents,
            // recreates it and returns C:\out\model\model.gltf.
            if (newDir.Exists)
            {
                newDir.Delete(true);
            }
                
            newDir.Create();

            return Path.Combine(newDir.ToString(), Path.GetFileName(saveFilePath));
        }

        /// <summary>
        /// Returns empty when the path is null, has a colon past its drive letter or cannot be
        /// resolved.
        /// </summary>
        public static string GetDirectoryName(this string pathToFile)
        {
            if (TryGetFullPath(pathToFile, out var fullPath))
            {
                return Path.GetDirectoryName(fullPath);
            }

            return string.Empty;
        }
    }
}
