/*
 * Sweetness levels numbered 0 (Unknown) to 5 (Sweet) in declaration order, so reordering changes
 * their values.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public enum SweetnessKind
    {
        Unknown,
        Dry, 
        SemiDry, 
        SemiSweet, 
        SemiSweetSweet,
        Sweet
    }
}
