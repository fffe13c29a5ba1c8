/*
 * Validates and runs PanSchema expressions for the client. For validation, GetExpValidateInfo
 * turns card models into PanExpressionDataSet objects and a parameter collection. These card
 * models come from a sheet window's main card, a named card, caller-supplied models, or report
 * data sources. The ValidateExpression class then checks the text and yields its PSM form, JS
 * form, parameter XML and used names, or a list of errors. For execution, one record of a sheet
 * window's main card is loaded, every field value is bound under its English or display name, and
 * the expression is evaluated on the server with parameters taken from the user session.
 */
using BaseHelper;
using SelvaNo;
using SelvaNo.Base;
using PanSchema.DomainObject;
using VelnoNor.FileManipuLation;
using VelnoNor.Models;
using VelnoNor.Models.Expression;
using VelnoNor.Service;
using AlveLix;
using AlveLix.DBOperation;
using PanSchemaSimpleExpression;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace VelnoNor.Controllers
{
    /// <summary>
    /// 公式相关
    /// </summary>
    public class ExpressionController : BaseApiController
    {
        /// <summary>
        /// 表达式验证
        /// </summary>
        /// <param name="validateInfo"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R ValidateExpression(ValidateInfoModel validateInfo)
        {
            // A blank ResultType means the result type is UnKnown, so the Void default is replaced
            // in both branches.
            PanExpressionValueType resultValueType = PanExpressionValueType.Void;
            if (!StringProecss.IsNullOrBlank(validateInfo.ResultType))
            {
                resultValueType = SimpleExpressionStaticFunction.ConvertToExpValueType(ProcessValueType.ToPanCommonValueType(validateInfo.ResultType));
            }
            else
            {
                resultValueType = PanExpressionValueType.UnKnown;
            }
            PanExpressionParameterCollection parameterCollection = null;
            List<PanExpressionDataSet> allDataSets = null;
            // This fills both ref arguments and also appends the main card model to
            // validateInfo.CardModels.
            GetExpValidateInfo(validateInfo, ref parameterCollection, ref allDataSets);
            string psm = "";
            string parameterXmlString = "";
            string js = "";
            List<string> usedFieldNames = new List<string>();
            List<string> usedParameterNames = new List<string>();
            List<string> errorList = new List<string>();

            bool vsResult = ValidateExpression(validateInfo.Expression, resultValueType, validateInfo.RunOnServer,
                                              validateInfo.RunOnDB, validateInfo.RunAsJS, parameterCollection, allDataSets, ref psm, ref parameterXmlString, ref js, ref usedFieldNames, ref usedParameterNames, ref errorList);

            

            HybridDictionary resDic = new HybridDictionary();
            resDic.Add("Succeed", vsResult);
            resDic.Add("PSM", psm);
            // The JS form has its server-side current-document-status call swapped for a
            // this.GetParameterValue lookup, so the script can run without that server object.
            resDic.Add("JS", js.Replace("(new AppointCheckerOnServer(cardWindowId, rowId)).GetCurrentDocStatus()", "this.GetParameterValue(\"当前单据状态\")"));
            resDic.Add("ParameterXml", parameterXmlString);
            // PSM, JS and ParameterXml are always present and stay empty on failure. UsedFields
            // and UsedParameters appear only on success, and Errors only on failure.
            if (vsResult)
            {
                resDic.Add("UsedFields", usedFieldNames);
                resDic.Add("UsedParameters", usedParameterNames);
            }
            else
            {
                resDic.Add("Errors", errorList);
            }

            return R.Success().Put("data",resDic) ;
        }

        private void GetExpValidateInfo(ValidateInfoModel validateInfo, ref PanExpressionParameterCollection parameterCollection, ref List<PanExpressionDataSet> allDataSets)
        {
            // A sheet window name takes precedence over a card name. When both are empty, only the
            // caller-supplied CardModels are used.
            ExpCardModel mainModel = null;

            List<ExpCardModel> cardModels;

            if (validateInfo.SheetWindowName != "")
            {
                PanSheetWindow window = PanOtherWindowStructure.GetSheetWindowByName(validateInfo.SheetWindowName);
                PanCard mainCard = window.MainPartWindow.CardWindow.Card;
                mainModel = GetCardModel(mainCard, validateInfo.UseEnName);
            }
            else if (validateInfo.CardName != "")
            {
                PanCard mainCard = PanCardStructure.GetCardByName(validateInfo.CardName);
                mainModel = GetCardModel(mainCard, validateInfo.UseEnName);
            }

            // cardModels is the caller's own list, so the main model added below is appended after
            // any supplied models.
            cardModels = validateInfo.CardModels;

            if (mainModel != null)
            {
                cardModels.Add(mainModel);
            }

            parameterCollection = new PanExpressionParameterCollection(validateInfo.UseDefaultParameters, validateInfo.UseEnName);

            allDataSets = new List<PanExpressionDataSet>();

            foreach (ExpCardModel card in cardModels)
            {
                string dataSetName = card.Name;
                string dataSetPromptName = card.CName;
                PanExpressionDataSet dataSet = new PanExpressionDataSet();
                allDataSets.Add(dataSet);
                dataSet.Name = dataSetName;
                // Every dataset and field is named by its Name. The prompt shows the Name when
                // UseEnName is set, and otherwise shows CName.
                dataSet.PromptName = validateInfo.UseEnName ? dataSetName : dataSetPromptName;
                dataSet.IsCardDataset = false;
                foreach (ExpCardModelField f in card.Fields)
                {

                    string fieldName = f.Name;
                    string fieldPromptName = f.CName;
                    string fieldTypeString = f.Type;
                    // The type text goes through two conversions, first to the common value type
                    // and then to the expression value type.
                    PanExpressionValueType fieldValueType = SimpleExpressionStaticFunction.ConvertToExpValueType(ProcessValueType.ToPanCommonValueType(fieldTypeString));

                    PanExpressionField field = new PanExpressionField();
                    dataSet.Fields.Add(field);
                    field.Name = fieldName;
                    field.PromptInfo = validateInfo.UseEnName ? fieldName : fieldPromptName;
                    field.ValueType = fieldValueType;
                    // The PSM name joins dataset and field with a dot. For example, dataset "A"
                    // and field "B" give "A.B".
                    field.PsmName = dataSet.Name + "." + field.Name;
                }
            }
        }

        private bool ValidateExpression(string expression, PanExpressionValueType resultValueType,
                                        bool runOnServer, bool runOnDB, bool runAsJS,
                                        PanExpressionParameterCollection parameterCollection,
                                        List<PanExpressionDataSet> allDataSets,
                                        ref string psm, ref string outParameterXml, ref string js, ref List<string> usedFieldNames, ref List<string> usedParameterNames, ref List<string> errorList)
        {
            bool result = false;
            ValidateExpression ve = new ValidateExpression();
            // The run type is chosen with RunOnDB first, then RunOnServer, then client. With both
            // RunOnDB and RunOnServer set, the expression is validated as SQLExp.
            bool vsResult = ve.ValidateExpressionByType(expression, parameterCollection, allDataSets, resultValueType, runOnDB ? PanExpressionRunType.SQLExp : (runOnServer ? PanExpressionRunType.ServerExp : PanExpressionRunType.ClientExp));
            if (vsResult)
            {
                // The ref outputs are written only on success. On failure, psm, js, the XML and
                // the used-name lists keep the values the caller passed in.
                psm = ve.ToExpression();
                js = ve.ToExpressionWithFieldSpecialProcess();
                outParameterXml = ve.ParameterXmlString();
                usedFieldNames = ve.GetUsedFieldTrueNames();
                usedParameterNames = ve.GetUsedParameterTrueNames();
                result = true;
            }
            else
            {
                errorList = ve.GetAllErrors();
            }
            return result;
        }

        /// <summary>
        /// 执行表达式
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R RunExpressionBySheetWindowMainCard(JObject obj)
        {
            string expression = obj.Value<string>("Expression");
            string sheetWindowName = obj.Value<string>("SheetWindowName");
            string recordId = obj.Value<string>("RecordId");
            // UseEnName arrives as text and must parse as true or false, ignoring case. A missing
            // value throws.
            Boolean useEnName = Boolean.Parse(obj.Value<string>("UseEnName"));

            object resultValue = null;
            PanExpressionValueType resultType = PanExpressionValueType.Void;
            string message = "";

            // Exceptions from the overload, such as an unknown sheet window, are not caught here.
            bool result = RunExpressionBySheetWindowMainCard(sheetWindowName, expression, recordId, useEnName, ref resultValue, ref resultType, ref message);


            HybridDictionary resDic = new HybridDictionary();
            resDic.Add("Succeed", result);
            // On failure, Value and Type are empty and Message carries the reason.
            resDic.Add("Value", result ? ProcessValueType.ToString(resultValue) : "");
            resDic.Add("Type", result ? PanEnumStringType.ExpressionValueTypeToPanCardFieldType(resultType).MainName() : "");
            resDic.Add("Message", message);
            return R.Success(resDic);
        }
        /// <summary>
        /// 服务端执行表达式
        /// </summary>
        /// <param name="sheetWindowName"></param>
        /// <param name="expression"></param>
        /// <param name="recordId"></param>
        /// <param name="useEnName"></param>
        /// <param name="resultValue"></param>
        /// <param name="resultType"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool RunExpressionBySheetWindowMainCard(string sheetWindowName, string expression, string recordId, bool useEnName, ref object resultValue, ref PanExpressionValueType resultType, ref string message)
        {
            PanSheetWindow window = PanOtherWindowStructure.GetSheetWindowByName(sheetWindowName);
            if (window == null)
            {
                throw new Exception("None sheet window named " + sheetWindowName);
            }

            // A new RunServerFunctionClass built from the current HTTP context supplies the
            // session's user and role for the parameters and the database access.
            var rsfc = new RunServerFunctionClass(System.Web.HttpContext.Current);

            ExpressionRunParameterCollection parameterCollection = new ExpressionRunParameterCollection();
            // The common parameters are registered under English or display names according to
            // useEnName, so the expression must refer to them in the same form.
            if (useEnName)
            {
                parameterCollection.InitializeCommonParametersByEnName(
                    rsfc.UserSession.User,
                    Convert.ToDecimal(rsfc.UserSession.UserID),
                    rsfc.UserSession.UserName,
                    rsfc.UserSession.RoleCode,
                    Convert.ToDecimal(rsfc.UserSession.RoleID),
                    rsfc.UserSession.RoleName,
                    Convert.ToDecimal(recordId),
                    "",
                    "");
            }
            else
            {
                parameterCollection.InitializeCommonParametersByCnName(
                    rsfc.UserSession.User,
                    Convert.ToDecimal(rsfc.UserSession.UserID),
                    rsfc.UserSession.UserName,
                    rsfc.UserSession.RoleCode,
                    Convert.ToDecimal(rsfc.UserSession.RoleID),
                    rsfc.UserSession.RoleName,
                    Convert.ToDecimal(recordId),
                    "",
                    "");
            }


            PanCard mainCard = window.MainPartWindow.CardWindow.Card;
            // The record is loaded by recordId, and its first row is read directly, so the record
            // must exist.
            DataTable dataTable = rsfc.DBFunction.GetCardData(mainCard.Name, Convert.ToDecimal(recordId));
            DataRow dataRow = dataTable.Rows[0];

            // The value collection is named after the card in the same English or display form,
            // and the expression's field references must use it.
            FieldToValueCollection fvs = new FieldToValueCollection(GetCardName(mainCard, useEnName));

            PanCardField[] fields = mainCard.CardFields;
            foreach (PanCardField f in fields)
            {
                object value = null;
                switch (f.Type)
                {
                    // Y_N fields become booleans. Only the text "Y" gives true, and any other
                    // value, including DBNull, gives false.
                    case PanCardFieldType.Y_N:
                        value = "Y".Equals(dataRow[f.Name]);
                        break;
                    default:
                        value = dataRow[f.Name];
                        break;
                }

                FieldToValue fv = new FieldToValue(GetFieldName(f, useEnName), PanEnumStringType.PanCardFieldTypeToExpressionValueType(f.Type), value);
                fvs.Add(fv);

                // A field with both a DependentField and a ValueSet also gets a Decimal "_xID"
                // binding holding the same column value. This matches the companion field
                // GetCardModel adds for validation.
                if (f.DependentField != null && f.ValueSet != null)
                {
                    FieldToValue fvx = new FieldToValue(GetFieldName(f, useEnName) + "_xID", PanExpressionValueType.Decimal, dataRow[f.Name]);
                    fvs.Add(fvx);
                }
            }

            // The server evaluates the expression and reports its value and type through the ref
            // arguments. The returned bool says whether evaluation succeeded.
            return rsfc.SystemFunction.RunServerExpression(expression, parameterCollection, fvs, PanExpressionRunType.ServerExp, ref resultValue, ref resultType, ref message);
        }


        /// <summary>
        /// 执行RDL校验
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R PanRDLValidate(JObject param)
        {
            // The expression is validated against the data sources of one report. Each data source
            // becomes a dataset, and each of its columns becomes a field, with Name, CName and
            // Description all set to the stored name.
            string exp = param["exp"].ToString();
            string reportId = SqlId(param["reportId"].ToString());
            string sql = $"select * from ZS_Report_DataSource where reportId={reportId}";
            DataTable dsDT = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            string sqlCol = $"select * from ZS_Report_DataColumn where reportId={reportId}";
            DataTable dsCol = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlCol).Tables[0];

            var vi = new ValidateInfoModel();
            vi.Expression = exp;
            vi.RunOnServer = true;

            foreach (DataRow dr in dsDT.Rows)
            {
                ExpCardModel m = new ExpCardModel();
                m.Name = dr["Name"].ToString();
                m.CName = dr["Name"].ToString();
                m.Description = dr["Name"].ToString();
                // This selects the columns that belong to the current data source by matching
                // DataSourceID to the source's ID.
                DataRow[] fiels = dsCol.Select("DataSourceID=" + dr["ID"].ToString());
                for (int i = 0; i < fiels.Length; i++)
                {
                    ExpCardModelField fm = new ExpCardModelField();
                    fm.Name = fiels[i]["ColumnName"].ToString();
                    fm.CName = fiels[i]["ColumnName"].ToString();
                    fm.Description = fiels[i]["ColumnName"].ToString();
                    // DataType code "3" maps to int and "1" maps to date, and every other code,
                    // including empty, maps to string.
                    switch (fiels[i]["DataType"].ToString())
                    {
                        case "3":
                            fm.Type = "int";
                            break;
                        case "1":
                            fm.Type = "date";
                            break;
                        default:
                            fm.Type = "string";
                            break;
                    }
                    m.Fields.Add(fm);
                }
                vi.CardModels.Add(m);
            }

            PanExpressionParameterCollection parameterCollection = null;
            List<PanExpressionDataSet> allDataSets = null;
            GetExpValidateInfo(vi, ref parameterCollection, ref allDataSets);



            string psm = "";
            string parameterXmlString = "";
            List<string> errorList = new List<string>();
            // The result type is the enum's default value rather than anything taken from the
            // request.
            PanExpressionValueType resultValueType = default(PanExpressionValueType);
            ValidateExpression ve = new ValidateExpression();
            // Validation here always runs as ServerExp, whatever the RunOnServer flag says.
            bool vsResult = ve.ValidateExpressionByType(vi.Expression, parameterCollection, allDataSets, resultValueType, PanExpressionRunType.ServerExp);
            if (vsResult)
            {
                psm = ve.ToExpression();
                parameterXmlString = ve.ParameterXmlString();

                // Both outcomes return success, with "data" telling them apart. A valid expression
                // adds "psm" and "param", and an invalid one adds the error list under "msg".
                return R.Success().Put("data", true).Put("psm", psm).Put("param", parameterXmlString);
            }
            else
            {
                errorList = ve.GetAllErrors();
                return R.Success().Put("data", false).Put("msg", errorList);
            }
        }

        /// <summary>
        /// Name is always the English card or field name, while CName follows useEnName. Each field
        /// with a DependentField and a ValueSet gains a Decimal companion named with "_xID", whose
        /// description is prefixed "Key:".
        /// </summary>
        private ExpCardModel GetCardModel(PanCard card, bool useEnName)
        {
            ExpCardModel vo = new ExpCardModel();
            vo.Name = GetCardName(card, true);
            vo.CName = GetCardName(card, useEnName);
            vo.Description = card.Description;
            PanCardField[] fields = card.CardFields;
            foreach (PanCardField f in fields)
            {
                ExpCardModelField fvo = new ExpCardModelField();
                fvo.Name = GetFieldName(f, true);
                fvo.CName = GetFieldName(f, useEnName);
                fvo.Type = f.Type.MainName();
                fvo.Description = f.Description;
                vo.Fields.Add(fvo);

                if (f.DependentField != null && f.ValueSet != null)
                {
                    ExpCardModelField fvox = new ExpCardModelField();
                    fvox.Name = GetFieldName(f, true) + "_xID";
                    fvox.CName = GetFieldName(f, useEnName) + "_xID";
                    fvox.Type = PanCardFieldType.Decimal.MainName();
                    fvox.Description = "Key:" + f.Description;
                    vo.Fields.Add(fvox);
                }

            }
            return vo;
        }

        /// <summary>
        /// The card's Description serves as its display name.
        /// </summary>
        private string GetCardName(PanCard card, bool useEnName)
        {
            return useEnName ? card.Name : card.Description;
        }

        private string GetFieldName(PanCardField field, bool useEnName)
        {
            return useEnName ? field.Name : field.Description;
        }

        /// <summary>
        /// Parses with the invariant culture and renders the number again, so a non-numeric
        /// reportId throws before any SQL is built.
        /// </summary>
        private static string SqlId(string value)
        {
            return decimal.Parse(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
    }
}
