namespace SelvaNo.Base
{
    /// <summary>
    /// 字段缺省值
    /// </summary>
    public class PanDefault : PanReturnValue
    {
    }
}
