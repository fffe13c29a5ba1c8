/*
 * Carries the approval details passed when a workflow is driven; CheckType starts as Normal, the
 * manual-approval value 0.
 */
namespace AlveLix
{
    /// <summary>
    /// 流程驱动时的审批信息
    /// </summary>
    public class CheckInfoData
    {
        public bool IsApproved;
        public string CheckResult = "";
        public string CA = "";
        public string AssignUsers = "";
        public string TargetNodeID = "";
        public CheckType CheckType = CheckType.Normal;
        public OperatorType operatorType;
    }
}
