namespace CalleVo.DataAccessLayer.JsonModel
{
    public enum ArtificialIngredientKind
    {
        Unknown, // start UNKNWN, so forms init init shipping attribute values to neutral, and track if the user has provided values
        None,
        Color,
        Flavor,
        /// <summary>
        /// Both is pinned at 20, so adding members after Flavor does not shift its value.
        /// </summary>
        Both = 20
    }
}
