/*
 * Describes one allowed way to call an expression function: its return value type, the position of
 * a parameter whose type the return value follows (-1 when there is none), and the ordered
 * parameter array, all written as XML. ParameterNumber counts a null array as zero parameters, so
 * ParamNumber and CheckThisParam can be called before Parameters is set. CheckThisParam matches an
 * argument at position i by exact value type, and it checks the argument's field or dataset flag
 * only when the declared parameter asks for it.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace PanSchemaSimpleExpression
{
    //描述了每个函数如何使用的信息集合（一条函数集中到某一个位置的信息）
    public class PanExpressionFunctionUseType
    {
        //////////////////////////////////////////////
        //函数的返回值类型
        private PanExpressionValueType _ReturnValueType = PanExpressionValueType.ErrorExpression;

        //如果函数的返回值类型与一个参数的返回值类型一样，这个属性将是参数序号集合，
        //没有返回-1
        private int _ReturnParameterType = -1;
        
        //////////////////////////////////////////////
        //函数的参数集
        private PanExpressionFuncionParameter[] _Parameters = null;

        //////////////////////////////////////////////
        //函数返回值类型
        [XmlAttribute()]
        public PanExpressionValueType ReturnValueType
        {
            get
            {
                return _ReturnValueType;
            }
            set
            {
                _ReturnValueType = value;
            }
        }

        //函数参数个数
        public int ParameterNumber
        {
            get
            {
                // A null array means the function takes no parameters, not an error.
                if (_Parameters == null)
                    return 0;
                else
                    return _Parameters.Length;
            }
        }

        //基本公式的用法中是否含有参数数目为Count的集合
        public bool ParamNumber(int Count)
        {
            return (Count == ParameterNumber);
        }

        //查看这个参数是否可以用
        public bool CheckThisParam(int i, PanExpressionValueType ParamType, bool IsAField, bool IsDataSet)
        {
            // Any position at or past the declared count gives false, so an extra argument never
            // matches.
            if (i < ParameterNumber)
            {
                // If the declared parameter has IsField false, IsAField is ignored. If IsField is
                // true, a non-field argument fails. Example: the declared parameter is
                // NumberExpression with IsField true, and the argument is NumberExpression with
                // IsAField false, so the result is false.
                return ((ParamType == _Parameters[i].ValueType)
                    && (_Parameters[i].IsField ? IsAField : true)
                     && (_Parameters[i].IsDataSet ? IsDataSet : true)
                    );
            }
            else
                return false;
        }

        //返回值的参数序号
        [XmlAttribute()]
        public int ReturnParameterType
        {
            get
            {
                return _ReturnParameterType;
            }
            set
            {
                _ReturnParameterType = value;
            }
        }
        
        //函数参数
        [XmlArray("Parameters"), XmlArrayItem("Parameter")]
        public PanExpressionFuncionParameter[] Parameters
        {
            get
            {
                return _Parameters;
            }
            set
            {
                _Parameters = value;
            }
        }
    }

}
