/*
 * A problem report about one object, named by its kind and id, with the user's comment; CiderIssue
 * is the only kind.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public class IssueReportModel
    {
        public enum ReportKind
        {
            CiderIssue
        }

        public ReportKind Kind { get; set; }
        public int ObjectId { get; set; }
        public string Comment { get; set; }
    }
}
