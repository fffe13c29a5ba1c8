/*
 * Turns window metadata into plain structures for the front end. Card and tree window layouts
 * become nested dictionaries, a sheet window becomes a flat list of PartWindowLayout entries, and
 * a card window's default-value and value expressions become client code. GetCardWindowModel wraps
 * the dictionary from GetVueCardWindowModel as object text whose members are functions.
 * AddClientExpression fills that dictionary and keeps only expressions that
 * SimpleExpressionStaticFunction.CheckExpression accepts for the client run type.
 */
using System.Collections.Generic;
using System.Text;
using AlveLix;
using PanSchemaSimpleExpression;
using SelvaNo.Base;
using VelnoNor.Framework;

namespace VelnoNor.Utils
{
    /// <summary>
    /// 由窗口元数据生成前台布局和前台模型（字段默认值、值表达式的前台代码）
    /// </summary>
    public static class ModelUtil
    {
        /// <summary>
        /// 单据类型的主卡片名称，单据类型不存在时为空
        /// </summary>
        public static string GetCardNameByDocType(string docType)
        {
            PanReceiptType receiptType = SelvaNo.PanRoleStructure.GetDocType(docType);
            // Goes from the doc type's sheet to its main part sheet and then to that sheet's card;
            // a missing doc type gives an empty string rather than null.
            return receiptType == null ? "" : receiptType.Sheet.GetMainPartSheet().Card.Name;
        }

        /// <summary>
        /// 卡片窗口布局：窗口信息和分组—行—显示单元
        /// </summary>
        public static Dictionary<string, object> GetCardWindowLayout(PanCardWindow cardWindow)
        {
            Dictionary<string, object> layout = new Dictionary<string, object>();
            layout.Add("Name", cardWindow.Name);
            layout.Add("Code", cardWindow.Code);
            layout.Add("ShowName", cardWindow.ShowName);
            layout.Add("CardName", cardWindow.Card == null ? "" : cardWindow.Card.Name);
            List<Dictionary<string, object>> groups = new List<Dictionary<string, object>>();
            // Nests groups, lines and units in display order: layout["Groups"][0]["Lines"][1][2]
            // is the third unit of the second line of the first group.
            foreach (PanDispUnitGroup group in cardWindow.DispUnitGroups)
            {
                List<List<Dictionary<string, object>>> lines = new List<List<Dictionary<string, object>>>();
                foreach (PanDispUnitLine line in group.DispUnitLines)
                {
                    List<Dictionary<string, object>> units = new List<Dictionary<string, object>>();
                    foreach (PanDispUnit unit in line.DispUnits)
                    {
                        units.Add(GetDispUnitLayout(unit));
                    }
                    lines.Add(units);
                }
                Dictionary<string, object> g = new Dictionary<string, object>();
                g.Add("Name", group.Name);
                g.Add("Lines", lines);
                groups.Add(g);
            }
            layout.Add("Groups", groups);
            return layout;
        }

        private static Dictionary<string, object> GetDispUnitLayout(PanDispUnit unit)
        {
            Dictionary<string, object> u = new Dictionary<string, object>();
            u.Add("ID", unit.ID);
            u.Add("Name", unit.Name);
            u.Add("ColumnWidth", unit.WidthOfColumn);
            u.Add("Hidden", unit.AlwaysHidden);
            PanCardField field = unit.CardField;
            // The field keys are added only when the unit is bound to a card field, so readers
            // must check for the Field key.
            if (field != null)
            {
                u.Add("Field", field.Name);
                u.Add("Description", field.Description);
                u.Add("ValueType", field.Type.MainName());
                u.Add("Length", field.Length);
                u.Add("FieldFraction", field.Decimal);
                u.Add("Nullable", field.Nullable);
                u.Add("DoesEncrypt", field.DoesEncrypt);
                // Only whether the field has a value set is sent, not the set itself.
                u.Add("ValueSet", field.ValueSet != null);
            }
            return u;
        }

        /// <summary>
        /// 卡片窗口的前台模型脚本：每个有默认值或值表达式的字段一个函数
        /// </summary>
        public static StringBuilder GetCardWindowModel(PanCardWindow cardWindow)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            bool first = true;
            foreach (KeyValuePair<string, string> func in GetVueCardWindowModel(cardWindow))
            {
                // The first flag keeps the comma off the first member: a model {Amt_Default: "0"}
                // gives {"Amt_Default":function(){return 0;}}, and an empty model gives {}.
                sb.Append(first ? "" : ",").Append("\"").Append(func.Key).Append("\":function(){return ").Append(func.Value).Append(";}");
                first = false;
            }
            sb.Append("}");
            return sb;
        }

        /// <summary>
        /// 卡片窗口的前台模型：字段名（默认值为 字段名_Default）— 表达式转换后的前台代码；不能在前台运行的表达式不列出
        /// </summary>
        public static Dictionary<string, string> GetVueCardWindowModel(PanCardWindow cardWindow)
        {
            Dictionary<string, string> model = new Dictionary<string, string>();
            PanCard card = cardWindow.Card;
            if (card == null)
            {
                // Expressions are checked against the card's name, so with no card nothing can be
                // checked and the model stays empty.
                return model;
            }
            foreach (PanDispUnit unit in cardWindow.DispUnits)
            {
                PanCardField field = unit.CardField;
                if (field == null)
                {
                    continue;
                }
                // The field type goes from its string to a common value type and then to an
                // expression value type; the same type is used to check both the default and the
                // value expression.
                PanExpressionValueType valueType = SimpleExpressionStaticFunction.ConvertToExpValueType(ProcessValueType.ToPanCommonValueType(field.Type.ToString()));
                // The _Default suffix keeps a field's default apart from its value expression, so
                // one field can add two keys, such as Amt_Default and Amt.
                AddClientExpression(model, card.Name, field.Name + "_Default", field.Default, valueType);
                AddClientExpression(model, card.Name, field.Name, field.ValueExpression, valueType);
            }
            return model;
        }

        private static void AddClientExpression(Dictionary<string, string> model, string cardName, string key, PanReturnValue value, PanExpressionValueType valueType)
        {
            // Null or blank expressions add nothing. A key already present is left as is, which
            // also keeps Dictionary.Add from throwing when two units show the same field.
            if (value == null || StringProecss.IsNullOrBlank(value.Expression) || model.ContainsKey(key))
            {
                return;
            }
            string code, parameter;
            // The produced code is stored only when the check succeeds for the client run type; an
            // expression that cannot run on the client is dropped without an error.
            if (SimpleExpressionStaticFunction.CheckExpression(cardName, value.Expression, out code, out parameter, valueType, PanExpressionRunType.Client))
            {
                model.Add(key, code);
            }
        }

        /// <summary>
        /// 树窗口布局：窗口信息、树和各节点的窗体
        /// </summary>
        public static Dictionary<string, object> GetTreeWindowLayout(PanTreeWindow treeWindow)
        {
            Dictionary<string, object> layout = new Dictionary<string, object>();
            layout.Add("Name", treeWindow.Name);
            layout.Add("ShowName", treeWindow.ShowName);
            layout.Add("Tree", treeWindow.Tree == null ? "" : treeWindow.Tree.Name);
            List<Dictionary<string, object>> nodeForms = new List<Dictionary<string, object>>();
            foreach (PanNodeForms nodeForm in treeWindow.NodeForms)
            {
                Dictionary<string, object> n = new Dictionary<string, object>();
                n.Add("ID", nodeForm.ID);
                n.Add("CardWindowName", nodeForm.CardWindow == null ? "" : nodeForm.CardWindow.Name);
                n.Add("CardName", nodeForm.CardWindow == null || nodeForm.CardWindow.Card == null ? "" : nodeForm.CardWindow.Card.Name);
                n.Add("DispUnit", nodeForm.DispUnit == null ? "" : nodeForm.DispUnit.Name);
                nodeForms.Add(n);
            }
            layout.Add("NodeForms", nodeForms);
            return layout;
        }

        /// <summary>
        /// 单据窗口布局：把分部窗口（及其下级）依次加入 result.PartWindow；
        /// 主分部的直接下级出现时 IsAllInnerChildWindow 为 false
        /// </summary>
        public static void GetPartSheetWindowLayout(PanPartSheetWindow partWindow, bool isMainPart, ref SheetWindowLayout result)
        {
            // The top part window has no parent, so its ParentPartModelId is empty.
            GetPartSheetWindowLayout(partWindow, isMainPart, "", ref result);
        }

        private static void GetPartSheetWindowLayout(PanPartSheetWindow partWindow, bool isMainPart, string parentId, ref SheetWindowLayout result)
        {
            PartWindowLayout part = new PartWindowLayout();
            part.Id = partWindow.ID;
            part.Name = partWindow.Name;
            part.IsMainPartWindow = isMainPart;
            // IsTrueChild is the opposite of isMainPart, and ParentPartModelId links each part to
            // its parent's Id.
            part.IsTrueChild = !isMainPart;
            part.ParentPartModelId = parentId;
            PanCardWindow cardWindow = partWindow.CardWindow;
            if (cardWindow != null)
            {
                part.TitleName = string.IsNullOrEmpty(cardWindow.ShowName) ? cardWindow.Name : cardWindow.ShowName;
                part.CardWindowCode = cardWindow.Code;
                part.CardWindowName = cardWindow.Name;
                part.CardName = cardWindow.Card == null ? "" : cardWindow.Card.Name;
            }
            // Each part is added before its children, so the list is in depth-first pre-order: a
            // main part M with children A (which has A1) and B gives M, A, A1, B.
            result.PartWindow.Add(part);
            foreach (PanPartSheetWindow child in partWindow.PartWindows)
            {
                // Only a main part that has a child clears IsAllInnerChildWindow; nothing here
                // sets it to true, so its starting value comes from the caller.
                if (isMainPart)
                {
                    result.IsAllInnerChildWindow = false;
                }
                GetPartSheetWindowLayout(child, false, part.Id, ref result);
            }
        }
    }
}
