namespace CalleVo.DataAccessLayer.JsonModel
{
    /// <summary>
    /// A link to a web API resource along with the verb used to reach it.
    /// </summary>
    public class WebApiLinkModel
    {
        public int TargetId { get; set; }
        /// <summary>
        /// Verb is a free string, and nothing here limits it to particular HTTP methods.
        /// </summary>
        public string Verb { get; set; }
        public string Link { get; set; }
    }
}
