using VelnoNor.Controllers;
using System.Collections.Generic;


namespace VelnoNor.Models.RDL
{
    /// <summary>
    /// RDL模型
    /// </summary>
    public class PanRDL
    {
        /// <summary>
        ///数据源参数
        /// </summary>
        public List<PanRDLParameter> DataSoruceParameters = new List<PanRDLParameter>();

        /// <summary>
        ///数据集合
        /// </summary>
        public List<PanRDLDataSet> AllDataSets = new List<PanRDLDataSet>();

        /// <summary>
        ///报表中的唯一的PanRDLRegionPattern
        /// </summary>
        public PanRDLRegionPattern CenterSection = new PanRDLRegionPattern();

        /// <summary>
        /// 报表名称
        /// </summary>
        public string Name = "";

        /// <summary>
        /// 纸张打印高度
        /// </summary>
        public int PageHeight = 841;

        /// <summary>
        /// 纸张打印宽度
        /// </summary>
        public int PageWidth = 595;

        /// <summary>
        /// 纸张显示高度
        /// </summary>
        public int InteractiveHeight = 841;

        /// <summary>
        /// 纸张显示宽度
        /// </summary>
        public int InteractiveWidth = 595;

        /// <summary>
        /// 左边距
        /// </summary>
        public int MarginLeft = 0;

        /// <summary>
        /// 右边距
        /// </summary>
        public int MarginRight = 0;

        /// <summary>
        /// 上边距
        /// </summary>
        public int MarginTop = 0;

        /// <summary>
        /// 下边距
        /// </summary>
        public int MarginBottom = 0;

        /// <summary>
        /// 报表总宽度，所有Region的宽的累加和
        /// </summary>
        public int Width = 595;

        /// <summary>
        /// 报表模板对应的过程名
        /// </summary>
        public string procedureName = "";

    }
}
