namespace CalleVo.DataAccessLayer.JsonModel
{
    // Id 1 is the United States
    public class CountryInfoModel
    {
        /// <summary>
        /// JSON is matched by property name, so renaming a property changes what it reads.
        /// </summary>
        public int Id { get; set; }
        public string Abbrev { get; set; }
        public string Name { get; set; }
    }
}
