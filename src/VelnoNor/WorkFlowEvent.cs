/*
 * Raises workflow hook callbacks held as static delegates on WorkFlowEventManager, with one Fire
 * method for each before and after stage of submit, drive, fetch and reject. Each method passes
 * the document id through and returns the handler's string, or an empty string when no handler is
 * attached.
 */
namespace VelnoNor
{
    public class WorkFlowEvent
    {
        /// <summary>
        /// If several handlers are combined into one delegate, all of them run, but only the last
        /// one's return value comes back.
        /// </summary>
        public static string FireBeforeSubmitWorkFlowEvent(string checkDocId)
        {
            // The null test avoids invoking an unassigned delegate, which would throw.
            if (WorkFlowEventManager.evBeforeSubmitWorkFlowEvent != null)
            {
                return WorkFlowEventManager.evBeforeSubmitWorkFlowEvent(checkDocId);
            }
            else return "";
        }

        public static string FireAfterSubmitWorkFlowEvent(string checkDocId)
        {
            if (WorkFlowEventManager.evAfterSubmitWorkFlowEvent != null)
            {
                return WorkFlowEventManager.evAfterSubmitWorkFlowEvent(checkDocId);
            }
            else return "";
        }

        /// <summary>
        /// The drive hooks follow the same check-then-invoke pattern.
        /// </summary>
        public static string FireBeforeDriveWorkFlowEvent(string checkDocId)
        {
            if (WorkFlowEventManager.evBeforeDriveWorkFlowEvent != null)
            {
                return WorkFlowEventManager.evBeforeDriveWorkFlowEvent(checkDocId);
            }
            else return "";
        }

        public static string FireAfterDriveWorkFlowEvent(string checkDocId)
        {
            if (WorkFlowEventManager.evAfterDriveWorkFlowEvent != null)
            {
                return WorkFlowEventManager.evAfterDriveWorkFlowEvent(checkDocId);
            }
            else return "";
        }

        public static string FireBeforeFetchWorkFlowEvent(string checkDocId)
        {
            if (WorkFlowEventManager.evBeforeFetchWorkFlowEvent != null)
            {
                return WorkFlowEventManager.evBeforeFetchWorkFlowEvent(checkDocId);
            }
            else return "";
        }

        public static string FireAfterFetchWorkFlowEvent(string checkDocId)
        {
            if (WorkFlowEventManager.evAfterFetchWorkFlowEvent != null)
            {
                return WorkFlowEventManager.evAfterFetchWorkFlowEvent(checkDocId);
            }
            else return "";
        }

        /// <summary>
        /// An empty string is the result both when no handler exists and when a handler returns
        /// one, so callers cannot tell these cases apart.
        /// </summary>
        public static string FireBeforeRejectWorkFlowEvent(string checkDocId)
        {
            if (WorkFlowEventManager.evBeforeRejectWorkFlowEvent != null)
            {
                return WorkFlowEventManager.evBeforeRejectWorkFlowEvent(checkDocId);
            }
            else return "";
        }

        public static string FireAfterRejectWorkFlowEvent(string checkDocId)
        {
            if (WorkFlowEventManager.evAfterRejectWorkFlowEvent != null)
            {
                return WorkFlowEventManager.evAfterRejectWorkFlowEvent(checkDocId);
            }
            else return "";
        }
    }
}
