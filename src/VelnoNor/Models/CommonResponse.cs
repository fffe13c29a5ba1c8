using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;


namespace VelnoNor.Models
{
    /// <summary>
    /// 组织树，前台组织树的实现函数urls/Org/CurrentOrgTree会用到
    /// </summary>
    public class OrgTree
    {
        /// <summary>
        /// 部门组织ID
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 部门名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 部门编码，部门层级结构
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 部门父ID
        /// </summary>
        public string parentId { get; set; }
        /// <summary>
        /// 下级部门列表
        /// </summary>
        public List<OrgTree> children { get; set; }
    }

    /// <summary>
    /// 表单中的窗口域
    /// </summary>
    public class DispUnitVM
    {
        /// <summary>
        /// 域的ID
        /// </summary>
        public string ID = "";
        /// <summary>
        /// 域的名称
        /// </summary>
        public string Name = "";
        /// <summary>
        /// 域的列宽
        /// </summary>
        public decimal ColumnWidth = 0;
        /// <summary>
        /// 域栏位对齐方式
        /// </summary>
        public string GridAlignType = "";
        /// <summary>
        /// 域的字段名称
        /// </summary>
        public string Field = "";
        /// <summary>
        /// 值的类型
        /// </summary>
        public string ValueType = "";
        /// <summary>
        /// 域标签的对齐方式
        /// </summary>
        public string LabelAlign = "right";
        /// <summary>
        /// 是否关联日历
        /// </summary>
        public bool DoesCalendarAdd = false;
        /// <summary>
        /// 是否能输入过滤条件的字段，
        /// </summary>
        public bool IsQueryField = false;
        /// <summary>
        /// 是否为值集窗口.IsValueSet + RelateField"\n"IsPopCardWindow + ValueSetCard ==> 值集卡片窗口
        /// </summary>
        public bool IsValueSet = false;
        /// <summary>
        /// 是否时动态按钮.为True时不需要绑定数据库字段
        /// </summary>
        public bool IsSpecial = false;
        /// <summary>
        /// 是否按钮
        /// </summary>
        public bool IsButton = false;
        /// <summary>
        /// 是否可编辑下拉框
        /// </summary>
        public bool IsList = false;
        /// <summary>
        /// 是否是卡片弹出窗，分组窗口以及分组窗口中列表被选中，只有其中一个为True
        /// </summary>
        public bool IsPopCardWindow = false;
        /// <summary>
        /// 是否是树窗口，分组窗口以及分组窗口中列表被选中，只有其中一个为True
        /// </summary>
        public bool IsPopTreeWindow = false;
        /// <summary>
        /// 对应的分组窗口名称或者对应的树窗口名称，分组窗口以及分组窗口中列表被选中，只有其中一个非空
        /// </summary>
        public string PopWindowName = "";
        /// <summary>
        /// 对应的值集卡片窗口名称,列表被选中，只有其中一个非空
        /// </summary>
        public string ValueSetCard = "";
        /// <summary>
        /// 是否启用模糊查询
        /// </summary>
        public bool AllowFuzzyMatch = false;
        /// <summary>
        /// 列表类型的域存入数据库的字段是否是ID还是名称
        /// </summary>
        public bool ShowAsEmnu = false;
        /// <summary>
        /// 是否设置默认值
        /// </summary>
        public bool HasDefault = false;
        /// <summary>
        /// 是否需要加密显示，从数据库取出的数据要解密的
        /// </summary>
        public bool DoesEncrypt = false;
        /// <summary>
        /// 类似于密码显示
        /// </summary>
        public bool DoesContentHide = false;
        /// <summary>
        /// 是否是列表框中控制其他域显示值
        /// </summary>
        public bool IsGroupMainField = false;
        /// <summary>
        /// 受列表框控制域的参照字段
        /// </summary>
        public string DependKeyField = "";
        /// <summary>
        /// 对应的数据库字段等返回出来的关联字段
        /// </summary>
        public string RelatedField = "";
        /// <summary>
        /// 是否是只读的，此时不能编辑
        /// </summary>
        public bool IsReadonly = true;
        /// <summary>
        /// 是否允许为空
        /// </summary>
        public bool FieldNullable = true;
        /// <summary>
        /// 字段长度
        /// </summary>
        public decimal FieldLength = 0;
        /// <summary>
        /// 字段类型 number 后面小数点个数
        /// </summary>
        public decimal FieldFraction = 0;
        /// <summary>
        /// 是否序列号
        /// </summary>
        public bool IsSequenceField = false;
        /// <summary>
        /// 标签显示宽度
        /// </summary>
        public decimal LabelWidth = 0;
        /// <summary>
        /// 内容显示宽度
        /// </summary>
        public decimal ContentWidth = 0;
        /// <summary>
        /// 长度
        /// </summary>
        public decimal Width = 0;
        /// <summary>
        /// 是否多行
        /// </summary>
        public bool IsMultiLine =false;
        /// <summary>
        /// 多行高度 
        /// </summary>
        public decimal Height = 0;
        /// <summary>
        /// 是否有下限
        /// </summary>
        public bool HasLowerLimit = false;
        /// <summary>
        /// 是否有上线
        /// </summary>
        public bool HasUpperLimit = false;
        /// <summary>
        /// 下限
        /// </summary>
        public string LowerLimitJs = "";
        /// <summary>
        /// 上限
        /// </summary>
        public string UpperLimitJs = "";
        /// <summary>
        /// 是否聚合
        /// </summary>
        public bool IsAddUp = false;
        /// <summary>
        /// 标签的提示信息
        /// </summary>
        public string Brief = "";
        /// <summary>
        /// 是否在卡片中不显示
        /// </summary>
        public bool HideInCard = false;
        /// <summary>
        /// 是否在表格中不显示
        /// </summary>
        public bool HideInGrid = false;
        /// <summary>
        /// 是否允许输入时不校验
        /// </summary>
        public bool AllowInputNeverValidate = false;
        /// <summary>
        /// 是否是组合窗口的扩字段
        /// </summary>
        public bool IsExtendCombineWindowField = false;
        /// <summary>
        /// 聚合到哪个字段
        /// </summary>
        public string SumToField = "";
        /// <summary>
        /// 是否触发关联字段值的修改，
        /// </summary>
        public bool HasRelateFields = false;
        /// <summary>
        /// 触发此对话后的域值的变更
        /// </summary>
        public List<Dictionary<string, string>> RelateField = new List<Dictionary<string, string>>();
        /// <summary>
        /// 是否触发过程
        /// </summary>
        public bool DoesExecutiveReturn = false;
        /// <summary>
        /// 触发的过程ID
        /// </summary>
        public string ExecutiveId = "";
        /// <summary>
        /// 是否只允许选择不可输入
        /// </summary>
        public bool OnlyAllowSelectInput = false;
        /// <summary>
        /// 是否生成大写金额
        /// </summary>
        public string LowerMoneyNumber = "";
        /// <summary>
        /// 显示下拉菜单框的值集项目
        /// </summary>
        public List<string> DropDownFields = new List<string>();
        /// <summary>
        /// 是否显示为千分符
        /// </summary>
        public bool DoesShowThousandSign = false;
    }

    /// <summary>
    /// 表单中元数据表达式序列化VO模型
    /// </summary>
    public class ExpCardModel
    {
        /// <summary>
        /// 卡片名称
        /// </summary>
        public string Name = "";
        /// <summary>
        /// 卡片中文名称
        /// </summary>
        public string CName = "";
        /// <summary>
        /// 卡片描述
        /// </summary>
        public string Description = "";
        /// <summary>
        /// 卡片字段列表
        /// </summary>
        public List<ExpCardModelField> Fields = new List<ExpCardModelField>();


    }

    /// <summary>
    /// 表单中元数据表达式序列化VO模型返回的字段
    /// </summary>
    public class ExpCardModelField
    {
        /// <summary>
        /// 卡片字段名称
        /// </summary>
        public string Name = "";
        /// <summary>
        /// 卡片字段中文名称
        /// </summary>
        public string CName = "";
        /// <summary>
        /// 卡片字段类型
        /// </summary>
        public string Type = "";
        /// <summary>
        /// 卡片字段描述
        /// </summary>
        public string Description = "";
    }

    /// <summary>
    /// 扩展类
    /// </summary>
    public static class Extend
    {
        /// <summary>
        /// Convert.ToDateTime returns DateTime.MinValue for null, so null gives "0001-01-01".
        /// DBNull throws InvalidCastException, and a string is parsed with the current culture.
        /// </summary>
        public static string ToDate(this object value)
        {
            return Convert.ToDateTime(value).ToString("yyyy-MM-dd");
        }
        /// <summary>
        /// Converts the same way as the overload above, with a format string supplied by the
        /// caller; null, DBNull and strings behave the same.
        /// </summary>
        public static string ToDate(this object value,string Format)
        {
            return Convert.ToDateTime(value).ToString(Format);
        }

        /// <summary>
        /// Spells an amount in uppercase Chinese money form. For example, 1005.50 becomes 壹仟零伍元伍角
        /// and 100 becomes 壹佰元整. Anything beyond two decimal places is rounded away before
        /// spelling.
        /// </summary>
        public static string ToChinese(this decimal s)
        {
            decimal s1 = s;
            // The digits are always built from the absolute value. The sign is read from s1 and
            // "负" is added at the very end.
            if (s < 0)
                s = -s;
            // Math.Round on decimal uses banker's rounding by default, so 0.125 becomes 0.12 and
            // 0.135 becomes 0.14.
            s = Math.Round(s, 2);
            string[] d = new string[] { "零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖" };//对应数组
            // This is the unit for each digit position counted from the right: index 1 is 分, 2 is
            // 角, 3 is 元, and 4 to 11 run 拾 to 亿. Index 0 is never read because i starts at 1.
            string[] e = new string[] { "", "分", "角", "元", "拾", "佰", "仟", "万", "拾", "佰", "仟", "亿" };
            // f and g are paired by index: each f pattern is replaced by the g entry at the same
            // position, so both lists must stay the same length and order. 亿万 becomes 亿 to drop
            // the 万 left over when the whole ten-thousands group is zero.
            List<string> f = new List<string>() { "零拾", "零佰", "零仟", "零万", "零亿", "亿万", "零元", "零零", "零角", "零分" };
            List<string> g = new List<string>() { "零", "零", "零", "万", "亿", "亿", "元", "零", "", "" };
            // "整" is added only when the rounded amount has no cents.
            string h = (s % 1 == 0) ? "整" : "";
            string re = "";
            // Working in cents keeps every digit integral; 1005.50 gives 100550. The
            // decimal-to-long cast throws OverflowException for amounts outside the long range.
            long j = (long)(s * 100);
            int i = 1;
            // A zero amount never enters the loop, so re stays empty and the result is an empty
            // string rather than a word for zero.
            while (j != 0)
            {
                // Digits are prepended, so the text grows leftwards from 分. 100550 first gives 零分,
                // then 伍角零分, and finally 壹仟零佰零拾伍元伍角零分.
                re = d[j % 10] + e[i] + re;
                j = j / 10;
                // After 亿 at index 11 the units restart at 拾 at index 4. Digits above 亿 therefore
                // take 拾, 佰, 仟, 万 and then a second 亿.
                i = i < 11 ? i + 1 : 4;
            }
            // One replacement can create another pattern: turning 零拾 into 零 next to an existing 零
            // gives 零零. The scan therefore restarts from the first pattern after every change.
            // Every g entry is shorter than its f entry, so the text shrinks on each pass and the
            // loop ends.
            string rep = f.Where(tb => re.Contains(tb)).FirstOrDefault();
            while (rep != null)
            {
                int ind = f.IndexOf(rep);
                // Replace changes every occurrence at once. 壹仟零佰零拾伍元伍角零分 passes through 壹仟零零伍元伍角零分
                // and ends as 壹仟零伍元伍角.
                re = re.Replace(f[ind], g[ind]);
                rep = f.Where(tb => re.Contains(tb)).FirstOrDefault();
            }
            // An empty result gets no 整 suffix.
            re = re == "" ? "" : re + h;
            return s1 < 0 ? "负" + re : re;
        }
    }

    public class StatisticsCount
    {
        public int waitingcount { get; set; }
        public int oneselfcount { get; set; }
        public int finishcount { get; set; }
        public int noticecount { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// These property names match jqGrid's default JSON reader (page, total, records, rows), so
    /// renaming them stops the grid from binding.
    /// </summary>
    public class jqGridData
    {
        public bool success { get; set; }
        public string message { get; set; }
        public int page { get; set; }
        public int total { get; set; }
        public int records { get; set; }
        public List<rows> rows { get; set; }
    }

    /// <summary>
    /// Several fields here share names with MyDocRows and FinishRows, such as checkdocid,
    /// documentid, nodeid and doctablename. A rename in one class does not carry over to the
    /// others.
    /// </summary>
    public class WaitingRows : rows
    {
        public bool IsNeedCheckAttach { get; set; }
        /// <summary>
        /// 操作ID
        /// </summary>
        public string checkdocid { get; set; }
        /// <summary>
        /// 标记选中
        /// </summary>
        public bool flag { get; set; }

        /// <summary>
        /// 单据状态
        /// </summary>
        public string docstatus { get; set; }

        /// <summary>
        /// 单据号码
        /// </summary>
        public string billcode { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public string doctype { get; set; }

        /// <summary>
        /// 单据类型名
        /// </summary>
        public string showname { get; set; }

        /// <summary>
        /// 摘要
        /// </summary>
        public string matter { get; set; }

        /// <summary>
        /// 下一步环节
        /// </summary>
        public string nextnode { get; set; }
        /// <summary>
        /// 审批人
        /// </summary>
        public string approver { get; set; }

        /// <summary>
        /// 截至时间
        /// </summary>
        public string lastchecktime { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string doccreatetime { get; set; }
        /// <summary>
        /// 单据GUID
        /// </summary>
        public string documentid { get; set; }
        /// <summary>
        /// 创建人的ID
        /// </summary>
        public string doccreateid { get; set; }

        /// <summary>
        /// 此环节是否是分配可以分配给别人。 不影响当前审核人
        /// </summary>
        public bool isassign { get; set; }
        /// <summary>
        /// 此环节是否要先进行CA认证
        /// </summary>
        public bool isneedca { get; set; }

        /// <summary>
        /// 是否处理过账务凭证了。
        /// </summary>
        public bool isprocessvoucher { get; set; }
        /// <summary>
        /// 下一步环节id
        /// </summary>
        public string nodeid { get; set; }
        /// <summary>
        /// 单据对应的数据库表名
        /// </summary>
        public string doctablename { get; set; }
        /// <summary>
        /// 是否回到过此环节过
        /// </summary>
        public bool isreturn { get; set; }
        /// <summary>
        /// 环节类型，
        /// </summary>
        public string nodetype { get; set; }

        /// <summary>
        /// 单据创建人
        /// </summary>
        public string createuser { get; set; }

        /// <summary>
        /// 申请金额
        /// </summary>
        public string applyamount { get; set; }
        /// <summary>
        /// 已付金额
        /// </summary>
        public string payamount { get; set; }
        /// <summary>
        /// 是否生成凭证
        /// </summary>
        public string IsVoucher { get; set; }
        /// <summary>
        /// 记账凭证号
        /// </summary>
        public string VoucherNo { get; set; }

        /// <summary>
        /// 付款类型【合同】
        /// </summary>
        public bool payContract { get; set; }

        /// <summary>
        /// 收款类型【合同】
        /// </summary>
        public bool receiveContract { get; set; }

        /// <summary>
        /// 无费用类型【合同】
        /// </summary>
        public bool nullContract { get; set; }

        /// <summary>
        /// 申请人部门
        /// </summary>
        public string applyOrgName { get; set; }
    }

    public class MyDocRows : rows
    {
        /// <summary>
        /// 操作ID
        /// </summary>
        public string checkdocid { get; set; }
        /// <summary>
        /// 标记选中
        /// </summary>
        public bool flag { get; set; }

        /// <summary>
        /// 单据状态
        /// </summary>
        public string docstatus { get; set; }

        /// <summary>
        /// 单据号
        /// </summary>
        public string billcode { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public string doctype { get; set; }

        /// <summary>
        /// 单据类型名
        /// </summary>
        public string showname { get; set; }

        /// <summary>
        /// 摘要
        /// </summary>
        public string matter { get; set; }

        /// <summary>
        /// 截至时间
        /// </summary>
        public string lastchecktime { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string doccreatetime { get; set; }
        /// <summary>
        /// 单据GUID
        /// </summary>
        public string documentid { get; set; }
        /// <summary>
        /// 创建人的ID
        /// </summary>
        public string doccreateid { get; set; }

        /// <summary>
        /// 下一步环节id
        /// </summary>
        public string nodeid { get; set; }
        /// <summary>
        /// 单据对应的数据库表名
        /// </summary>
        public string doctablename { get; set; }
        /// <summary>
        /// 是否回到过此环节过
        /// </summary>
        public bool isreturn { get; set; }
        /// <summary>
        /// 环节类型，
        /// </summary>
        public string nodetype { get; set; }

        /// <summary>
        /// 付款类型【合同】
        /// </summary>
        public bool payContract { get; set; }

        /// <summary>
        /// 收款类型【合同】
        /// </summary>
        public bool receiveContract { get; set; }

        /// <summary>
        /// 无费用类型【合同】
        /// </summary>
        public bool nullContract { get; set; }
        /// <summary>
        /// 申请人部门
        /// </summary>
        public string applyOrgName { get; set; }
        /// <summary>
        /// 合计金额
        /// </summary>
        public string totalAmount { get; set; }
        /// <summary>
        /// 当前用户是否可以审核
        /// </summary>
        public bool ICanCheck { get; set; }
    }

    /// <summary>
    /// In this class createdate holds the approval time and applydate the creation time, while the
    /// other row classes use doccreatetime for creation.
    /// </summary>
    public class FinishRows : rows
    {
        /// <summary>
        /// 操作ID
        /// </summary>
        public string checkdocid { get; set; }

        /// <summary>
        /// 标记选中
        /// </summary>
        public bool flag { get; set; }

        /// <summary>
        /// 单据状态
        /// </summary>
        public string docstatus { get; set; }

        /// <summary>
        /// 单据号
        /// </summary>
        public string billcode { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public string doctype { get; set; }

        /// <summary>
        /// 单据类型名
        /// </summary>
        public string showname { get; set; }

        /// <summary>
        /// 摘要
        /// </summary>
        public string matter { get; set; }

        /// <summary>
        /// 审批结果
        /// </summary>
        public string checkresult { get; set; }
        /// <summary>
        /// 审批时间、
        /// </summary>
        public string createdate { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string applydate { get; set; }
        /// <summary>
        /// 单据GUID
        /// </summary>
        public string documentid { get; set; }

        /// <summary>
        /// 创建人的ID
        /// </summary>
        public string doccreateid { get; set; }

        /// <summary>
        /// 单据创建人
        /// </summary>
        public string createuser { get; set; }

        /// <summary>
        /// 审批节点Id
        /// </summary>
        public string nodeid { get; set; }

        /// <summary>
        /// 审批节点名称
        /// </summary>
        public string nodename { get; set; }

        /// <summary>
        /// 单据对应的数据库表名
        /// </summary>
        public string doctablename { get; set; }
        /// <summary>
        /// 申请金额
        /// </summary>
        public string applyamount { get; set; }
        /// <summary>
        /// 已付金额
        /// </summary>
        public string payamount { get; set; }
        /// <summary>
        /// 付款类型【合同】
        /// </summary>
        public bool payContract { get; set; }

        /// <summary>
        /// 收款类型【合同】
        /// </summary>
        public bool receiveContract { get; set; }

        /// <summary>
        /// 无费用类型【合同】
        /// </summary>
        public bool nullContract { get; set; }

        /// <summary>
        /// 申请组织
        /// </summary>
        public string applyOrgName { get; set; }
    }

    public class NoticeRows : rows
    {
        /// <summary>
        /// 日程id
        /// </summary>
        public string recordid { get; set; }

        /// <summary>
        /// 日程类型
        /// </summary>
        public string noticetype { get; set; }

        /// <summary>
        /// 日程标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 日程摘要
        /// </summary>
        public string desc { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string begindate { get; set; }

        /// <summary>
        /// 截至时间
        /// </summary>
        public string enddate { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string createdate { get; set; }
        public string eventname { get; set; }
        public string eventtype { get; set; }

    }

    /// <summary>
    /// children starts as null, not as an empty list, so code that walks the menu tree must check
    /// for null at each leaf.
    /// </summary>
    public class Menu
    {
        public string zjm { get; set; }
        public string name = "";
        public string id = "";
        public string executiveId = "";
        public string icon = "";
        public string pId = "";
        public string code = "";
        public string itemType = "";
        public string itemValue = "";
        public string itemParam = "";
        public List<Menu> children = null;
    }

    public class Menu2 : IComparable<Menu2>
    {
        public string zjm { get; set; }
        public string docType { get; set; }
        public string operateType { get; set; }
        public string executiveName { get; set; }
        public string executiveType { get; set; }
        public string sheetWindowName { get; set; }
        /// <summary>
        /// The comparison is reversed (other against this), so sorting puts names in descending
        /// order. Only name counts; sortby, code and id are ignored, so menus with equal names
        /// compare as equal and List.Sort may reorder them. A null other throws
        /// NullReferenceException. So does a null other.name once the names differ.
        /// </summary>
        public int CompareTo(Menu2 other)
        {
            if (name != other.name) return other.name.CompareTo(name);
            return 0;
        }
        public string name = "";
        public string text = "";
        public string id = "";
        public string executiveId = "";
        public string icon = "";
        public string pId = "";
        public string code = "";
        public string sortby = "";
        /// <summary>
        /// As in Menu, children is null until filled.
        /// </summary>
        public List<Menu2> children = null;
    }

    public class DocTypeTree
    {
        public string id { get; set; }
        public string name { get; set; }
        public string code { get; set; }

        public string doctype { get; set; }

        public string showname { get; set; }

        /// <summary>
        /// 助记码
        /// </summary>
        public string zjm { get; set; }

        /// <summary>
        /// 是否付款申请，付款申请需要判断是否选择供应商。
        /// </summary>
        public string ispay { get; set; }
        /// <summary>
        /// children has no initializer and is null until set.
        /// </summary>
        public List<DocTypeTree> children { get; set; }
    }

    /// <summary>
    /// 验证码
    /// </summary>
    public class VerificationCodeHelper
    {
        /// <summary>
        /// 创建验证码的字符串
        /// </summary>
        /// <param name="codeCount">待生成的验证码位数</param>
        /// <returns>返回指定位数的验证码</returns>
        public static string CreateRandomCode(int codeCount)
        {
            // The set leaves out 0, 1, I, J and O and has 32 entries. Since 2^32 is an exact
            // multiple of 32, the modulo below picks every index equally often. A count that does
            // not divide 2^32 would slightly favour the low indexes.
            string allChar = "2,3,4,5,6,7,8,9," +
                             "A,B,C,D,E,F,G,H,G,K,L,M,N,P,Q,R,S,T,U,V,W,X,Y,Z";
            string[] allCharArray = allChar.Split(',');
            string randomCode = "";
            // -1 matches no index, so the first character is always accepted.
            int temp = -1;

            using (RandomNumberGenerator rand = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                // A codeCount of zero or less skips the loop and returns an empty string.
                for (int i = 0; i < codeCount; i++)
                {
                    rand.GetBytes(buffer);
                    int t = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)allCharArray.Length);
                    // Two equal indexes in a row discard the whole code and start over with a new
                    // generator. For four characters a draw survives with probability (31/32)^3,
                    // about 91%, so retries are rare and the recursion stays shallow.
                    if (temp == t)
                    {
                        return CreateRandomCode(codeCount);
                    }
                    temp = t;
                    randomCode += allCharArray[t];
                }
            }
            return randomCode;
        }
        /// <summary>
        /// 生成验证码
        /// </summary>
        /// <param name="validateCode"></param>
        /// <returns></returns>
        public static byte[] CreateValidateGraphic(string validateCode)
        {
            // Width is 17 px per character and height is fixed at 34, so four characters give a
            // 68×34 image. An empty code gives width 0, which the Bitmap constructor rejects with
            // ArgumentException. A null code throws NullReferenceException.
            Bitmap image = new Bitmap((int)Math.Ceiling((validateCode.Length * 17.0)), 34);
            Graphics g = Graphics.FromImage(image);
            try
            {
                //生成随机生成器
                Random random = new Random();
                //清空图片背景色
                g.Clear(Color.White);
                //画图片的背景噪音线
                for (int i = 0; i < 25; i++)
                {
                    int x1 = random.Next(image.Width);
                    int x2 = random.Next(image.Width);
                    int y1 = random.Next(image.Height);
                    int y2 = random.Next(image.Height);

                    g.DrawLine(new Pen(Color.Silver), x1, x2, y1, y2);
                }
                // The text is drawn after the noise lines and before the noise points. Lines
                // therefore sit under the glyphs and points land on top of them.
                Font font = new System.Drawing.Font("Arial", 14, (FontStyle.Bold | FontStyle.Italic));
                // The gradient spans the whole image, so each character's colour depends on its
                // horizontal position, running from blue at the left to dark red at the right.
                System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, image.Width, image.Height), Color.Blue, Color.DarkRed, 1.2f, true);
                g.DrawString(validateCode, font, brush, 3, 2);

                //画图片的前景噪音点
                for (int i = 0; i < 100; i++)
                {
                    int x = random.Next(image.Width);
                    int y = random.Next(image.Height);

                    image.SetPixel(x, y, Color.FromArgb(random.Next()));
                }
                //画图片的边框线
                g.DrawRectangle(new Pen(Color.Silver), 0, 0, image.Width - 1, image.Height - 1);
                //保存图片数据
                MemoryStream stream = new MemoryStream();
                // ToArray copies the encoded bytes before the finally block disposes the graphics
                // and the bitmap.
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                //输出图片流
                return stream.ToArray();
            }
            finally
            {
                // The Graphics is disposed before the bitmap it draws on.
                g.Dispose();
                image.Dispose();
            }
        }
    }
}
