/*
 * The enum has nineteen base members numbered 0 to 18, followed by aliases that reuse those
 * values. PanCardField's case-insensitive Enum.Parse therefore accepts many spellings while
 * yielding only the base values.
 */
namespace SelvaNo.Base
{
    /// <summary>
    /// 卡片字段类型
    /// </summary>
    public enum PanCardFieldType
    {
        /// <summary>
        /// String is value 0, so default(PanCardFieldType) is String.
        /// </summary>
        String,
        Boolean,
        /// <summary>日期（yyyy-MM-dd）</summary>
        Date,
        /// <summary>日期时间（yyyy-MM-dd HH:mm:ss）</summary>
        Time,
        Integer,
        LongInteger,
        Double,
        Float,
        /// <summary>十进制数</summary>
        Size,
        /// <summary>多行文本</summary>
        Text,
        Memo,
        Binary,
        Percent,
        UnitPrice,
        UserId,
        Attacher,
        Pixel,
        Option,
        Null,

        // 调用方使用的其它写法（同值）。同一 switch 中并列的写法取不同的值；
        // WorkFlowService 的中文写法与 MetaServiceStubImpl 中同构的 switch 按位置对应。
        STRING = String, string_ = String, AsciiString = String, 单行文本 = String,
        /// <summary>
        /// Because aliases share values, turning a value back into text may give any of its names,
        /// so a name that is read in is not guaranteed to be written back the same way.
        /// </summary>
        BOOL = Boolean, Bool = Boolean, boolean = Boolean, B = Boolean, Y_N = Boolean, BitOption = Boolean,
        LogicalValue = Boolean, BooleanType = Boolean, 开关 = Boolean,
        DATETIME = Date, DateTime = Date, 日期时间 = Date,
        TIME = Time, DateAndTime = Time, 货币 = Time,
        INT = Integer, Int = Integer, Byte = Integer, IntegerType = Integer, 多行文本 = Integer,
        BIGINT = LongInteger, BelongsTo = LongInteger, Identifier = LongInteger, XidField = LongInteger,
        ObjectReference = LongInteger, HTML文本 = LongInteger,
        SMALLINT = Double, Number = Double, number = Double, 列表值域 = Double,
        FLOAT = Float, Real = Float, Timestamp = Float, 密码 = Float,
        DECIMAL = Size, Decimal = Size, currency = Size, 超链接 = Size,
        text = Text, WideCharString = Text,
        memo = Memo,
        SingleLineBlob = Binary,
        percent = Percent,
        unitPrice = UnitPrice
    }
}
