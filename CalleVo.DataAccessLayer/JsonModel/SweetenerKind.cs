/*
 * Sweetener kinds numbered 0 (Unknown) to 7 (Honey), with Mixed pinned at 20 so members added
 * after Honey leave it unchanged.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public enum SweetenerKind
    {
        Unknown, 
        None,
        Juice,
        Sugar,
        Maple,
        Syrup,
        Artificial,
        Honey,
        Mixed = 20
    }
}
