namespace CalleVo.DataAccessLayer.JsonModel
{
    /// <summary>
    /// The Default and Approved flags of a cider image, as the JSON carries them.
    /// </summary>
    public class SetDefaultCider
    {
        public bool Default { get; set; }
        public bool Approved { get; set; }
    }
}
