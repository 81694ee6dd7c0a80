namespace CalleVo.DataAccessLayer.Interfaces
{
    // The folders ILocalFile works in
    public enum DirectoryKind
    {
        /// <summary>
        /// This is the only value, so it is also the enum's default, 0.
        /// </summary>
        AppStorage
    }
}
