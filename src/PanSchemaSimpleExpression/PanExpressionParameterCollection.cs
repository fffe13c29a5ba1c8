/*
 * Keeps expression parameters in an untyped ArrayList, which is written to XML as AllParameters.
 * It gives typed access by position, by name ignoring case, and through filtered lists. It can be
 * filled with nine built-in system parameters named in English or Chinese. Every loop and indexer
 * here casts each element to PanExpressionParameter, so an element of any other type placed
 * through the AllParameters setter throws InvalidCastException when read.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Specialized;
using AlveLix;

namespace PanSchemaSimpleExpression
{
    public class PanExpressionParameterCollection
    {
        private ArrayList _AllParameters = new ArrayList();

        #region 构造
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. This one starts with an empty
        /// list.
        /// </summary>
        public PanExpressionParameterCollection()
        {

        }

        /// <summary>
        /// useEnName matters only when UseDefaultParameters is true. It chooses between the English
        /// and the Chinese constant names.
        /// </summary>
        public PanExpressionParameterCollection(bool UseDefaultParameters, bool useEnName = false)
        {
            if (UseDefaultParameters)
            {
                InitializeSystemParameters(useEnName);
            }
        }
        #endregion

        #region 初始化系统参数

        /// <summary>
        /// Builds a new list and then replaces _AllParameters, so parameters added earlier are
        /// dropped, not merged. Example: after Add(p) followed by this call, the collection holds
        /// the nine system parameters and no longer holds p.
        /// </summary>
        public void InitializeSystemParameters(bool useEnName)
        {
            ArrayList Params = new ArrayList();

            // Each block sets Name, PromptInfo and ValueType before IsSystemParameter, because
            // those setters ignore writes once the flag is set. PromptInfo is the Chinese name
            // whatever useEnName is.
            PanExpressionParameter p = new PanExpressionParameter();
            p.Name = useEnName ? PanExpressionParameter.CurrentUserName :PanExpressionParameter.CNameCurrentUserName;
            p.PromptInfo = PanExpressionParameter.CNameCurrentUserName;
            // Inner is true for every system parameter. They are left out of VisibleParameters,
            // and DoesNeedUserInput returns false for them.
            p.Inner = true;
            p.ValueType = PanExpressionValueType.StringExpression;
            p.IsSystemParameter = true;
            Params.Add(p);

            p = new PanExpressionParameter();
            p.Name = useEnName ? PanExpressionParameter.CurrentUserCode : PanExpressionParameter.CNameCurrentUserCode;
            p.PromptInfo = PanExpressionParameter.CNameCurrentUserCode;
            p.Inner = true;
            p.ValueType = PanExpressionValueType.StringExpression;
            p.IsSystemParameter = true;
            Params.Add(p);

            p = new PanExpressionParameter();
            p.Name = useEnName ? PanExpressionParameter.CurrentUserID : PanExpressionParameter.CNameCurrentUserID;
            p.PromptInfo =PanExpressionParameter.CNameCurrentUserID;
            p.Inner = true;
            // The three ID parameters (user, role, window record) are numbers. The other six are
            // strings.
            p.ValueType = PanExpressionValueType.NumberExpression;
            p.IsSystemParameter = true;
            Params.Add(p);

            p = new PanExpressionParameter();
            p.Name = useEnName ? PanExpressionParameter.CurrentUserRole : PanExpressionParameter.CNameCurrentUserRole;
            p.PromptInfo = PanExpressionParameter.CNameCurrentUserRole;
            p.Inner = true;
            p.ValueType = PanExpressionValueType.StringExpression;
            p.IsSystemParameter = true;
            Params.Add(p);

            p = new PanExpressionParameter();
            p.Name = useEnName ? PanExpressionParameter.CurrentUserRoleCode : PanExpressionParameter.CNameCurrentUserRoleCode;
            p.PromptInfo = PanExpressionParameter.CNameCurrentUserRoleCode;
            p.Inner = true;
            p.ValueType = PanExpressionValueType.StringExpression;
            p.IsSystemParameter = true;
            Params.Add(p);

            p = new PanExpressionParameter();
            p.Name = useEnName ? PanExpressionParameter.CurrentUserRoleID : PanExpressionParameter.CNameCurrentUserRoleID;
            p.PromptInfo = PanExpressionParameter.CNameCurrentUserRoleID;
            p.Inner = true;
            p.ValueType = PanExpressionValueType.NumberExpression;
            p.IsSystemParameter = true;
            Params.Add(p);

            p = new PanExpressionParameter();
            p.Name = useEnName ? PanExpressionParameter.CurrentWindowRecordID : PanExpressionParameter.CNameCurrentWindowRecordID;
            p.PromptInfo = PanExpressionParameter.CNameCurrentWindowRecordID;
            p.Inner = true;
            p.ValueType = PanExpressionValueType.NumberExpression;
            p.IsSystemParameter = true;
            Params.Add(p);

            p = new PanExpressionParameter();
            p.Name = useEnName ? PanExpressionParameter.CurrentDocType : PanExpressionParameter.CNameCurrentDocType;
            p.PromptInfo = PanExpressionParameter.CNameCurrentDocType;
            p.Inner = true;
            p.ValueType = PanExpressionValueType.StringExpression;
            p.IsSystemParameter = true;
            Params.Add(p);

            p = new PanExpressionParameter();
            p.Name =useEnName ? PanExpressionParameter.CurrentDocStatus : PanExpressionParameter.CNameCurrentDocStatus;
            p.PromptInfo = PanExpressionParameter.CNameCurrentDocStatus;
            p.Inner = true;
            p.ValueType = PanExpressionValueType.StringExpression;
            p.IsSystemParameter = true;
            Params.Add(p);

            // 取得全部参数
            this._AllParameters = Params;
        }
        #endregion

        #region 属性
        // 返回所有成员
        [XmlArray("AllParameters"), XmlArrayItem(Type = typeof(PanExpressionParameter), ElementName = "Parameter")]
        public ArrayList AllParameters
        {
            get
            {
                return _AllParameters;
            }
            set
            {
                _AllParameters = value;
            }
        }

        // 返回全部成员集合
        public PanExpressionParameter[] GetAllParameters()
        {
            // Returns a new array. Reordering it leaves the collection unchanged, but the elements
            // are the same objects.
            List<PanExpressionParameter> result = new List<PanExpressionParameter> ();

            foreach (PanExpressionParameter par in AllParameters)
            {
                result.Add (par);
            }
            return result.ToArray();
        }

        // 返回全部参数名称的字符串集合
        public StringCollection GetParametersName()
        {
            // Names come back in list order, and duplicate names are kept.
            StringCollection nameCollection = new StringCollection();

            foreach (PanExpressionParameter par in AllParameters)
            {
                nameCollection.Add (par.Name);
            }
            return nameCollection;
        }


        //返回所有可见参数的集合
        [XmlIgnore()]
        public List<PanExpressionParameter> VisibleParameters
        {
            // Builds a new list on each read. It keeps only parameters with Inner false.
            get
            {
                List<PanExpressionParameter> result = new List<PanExpressionParameter>();
                foreach (PanExpressionParameter par in AllParameters)
                {
                    if (!par.Inner)
                    {
                        result.Add(par);
                    }
                }
                return result;
            }
        }

        // 返回所有可以传递的参数
        [XmlIgnore()]
        public List<PanExpressionParameter> TransportParameters
        {
            // Uses the same filter as VisibleParameters (Inner false), so the two lists currently
            // have the same contents.
            get
            {
                List<PanExpressionParameter> result = new List<PanExpressionParameter>();
                foreach (PanExpressionParameter par in AllParameters)
                {
                    if (!par.Inner)
                    {
                        result.Add(par);
                    }
                }
                return result;
            }
        }

        #endregion
        //索引器
        [XmlIgnore()]
        public PanExpressionParameter this[int index]
        {
            get
            {
                // A bad index throws ArgumentOutOfRangeException from the ArrayList.
                return (PanExpressionParameter)this.AllParameters[index];
            }
        }

        //索引器(根据名称检索)
        [XmlIgnore()]
        public PanExpressionParameter this[string name]
        {
            get
            {
                // Ignores case when comparing names and returns the first match in list order.
                // Returns null when nothing matches.
                foreach (PanExpressionParameter par in _AllParameters)
                {
                    if (String.Compare(par.Name, name, true) == 0)
                    {
                        return par;
                    }
                }
                return null;
            }
        }

        //集合总数
        public int Count
        {
            get
            {
                return this.AllParameters.Count;
            }
        }

        // 增加
        public int Add(PanExpressionParameter value)
        {
            // Returns the new element's index. Names are not checked, so a duplicate name is
            // accepted and the name indexer still returns the earlier entry.
            return this.AllParameters.Add(value);
        }

        //是否包含指定对象
        public bool Contains(PanExpressionParameter item)
        {
            // Relies on Equals. PanExpressionParameter does not override it, so this checks that
            // the same object is present, not a parameter with the same name.
            return this.AllParameters.Contains(item);
        }

        //是否包含名为name的参数
        public bool Contains(string name)
        {
            foreach (PanExpressionParameter par in this.AllParameters)
            {
                // Returns true at the first name that StringProecss.IsSame matches, with its flag
                // set to true.
                if (StringProecss.IsSame(par.Name, name, true))
                {
                    return true;
                }
            }
            return false;
        }

        //删除指定对象
        public void Remove(PanExpressionParameter obj)
        {
            // ArrayList.Remove removes only the first matching element, and does nothing when the
            // object is absent.
            this.AllParameters.Remove(obj);
        }
    }
}
