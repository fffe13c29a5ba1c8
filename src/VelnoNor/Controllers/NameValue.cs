/*
 * Plain chart data holders: NameValue pairs a label with a value kept as a string, and NameData
 * names one series and lists its pairs.
 */
using System.Collections.Generic;

namespace VelnoNor.Controllers
{
    /// <summary>
    /// 图表数据项（名称-值）
    /// </summary>
    public class NameValue
    {
        public NameValue(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public string name { get; set; }

        public string value { get; set; }
    }

    /// <summary>
    /// 图表数据系列（名称-数据项列表）
    /// </summary>
    public class NameData
    {
        public string name { get; set; }

        public List<NameValue> value { get; set; }
    }
}
