/*
 * Holds four string properties (branchNo, posNo, logDate, startTime) with no logic or validation.
 */
namespace PriteLor
{
    public class PublishTask
    {
        public string branchNo { get; set; }
        public string posNo { get; set; }
        public string logDate { get; set; }
        public string startTime { get; set; }
    }
}
