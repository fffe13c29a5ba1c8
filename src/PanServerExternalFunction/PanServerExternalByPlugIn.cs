/*
 * Holds the context of one plug-in call: user, role, card, selected row ids, current record and
 * row, document type, check document id, task id and domain object. One of two initializers
 * unpacks these from a positional parameter array and the server service entry point; after that
 * they are read-only, except CurrentDataObj. SetWorkFlowInfo later overwrites the record id and
 * check document id for workflow operations. Task is not stored; it is looked up from the task id
 * on each read.
 */
using VelnoNor.ExternalServiceInterface;
using System.Collections.Generic;
using AlveLix;
using System;
using System.Data;
using AlveLix.DBOperation;
using PanSchemaSimpleExpression;
using VelnoNor;
using VelnoNor.Core;
using SelvaNo.Base;

namespace PanServerExternalFunction
{
    public class SyviVo : PanMessageClass
    {
        private InterfaceRunServerFunction _RunServerFunction = null;
        private string _CurrentUserCode = "";
        /// <summary>
        /// The -1 defaults stay in place until an initializer runs.
        /// </summary>
        private decimal _CurrentUserID = -1;
        private string _CurrentUserName = "";
        private string _CurrentRoleCode = "";
        private decimal _CurrentRoleID = -1;
        private string _CurrentRoleName = "";
        private string _CardName = "";
        /// <summary>
        /// Created once per instance; each initializer call appends to it, so initializing twice
        /// gives an accumulated list.
        /// </summary>
        private List<string> _SelectedDataRowIDList = new List<string>();
        private decimal _CurrentRecordID = -1;
        private DataRow _CurrentRow = null;
        private string _TaskId = "";
        private decimal _CheckDocID;
        private string _DocType = "";

        private AbstractDomainObject _CurrentDataObj;

        public SyviVo()
        {
        }

        /// <summary>
        /// Expects at least 15 entries (indexes 0 to 14); index 12 is not read. Entries 0 to 5 are
        /// converted with ToString without a null check, so a null there throws.
        /// </summary>
        public void InitializeSystemParameterObj(object[] systemParameters, InterfaceRunServerFunction runServerFunction)
        {
            _RunServerFunction = runServerFunction;
            _CurrentUserCode = (string)(TransferValue.FromString(TransferValueType.String, systemParameters[0].ToString()));
            _CurrentUserID = (decimal)(TransferValue.FromString(TransferValueType.Decimal, systemParameters[1].ToString()));
            _CurrentUserName = (string)(TransferValue.FromString(TransferValueType.String, systemParameters[2].ToString()));
            _CurrentRoleCode = (string)(TransferValue.FromString(TransferValueType.String, systemParameters[3].ToString()));
            _CurrentRoleID = (decimal)(TransferValue.FromString(TransferValueType.Decimal, systemParameters[4].ToString()));
            _CurrentRoleName = (string)(TransferValue.FromString(TransferValueType.String, systemParameters[5].ToString()));
            _CardName = (string)(TransferValue.FromString(TransferValueType.String, systemParameters[6] == null ? "" : systemParameters[6].ToString()));
            if (systemParameters[7] != null)
            {
                string[] selectRowIDList = systemParameters[7].ToString().Split(",".ToCharArray());
                // The last split piece is skipped, so the list string is expected to end with a
                // comma: "12,15," splits into "12", "15" and "", and only 12 and 15 are kept.
                for (int i = 0; i < selectRowIDList.Length - 1; i++)
                {
                    _SelectedDataRowIDList.Add(selectRowIDList[i]);
                }
            }
            // A null or empty record id becomes -1, the same value as the default.
            _CurrentRecordID = (decimal)(TransferValue.FromString(TransferValueType.Decimal, ((systemParameters[8] != null) && (systemParameters[8].ToString().Length > 0)) ? systemParameters[8].ToString() : "-1"));
            if (systemParameters[9] != null)
                _CurrentRow = systemParameters[9] == null ? null : (DataRow)(TransferValue.FromString(TransferValueType.XmlRow, systemParameters[9].ToString()));
            _DocType = (string)(TransferValue.FromString(TransferValueType.String, systemParameters[10] == null ? "" : systemParameters[10].ToString()));
            // A null check document id is turned into an empty string before conversion.
            _CheckDocID = (decimal)(TransferValue.FromString(TransferValueType.Decimal, systemParameters[11] == null ? "" : systemParameters[11].ToString()));
            // Plain cast: index 13 must hold an AbstractDomainObject or null, or an
            // InvalidCastException is thrown.
            _CurrentDataObj = (AbstractDomainObject)systemParameters[13];
            //添加参数14 TaskID
            _TaskId = (string)(systemParameters[14]);
        }

        /// <summary>
        /// Does the same job as the object[] version but with no null guard on index 8 and no
        /// CurrentDataObj, and the task id at index 14 goes through TransferValue.
        /// </summary>
        public void InitializeSystemParameter(string[] systemParameters, InterfaceRunServerFunction runServerFunction)
        {
            _RunServerFunction = runServerFunction;
            _CurrentUserCode = (string)(TransferValue.FromString(TransferValueType.String, systemParameters[0]));
            _CurrentUserID = (decimal)(TransferValue.FromString(TransferValueType.Decimal, systemParameters[1]));
            _CurrentUserName = (string)(TransferValue.FromString(TransferValueType.String, systemParameters[2]));
            _CurrentRoleCode = (string)(TransferValue.FromString(TransferValueType.String, systemParameters[3]));
            _CurrentRoleID = (decimal)(TransferValue.FromString(TransferValueType.Decimal, systemParameters[4]));
            _CurrentRoleName = (string)(TransferValue.FromString(TransferValueType.String, systemParameters[5]));
            _CardName = (string)(TransferValue.FromString(TransferValueType.String, systemParameters[6]));
            if (systemParameters[7] != null)
            {
                string[] selectRowIDList = systemParameters[7].ToString().Split(",".ToCharArray());
                for (int i = 0; i < selectRowIDList.Length - 1; i++)
                {
                    _SelectedDataRowIDList.Add(selectRowIDList[i]);
                }
            }
            // An empty record id becomes -1; a null entry throws on ToString.
            _CurrentRecordID = (decimal)(TransferValue.FromString(TransferValueType.Decimal, systemParameters[8].ToString().Length == 0 ? "-1" : systemParameters[8].ToString()));
            _CurrentRow = (DataRow)(TransferValue.FromString(TransferValueType.XmlRow, systemParameters[9]));
            _DocType = (string)(TransferValue.FromString(TransferValueType.String, systemParameters[10]));
            _CheckDocID = (decimal)(TransferValue.FromString(TransferValueType.Decimal, systemParameters[11]));
            _TaskId = (string)TransferValue.FromString(TransferValueType.String, systemParameters[14]);
        }

        /// <summary>
        /// 用于流程驱动/退回/取回等单据操作接口的调用
        /// 在这些流程接口调用中 documentID (_CurrentRecordID)变为单据的主表ID 
        /// checkDocID (_CheckDocID)变为流程实例ID
        /// </summary>
        public void SetWorkFlowInfo(decimal documentID, decimal checkDocID)
        {
            // Overwrites the values set at initialization, so later reads of CurrentRecordID and
            // CheckDocID return the workflow values.
            _CurrentRecordID = documentID;
            _CheckDocID = checkDocID;
        }

        /// <summary>
        /// 提供业务导出方法服务接口
        /// </summary>
        public InterfaceRunServerFunction RunServerFunction
        {
            get { return _RunServerFunction; }
        }

        public string CurrentUserCode
        {
            get { return _CurrentUserCode; }
        }

        public decimal CurrentUserID
        {
            get { return _CurrentUserID; }
        }

        public string CurrentUserName
        {
            get { return _CurrentUserName; }
        }

        public string CurrentRoleCode
        {
            get { return _CurrentRoleCode; }
        }

        public decimal CurrentRoleID
        {
            get { return _CurrentRoleID; }
        }

        public string CurrentRoleName
        {
            get { return _CurrentRoleName; }
        }

        public string CardName
        {
            get { return _CardName; }
        }

        /// <summary>
        /// 获取参数中传值传递过来的表单选中的卡片记录的ID
        /// </summary>
        public List<string> SelectedDataRowIDList
        {
            get { return _SelectedDataRowIDList; }
        }

        public decimal CurrentRecordID
        {
            get { return _CurrentRecordID; }
        }

        public DataRow CurrentRow
        {
            get { return _CurrentRow; }
        }

        public decimal CheckDocID
        {
            get { return _CheckDocID; }
        }

        /// <summary>
        /// Calls GetTask on every read and needs RunServerFunction to be set, which only happens
        /// after an initializer has run.
        /// </summary>
        public ITaskInfo Task { get { return this.RunServerFunction.SystemFunction.GetTask(_TaskId); } }

        public string DocType
        {
            get { return _DocType; }
        }

        /// <summary>
        /// 用于CS调用新的CS函数时保持当前业务对象
        /// 如果为空，则根据记录ID从数据库读取业务对象
        /// </summary>
        public AbstractDomainObject CurrentDataObj
        {
            get { return _CurrentDataObj; }
            // Settable, so a caller can pass the current domain object on to a nested call.
            set { _CurrentDataObj = value; }
        }

    }

}
