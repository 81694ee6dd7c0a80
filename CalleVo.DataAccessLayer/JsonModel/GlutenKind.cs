/*
 * Gluten status with Unknown as 0, so unset values read as Unknown.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public enum GlutenKind
    {
        Unknown, 
        Gluten, 
        NoGluten
    }
}
