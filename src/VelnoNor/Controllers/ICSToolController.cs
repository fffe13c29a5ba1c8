/*
 * Exposes POST actions on a Web API controller for several tasks: searching, creating,
 * batch-importing and updating users, editing user roles, reading dictionary values and the
 * organization list, and handling approval records, workflow steps, document lookups and
 * attachments. Most actions read named keys from a JObject and build SQL text by concatenation,
 * doubling single quotes or parsing numbers first. They run it through
 * RunServerFunctionObject.DBFunction or insert and update domain objects. Rows come back as lists
 * of HybridDictionary keyed by lowercase column names. The encrypted user columns go through
 * StringDesEncryptDecrypt on write and, in FindUser, on read. A shared static ICSToolFunction
 * handles dependent-field values, card-data queries and session creation.
 */
using VelnoNor;
using PanSchema.DomainObject;
using VelnoNor.FileManipuLation;
using VelnoNor.Models;
using VelnoNor.Service;
using AlveLix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.UI;
using Newtonsoft.Json.Linq;
using SelvaNo;
using SelvaNo.Base;
using System.IO;
using PanSchemaSimpleExpression;
using System.Reflection;
using System.Linq;

namespace VelnoNor.Controllers
{
    /// <summary>
    /// 智审自定义Controller方法
    /// </summary>
    public class ICSToolController : BaseApiController
    {
        /// <summary>
        /// One static instance serves every controller instance and request. UserBatchImport,
        /// GetUsers and DocumentFlow call it, so anything it keeps between calls is shared by all
        /// of them.
        /// </summary>
        protected static ICSToolFunction iCSToolFunction = new ICSToolFunction();


        /// <summary>
        /// 查找用户信息
        /// </summary>
        /// <param name="obj">
        /// usercode:用户工号，username:用户名，orgname_xid:部门ID
        /// </param>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public AlveLix.R FindUser(JObject obj)
        {
            // All three keys must be present in the request: the JObject indexer yields null for a
            // missing key, ToString then throws, and this action has no try/catch. Doubling each
            // single quote lets the value sit inside the quoted LIKE literals built below.
            string UserCode = obj["usercode"].ToString().Trim().Replace("'", "''");
            string Username = obj["username"].ToString().Trim().Replace("'", "''");
            string Orgname_xID = obj["orgname_xid"].ToString().Trim().Replace("'", "''");
            // At least one criterion is required, and an orgname_xid of "-1" counts as no
            // organization chosen. For example, usercode "", username "" and orgname_xid "-1"
            // return the error without querying.
            if ((UserCode.Length == 0) && (Username.Length == 0) && ((Orgname_xID.Length == 0) || (Orgname_xID == "-1")))
                return R.Error("请输入查询条件！", null);

            // The "where 1 = 1" lets every optional filter below be appended uniformly with " and
            // ...". Each p* join replaces a foreign id with the valuename of its d_parameter_line
            // row.
            string sql = @"
select u.*
, o1.name company
, o2.name orgname
, p1.valuename dutyname
, p2.valuename sex
, p3.valuename rankname
, p4.valuename post
, p5.valuename ypzc
, p6.valuename jszc
from d_user u
left join d_organization o1 on o1.id = u.company_xid
left join d_organization o2 on o2.id = u.orgname_xid
left join d_parameter_line p1 on p1.id = u.dutyname_xid
left join d_parameter_line p2 on p2.id = u.sex_xid
left join d_parameter_line p3 on p3.id = u.rankname_xid
left join d_parameter_line p4 on p4.id = u.post_xid
left join d_parameter_line p5 on p5.id = u.ypzc_xid
left join d_parameter_line p6 on p6.id = jszc_xid
where 1 = 1 ";
            // Filters are substring matches, so a usercode of "01" matches codes such as "A0123".
            if (UserCode.Length > 0)
                sql += " and u.code like '%" + UserCode + "%'";
            if (Username.Length > 0)
                sql += " and u.name like '%" + Username + "%'";
            // The organization id is compared with LIKE as text, so "12" also matches ids 112 and
            // 120.
            if (Orgname_xID.Length > 0 && Orgname_xID != "-1")
                sql += " and o2.id like '%" + Orgname_xID + "%'";
            // This clause has no leading space. It relies on the text before it ending in a space
            // or a closing quote, so any new filter added above must end the same way.
            sql += "order by u.code asc ";

            // Only the first table of the returned DataSet is used.
            DataTable data = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

            // Builds one grid-column descriptor per result column. key, field and title all hold
            // the lowercase column name, and width is fixed at 100px. Alignment depends on type:
            // string left, decimal and int right, DateTime center; any other type gets no align
            // entry.
            List<HybridDictionary> Filed = new List<HybridDictionary>();
            foreach (var col in data.Columns)
            {
                HybridDictionary Rtn = new HybridDictionary();
                Rtn["key"] = ((DataColumn)col).ColumnName.ToLower();
                Rtn["field"] = ((DataColumn)col).ColumnName.ToLower();
                Rtn["title"] = ((DataColumn)col).ColumnName.ToLower();
                Rtn["width"] = "100px";
                if (((DataColumn)col).DataType == typeof(string))
                    Rtn["align"] = "left";
                if (((DataColumn)col).DataType == typeof(decimal))
                    Rtn["align"] = "right";
                if (((DataColumn)col).DataType == typeof(DateTime))
                    Rtn["align"] = "center";
                if (((DataColumn)col).DataType == typeof(int))
                    Rtn["align"] = "right";

                Filed.Add(Rtn);
            }

            List<HybridDictionary> Result = new List<HybridDictionary>();

            // Each row is changed in place before it is copied out. These column lookups need
            // d_user to have password, ids, publiccode and mobilephone columns (selected through
            // u.*); a missing column makes the indexer throw. An empty value is left as it is
            // rather than decrypted.
            foreach (var row in data.Rows)
            {
                //密码不返回
                if (((DataRow)row)["password"].ToString().Length > 0)
                    ((DataRow)row)["password"] = "";

                //身份证解密
                if (((DataRow)row)["ids"].ToString().Length > 0)
                    ((DataRow)row)["ids"] = StringDesEncryptDecrypt.DesDecrypt(((DataRow)row)["ids"].ToString());

                //公安内网号解密
                if (((DataRow)row)["publiccode"].ToString().Length > 0)
                    ((DataRow)row)["publiccode"] = StringDesEncryptDecrypt.DesDecrypt(((DataRow)row)["publiccode"].ToString());

                //手机号解密
                if (((DataRow)row)["mobilephone"].ToString().Length > 0)
                    ((DataRow)row)["mobilephone"] = StringDesEncryptDecrypt.DesDecrypt(((DataRow)row)["mobilephone"].ToString());


                // Copies the row into a dictionary keyed by the lowercase column name. Reading the
                // row by that lowercase name works because DataTable column lookup ignores case
                // when names are unique.
                HybridDictionary Dic = new HybridDictionary();
                foreach (var col in data.Columns)
                {
                    Dic[((DataColumn)col).ColumnName.ToLower()] = ((DataRow)row)[((DataColumn)col).ColumnName.ToLower()];
                }
                Result.Add(Dic);
            }


            // The response carries the column descriptors under "columns" and the row dictionaries
            // under "data".
            return R.Success().Put("columns", Filed).Put("data", Result);
        }



        /// <summary>
        /// 更新用户角色信息
        /// </summary>
        /// <param name="obj">
        /// LRole:左侧删除角色，GRole：右侧添加角色
        /// </param>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public AlveLix.R UpdateUserRole(JObject obj)
        {
            try
            {
                // Seeding the list with "-1" keeps the IN list non-empty. LRole [5, 9] gives "in
                // (-1,5,9)", and an empty LRole gives "in (-1)".
                string UserRole_xid = "-1";
                // LRole entries are AD_UserRole row ids, as used by the delete below. Each GRole
                // entry is an object with userid and roleid. Both keys must be present, or ToArray
                // on null throws and the catch returns the message.
                var LRole = ((JObject)obj)["LRole"].ToArray();
                var GRole = ((JObject)obj)["GRole"].ToArray();

                for (var i = 0; i < LRole.Length; i++)
                {
                    // decimal.Parse lets only numeric ids into the SQL text; a non-numeric entry
                    // throws FormatException before anything is deleted.
                    UserRole_xid += "," + decimal.Parse(LRole[i].ToString());
                }

                // The delete runs on its own before the inserts. If a later insert throws, the
                // deletion and any inserts already done remain.
                string sql = "delete AD_UserRole where id in (" + UserRole_xid + ")";
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sql);

                for (var i = 0; i < GRole.Length; i++)
                {
                    // Each GRole object becomes a new AD_USERROLE row: userid goes to UserName_xID
                    // and roleid to SheetPointer_xID.
                    AD_USERROLE Domain = new AD_USERROLE();
                    Domain.UserName_xID = Decimal.Parse(GRole[i]["userid"].ToString());
                    Domain.SheetPointer_xID = Decimal.Parse(GRole[i]["roleid"].ToString());

                    RunServerFunctionObject.DBFunction.Insert(Domain);
                }

                return R.Success();
            }
            catch (Exception ex)
            {
                // Any parse, lookup or database exception is reported to the caller only as its
                // message.
                return R.Error(ex.Message, null);
            }
        }


        /// <summary>
        /// 获取数据字典列表
        /// </summary>
        /// <param name="obj">
        /// code:数据字典行代码
        /// </param>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public AlveLix.R GetDicData(JObject obj)
        {
            try
            {
                // Quotes are doubled because the code is placed inside a quoted literal in the
                // query below.
                string code = obj["code"].ToString().Trim().Replace("'", "''");

                // Returns id/text pairs for the parameter lines whose parent d_parameter has this
                // code, ordered by valuecode. Under SQL null comparison, lines whose isinvalid is
                // null also fail the != 'Y' test and are left out.
                string sql = $@"
select pl.id id,pl.valuename text
from d_parameter_line pl
left
join d_parameter p on p.id = pl.sheetpointer_xid
where 1=1 
and p.parametercode = '{code}' and isinvalid != 'Y' order by pl.valuecode";

                List<HybridDictionary> Result = new List<HybridDictionary>();

                DataTable Data = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                foreach (DataRow row in Data.Rows)
                {
                    HybridDictionary Dic = new HybridDictionary();
                    foreach (var col in Data.Columns)
                    {
                        // Dictionary.Add would throw on a repeated key. The two selected aliases,
                        // id and text, are distinct.
                        Dic.Add(((DataColumn)col).ColumnName.ToLower(), row[((DataColumn)col).ColumnName]);
                    }

                    Result.Add(Dic);
                }

                return R.Success().Put("data", Result);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message, null);
            }
        }


        /// <summary>
        /// 获取部门信息
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public AlveLix.R GetOrgTree(JObject obj)
        {
            // Returns a flat node list in which hierarchy exists only through parentId. Rows whose
            // node has no matching organization name are dropped by the not-null filter.
            string sql = @"SELECT d.id,d.parentId,o.name
from ORGANIZATION_NODE d
LEFT JOIN D_Organization o on o.id = d.recordid
where o.name is not null";

            DataTable data = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

            // Builds the same column descriptors as FindUser, so both actions share one response
            // shape.
            List<HybridDictionary> Filed = new List<HybridDictionary>();
            foreach (var col in data.Columns)
            {
                HybridDictionary Rtn = new HybridDictionary();
                Rtn["key"] = ((DataColumn)col).ColumnName.ToLower();
                Rtn["field"] = ((DataColumn)col).ColumnName.ToLower();
                Rtn["title"] = ((DataColumn)col).ColumnName.ToLower();
                Rtn["width"] = "100px";
                if (((DataColumn)col).DataType == typeof(string))
                    Rtn["align"] = "left";
                if (((DataColumn)col).DataType == typeof(decimal))
                    Rtn["align"] = "right";
                if (((DataColumn)col).DataType == typeof(DateTime))
                    Rtn["align"] = "center";
                if (((DataColumn)col).DataType == typeof(int))
                    Rtn["align"] = "right";

                Filed.Add(Rtn);
            }

            List<HybridDictionary> Result = new List<HybridDictionary>();

            foreach (var row in data.Rows)
            {

                HybridDictionary Dic = new HybridDictionary();
                foreach (var col in data.Columns)
                {
                    // The lowercase key turns parentId into "parentid" in the output.
                    Dic[((DataColumn)col).ColumnName.ToLower()] = ((DataRow)row)[((DataColumn)col).ColumnName.ToLower()];
                }
                Result.Add(Dic);
            }


            return R.Success().Put("columns", Filed).Put("data", Result);
        }


        /// <summary>
        /// 创建用户信息
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public AlveLix.R InsertUserMess(JObject obj)
        {
            try
            {
                // userInfo is expected to use lowercase D_USER property names as keys.
                var userInfo = obj["userInfo"].ToObject<JObject>();

                NameValueCollection userInfoNew = new NameValueCollection();
                D_USER Domain = new D_USER();

                // Walks every D_USER property and copies a value only when userInfo has the
                // lowercased property name. ID is always skipped, because the row id comes from
                // the insert. Keys in userInfo that match no property are ignored.
                System.Reflection.PropertyInfo[] props = Domain.GetType().GetProperties();
                foreach (var prop in props)
                {
                    string name = prop.Name;
                    string type = prop.PropertyType.Name;
                    if (userInfo[name.ToLower()] != null && name != "ID")
                    {
                        string value = userInfo[name.ToLower()].ToString().Trim().Replace("'", "''");
                        // PublicCode, Password, IDs and MobilePhone are stored encrypted.
                        if (name == "PublicCode" || name == "Password" || name == "IDs" || name == "MobilePhone")
                        {
                            if (name == "PublicCode")
                            {
                                // The masked copy is built from the plain value, before encryption
                                // on the next step: the last four characters are dropped and
                                // "****" is appended. "12345678" becomes "1234****", and any value
                                // shorter than four characters becomes just "****".
                                string publicCodeAll = value.Length >= 4 ? value.Remove(value.Length - 4, 4) : "";
                                userInfoNew.Add("PublicCodeAll", publicCodeAll + "****");
                            }
                            value = StringDesEncryptDecrypt.DesEncrypt(value);
                        }
                        userInfoNew.Add(name, value);
                    }

                }
                // The timestamp text uses DateTime.ToString, so its format follows the server
                // culture.
                userInfoNew.Add("LastModifiedTime", DateTime.Now.ToString());
                Domain.setValue(userInfoNew);
                // The inserted object is read back as D_USER so its ID can be attached to the role
                // rows below.
                var Domaintmp = (D_USER)RunServerFunctionObject.DBFunction.Insert(Domain);
                // userRole must be present, even if empty, because ToArray on a missing key
                // throws. Each entry needs a numeric roleid. The user row is already inserted at
                // this point, so a failing role insert leaves the user without those roles.
                if (obj["userRole"].ToArray().Length > 0)
                {
                    var userRole = obj["userRole"].ToArray();//用户角色组
                    var userId = Domaintmp.ID;
                    for (var i = 0; i < userRole.Length; i++)
                    {
                        AD_USERROLE userRoleDomain = new AD_USERROLE();
                        userRoleDomain.UserName_xID = userId;
                        userRoleDomain.SheetPointer_xID = Decimal.Parse(userRole[i]["roleid"].ToString());
                        RunServerFunctionObject.DBFunction.Insert(userRoleDomain);
                    }

                }

                return R.Success();
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message, null);
            }

        }

        /// <summary>
        /// 更新用户信息
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public AlveLix.R UpdateUserInfo(JObject obj)
        {
            // setUserInfo must contain id. This action has no try/catch, so a parse or database
            // exception goes straight to the caller.
            JObject SetUserInfo = (JObject)obj["setUserInfo"];
            string strSql = "";
            string setField = "";
            string ID = SetUserInfo["id"].ToString().Trim().Replace("'", "''");

            //时间插入转换语句
            var dbSentence = "convert(datetime,'{0}')  ";
            // The date template defaults to SQL Server's convert(datetime,...). For Oracle it
            // switches to to_date with a yyyy-mm-dd hh24:mi:ss mask, which date values must then
            // match; other database types keep the convert form.
            var cardData = PanCardStructure.GetCardByName("D_USER");
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)//获取数据库类型
            {
                dbSentence = "to_date('{0}', 'yyyy-mm-dd hh24:mi:ss')";
            }

            // Builds the SET list from every property of setUserInfo. Each assignment ends with a
            // comma, and the LASTMODIFIEDTIME assignment added after the loop closes the list.
            foreach (var item in SetUserInfo.Properties())
            {
                string fieldname = item.Name.ToLower();
                // id is used only in the WHERE clause, so it is never assigned.
                if (fieldname == "id")//条件字段跳过
                {
                    continue;
                }
                // After lowercasing, only names made of letters, digits and underscores are used
                // as column names; a key such as "mobile-phone" is silently skipped.
                if (!System.Text.RegularExpressions.Regex.IsMatch(fieldname, "^[a-z0-9_]+$"))
                {
                    continue;
                }
                // The value is read back with the lowercased name, and JObject lookup is
                // case-sensitive. Keys must therefore already be lowercase; a key like "Name"
                // yields null here and ToString throws.
                string fieldval = SetUserInfo[fieldname].ToString().Trim().Replace("'", "''");//参数值，剔除前后空格
                // An empty or blank value becomes the unquoted SQL keyword null, which clears the
                // column.
                if (fieldval == "")
                {
                    fieldval = "null";
                }
                else
                {
                    // The card definition of D_USER decides how the value is formatted. A name not
                    // found on the card is still written, as a plain quoted string.
                    PanCardField field = cardData.GetFieldByName(fieldname);
                    if (field != null)//空字段跳过
                    {
                        // Date fields are wrapped in the database-specific template chosen above
                        // rather than quoted.
                        if (field.DBFieldType == PanCardFieldType.DateTime)//时间类型转换
                        {
                            fieldval = string.Format(dbSentence, fieldval);
                        }
                        else if (field.DoesEncrypt)//加密字段转换
                        {
                            // When publiccode changes and the card has a string publiccodeall
                            // field, a masked copy is added to the SET list as well. "A1234567"
                            // gives publiccodeall = 'A123****'. A value shorter than four
                            // characters is stored there unmasked.
                            if (fieldname == "publiccode" && cardData.GetFieldByName("publiccodeall").DBFieldType == PanCardFieldType.String)//动态生成公安内网号
                            {
                                if (fieldval.Length < 4)
                                {
                                    setField += "publiccodeall = '" + fieldval + "', ";
                                }
                                else
                                {
                                    var publicCodeAll = fieldval.Remove(fieldval.Length - 4, 4);
                                    setField += "publiccodeall = '" + publicCodeAll + "****',";
                                }
                            }

                            // Encryption is applied to the already quote-doubled value, and the
                            // result is then quoted.
                            fieldval = "'" + StringDesEncryptDecrypt.DesEncrypt(fieldval.ToString()) + "'";
                        }
                        else
                        {
                            fieldval = "'" + fieldval + "'";
                        }
                    }
                    else
                    {
                        fieldval = "'" + fieldval + "'";
                    }


                }
                // For example, {"id":"7","name":"abc"} produces "name = 'abc',  LASTMODIFIEDTIME =
                // convert(datetime,'...')" and then "update d_user set ... where id = 7".
                setField = setField + fieldname + " = " + fieldval + ",";
            }

            // setField stays empty when only id or skipped keys were sent. The call then reports
            // success with an "error" entry and runs no update.
            if (setField == "")//无更新直接返回
            {
                return R.Success().Put("error", "错误");
            }

            // The current time is formatted by the server culture and passed through the same date
            // template as user-supplied dates.
            setField = setField + "  LASTMODIFIEDTIME = " + string.Format(dbSentence, DateTime.Now.ToString());

            // decimal.Parse keeps the WHERE clause numeric and throws if id is not a number.
            strSql = "update d_user set " + setField + " where id = " + decimal.Parse(ID);

            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, strSql);

            return R.Success();

        }

        /// <summary>
        /// 获取用户卡片字段
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public AlveLix.R getCardFields()
        {
            List<HybridDictionary> head = new List<HybridDictionary>();

            // The head list describes which D_User card fields a client can map columns to.
            // UserBatchImport resolves fields by the same Name values.
            PanCard card = PanCardStructure.GetCardByName("D_User");
            PanCardField[] cardfields = card.CardFields;

            for (int i = 0; i < cardfields.Length; i++)
            {
                PanCardField field = cardfields[i];

                // Keeps only real database fields that are not the record id. From a
                // dependent-field group only the group's main field is kept, so each group is
                // listed once.
                if (field.DBTrueField && !field.IsRecordId && (field.DependentField == null || field == field.GetDependentGroupMainField()))
                {
                    HybridDictionary hy = new HybridDictionary();
                    hy.Add(@"Description", field.Description);
                    hy.Add(@"DBFieldName", field.DBFieldName);
                    hy.Add(@"Name", field.Name);
                    head.Add(hy);


                }
            }


            return R.Success().Put("head", head);
        }

        /// <summary>
        /// 用户批量新增
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public HybridDictionary UserBatchImport(JObject obj)
        {
            // Uses Code = "Success"/"Error" inside a HybridDictionary instead of the R result the
            // other actions use.
            HybridDictionary back = new HybridDictionary();
            try
            {
                // data is an array of row objects keyed by source column names, each with an
                // "index" used in messages. changeKey maps a source column name to an object whose
                // "Name" is a D_User card field name.
                var data = obj["data"].ToArray();
                var changeKey = (JObject)obj["changeKey"];

                PanCard card = PanCardStructure.GetCardByName("D_User");

                List<string> message = new List<string>();//返回信息

                List<NameValueCollection> datasource = new List<NameValueCollection>();//插入数据
                List<HybridDictionary> submit = new List<HybridDictionary>();//提交数据

                //转换格式
                for (int j = 0; j < data.Length; j++)
                {
                    HybridDictionary temp = new HybridDictionary();
                    JObject jo = (JObject)data[j];
                    // Only properties that have a changeKey entry are kept, renamed to the card
                    // field name. Row {"col1":"A1","index":3} with changeKey
                    // {"col1":{"Name":"Code"}} becomes {Code:"A1", index:3}. If two source columns
                    // map to the same Name, Add throws and the whole batch returns Error.
                    foreach (var token in jo.Properties())
                    {
                        Boolean flag = false;
                        foreach (var jk in changeKey.Properties())
                        {
                            if (token.Name == jk.Name)
                                flag = true;
                        }
                        if (flag)
                        {
                            temp.Add(changeKey[token.Name]["Name"].ToString(), data[j][token.Name]);
                        }
                    }
                    temp.Add("index", data[j]["index"]);
                    submit.Add(temp);
                }

                if (submit.Count > 0 && message.Count == 0)
                {
                    // Holds the codes already accepted earlier in this batch, so duplicates inside
                    // the upload are caught as well as those already in d_user.
                    List<string> usercode = new List<string>();//已验证工号列表　排除重复

                    //插入前字段处理
                    foreach (HybridDictionary dirValue in submit)
                    {
                        NameValueCollection Col = new NameValueCollection();

                        foreach (string name in dirValue.Keys)//字段
                        {
                            if (name == "index")
                                continue;
                            // Values are stored under the field's DBFieldName, not under the card
                            // Name used as the key so far.
                            PanCardField field = card.GetFieldByName(name);
                            string fieldval = dirValue[name].ToString();

                            // A dependent field's value is rewritten in place by
                            // iCSToolFunction.GetDependentFieldValue, called with argument 1,
                            // before it is stored.
                            if (field.DependentField != null)
                            {
                                iCSToolFunction.GetDependentFieldValue(field, ref fieldval, 1);
                                Col.Add(field.DBFieldName, fieldval);
                            }
                            else
                            {
                                if (field.DoesEncrypt)//加密字段转换
                                {
                                    // The masking matches InsertUserMess: the last four characters
                                    // are replaced by "****", and a value shorter than four
                                    // becomes "****".
                                    if (field.DBFieldName == "PublicCode")//动态生成公安内网号
                                    {
                                        var publicCodeAll = fieldval.Length >= 4 ? fieldval.Remove(fieldval.Length - 4, 4) : "";
                                        Col.Add("PublicCodeAll", publicCodeAll + "****");
                                    }
                                    fieldval = StringDesEncryptDecrypt.DesEncrypt(fieldval);
                                }
                                Col.Add(field.DBFieldName, fieldval);
                            }


                        }
                        // Fills fixed defaults for columns the upload did not supply. Password
                        // gets an encrypted default, and LastModifiedTime gets the current time.
                        if (Col.GetValues("IsCancelCA") == null) Col.Add("IsCancelCA", "Y");
                        if (Col.GetValues("IsFirstChildCare") == null) Col.Add("IsFirstChildCare", "N");
                        if (Col.GetValues("IsVisiable") == null) Col.Add("IsVisiable", "Y");
                        if (Col.GetValues("ISYWRY") == null) Col.Add("ISYWRY", "N");
                        if (Col.GetValues("Company_xID") == null) Col.Add("Company_xID", "100000000");
                        if (Col.GetValues("Password") == null) Col.Add("Password", StringDesEncryptDecrypt.DesEncrypt("123456"));//默认密码123456
                        if (Col.GetValues("LastModifiedTime") == null) Col.Add("LastModifiedTime", DateTime.Now.ToString());

                        // Code is read here, before the null check below. A row with no mapped
                        // Code therefore throws, and the whole batch returns the exception message
                        // instead of the per-row message.
                        var data2 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select * from d_user where code = '" + Col.GetValues("Code")[0].Replace("'", "''") + "'").Tables[0];

                        bool falg = usercode.Contains(Col.GetValues("Code")[0]);

                        // A failing row is still added to datasource. Because any message stops
                        // the method before the insert loop, no row is inserted unless every row
                        // passes.
                        if (Col.GetValues("Code") == null || Col.GetValues("Name") == null)
                        {
                            message.Add("第" + (dirValue["index"])?.ToString() + "行工号或姓名为空!");
                        }
                        else if (data2.Rows.Count > 0 || falg)
                        {
                            message.Add("第" + (dirValue["index"])?.ToString() + "行工号重复!");
                        }
                        datasource.Add(Col);
                        usercode.Add(Col.GetValues("Code")[0]);
                    }

                }
                // Validation errors for all rows are returned together, each with its row index.
                if (message.Count > 0)
                {
                    back.Add("Code", "Error");
                    back.Add("Error", message);

                    return back;
                }

                //插入


                foreach (NameValueCollection list in datasource)
                {
                    D_USER Domain = new D_USER();
                    Domain.setValue(list);
                    RunServerFunctionObject.DBFunction.Insert(Domain);
                }
                back.Add("Code", "Success");
                // Success holds the number of rows inserted.
                back.Add("Success", datasource.Count);

                return back;
            }
            catch (Exception ex)
            {
                back.Add("Code", "Error");
                back.Add("Error", ex.Message);

                return back;
            }
        }



        /// <summary>
        /// 获取用户信息
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public R GetUsers(JObject obj)
        {
            try
            {
                // Only matching user ids are selected. iCSToolFunction.GetCardDataByid uses this
                // query to load the full D_USER card data and its columns.
                string str = @"select a.id from d_user a left join d_organization b on b.id = a.orgname_xid where 1=1 ";
                bool isPass = false;
                // Every filter is optional. isPass records whether at least one was applied, and
                // the search is refused when none was.
                if (obj["value"] != null)
                {
                    var value = obj["value"].ToString().Trim().Replace("'", "''");
                    if (!string.IsNullOrEmpty(value))
                    {
                        isPass = true;
                        str += @" and (a.code like '%" + value + "%' or a.name like '%" + value + "%' or b.name like '%" + value + "%')";
                    }
                }
                if (obj["id"] != null)
                {
                    var id = obj["id"].ToString().Trim().Replace("'", "''");
                    // A negative id, such as "-1", means no id filter. A non-numeric id throws,
                    // and the catch returns the message.
                    if (!string.IsNullOrEmpty(id) && Decimal.Parse(id) >= 0)
                    { isPass = true; str += " and a.id = " + id; }
                }
                if (obj["usercode"] != null)
                {
                    var value = obj["usercode"].ToString().Trim().Replace("'", "''");
                    if (!string.IsNullOrEmpty(value))
                    { isPass = true; str += " and a.code like '%" + value + "%'"; }
                }
                if (obj["username"] != null)
                {
                    var username = obj["username"].ToString().Trim().Replace("'", "''");
                    if (!string.IsNullOrEmpty(username))
                    { isPass = true; str += " and a.name like '%" + username + "%'"; }
                }
                if (obj["orgname_xid"] != null)
                {
                    var orgid = obj["orgname_xid"].ToString().Trim().Replace("'", "''");
                    if (!string.IsNullOrEmpty(orgid) && Decimal.Parse(orgid) >= 0)
                    { isPass = true; str += " and b.id = " + orgid; }
                }
                //自定义句
                if (obj["str"] != null)
                {
                    // A non-empty "str" replaces the whole query built so far, so all other
                    // filters are dropped. Its single quotes are doubled like the other values.
                    var value = obj["str"].ToString().Trim().Replace("'", "''");
                    if (!string.IsNullOrEmpty(value))
                    { isPass = true; str = value; }
                }
                if (isPass)
                {
                    CardData data = iCSToolFunction.GetCardDataByid("D_USER", str);
                    // number is the count of returned data rows.
                    return R.Success().Put("data", data.data).Put("columns", data.columns).Put("number", data.data.Count);
                }

                return R.Error("请输入查询条件！", null);
            }
            catch (Exception ex)
            {

                return R.Error(ex.Message, null);
            }
        }

        /// <summary>
        /// 删除审批信息
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public R DeleteCheckinfo(JObject obj)
        {
            try
            {
                string id = obj["id"].ToString().Trim().Replace("'", "''");
                // decimal.Parse restricts the id to a number. The executed statement is echoed
                // back under "log".
                string del = "DELETE FROM AD_CheckInfo WHERE id=" + decimal.Parse(id);
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, del);
                return R.Success().Put("log", del);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message, null);
            }
        }

        /// <summary>
        /// 修改审核人
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public R UpdataCheckUser(JObject obj)
        {
            try
            {
                // UserID is a comma-separated list. "3,8" produces two new AD_CHECKUSER rows for
                // the same document.
                string docid = obj["checkid"].ToString().Trim().Replace("'", "''");
                string userid = obj["UserID"].ToString().Trim().Replace("'", "''");
                List<String> sqlstr = new List<string>();
                string[] uid = userid.Split(',');

                // The existing rows are read before anything is inserted. Their ids decide what is
                // deleted afterwards, so the new rows are not in this set and survive. If the
                // document has no existing row, Rows[0] throws and nothing changes.
                string str = "select* from ad_checkuser where checkdocid_xid = " + decimal.Parse(docid);
                DataTable data = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, str).Tables[0];
                for (int i = 0; i < uid.Length; i++)
                {
                    AD_CHECKUSER AD_CheckUser = new AD_CHECKUSER();

                    AD_CheckUser.CheckDocID_xID = AlveLix.Extends.TryToDecimal(docid);
                    // Description, source node and check type are copied from the first existing
                    // row; only the target user differs per row.
                    AD_CheckUser.Description = data.Rows[0]["DESCRIPTION"].ToString();
                    AD_CheckUser.FromNodeID_xID = AlveLix.Extends.TryToDecimal(data.Rows[0]["FROMNODEID_XID"]);
                    AD_CheckUser.CheckType = data.Rows[0]["CHECKTYPE"].ToString().Trim();
                    AD_CheckUser.ToUser_xID = AlveLix.Extends.TryToDecimal(uid[i]);

                    RunServerFunctionObject.DBFunction.Insert(AD_CheckUser);
                }

                foreach (DataRow row in data.Rows)
                {
                    // Deletes the old rows by their captured ids only after all the new ones are
                    // in. If an insert fails first, the old rows stay alongside any new rows
                    // already inserted.
                    sqlstr.Add("DELETE FROM ad_checkuser WHERE id=" + row["id"].ToString() + ";");
                }

                var sql = new System.Text.StringBuilder();
                foreach (var str1 in sqlstr)
                {
                    sql.AppendLine(str1);
                }
                // All deletes are sent as one command wrapped in begin/end.
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "begin \n" + sql.ToString() + "\n end;");

                return R.Success();
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message, null);
            }
        }

        /// <summary>
        /// 审批信息修改
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public R UpdateCheckInfo(JObject obj)
        {
            try
            {
                // newCheckInfo must hold id, approvedtime, approvedtitle, checkresult, isapproved,
                // isusing and nameid. The (bool) casts throw when a flag is missing or not a
                // boolean.
                JObject NewCheckInfo = (JObject)obj["newCheckInfo"];
                decimal id = decimal.Parse(NewCheckInfo["id"].ToString());//审批id
                DateTime time = Convert.ToDateTime(NewCheckInfo["approvedtime"].ToString());//审批时间
                string title = NewCheckInfo["approvedtitle"].ToString();//审批标题
                string result = NewCheckInfo["checkresult"].ToString();//审批意见
                bool approved = (bool)NewCheckInfo["isapproved"] == true;//审批意见
                bool useing = (bool)NewCheckInfo["isusing"] == true;//据用
                decimal nameid = decimal.Parse(NewCheckInfo["nameid"].ToString());//审批用户
                // Loads the existing AD_CheckInfo record so that only the listed fields change
                // before Update writes it back.
                AD_CHECKINFO model = (AD_CHECKINFO)RunServerFunctionObject.DBFunction.Select("AD_CheckInfo", id);
                model.ApprovedTime = Convert.ToDateTime(time);
                model.ApprovedTitle = title;
                model.CheckResult = result;
                // Boolean flags are stored as "Y"/"N".
                model.IsApproved = (approved) ? "Y" : "N";//审批意见
                model.IsUsing = (useing) ? "Y" : "N";//据用
                model.ApprovedUser_xID = nameid;
                RunServerFunctionObject.DBFunction.Update(model);
                string infosql = @"select 
a.ISAPPROVED,a.ISUSING,a.APPROVEDUSER_XID NAMEID,a.APPROVEDTIME,a.CHECKRESULT,a.APPROVEDTITLE ,a.ID,
b.DOCSTATUS,
c.NAME 
from ad_checkinfo a 
left join ad_node b on a.NODE_XID = b.id 
left join d_user c on c.id = a.APPROVEDUSER_XID
where a.id = " + id.ToString() + " order by a.id";
                DataTable thisdw = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, infosql).Tables[0];
                // Re-reads the updated record with the same query shape as GetCheckInfo, so the
                // client gets the row in the format it already lists.
                var result2 = GetDataBySql(infosql);
                return R.Success().Put("data", result2);

            }
            catch (Exception ex)
            {
                return R.Error(ex.Message, null);
            }
        }

        /// <summary>
        /// 获取审批信息
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public R GetCheckInfo(JObject obj)
        {
            try
            {
                string docid = obj["checkDocId"].ToString();
                // Returns every approval record of the document in id order, with the approver id
                // aliased as NAMEID and the node's DOCSTATUS and approver name joined in.
                // GetDataBySql lowercases the keys.
                string infosql = @"select 
a.ISAPPROVED,a.ISUSING,a.APPROVEDUSER_XID NAMEID,a.APPROVEDTIME,a.CHECKRESULT,a.APPROVEDTITLE ,a.ID,
b.DOCSTATUS,
c.NAME 
from ad_checkinfo a 
left join ad_node b on a.NODE_XID = b.id 
left join d_user c on c.id = a.APPROVEDUSER_XID
where a.sheetpointer_xid = " + decimal.Parse(docid) + " order by a.id";
                DataTable thisdw = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, infosql).Tables[0];
                var result = GetDataBySql(infosql);
                return R.Success().Put("data", result);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message, null);
            }
        }

        /// <summary>
        /// 根据单据编号获取单据信息
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public R GetDocumentInfoByBillcode(JObject obj)
        {
            try
            {
                // doctype is optional; when present it adds an exact doctype filter.
                var doctype = "";
                if (obj.Property("doctype") != null)
                {
                    doctype = obj["doctype"].ToString().Trim().Replace("'", "''");
                }
                string billcode = obj["billcode"].ToString().Trim().Replace("'", "''");
                // isLike defaults to true, which gives a substring match on billcode; false gives
                // an exact match.
                bool isLike = obj["isLike"] == null ? true : (bool)obj["isLike"];
                var result = new List<HybridDictionary>();
                // wm_concat is used for any database other than SQL Server. On SQL Server a FOR
                // XML PATH subquery builds the comma list instead, and stuff(...,1,1,'') removes
                // its leading comma.
                var wm_concatName = "wm_concat(b.name)";
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.MSSql)//获取数据库类型
                {
                    wm_concatName = "stuff((select ','+ CONVERT(Nvarchar,bb.id, 20)  from AD_checkuser aa left join d_user bb on bb.id = aa.touser_xid  where aa.checkdocid_xid=a.checkdocid_xid for xml path('')), 1, 1, '')";
                }

                // Joins each bill to its check document, applicant, organization, workflow and
                // next node. cu gathers the document's checkers into one value. attacher counts
                // attachments whose recordid and CARDNAME match the document, and a document
                // without attachments gets 0.
                string str = @"select 
a.billcode,
doc.id checkdocid,doc.DOCTABLENAME,doc.documentid,doc.DOCTYPE,
u.name applyusername,u.id applyuserid,
cu.name checkuser,
org.name ApplyOrgName,
w.id workflowid,
n.NODENAME,n.NODETYPE,n.DOCSTATUS,
(case  when attacher.attacherNum is NULL then 0 else attacher.attacherNum end) attacherNum
from ZS_EXT_DOCDATA a
left join ad_checkdoc doc on doc.id = a.checkdocid
left join d_user u on u.id = doc.CREATEBYUSERNAME_XID
left join d_organization org on org.id = u.orgname_xid
left join AD_WORKFLOW w on w.id = doc.WORKFLOW_XID
left join ad_node n on n.id = doc.nextnode_xid
left join(select checkdocid_xid, " + wm_concatName + @" name from AD_checkuser a left join d_user b on b.id = a.touser_xid group by checkdocid_xid) cu on cu.checkdocid_xid = doc.id
left join (select recordid,CARDNAME,count(*) attacherNum from Attacher  group by recordid,CARDNAME) attacher on attacher.recordid = doc.documentid and attacher.CARDNAME = doc.DOCTABLENAME
where 1=1 ";
                if (isLike)
                {
                    str += " and a.billcode like '%" + billcode + "%'";
                }
                else
                {
                    str += " and a.billcode = '" + billcode + "'";
                }
                if (doctype.Length > 0)
                {
                    // This condition has no leading space and relies on the previous filter ending
                    // in a closing quote.
                    str += @"and doc.doctype='" + doctype + "'";
                }
                var data = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, str).Tables[0];
                foreach (DataRow row in data.Rows)
                {
                    var item_result = new HybridDictionary();
                    foreach (var item in data.Columns)
                    {
                        // For the doctype column, "cardname" receives the raw doctype value.
                        // "doctype" is replaced by the card window name when
                        // PanRoleStructure.GetDocType knows the type, and keeps the raw value
                        // otherwise.
                        if (((DataColumn)item).ColumnName.ToLower() == "doctype")
                        {

                            var cardname = row[((DataColumn)item).ColumnName.ToLower()].ToString();
                            var doctypeOAjson = PanRoleStructure.GetDocType(row[((DataColumn)item).ColumnName.ToLower()].ToString());
                            if (doctypeOAjson != null)
                                cardname = doctypeOAjson.SheetWindow.MainPartWindow.CardWindow.Name;
                            item_result["cardname"] = row[((DataColumn)item).ColumnName.ToLower()];
                            item_result[((DataColumn)item).ColumnName.ToLower()] = cardname;
                        }
                        else
                        {
                            item_result[((DataColumn)item).ColumnName.ToLower()] = row[((DataColumn)item).ColumnName.ToLower()];
                        }
                    }
                    result.Add(item_result);
                }
                return R.Success().Put("data", result);
            }
            catch (Exception ex)
            {

                return R.Error(ex.Message, null);
            }
        }

        /// <summary>
        /// 流程处理
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public R DocumentFlow(JObject obj)
        {
            try
            {
                var err = new List<string>();
                // Each parameter is read through GetParamValue, which collects messages in err.
                var type = GetParamValue<string>(obj, "type", ref err, true);//处理类型
                var checkDocID = GetParamValue<string>(obj, "checkDocID", ref err, true);
                var userID = GetParamValue<string>(obj, "userID", ref err, true);
                var checkResult = GetParamValue<string>(obj, "checkResult", ref err, true);
                var backNodeID = GetParamValue<string>(obj, "backNodeID", ref err, true);

                IWorkFlowService workflowService = new WorkFlowService();
                // userID must parse as an Int32 to build the session used by the reject and fetch
                // calls.
                PanSession ps = iCSToolFunction.CreatePanSession(Convert.ToInt32(userID));
                CheckInfoData cid = new CheckInfoData();
                cid.CheckType = CheckType.Check;
                cid.CheckResult = checkResult;
                // "pass" approves through WorkFlowFunction.DriveWorkFlow, "back" rejects to
                // backNodeID with checkResult as the comment, and "fetch" calls FetchWorkFlow. Any
                // other type changes nothing yet still returns success.
                if (type == "pass")
                {
                    cid.IsApproved = true;
                    RunServerFunctionObject.WorkFlowFunction.DriveWorkFlow(userID, checkDocID, cid);
                }
                else if (type == "back")
                {
                    workflowService.RejectWorkFlow(ps, checkDocID, checkResult, backNodeID, CheckType.Check);


                }
                else if (type == "fetch")
                {
                    cid.IsApproved = false;

                    workflowService.FetchWorkFlow(ps, checkDocID);
                }

                return R.Success();
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message, null);
            }
        }

        /// <summary>
        /// 获取节点信息
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public HybridDictionary GetNodeInfo(JObject obj)
        {
            HybridDictionary back = new HybridDictionary();
            try
            {
                // A missing docid is reported before any parsing.
                if (obj["docid"] == null)
                {
                    back.Add("Code", "Error");
                    back.Add("Error", "参数不正确，请检查！");
                    return back;
                }
                // Parsing and then formatting keeps only numeric text in the SQL; a non-numeric
                // docid throws and is reported through the catch.
                string docid = decimal.Parse(obj["docid"].ToString().Trim().Replace("'", "''")).ToString();
                // Lists the approval history of the document in time order. Only in-use records
                // are kept, plus the record at the node named '开 始'.
                string sql = @"select 
b.ID,APPROVEDTIME,NODENAME ,c.id USERID, c.NAME ,a.id K
from ad_checkinfo a 
left join ad_node b on b.id = a.node_xid
left join d_user c on c.id = a.approveduser_xid
where (isusing = 'Y' or b.nodename = '开 始')
and a.sheetpointer_xid = " + docid + " order by APPROVEDTIME";
                DataTable data1 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                // With no history rows, a single row built from the check document itself is used
                // instead. DocCreateTime stands in as APPROVEDTIME, and the next node and creator
                // fill the node and user columns.
                if (data1.Rows.Count == 0)
                {
                    data1 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text,
$@"select b.ID,DocCreateTime APPROVEDTIME,NODENAME ,c.id USERID, c.NAME,a.id K from ad_checkdoc a
left join ad_node b on b.id = a.nextnode_xid
left join d_user c on c.id = a.createbyusername_xid
where a.id ={ docid } order by APPROVEDTIME").Tables[0];
                }
                back.Add("Code", "Success");
                // The DataTable itself is placed in the result rather than converted to
                // dictionaries.
                back.Add("Success", data1);

                return back;
            }
            catch (Exception ex)
            {
                back.Add("Code", "Error");
                back.Add("Error", ex.Message);

                return back;
            }
        }

        /// <summary>
        /// 修改附件属性
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public HybridDictionary UpdateAttacher(JObject obj)
        {
            HybridDictionary back = new HybridDictionary();
            try
            {
                string uploadId = obj["uploadId"].ToString().Trim().Replace("'", "''");
                string uploadNodeId = obj["uploadNodeId"].ToString().Trim().Replace("'", "''");
                string nuploadUserId = obj["uploadUserId"].ToString().Trim().Replace("'", "''");
                string uploadDate = obj["uploadDate"].ToString().Trim().Replace("'", "''");

                // uploadId must be numeric; the attachment record is loaded and then changed field
                // by field.
                ATTACHER AD_Attacher = (ATTACHER)RunServerFunctionObject.DBFunction.Select("ATTACHER", decimal.Parse(uploadId));

                // Node and uploader are changed only when the new value is non-blank and differs
                // from the stored one.
                if (!string.IsNullOrWhiteSpace(uploadNodeId) && (Nullables.NullableDecimal)decimal.Parse(uploadNodeId) != AD_Attacher.Node_xID)
                    AD_Attacher.Node_xID = (Nullables.NullableDecimal)decimal.Parse(uploadNodeId);

                if (!string.IsNullOrWhiteSpace(nuploadUserId) && (Nullables.NullableDecimal)decimal.Parse(nuploadUserId) != AD_Attacher.UploadUserCode_xID)
                    AD_Attacher.UploadUserCode_xID = (Nullables.NullableDecimal)decimal.Parse(nuploadUserId);

                // A changed date also changes the stored file location, which is
                // CardName\yyyyMM\DocName_yyyyMMddHHmmss under UploadAttacherModel.UploadPath.
                if (!string.IsNullOrWhiteSpace(uploadDate) && uploadDate != AD_Attacher.DateMark)
                {
                    //修改前时间和路径
                    var oldTime = AD_Attacher.DateMark;
                    // Both the stored DateMark and the new date must be in yyyy-MM-dd HH:mm:ss
                    // form, otherwise ParseExact throws and the catch returns Error with nothing
                    // changed.
                    var oldTime2 = (DateTime.ParseExact(oldTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture)).ToString(@"yyyyMMddHHmmss");
                    var oldPath = AD_Attacher.CardName + @"\" + (oldTime2.Substring(0, 6)) + @"\" + AD_Attacher.DocName + "_" + oldTime2;
                    var oldRealPath = UploadAttacherModel.UploadPath + "\\" + oldPath;
                    //修改后时间和路径
                    var newTime2 = (DateTime.ParseExact(uploadDate, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture)).ToString(@"yyyyMMddHHmmss");
                    var newPath = AD_Attacher.CardName + @"\" + (newTime2.Substring(0, 6)) + @"\" + AD_Attacher.DocName + "_" + newTime2;
                    var newRealPath = UploadAttacherModel.UploadPath + "\\" + newPath;
                    // When the old file is missing, the record's date is still updated and a
                    // Warning is returned alongside Success. The file is moved before the database
                    // update, so a failing Update leaves the file at its new path while the record
                    // keeps the old date.
                    if (File.Exists(oldRealPath))
                    {
                        File.Move(oldRealPath, newRealPath);
                    }
                    else
                    {
                        back.Add("Warning", "未在本地找到附件 " + AD_Attacher.DocName + "，请在内网或外网手动进行修改或删除<br />修改前：<br/>" + oldPath + " <br/>修改后：<br/>" + newPath);
                    }

                    AD_Attacher.DateMark = uploadDate;
                }

                RunServerFunctionObject.DBFunction.Update(AD_Attacher);
                back.Add("Code", "Success");
                return back;
            }
            catch (Exception ex)
            {
                back.Add("Code", "Error");
                back.Add("Error", ex.Message);

                return back;
            }
        }

        /// <summary>
        /// 获取组件
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public List<string> GetComponents(JObject obj)
        {
            List<string> task = new List<string>();
            // Each mainPath entry is a folder path relative to the site's WebPage directory. This
            // action has no try/catch.
            var paths = ((JObject)obj)["mainPath"].ToArray();
            for (var i = 0; i < paths.Length; i++)
            {
                var path = paths[i].ToString();

                String fatherPath = AppDomain.CurrentDomain.BaseDirectory + @"WebPage/" + path;

                if (!Directory.Exists(fatherPath))
                {
                    continue;
                }

                //检查目录是否合规
                string[] taskList = Directory.GetDirectories(fatherPath);
                // Only subfolders that contain an index.js are listed.
                for (int j = 0; j < taskList.Length; j++)
                {
                    if (!File.Exists(taskList[j] + "/index.js"))
                    {
                        continue;
                    }
                    // The folder name is taken after the last "/", so each mainPath entry needs a
                    // trailing "/". For "views/" with a subfolder list containing index.js, the
                    // entry is "views/list/index".
                    String task_name = taskList[j].Substring(taskList[j].LastIndexOf("/") + 1);
                    task.Add(path + task_name + "/index");


                }
            }


            return task;
        }




        /// <summary>
        /// 获取用户角色
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public R GetUserRole(JObject obj)
        {
            try
            {
                string id = obj["id"].ToString();
                // Returns the user's AD_UserRole rows with their role names. The row id is the
                // value UpdateUserRole expects in LRole.
                string sql = @"select id,rolename,sheetpointer_xid from AD_UserRole a left join RolesTree b on b.roleid = a.sheetpointer_xid  where a.username_xid = " + decimal.Parse(id);
                var result = GetDataBySql(sql);
                return R.Success().Put("data", result);


            }
            catch (Exception ex)
            {

                return R.Error(ex.Message, null);
            }

        }
        /// <summary>
        /// 获取所有角色
        /// </summary>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public R GetRoleAll(JObject obj)
        {
            try
            {
                string id = obj["id"].ToString().Replace("'", "''");
                // Every role row carries the requested id as userid next to roleid. These are the
                // two keys UpdateUserRole reads from each GRole entry.
                string sql = @"select '" + id + @"' userid, roleid,rolename from RolesTree order by ROLEID";
                var result = GetDataBySql(sql);
                return R.Success().Put("data", result);


            }
            catch (Exception ex)
            {

                return R.Error(ex.Message, null);
            }

        }


        /// <summary>
        /// Runs the query and turns the first table into one dictionary per row, keyed by lowercase
        /// column name. A query with no rows gives an empty list, and columns whose names differ
        /// only by case end up under one key.
        /// </summary>
        public List<HybridDictionary> GetDataBySql(string sql)
        {
            List<HybridDictionary> result = new List<HybridDictionary>();

            var data = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            foreach (DataRow row in data.Rows)
            {
                var item_result = new HybridDictionary();
                foreach (var item in data.Columns)
                {
                    item_result[((DataColumn)item).ColumnName.ToLower()] = row[((DataColumn)item).ColumnName];
                }
                result.Add(item_result);
            }
            return result;
        }






    }
}
