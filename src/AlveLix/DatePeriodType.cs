/*
 * Lists the date ranges a document query can be limited to; each Past name is an alias that shares
 * the value of its LastNDaysLK partner, so both parse to the same member.
 */
namespace AlveLix
{
    /// <summary>
    /// 单据日期范围（Last*DaysLK 与 Past* 为同一值）
    /// </summary>
    public enum DatePeriodType
    {
        None = 0,
        Today = 1,
        Last3DaysLK = 2,
        Past3Day = Last3DaysLK,
        Last7DaysLK = 3,
        Past7Day = Last7DaysLK,
        Last30DaysLK = 4,//最近一月
        Past1Month = Last30DaysLK,
        Last90DaysLK = 5,//最近一季
        Past3Month = Last90DaysLK,
        Last180DaysLK = 6,
        Past6Month = Last180DaysLK,
        Last360DaysLK = 7,//最近一年
        PastYear = Last360DaysLK
    }
}
