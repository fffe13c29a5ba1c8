using System.Collections.Generic;
using System.Data;

namespace AlveLix
{
    /// <summary>
    /// 存储过程参数列表（会话连接调用存储过程时使用）
    /// </summary>
    public class PanDBParameters : List<IDataParameter>
    {
    }
}
