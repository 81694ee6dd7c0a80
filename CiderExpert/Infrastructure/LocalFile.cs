/*
 * Maps the data layer's file requests onto files under one data folder, taken from an environment
 * variable or else a CiderExpert folder in local application data. Every path goes through
 * GetPath, which creates the folder or subfolder first, so a write does not fail because its
 * directory is missing. Writes report IO and permission failures as false instead of throwing, and
 * reads return null for a missing file. Mail is not sent: it is printed through the platform host
 * when there is one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalleVo.DataAccessLayer.Interfaces;
using Xamarin.Forms.Internals;

namespace CalleVo.Infrastructure
{
    /// <summary>
    /// The app's files, kept in its data folder (setting CIDEREXPERT_DATA). A mail is printed by the platform.
    /// </summary>
    public class LocalFile : ILocalFile
    {
        public static string DataFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("CIDEREXPERT_DATA");
                // A blank value falls back to the default folder the same way an unset one does.
                if (string.IsNullOrWhiteSpace(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CiderExpert");
                return folder;
            }
        }

        // AppStorage is the only DirectoryKind: the data folder
        public string GetPath(DirectoryKind where, string subDirectory)
        {
            string path = subDirectory == null ? DataFolder : Path.Combine(DataFolder, subDirectory);
            // CreateDirectory does nothing when the folder already exists, so calling it on every
            // access costs little.
            Directory.CreateDirectory(path);
            return path;
        }

        private string PathTo(DirectoryKind where, string subDirectory, string filename)
        {
            return Path.Combine(GetPath(where, subDirectory), filename);
        }

        public bool FileExists(DirectoryKind where, string subDirectory, string filename)
        {
            return File.Exists(PathTo(where, subDirectory, filename));
        }

        public bool FileExists(string filename)
        {
            return File.Exists(filename);
        }

        public bool SaveTextFile(DirectoryKind where, string subDirectory, string fileName, string text)
        {
            // IO and access errors come back as false; other exceptions, such as an invalid path
            // argument, still propagate.
            return TryWrite(() => File.WriteAllText(PathTo(where, subDirectory, fileName), text));
        }

        public bool AppendToTextFile(DirectoryKind where, string subDirectory, string filename, string text)
        {
            return TryWrite(() => File.AppendAllText(PathTo(where, subDirectory, filename), text));
        }

        public bool SaveDataFile(DirectoryKind where, string subDirectory, string fileName, byte[] data)
        {
            return TryWrite(() => File.WriteAllBytes(PathTo(where, subDirectory, fileName), data));
        }

        private static bool TryWrite(Action write)
        {
            try
            {
                write();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public string ReadTextFile(DirectoryKind where, string subDirectory, string filename)
        {
            string path = PathTo(where, subDirectory, filename);
            // A missing file reads as null, and other read errors throw.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public byte[] ReadDataFile(DirectoryKind where, string subDirectory, string fileName)
        {
            return ReadDataFile(PathTo(where, subDirectory, fileName));
        }

        public byte[] ReadDataFile(string fullPath)
        {
            return File.Exists(fullPath) ? File.ReadAllBytes(fullPath) : null;
        }

        public void RenameFile(DirectoryKind where, string fromFilename, string toFilename)
        {
            // An existing target is overwritten. Both names are in the data folder itself and
            // never in a subfolder.
            File.Move(PathTo(where, null, fromFilename), PathTo(where, null, toFilename), true);
        }

        // relPath is relative to the data folder (as GetUniquePictureName returns it), or a full path
        public string GetFullPathToPicture(string relPath)
        {
            return relPath == null ? null : Path.Combine(DataFolder, relPath);
        }

        public string GetUniquePictureName(string subDirectory, string baseName, string nameSuffix)
        {
            string folder = GetPath(DirectoryKind.AppStorage, subDirectory);
            // Counts up from 1 to the first free name. For example, baseName "cider" with suffix
            // "_42" tries cider1_42, then cider2_42 and so on, and returns pictures/cider1_42,
            // relative to the data folder.
            for (int i = 1; ; i++)
            {
                string name = baseName + i + nameSuffix;
                if (!File.Exists(Path.Combine(folder, name)))
                    return subDirectory == null ? name : Path.Combine(subDirectory, name);
            }
        }

        // Returns the names of the deleted files, one a line
        public string DeleteFiles(DirectoryKind where, string subDirectory, string namePrefix)
        {
            var deleted = new List<string>();
            // The search pattern matches every file whose name starts with the prefix.
            foreach (string path in Directory.GetFiles(GetPath(where, subDirectory), namePrefix + "*"))
            {
                File.Delete(path);
                deleted.Add(Path.GetFileName(path));
            }
            // When nothing matches, the result is an empty string.
            return string.Join(Environment.NewLine, deleted);
        }

        public void DeleteFile(DirectoryKind where, string subDirectory, string filename)
        {
            File.Delete(PathTo(where, subDirectory, filename));
        }

        // The mail is printed by the platform; false when there is no platform to print it
        public bool SendFileToEmail(string text, string subject, string[] recipients = null)
        {
            if (PlatformHost.Current == null)
                return false;
            string to = recipients == null || recipients.Length == 0 ? "" : " to " + string.Join(", ", recipients);
            PlatformHost.Current.Print("Mail" + to + ", subject \"" + subject + "\": " + text);
            return true;
        }

        public string ListDirectory(DirectoryKind kind, string subDirectory, bool listSubdirs)
        {
            string folder = GetPath(kind, subDirectory);
            var option = listSubdirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // Entries are relative to the listed folder and sorted, so the same contents give the
            // same listing.
            return string.Join(Environment.NewLine, Directory.GetFileSystemEntries(folder, "*", option).Select(p => Path.GetRelativePath(folder, p)).OrderBy(p => p));
        }
    }
}
