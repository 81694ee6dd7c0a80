/*
 * File access scoped by a DirectoryKind plus sub-directory, covering text and binary reads and
 * writes, renames, deletes, picture paths, directory listings and emailing text. Save and append
 * calls report their outcome as a bool.
 */
namespace CalleVo.DataAccessLayer.Interfaces
{
    public interface ILocalFile
    {
        string GetPath(DirectoryKind where, string subDirectory);

        bool FileExists(DirectoryKind where, string subDirectory, string filename);
        
        /// <summary>
        /// This overload and ReadDataFile(string) take a single name or full path instead of the
        /// DirectoryKind and sub-directory pair.
        /// </summary>
        bool FileExists(string filename);

        bool SaveTextFile(DirectoryKind where, string subDirectory, string fileName, string text);
        bool AppendToTextFile(DirectoryKind where, string subDirectory, string filename, string text);
        bool SaveDataFile(DirectoryKind where, string subDirectory, string fileName, byte[] data);
        string ReadTextFile(DirectoryKind where, string subDirectory, string filename);
        byte[] ReadDataFile(DirectoryKind where, string subDirectory, string fileName);
        byte[] ReadDataFile(string fullPath);
        /// <summary>
        /// Takes no sub-directory, unlike the other calls here.
        /// </summary>
        void RenameFile(DirectoryKind where, string fromFilename, string toFilename);

        string GetFullPathToPicture(string relPath);
        string GetUniquePictureName(string subDirectory, string baseName, string nameSuffix);
        string DeleteFiles(DirectoryKind where, string subDirectory, string namePrefix);
        void DeleteFile(DirectoryKind where, string subDirectory, string filename);

        bool SendFileToEmail(string text, string subject, string[] recipients = null);

        string ListDirectory(DirectoryKind kind, string subDirectory, bool listSubdirs);
    }
}
