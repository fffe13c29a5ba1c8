/*
 * Turns a list of return-value DTOs into a lookup of SqlParam entries keyed by field name. Each
 * entry records either the DTO's window-value mapping or, when there is none, a ReadRVParameter
 * whose constructor builds that value's query at once. All SQL building therefore happens when
 * this object is constructed.
 */
using System.Collections;
using System.Collections.Generic;
using AlveLix;
using SelvaNo.Base;
using VelnoNor.Utils;

namespace VelnoNor.Utils
{
    public class DefaultsParameter
    {
        private ReturnValueDTOList ParamXml;
        private IDictionary<string, SqlParam> _SqlParamDict = new Dictionary<string, SqlParam>();

        /// <summary>
        /// 根据字段名获取SQLParameter
        /// </summary>
        public IDictionary<string, SqlParam> SqlParamDict
        {
            get
            {
                return _SqlParamDict;
            }
        }

        /// <summary>
        /// 构造函数.
        /// </summary>
        /// <param name="ParamXml">xparam</param>
        public DefaultsParameter(ReturnValueDTOList ParamXml)
        {
            this.ParamXml = ParamXml;
            // ParamXml must not be null. An empty list skips init and leaves SqlParamDict empty.
            if (this.ParamXml.Count > 0)
            {
                init();
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        void init()
        {
            foreach (ReturnValueDTO param in ParamXml)
            {
                SqlParam sc = new SqlParam();
                sc.FieldName = param.FieldName;
                sc.XeParam = param;
                sc.HasWinValue = false;
                // A non-empty winValueField2ParameId means the field takes its value from a
                // window. No ReadRVParameter is built in that case, so RvParameter stays null.
                if (param.winValueField2ParameId.Count > 0)
                {
                    sc.ScWinValueFieldName = param.winValueField2ParameId;
                    sc.HasWinValue = true;
                }
                else
                {
                    sc.RvParameter = new ReadRVParameter(param);
                }
                // Dictionary.Add throws ArgumentException when two DTOs share a FieldName.
                SqlParamDict.Add(sc.FieldName, sc);
            }
        }

    }
}
