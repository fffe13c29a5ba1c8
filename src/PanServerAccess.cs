/*
 * Thin adapter that turns calls on its own MobileServiceAccess instance into JSON strings.
 * GetCanBackNodes wraps the raw result directly. DriveDocument gathers the success flag, message
 * and field list into a Hashtable before wrapping it.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 共享平台单据驱动接口（可退回节点、审批/退回/取回/批量审批），结果为JSON：{"Success":"Y","Result":...}
/// </summary>
public class PanServerAccess
{
    private readonly VelnoNor.WeChatWork.MobileServiceAccess access = new VelnoNor.WeChatWork.MobileServiceAccess();

    /// <summary>
    /// 获取单据可退回的节点，Result为[{NodeId,...}]
    /// </summary>
    public string GetCanBackNodes(string checkDocId)
    {
        return access.Wrapper(access.GetCanBackNodes(checkDocId));
    }

    /// <summary>
    /// 驱动单据，Result为{Succeed,Message,CheckNullable}
    /// </summary>
    /// <param name="action">Approve、Reject、BringBack、BatchApprove</param>
    public string DriveDocument(string action, string checkDocId, string requestXml)
    {
        // Both variables get starting values because C# requires ref arguments to be definitely
        // assigned; the call may replace them.
        string message = "";
        List<string> checkNullable = new List<string>();
        bool succeed = access.DriveDocument(action, checkDocId, requestXml, ref message, ref checkNullable);
        // Hashtable does not keep insertion order, so the three keys may appear in any order in
        // the JSON.
        Hashtable result = new Hashtable();
        // The bool becomes Y or N, so a false return yields Succeed N together with whatever
        // message the call left.
        result.Add("Succeed", succeed ? "Y" : "N");
        result.Add("Message", message);
        result.Add("CheckNullable", checkNullable);
        return access.Wrapper(result);
    }
}
