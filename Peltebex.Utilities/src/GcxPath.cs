/*
 * Builds an ordered list of search folders and finds files in it. PathFolders roots the search at
 * the first existing entry of a semicolon-separated path and resolves every entry against that
 * root. It then walks the growing list, reading a Gcx_Path.txt in each visited folder whose lines
 * add more folders relative to that folder. A case-insensitive check on full names skips
 * duplicates, so include cycles cannot loop. TryFindFile returns the first match in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Peltebex.Utilities
{
    public class GcxPath
    {
        /// <summary>
        /// Name of the per-folder include file; each line holds another semicolon-separated list,
        /// resolved relative to the folder containing the file.
        /// </summary>
        const string C_GcxPath = "Gcx_Path.txt";
        string _initialPath;

        public GcxPath(string initialPath) { _initialPath = initialPath; }

        public IEnumerable<string> PathFolders()
        {
            var foundFolders = new List<string>();
            // With an empty relative part Path.Combine yields the entry itself, so this picks the
            // first entry that exists; "X:\none;C:\a" roots at C:\a.
            var initialDir = _initialPath.Split(';')
                .Where(folder => !string.IsNullOrWhiteSpace(folder))
                .Select(folder => new { folder, fnd = TryFindDirectory(folder, string.Empty) })
                .Where(n => n.fnd != null).Select(n => n.fnd).FirstOrDefault();
            if (initialDir == null) yield break;
            foundFolders.Add(initialDir.FullName);
            FindIncludedFolders(initialDir.FullName, _initialPath, foundFolders);
            // Count is reread on every pass, so folders appended by include files are visited too,
            // in the order they were added.
            for (int idx = 0; idx < foundFolders.Count; ++idx)
            {
                var dir = foundFolders[idx];
                yield return dir;
                if (File.Exists(Path.Combine(dir, C_GcxPath)))
                    File.ReadAllLines(Path.Combine(dir, C_GcxPath)).ToList().ForEach(n => FindIncludedFolders(dir, n, foundFolders));
            }
        }

        public bool TryFindFile(string fileName, out string foundFileName)
        {
            // PathFolders is lazy, so enumeration stops at the first folder holding the file and
            // later include files are never read.
            var foundFile = PathFolders().Select(n => Path.Combine(n, fileName))
                .Where(n=>File.Exists(n))
                .Select(n=>new FileInfo(n))
                .FirstOrDefault();
            if (foundFile!=null)
            {
                foundFileName = foundFile.FullName;
                return true;
            }
            foundFileName = null;
            return false;
        }

        /// <summary>
        /// Malformed path text that makes DirectoryInfo throw is treated like a missing folder.
        /// </summary>
        DirectoryInfo TryFindDirectory(string baseFolderPath, string relFolderPath)
        {
            DirectoryInfo d;
            try
            {
                d = new DirectoryInfo(Path.Combine(baseFolderPath, relFolderPath));
                if (!d.Exists) d = null;
            }
            catch(Exception) { d = null; }
            return d;
        }

        void FindIncludedFolders(string baseFolder, string pathString, List<string> foundFolders)
        {
            // A rooted entry replaces baseFolder in Path.Combine, so include lists may mix
            // absolute and relative folders.
            var parsed = pathString.Split(';')
                .Where(folder => !string.IsNullOrWhiteSpace(folder))
                .Select(folder => new { folder, fnd = TryFindDirectory(baseFolder, folder) })
                .Where(n => n.fnd != null).Select(n => n.fnd);
            if (parsed != null)
                foreach (var dir in parsed)
                    if (!foundFolders.Contains(dir.FullName, StringComparer.InvariantCultureIgnoreCase))
                        foundFolders.Add(dir.FullName);
        }

    }

}
