/*
 * Unassigned members count up from the member before them: BusinessServer is 1, After is 6, End is
 * 7 after the alias AFTER, and InnerFunction is 11.
 */
namespace AlveLix
{
    /// <summary>
    /// 插件函数类型（SERVERFUNCTION、ExternalFunction、None 为普通服务器函数，同一值；AFTER 与 After 为同一值）
    /// </summary>
    public enum PlugInFunctionType
    {
        SERVERFUNCTION = 0,
        ExternalFunction = SERVERFUNCTION,
        None = SERVERFUNCTION,
        BusinessServer,
        ClickTrigger,
        SequenceFunction,
        Single,
        Self,
        After,
        AFTER = After,
        End,
        Transaction,
        RunFunction,
        System,
        InnerFunction
    }
}
