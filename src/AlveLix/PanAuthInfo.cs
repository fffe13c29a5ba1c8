/*
 * Holds two licence values: a product type and a workflow count.
 */
namespace AlveLix
{
    /// <summary>
    /// 授权信息（由授权密钥解出，PanEnvironment.AuthInfo）
    /// </summary>
    public class PanAuthInfo
    {
        public string ProductType;
        public int WorkflowNum;
    }
}
