/*
 * Declares eight workflow hooks, a before and after pair for each of submit, drive, bring-back and
 * reject, and each returns bool.
 */
namespace AlveLix
{
    /// <summary>
    /// 流程插件：提交、驱动、取回、驳回前后
    /// </summary>
    public interface IWorkFlowPlugIn
    {
        bool BeforeSubmit();
        bool AfterSubmit();
        bool BeforeDrive();
        bool AfterDrive();
        bool BeforeBringBack();
        bool AfterBringBack();
        bool BeforeReject();
        bool AfterReject();
    }
}
