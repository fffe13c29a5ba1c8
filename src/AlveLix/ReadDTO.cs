/*
 * Bundles a read request. Select, Filter, Query and OrderBy start null, while UserOrderBy and the
 * two field lists start empty, so only the first four can be null unless they are reassigned.
 */
using System.Collections.Generic;

namespace AlveLix
{
    /// <summary>
    /// 读取卡片窗口数据的参数：选择、过滤、查询条件、排序、加密及数据权限字段
    /// </summary>
    public class ReadDTO
    {
        public BaseElementDTO Select;
        public ReturnValueDTOList Filter;
        public List<QueryFieldData> Query;
        public IList<UserOrderByDTO> UserOrderBy = new List<UserOrderByDTO>();
        public OrderByDTO OrderBy;
        public List<string> EncryptFields = new List<string>();
        public List<string> DataPurviewFields = new List<string>();
    }
}
