/*
 * Gives a default IWorkFlowPlugIn in which each of the eight hooks around submit, drive,
 * bring-back and reject does nothing and returns true.
 */
namespace AlveLix
{
    /// <summary>
    /// These methods are not virtual, so a subclass that hides one with new is reached through
    /// IWorkFlowPlugIn only if it also re-implements the interface.
    /// </summary>
    public class WorkFlowPlugInBase : IWorkFlowPlugIn
    {
        #region IWorkFlowPlugIn 成员

        public bool BeforeSubmit()
        {
            return true;
        }

        public bool AfterSubmit()
        {
            return true;
        }

        public bool BeforeDrive()
        {
            return true;
        }

        public bool AfterDrive()
        {
            return true;
        }

        public bool BeforeBringBack()
        {
            return true;
        }

        public bool AfterBringBack()
        {
            return true;
        }

        public bool BeforeReject()
        {
            return true;
        }

        public bool AfterReject()
        {
            return true;
        }

        #endregion
    }
}
