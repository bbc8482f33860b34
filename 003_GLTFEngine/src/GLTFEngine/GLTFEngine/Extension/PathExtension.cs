using System;
using System.IO;

namespace GLTFEngine.Extension
{
    internal static class PathExtension
    {
        public static bool TryGetFullPath(string path, out string result)
        {
            result = string.Empty;
            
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

            if (newDir.Exists)
            {
                newDir.Delete(true);
            }
                
            newDir.Create();

            return Path.Combine(newDir.ToString(), Path.GetFileName(saveFilePath));
        }

        public static string GetDirectoryName(string pathToFile)
        {
            if (TryGetFullPath(pathToFile, out var fullPath))
            {
                return Path.GetDirectoryName(fullPath);
            }

            return string.Empty;
        }
    }
}
