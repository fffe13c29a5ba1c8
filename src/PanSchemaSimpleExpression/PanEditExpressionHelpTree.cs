/*
 * A Windows Forms tree node that derives two strings for an expression editor in its constructor:
 * HelpInfo, descriptive text for the item, and ExpressionInfo, the text that stands for it in an
 * expression. The variable type decides how helpObject is read: as a plain string, a PanCardField,
 * a PanExpressionFunction or a PanExpressionParameter. Neither property has a setter, so both
 * strings are fixed once the node is built.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

using PanSchemaSimpleExpression;

namespace PanSchemaSimpleExpression
{
    public class PanEditExpressionHelpTreeNode : TreeNode
    {
        public string _HelpInfo = "";

        public string HelpInfo
        {
            get { return _HelpInfo; }
        }
        private string _ExpressionInfo = "";

        public string ExpressionInfo
        {
            get { return _ExpressionInfo; }
        }

        public PanEditExpressionHelpTreeNode(PanExpressionVariableType variableType,object helpObject, string text,PanExpressionRunType runType):base(text)
        {
            // Setting Name to the display text makes the node findable by key through
            // TreeNodeCollection lookups.
            this.Name = text;
            switch (variableType)
            {
                // Each case casts helpObject directly, so an object of the wrong type throws
                // InvalidCastException; a variable type with no case leaves both strings empty.
                case PanExpressionVariableType.Exective:  //执行
                    _HelpInfo =(string) helpObject;
                    // Wraps the text in a call chosen by run type; for text "Calc" on the client
                    // this gives RunClientExecutive('Calc').
                    _ExpressionInfo = (runType == PanExpressionRunType.Client ? "RunClientExecutive" : "RunServerExecutive") + "('" + text + "')";
                    break;
                case PanExpressionVariableType.Field:   //字段
                    if (helpObject is SelvaNo.Base.PanCardField)
                    {
                        SelvaNo.Base.PanCardField field = (SelvaNo.Base.PanCardField)helpObject;
                        _HelpInfo = field.Name + ", " + PanEnumStringType.PanCardFieldTypeToName(field.Type)+"\r\n" + field.Description;
                    }
                    else
                    {
                        _HelpInfo = (string)helpObject;
                    }
                    _ExpressionInfo = text;
                    break;
                // Unlike Field, the type label always comes from INT, so an xid field is described
                // as numeric whatever its own Type is.
                case PanExpressionVariableType.Field_Xid:
                    if (helpObject is SelvaNo.Base.PanCardField)
                    {
                        SelvaNo.Base.PanCardField field = (SelvaNo.Base.PanCardField)helpObject;
                        _HelpInfo = field.Name + ", " + PanEnumStringType.PanCardFieldTypeToName(SelvaNo.Base.PanCardFieldType.INT) + "\r\n" + field.Description;
                    }
                    else
                    {
                        _HelpInfo = (string)helpObject;
                    }
                    _ExpressionInfo = text;
                    break;
                case PanExpressionVariableType.Function:      //函数
                    PanExpressionFunction f = (PanExpressionFunction)helpObject;
                    _HelpInfo = f.Name + "\r\n" + f.Description;

                    // Builds one block per use type: a separator line, the return type, then the
                    // parameters numbered from 1, or a note that there are none; two parameters
                    // give lines beginning "1) " and "2) ".
                    System.Text.StringBuilder sb = new StringBuilder();
                    foreach (PanExpressionFunctionUseType ut in f.UseTypes)
                    {
                        sb.AppendLine("");
                        sb.AppendLine("---------------------");
                        sb.AppendLine("返回值类型:\r\n    " + PanEnumStringType.PanExpressionValueTypeToName(ut.ReturnValueType) +". ");
                        sb.Append("参数: ");
                        // The counter restarts for each use type, so numbering begins at 1 in
                        // every block.
                        int s = 0;
                        if (ut.Parameters.Length == 0)
                        {
                            sb.Append("无.");
                        }
                        else
                        {
                            foreach (PanExpressionFuncionParameter pa in ut.Parameters)
                            {
                                
                                s++;
                                sb.AppendLine("");
                                sb.Append("    " + s.ToString() + ") "+PanEnumStringType.PanExpressionValueTypeToName(pa.ValueType) + " " + (pa.IsField ? "必须为字段" : "") + " " + pa.Description);
                            }
                        }                       
                    }
                    _HelpInfo +=sb.ToString();
                    _ExpressionInfo = f.Name;
                    break;
                case PanExpressionVariableType.Parameter:     //参数
                    PanExpressionParameter para = (PanExpressionParameter)helpObject;
                    _HelpInfo = para.Name + ", " + PanEnumStringType.PanExpressionValueTypeToName(para.ValueType) + ", " + para.PromptInfo +" "+ para.Description +".";
                    // The expression text is the parameter's PromptInfo, not its Name.
                    _ExpressionInfo = para.PromptInfo;
                    break;
                case PanExpressionVariableType.Other:
                    // Other items only show help text and insert nothing into the expression.
                    _ExpressionInfo = "";
                    _HelpInfo = (string)helpObject;
                    break;
                case PanExpressionVariableType.Operator:
                    _ExpressionInfo = text;
                    _HelpInfo = (string)helpObject;
                    break;
            }
        }
    }
}
