using System.Collections.Generic;

namespace VelnoNor.Models.Expression
{
    /// <summary>
    /// 表达式验证的请求模型
    /// </summary>
    public class ValidateInfoModel
    {
        /// <summary>
        /// 表达式
        /// </summary>
        public string Expression = "";
        /// <summary>
        /// 单据窗口名称，非空时以其主卡片为数据集
        /// </summary>
        public string SheetWindowName = "";
        /// <summary>
        /// 卡片名称，非空时以该卡片为数据集
        /// </summary>
        public string CardName = "";
        /// <summary>
        /// 其他数据集
        /// </summary>
        public List<ExpCardModel> CardModels = new List<ExpCardModel>();
        /// <summary>
        /// 返回值类型，空为不限
        /// </summary>
        public string ResultType = "";
        /// <summary>
        /// All three run flags default to false. Nothing in this model keeps them exclusive, so a
        /// request may set any combination.
        /// </summary>
        public bool RunOnServer = false;
        public bool RunOnDB = false;
        public bool RunAsJS = false;
        /// <summary>
        /// 是否使用默认参数
        /// </summary>
        public bool UseDefaultParameters = false;
        /// <summary>
        /// 是否使用英文名
        /// </summary>
        public bool UseEnName = false;
    }
}
