/*
 * Holds the two cidery ids of a merge: the one to merge and the survivor.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public class CideryApiMergeModel
    {
        public int ToMergeId { get; set; }

        public int SurvivorId { get; set; }
    }
}
