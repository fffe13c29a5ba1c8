/*
 * Keeps global workflow hooks as static Func<string, string> fields, one before and one after each
 * of submit, drive, fetch and reject. The engine invokes them, and enableWeChat attaches or
 * detaches the enterprise WeChat notification handlers. Since the hooks are multicast delegates,
 * invoking one runs every attached handler but returns only the last handler's result.
 */
using System;

namespace VelnoNor
{
    /// <summary>
    /// 流程事件
    /// </summary>
    public static class WorkFlowEventManager
    {


        /// <summary>
        /// 提交前
        /// </summary>
        public static Func<string, string> evBeforeSubmitWorkFlowEvent;
        /// <summary>
        /// 提交之后
        /// </summary>
        public static Func<string, string> evAfterSubmitWorkFlowEvent;

        /// <summary>
        /// 审批前
        /// </summary>
        public static Func<string, string> evBeforeDriveWorkFlowEvent;
        /// <summary>
        /// 审批后
        /// </summary>
        public static Func<string, string> evAfterDriveWorkFlowEvent;

        /// <summary>
        /// 取回之前
        /// </summary>
        public static Func<string, string> evBeforeFetchWorkFlowEvent;
        /// <summary>
        /// 取回之后
        /// </summary>
        public static Func<string, string> evAfterFetchWorkFlowEvent;

        /// <summary>
        /// 退回之前
        /// </summary>
        public static Func<string, string> evBeforeRejectWorkFlowEvent;
        /// <summary>
        /// 退回之后
        /// </summary>
        public static Func<string, string> evAfterRejectWorkFlowEvent;

        private delegate void eventDel();




        /// <summary>
        /// 企业微信是否启用
        /// </summary>
        /// <param name="flag">true启用</param>
        public static void enableWeChat(bool flag)
        {
            // Each call with true subscribes again, so two calls make each handler run twice; each
            // call with false removes one subscription.
            if (flag)
            {
                evAfterSubmitWorkFlowEvent += WeChatAfterSubmitWorkFlowEvent;
                // Drive-after reuses the submit handler, so approval and submission return the
                // same notification message.
                evAfterDriveWorkFlowEvent += WeChatAfterSubmitWorkFlowEvent;
                evAfterRejectWorkFlowEvent += WeChatAfterRejectWorkFlowEvent;
            }
            else
            {
                evAfterSubmitWorkFlowEvent -= WeChatAfterSubmitWorkFlowEvent;
                evAfterDriveWorkFlowEvent -= WeChatAfterSubmitWorkFlowEvent;
                evAfterRejectWorkFlowEvent -= WeChatAfterRejectWorkFlowEvent;
            }
        }


        /// <summary>
        /// Ignores its input and returns a fixed message string.
        /// </summary>
        private static Func<string, string> WeChatAfterSubmitWorkFlowEvent = e =>
        {
            return "企业微信审批完成发送通知";
        };

/// <summary>
/// Has no access modifier, so it is private like the submit handler; it is attached only to the
/// reject-after hook.
/// </summary>
static Func<string, string> WeChatAfterRejectWorkFlowEvent = e =>
        {
            return "企业微信退回完成发送通知";
        };
    }
}
