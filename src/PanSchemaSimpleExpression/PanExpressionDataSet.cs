/*
 * Describes a named dataset, a card or sub-card class by its comment, with a prompt name and a
 * list of expression fields. It also hosts the special-character substitution that the other
 * expression classes apply to names and prompt text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SelvaNo;
using SelvaNo.Base;
namespace PanSchemaSimpleExpression
{
    public class PanExpressionDataSet
    {
        #region PromptName数据字段
        private string _Name = "";

        /// <summary>
        /// Prompt Card 或 SubCardClass 的名
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public static string ReplaceSpecialChar(string value)
        {
            // With no configured special characters, the input comes back unchanged.
            if (ValidateExpression.FunctionCollection.SpecialChars != null)
            {
                // Pairs are applied in array order and each sees the previous output, so with
                // pairs a→b then b→c the input "a" ends as "c".
                foreach (PanExpressionSpecialChar p in ValidateExpression.FunctionCollection.SpecialChars)
                {
                    value = value.Replace(p.SourceChar, p.ReplaceChar);
                }
            }
            return value;
        }
        /// <summary>
        /// 获取卡片
        /// </summary>
        /// <returns></returns>
        public PanCard GetCard()
        { 
           // Looks the card up by Name, which, unlike PromptName, is stored without substitution.
           return SelvaNo.PanCardStructure.GetCardByName(this.Name);
        }
       private  bool _IsCardDataset = true;

        /// <summary>
        /// 是否是卡片子类
        /// </summary>
        public bool IsCardDataset
        {
            get { return _IsCardDataset; }
            set { _IsCardDataset = value; }
        }

        private string _PromptName = "";

        /// <summary>
        /// 标签名
        /// </summary>
        public string PromptName
        {
            get { return _PromptName; }
            set { _PromptName = ReplaceSpecialChar( value); }
        }

        private  List<PanExpressionField> _Fields = new List<PanExpressionField>();
        /// <summary>
        /// 字段名
        /// </summary>
        public List<PanExpressionField> Fields
        {
            get { return _Fields; }
            set { _Fields = value; }
        }
        #endregion
    }

}
