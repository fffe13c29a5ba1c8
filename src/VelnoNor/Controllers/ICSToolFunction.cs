/*
 * Builds SQL from card and value-set metadata to resolve dependent field values and to load card
 * rows with their dependent display columns, computes a withheld tax on a declared amount, and
 * assembles a PanSession from user and role tables. Both SQL builders follow one pattern: the
 * value set's select fields form the column list, the filter's extra FromTables become left joins
 * paired with LeftOuterJoins, and the filter text is appended after "where 1=1". Every query runs
 * through RunServerFunctionObject.DBFunction.DataSetCreate, and only its first result table is
 * read.
 */
using System;
using System.Linq;
using VelnoNor.Service;
using AlveLix;
using System.Data;
using SelvaNo;
using SelvaNo.Base;
using System.Collections.Specialized;

namespace VelnoNor.Controllers
{
    /// <summary>
    /// RunServerFunctionObject is not declared here, so it comes from ICSToolController; every
    /// method below issues its SQL through its DBFunction.
    /// </summary>
    public class ICSToolFunction : ICSToolController
    {
        //获取关联字段的值（"NAME","ID"）
        public void GetDependentFieldValue(PanCardField field, ref string value, int type = 0)
        {
            //根据ICSTool传入的参数，组合SQL语句
            //1、找到field的值集
            PanValueSet valueSet = field.GetDependentGroupMainField().ValueSet;
            //2、取值集的filter
            PanFilter filter = valueSet.Select.Filter;

            // The value set always comes from the field's dependent-group main field, so every
            // field in a group queries the same source; condition names the column matched against
            // value, and retFieldStr names the column returned.
            string condition = "";  //条件
            string retFieldStr = ""; //取值字段

            // Type 0 looks the row up by ID and returns the dependent field's column; type 1 does
            // the reverse, matching the dependent column and returning ID.
            if (type == 0)//根据,显示字段带出值字段
            {
                retFieldStr = field.DependentField.Name;
                condition = "ID";
            }
            else if (type == 1)//根据值字段获取显示字段
            {
                retFieldStr = "ID";
                condition = field.DependentField.Name;
            }

            string selectStr = "";
            //a.取卡片名称
            string tableStr = valueSet.Card.Name;// table_name
            string joinStr = "";

            //c. 值集中的附属条件
            string filterStr = "";

            //d、组合成where 条件语句
            for (int i = 0; i < valueSet.Select.SelectField.Count; i++)
            {
                // Every select field but the last is followed by a comma and the last by a space,
                // so fields A and B give "\nA,\nB ".
                string sp = (i == valueSet.Select.SelectField.Count - 1) ? " " : ",";
                selectStr += " \n" + valueSet.Select.SelectField[i] + sp;
            }

            if (filter != null)
            {
                // Index 0 of FromTables is skipped; each later table i is joined with
                // LeftOuterJoins[i - 1], so the two lists must line up offset by one.
                for (int i = 1; i < filter.FromTables.Count; i++)
                {
                    string fromTableStr = "";
                    var tableSP = filter.FromTables[i].Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // An entry that splits into exactly three whitespace-separated tokens loses
                    // its last token, so "a b c" becomes "a b"; other entries are used unchanged.
                    if (tableSP.Length == 3)
                    {
                        fromTableStr += filter.FromTables[i].Substring(0, filter.FromTables[i].Length - tableSP[2].Length).Trim();
                    }
                    else
                    {
                        fromTableStr += filter.FromTables[i];
                    }

                    // Asterisks are stripped from the join condition before it is appended.
                    joinStr += " \nleft join  " + fromTableStr + " on " + filter.LeftOuterJoins[i - 1].Trim().Replace("*", "");
                }

                //添加过滤
                if (!string.IsNullOrEmpty(filter.Filter))
                    filterStr = " and " + filter.Filter;
            }

            // Wrapping the select in derived table t lets condition name a select-list column or
            // alias; single quotes in value are doubled to keep it inside the literal, and a null
            // value becomes an empty string.
            string documentSql = "select * from ( select " + selectStr + " from " + tableStr + joinStr + " where 1=1 " + filterStr + " ) t where " + condition + " = '" + (value ?? "").Replace("'", "''") + "'";

            DataTable dtRet = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, documentSql).Tables[0];

            if (dtRet.Rows.Count == 0)
            {
                value = "";
            }
            else
            {
                // Matching rows are concatenated with a comma after each but the last and a space
                // after the last, so two rows X and Y yield "X,Y "; no rows yield an empty string.
                value = "";
                for (int i = 0; i < dtRet.Rows.Count; i++)
                {
                    string fs = (i == dtRet.Rows.Count - 1) ? " " : ",";
                    value += dtRet.Rows[i][retFieldStr].ToString() + fs;
                }
            }
        }

        /// <summary>
        /// 个税计算
        /// </summary>
        /// <param name="type1">人员类型</param>
        /// <param name="type2">身份属性</param>
        /// <param name="applyAmount">申报奖金</param>
        public void PositiveTax(string type1,string type2,decimal applyAmount,ref double Tax,ref double Amount)
        {
            // The decimal is converted to a double through its string form, so all later
            // arithmetic is floating point.
            double valueAmount = double.Parse(applyAmount.ToString());
            Tax = 0;
            // Calculation stays on unless the type1 and type2 pair matches one of the exempt
            // combinations below; a type1 that matches none of the three branches is always
            // calculated.
            bool isCalculation = true;
            // For this type only the one listed status is taxed, and every other status is exempt.
            if (type1 == "外聘专家")
            {
                if (type2 != "合同到期")
                {
                    isCalculation = false;
                }
            }
            else if (type1 == "合同制")
            {
                if (type2 == "在职")
                {
                    isCalculation = false;
                }
            }
            else if (type1 == "医院编制")
            {
                if (type2 == "退休" || type2 == "退休回院补差人员" || type2 == "离职" || type2 == "在职" || type2 == "退休返聘" || type2 == "退休（薪火）" || type2 == "离休")
                {
                    isCalculation = false;
                }
            }
            if (isCalculation)
            {                
                // Below 4000 a flat 800 is deducted, and otherwise 20% is deducted, so 3000 gives
                // a base of 2200 and 10000 gives 8000.
                if (valueAmount < 4000)
                {
                    Amount = valueAmount - 800;
                }
                else
                {
                    Amount = valueAmount * 0.8;
                }               
                // The base is taxed at 20% up to 20000, at 30% less 2000 up to 50000, and at 40%
                // less 7000 above that. A base of zero or below, as from an amount under 800,
                // leaves Tax at 0. A base of 24000, from 30000, gives Tax 5200.
                if (Amount > 0 && Amount <= 20000)
                {
                    Tax = Amount * 0.2;
                }
                else if (Amount > 20000 && Amount <= 50000)
                {
                    Tax = Amount * 0.3 - 2000;
                }
                else if (Amount > 50000)
                {
                    Tax = Amount * 0.4 - 7000;
                }
            }
            // Amount is overwritten with the net after tax, so the taxable base is never returned;
            // exempt cases return the full amount with Tax 0, and 10000 nets 8400.
            Amount = valueAmount - Tax;
            // Only positive values are rounded to two decimals; zero or negative values pass
            // through unrounded.
            if (Amount > 0)
                Amount = Math.Round(Amount, 2);
            if (Tax > 0)
                Tax = Math.Round(Tax, 2);
        }
        /// <summary>
        /// 根据id获取单据数据，名称专用
        /// </summary>
        /// <param name="cardName">卡片名称</param>
        /// <param name="str">ids</param>
        public CardData GetCardDataByid(string cardName, string str)
        {
            CardData resultData = new CardData();

            PanCard card = PanCardStructure.GetCardByName(cardName);
            // The query starts with every column of the card table, and each dependent group
            // appends aliased columns. Every appended item ends in a comma, which the final
            // Substring removes.
            string selectStr = cardName + ".*,";
            string joinStr = "";
            int index = 0;

            foreach (PanCardField field in card.CardFields)
            {
                HybridDictionary column = new HybridDictionary();

                if (field.DependentField != null)
                {
                    // Only a group's main field builds a join, so all fields in a group share one
                    // subquery; index numbers these subqueries table_1, table_2 and so on, in
                    // field order.
                    if (field == field.GetDependentGroupMainField())
                    {
                        index++;
                        string tableName = "table_" + index.ToString();
                        //找到field的值集
                        PanValueSet valueSet = field.ValueSet;
                        //取值集的filter
                        PanFilter filter = valueSet.Select.Filter;

                        string selectStr1 = "";
                        //取卡片名称
                        string tableStr = valueSet.Card.Name;// table_name
                        string joinStr1 = "";
                        //值集中的附属条件
                        string filterStr = "";

                        //组合成where 条件语句
                        for (int i = 0; i < valueSet.Select.SelectField.Count; i++)
                        {
                            // Each select field here takes a trailing comma, and the last one is
                            // trimmed when joinTable is built.
                            selectStr1 += " \n" + valueSet.Select.SelectField[i] + ",";
                        }

                        if (filter != null)
                        {
                            for (int i = 1; i < filter.FromTables.Count; i++)
                            {
                                string fromTableStr = "";
                                var tableSP = filter.FromTables[i].Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                if (tableSP.Length == 3)
                                {
                                    fromTableStr += filter.FromTables[i].Substring(0, filter.FromTables[i].Length - tableSP[2].Length).Trim();
                                }
                                else
                                {
                                    fromTableStr += filter.FromTables[i];
                                }

                                joinStr1 += " \nleft join  " + fromTableStr + " on " + filter.LeftOuterJoins[i - 1].Trim().Replace("*", "");
                            }
                            //添加过滤
                            if (!string.IsNullOrEmpty(filter.Filter))
                                filterStr = " and " + filter.Filter;
                        }
                        // The value set's query becomes a left-joined subquery aliased table_N and
                        // linked by its ID to this card's column for the main field, so card rows
                        // remain even when there is no match.
                        string joinTable = "\n left join (select " + selectStr1.Substring(0, selectStr1.Length - 1) + " from " + tableStr + joinStr1 + " where 1=1 " + filterStr + ") " + tableName + " on " + tableName + ".ID = " + cardName + "." + field.DBFieldName;

                        foreach (PanCardField dField in field.GetSameGroupFieldList())
                        {
                            // Each field in the group is exposed under its own name, read from the
                            // subquery column named by its dependent field.
                            selectStr += "\n" + tableName + "." + dField.DependentField.Name + " AS " + dField.Name + ",";
                        }
                        joinStr += joinTable;
                    }
                }
                // Every card field, dependent or not, adds a column entry with its lowercased name
                // and its description.
                column.Add("name", field.Name.ToLower());
                column.Add("description", field.Description);
                resultData.columns.Add(column);
            }
            // str is placed verbatim inside the IN list, so it must already be a comma-separated
            // id list such as "3,8".
            string documentSql = "select " + selectStr.Substring(0, selectStr.Length - 1) + " from " + cardName + joinStr + " where 1=1  and " + cardName + ".id in (" + str + ")";
            DataTable dtRet = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, documentSql).Tables[0];
            foreach (DataRow rowRet in dtRet.Rows)
            {
                HybridDictionary dRow = new HybridDictionary();
                foreach (DataColumn dc in dtRet.Columns)
                {
                    object value = rowRet[dc.ColumnName];
                    // Columns are matched back to card fields by name, and the dependent aliases
                    // use field names too. Any matched field flagged DoesEncrypt is DES-decrypted
                    // before it is stored.
                    PanCardField dcField = card.GetFieldByName(dc.ColumnName);
                    if (dcField != null)
                    {
                        if (dcField.DoesEncrypt)
                        {
                            value = VelnoNor.FileManipuLation.StringDesEncryptDecrypt.DesDecrypt((value.ToString()));
                        }
                    }
                    // Row keys are lowercased to match the lowercased names in columns.
                    dRow.Add(dc.ColumnName.ToLower(), value);
                }
                resultData.data.Add(dRow);
            }
            return resultData;
        }

        /// <summary>
        /// 获取登录实体
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public AlveLix.PanSession CreatePanSession(int id)
        {
            var UserTableSQL = "select  us.id as UserId,us.Code as UserCode,us.Name as UserName,us.Company_xID as CompanyId,us.OrgName_xid as OrgId   from d_user us where us.id=" + id;
            DataTable dtUser = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, UserTableSQL).Tables[0];

            var RoleTableSQL = "  select rt.roleid,rt.rolecode,rt.rolename,ur.ismainrole from ad_userrole ur left join rolestree rt on ur.sheetpointer_xid=rt.roleid where username_xid=  " + id;
            DataTable dtRole = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, RoleTableSQL).Tables[0];

            PanSession result = new PanSession();

            // Only Rows[0] of the user query is read, so id must match a d_user row.
            DataRow rowUser = dtUser.Rows[0];
            result.UserID = rowUser["UserID"].ToString();
            result.User = rowUser["UserCode"].ToString();
            result.UserName = rowUser["UserName"].ToString();
            result.CompanyId = rowUser["CompanyId"].ToString();
            result.OrgId = rowUser["OrgId"].ToString();
            DataRow defaultRoleRow = null;

            foreach (DataRow row in dtRole.Rows)
            {
                RoleClass roleTemp = new RoleClass();
                roleTemp.RoleId = row["roleid"].ToString();
                roleTemp.RoleCode = row["rolecode"].ToString();
                roleTemp.RoleName = row["rolename"].ToString();
                result.RoleList.Add(roleTemp);
                // When several roles are marked Y, the last one read becomes the default role.
                if (ProcessValueType.ToString(row["ismainrole"]) == "Y")
                {
                    defaultRoleRow = row;
                }
            }
            // With no Y role, the first role row becomes the default, so the user needs at least
            // one role row.
            if (defaultRoleRow == null) defaultRoleRow = dtRole.Rows[0];

            result.RoleID = defaultRoleRow["roleid"].ToString();
            result.RoleCode = defaultRoleRow["rolecode"].ToString();
            result.RoleName = defaultRoleRow["rolename"].ToString();
            result.LoginTime = DateTime.Now;
            return result;

        }

    }
}
