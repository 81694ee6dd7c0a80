/*
 * Holds the two cider ids of a merge: the one to merge and the survivor.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public class CiderApiMergeModel
    {
        public int ToMergeId { get; set; }

        public int SurvivorId { get; set; }
    }
}
