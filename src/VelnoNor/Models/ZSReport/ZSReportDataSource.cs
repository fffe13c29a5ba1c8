namespace VelnoNor.Models.ZSReport
{
    /// <summary>
    /// 报表数据源（ZS_Report_DataSource）
    /// </summary>
    public class ZSReportDataSource
    {
    }
}
