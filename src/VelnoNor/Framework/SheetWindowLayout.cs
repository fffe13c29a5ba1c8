/*
 * Plain data holders that describe a sheet window layout and the part windows it contains, with
 * SheetWindowLayout holding a list of PartWindowLayout. Fields start as empty strings, false, zero
 * or an empty list, so none of them is null after construction.
 */
using System.Collections.Generic;

namespace VelnoNor.Framework
{
    public class SheetWindowLayout
    {
        public string Id = "";
        public string Name = "";
        public bool Divide = false;
        public List<PartWindowLayout> PartWindow = new List<PartWindowLayout>();
        /// <summary>
        /// Defaults to true, unlike the other boolean flags, which start false.
        /// </summary>
        public bool IsAllInnerChildWindow = true;

        public SheetWindowLayout()
        {

        }
    }

    public class PartWindowLayout
    {
        public string Id = "";
        public string Name = "";

        public string TitleName = "";
        public bool IsTrueChild = false;

        public string CardName = "";
        public string CardWindowCode = "";
        public string CardWindowName = "";

        public string ParentPartModelId = "";
        public string ParentDispUnit = "";

        public bool ShowInTabPage = false;
        public decimal ParentHeight = 0m;
        public bool InnerIsPaging = false;
        public bool IsMainPartWindow = false;//是否为本表头的活动part窗体

        public PartWindowLayout()
        {

        }
    }
}
