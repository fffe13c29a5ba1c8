using VelnoNor.Controllers;
using System.Collections.Generic;

namespace VelnoNor.Models.ZSReport
{
    /// <summary>
    /// ZSReport卡片
    /// </summary>
    public class ZSReprot
    {
        /// <summary>
        /// Id
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Guid
        /// </summary>
        public string GUID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 报表标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 是否有效
        /// </summary>
        public string IsValid { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public System.DateTime CreateTime { get; set; }

        /// <summary>
        /// 最后修改时间
        /// </summary>
        public System.DateTime LastModifiedTime { get; set; }

        /// <summary>
        /// 数据源
        /// </summary>
        public ZSReportDataSource DataSource { get; set; }

        /// <summary>
        /// 数据列
        /// </summary>
        public List<ZSReportDataColumn> DataColumns { get; set; }

        /// <summary>
        /// 查询参数
        /// </summary>
        public List<ZSReportHeadColumn> HeadColumns { get; set; }

        /// <summary>
        /// 过滤项
        /// </summary>
        public List<ZSReportRestriction> Restrictions { get; set; }
    }

    /// <summary>
    /// 报表数据列
    /// </summary>
    public class ZSReportDataColumn
    {
        /// <summary>
        /// 列名
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// 列类型
        /// </summary>
        public string ColumnType { get; set; }
    }

    /// <summary>
    /// 报表过滤项
    /// </summary>
    public class ZSReportRestriction
    {
        /// <summary>
        /// 报表过滤项名称
        /// </summary>
        public string Label { set; get; }

        /// <summary>
        /// 报表过滤项参数名称
        /// </summary>
        public string ParamName { set; get; }

        /// <summary>
        /// 报表过滤项参数类型
        /// </summary>
        public string DataType { set; get; }
        /// <summary>
        /// 值集类型
        /// </summary>
        public string Type { set; get; }
        /// <summary>
        /// 列表项
        /// </summary>
        public List<object> DataSource { set; get; }
        /// <summary>
        /// 是否允许为空
        /// </summary>
        public bool IsAllowNull { set; get; }
        /// <summary>
        /// 是否允许多选
        /// </summary>
        public bool IsMultipleSelection { set; get; }
        /// <summary>
        /// 是否允许选择时间段
        /// </summary>
        public bool IsTimeInterval { get; set; }
    }

}
