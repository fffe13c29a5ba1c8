-- PanSchema back end: tables for PostgreSQL 15 + orafce (the program runs its Oracle SQL branch).
-- Entity tables: one per PanSchema.DomainObject class (same names; unquoted, so PostgreSQL folds them to lower case);
-- the other tables and extra columns are those the program's SQL names (columns typed by name: ids numeric, dates timestamp).
-- Ids come from AD_SEQUENCE (see seed.sql). Run: psql -d <db> -f schema.sql -f seed.sql

create extension if not exists orafce;
-- orafce's oracle schema ahead of pg_catalog, as Oracle SQL expects (sysdate(), dual, nvl, decode, to_date ...)
do $$ begin execute format('alter database %I set search_path = "$user", public, oracle, pg_catalog', current_database()); end $$;
set search_path = "$user", public, oracle, pg_catalog;

create table AD_CHECKDOC (
  ID numeric primary key,
  CHECKTICKET varchar(4000),
  CREATEBYUSERNAME_XID numeric,
  CREDENCEMAN_XID numeric,
  DESCRIPTION varchar(4000),
  DOCCREATETIME timestamp,
  DOCTABLENAME varchar(4000),
  DOCTYPE varchar(4000),
  DOCUMENTID numeric,
  FINANCELEADER_XID numeric,
  ISPAUSED varchar(4000),
  ISURGE varchar(4000),
  LASTCHECKTIME timestamp,
  MAINCHECKDOCID numeric,
  NEXTNODE_XID numeric,
  TIMEOUTDAYS numeric,
  WORKFLOW_XID numeric,
  CHECKDOCID numeric,
  NODEID numeric,
  ZS_EXT_DOCDATA varchar(4000)
);
create table AD_CHECKFACTOR (
  ID numeric primary key,
  CANEDIT varchar(4000),
  DISPUNIT varchar(4000),
  ISHIDDEN varchar(4000),
  NOTNULLABLE varchar(4000),
  SHEETPOINTER_XID numeric
);
create table AD_CHECKINFO (
  ID numeric primary key,
  APPROVEDTIME timestamp,
  APPROVEDTITLE varchar(4000),
  APPROVEDUSER_XID numeric,
  ASSIGNUSERS varchar(4000),
  CAINFO varchar(4000),
  CHECKRESULT varchar(4000),
  CHECKTYPE varchar(4000),
  ISAPPROVED varchar(4000),
  ISUSING varchar(4000),
  NODE_XID numeric,
  SHEETPOINTER_XID numeric,
  SUBCHECKDOCID numeric,
  SUBSTITUTE_XID numeric,
  TONODECODE_XID numeric,
  A varchar(4000),
  CHECKERID numeric
);
create table AD_CHECKUSER (
  ID numeric primary key,
  CHECKDOCID_XID numeric,
  CHECKTYPE varchar(4000),
  DESCRIPTION varchar(4000),
  FROMNODEID_XID numeric,
  TOUSER_XID numeric,
  BILLCODE varchar(4000),
  CHECKDOCID numeric,
  DOCFLAG varchar(4000)
);
create table AD_CHECKWINDOWFACTOR (
  ID numeric primary key,
  ADDABLE varchar(4000),
  DELETEABLE varchar(4000),
  EDITABLE varchar(4000),
  MUSTHAVEDATA varchar(4000),
  SHEETPOINTER_XID numeric,
  WINDOWNAME varchar(4000)
);
create table AD_CONDITION (
  ID numeric primary key,
  CONDITIONNAME varchar(4000),
  CONDITIONPARAMETERS varchar(4000),
  CONDITIONPIM varchar(4000),
  CONDITIONPSM varchar(4000),
  DES varchar(4000),
  DESCRIPTION varchar(4000),
  DISPX varchar(4000),
  DISPY varchar(4000),
  NODEFROM_XID numeric,
  NODETO_XID numeric,
  NOTENAME_XID numeric,
  POINTLIST varchar(4000),
  SHEETPOINTER_XID numeric
);
create table AD_MENUITEM (
  ID numeric primary key,
  ITEMNAME varchar(4000),
  PARENTITEMNAME_XID numeric,
  EXECUTIVEID numeric,
  ITEMCODE varchar(4000),
  IMAGENAME varchar(4000),
  SORTBY numeric
);
create table AD_NODE (
  ID numeric primary key,
  ALLOWEDITDOCUMENT varchar(4000),
  ALLOWPRINTDOCUMENT varchar(4000),
  ALLOWUNCHECK varchar(4000),
  APPOINTCHECKEREXPRESSION varchar(4000),
  APPOINTUSER_XID numeric,
  AUTOCHECKOWNDOC varchar(4000),
  CANAUTOCHECK varchar(4000),
  CANBACKIN varchar(4000),
  CANEDITBUDGETINFO varchar(4000),
  CANREVERSE varchar(4000),
  CANSELECTBACKTONODE varchar(4000),
  DOCSTATUS varchar(4000),
  DUTYDES varchar(4000),
  EDITATTACHER varchar(4000),
  EXECUTIVEAFTER varchar(4000),
  GROUPINDEX numeric,
  ISASSIGN varchar(4000),
  ISAUTONODE varchar(4000),
  ISNEEDCA varchar(4000),
  MAXSTAYTIME numeric,
  MUSTHAVEATTACHMENT varchar(4000),
  NODECODE varchar(4000),
  NODENAME varchar(4000),
  NODETYPE varchar(4000),
  NODEX numeric,
  NODEY numeric,
  ONLYDEPARTMENTMANAGER varchar(4000),
  PROCEDUREAFTER varchar(4000),
  PROCEDUREAFTERBACK varchar(4000),
  PROCEDUREAFTERREJECT varchar(4000),
  PROCEDUREBACKIN varchar(4000),
  PROCEDUREBEFOREBACK varchar(4000),
  PROCEDUREBEFOREREJECT varchar(4000),
  PROCEDUREINNODE varchar(4000),
  PROCEDURENAME varchar(4000),
  PROCESSNAME varchar(4000),
  PROCESSVOUCHER varchar(4000),
  SHEETPOINTER_XID numeric,
  SUBWORKFLOWCODE_XID numeric,
  TICKETQTY numeric,
  TITLEDESCRIPTION varchar(4000),
  APPOINTBYUSEREXPRESSION varchar(4000)
);
create table AD_NODEUSER (
  ID numeric primary key,
  CONPARA varchar(4000),
  CONPIM varchar(4000),
  CONPSM varchar(4000),
  DOESOWNCOMPANY varchar(4000),
  SHEETPOINTER_XID numeric,
  USERNAME_XID numeric,
  AD_NODE varchar(4000),
  ISLOCK varchar(4000)
);
-- delegate approvers (part 008 Substitute, stored procedures): SettingSubstitute puts the delegate in place of the approver on
-- the node-user row NodeUserID; CanCelSubstitute puts the original approver UserId back on the node's rows held by the delegate
create or replace function SettingSubstitute(NodeUserID numeric, SubstituteID numeric) returns void language plpgsql as $$
begin
  update AD_NODEUSER set USERNAME_XID = SubstituteID where ID = NodeUserID;
end $$;
create or replace function CanCelSubstitute(CurrentNodeID numeric, UserId numeric, SubstituteId numeric) returns void language plpgsql as $$
begin
  update AD_NODEUSER set USERNAME_XID = UserId where SHEETPOINTER_XID = CurrentNodeID and USERNAME_XID = SubstituteId;
end $$;
create table AD_NOTICE (
  ID numeric primary key,
  BEGINDATE timestamp,
  BILLCODE varchar(4000),
  CREATEBYSYSTEM varchar(4000),
  DOCTYPE varchar(4000),
  ENDDATE timestamp,
  NOTICE varchar(4000),
  NOTICETYPE varchar(4000),
  OPERATIONDATE timestamp,
  OPERATORCODE_XID numeric,
  OPERATORDEPARTMENT_XID numeric,
  PUBLISHMAN_XID numeric,
  PUBLISHTIME timestamp,
  SIGN varchar(4000),
  THEME varchar(4000),
  MONTH varchar(4000),
  RECORDID numeric,
  EVENTNAME varchar(4000),
  EVENTTYPE varchar(4000),
  ISZD varchar(4000),
  SORT numeric
);
create table AD_NOTICEPUBLISH (
  ID numeric primary key,
  CONFIRMSIGN varchar(4000),
  SHEETPOINTER_XID numeric,
  TO_ROLENAME_XID numeric,
  TO_USERCODE_XID numeric,
  TOALLUSER varchar(4000),
  CONFIRMDATE timestamp,
  TO_DEPARTNAME_XID numeric
);
create table AD_ORGLOG (
  ID numeric primary key,
  BILLID numeric,
  CREATETIME timestamp,
  FLOWID numeric,
  FLOWNAME varchar(4000),
  HASDO varchar(4000),
  NEWCODE varchar(4000),
  NEWFIELD1 varchar(4000),
  NEWFIELD2 varchar(4000),
  NEWFIELD3 varchar(4000),
  NEWINNERCODE varchar(4000),
  NEWISCOMPANY varchar(4000),
  NEWISPARENTBUDGET varchar(4000),
  NEWNAME varchar(4000),
  NEWORGMANAGER varchar(4000),
  NEWORGMCODE varchar(4000),
  NEWORGMID numeric,
  NEWPARENT varchar(4000),
  NEWPARENTID numeric,
  NEWSHOTNAME varchar(4000),
  NEWSORTCODE varchar(4000),
  OLDCODE varchar(4000),
  OLDFIELD1 varchar(4000),
  OLDFIELD2 varchar(4000),
  OLDFIELD3 varchar(4000),
  OLDINNERCODE varchar(4000),
  OLDISCOMPANY varchar(4000),
  OLDISPARENTBUDGET varchar(4000),
  OLDNAME varchar(4000),
  OLDORGMANAGER varchar(4000),
  OLDORGMCODE varchar(4000),
  OLDORGMID numeric,
  OLDPARENT varchar(4000),
  OLDPARENTID numeric,
  OLDSHOTNAME varchar(4000),
  OLDSORTCODE varchar(4000),
  OPERATE varchar(4000)
);
create table AD_ORGMANAGE (
  ID numeric primary key,
  CREATETIME timestamp,
  HASDO varchar(4000),
  NAME varchar(4000),
  OPERATE varchar(4000),
  ORGID numeric
);
create table AD_ORGMODIFY (
  ID numeric primary key,
  CREATETIME timestamp,
  HASDO varchar(4000),
  NEWCODE varchar(4000),
  NEWDEPARTTYPEID numeric,
  NEWFIELD1 varchar(4000),
  NEWFIELD2 varchar(4000),
  NEWFIELD3 varchar(4000),
  NEWINNERCODE varchar(4000),
  NEWISCOMPANY varchar(4000),
  NEWISPARENTBUDGET varchar(4000),
  NEWNAME varchar(4000),
  NEWORGMANAGER varchar(4000),
  NEWORGMCODE varchar(4000),
  NEWORGMID numeric,
  NEWPARENT varchar(4000),
  NEWPARENTID numeric,
  NEWSHOTNAME varchar(4000),
  NEWSORTCODE varchar(4000),
  OLDCODE varchar(4000),
  OLDFIELD1 varchar(4000),
  OLDFIELD2 varchar(4000),
  OLDFIELD3 varchar(4000),
  OLDINNERCODE varchar(4000),
  OLDISCOMPANY varchar(4000),
  OLDISPARENTBUDGET varchar(4000),
  OLDNAME varchar(4000),
  OLDORGMANAGER varchar(4000),
  OLDORGMCODE varchar(4000),
  OLDORGMID numeric,
  OLDPARENT varchar(4000),
  OLDPARENTID numeric,
  OLDSHOTNAME varchar(4000),
  OLDSORTCODE varchar(4000)
);
create table AD_OVERALLCONTROL (
  ID numeric primary key,
  BUDGETTHRESHOLD numeric,
  ISALERT varchar(4000),
  ISCHECKPRINT varchar(4000),
  ISCREATEPRINT varchar(4000),
  ISNOLCXS varchar(4000),
  ISNOTCREATEPRINT varchar(4000)
);
create table AD_PRINT (
  ID numeric primary key,
  ISNEW varchar(4000),
  PRINTNAME varchar(4000)
);
create table AD_ROLEPRINT (
  ID numeric primary key,
  PRINTNAME varchar(4000),
  SHEETPOINTER_XID numeric
);
create table AD_SERVERTASK (
  ID numeric primary key,
  EDITTIME timestamp,
  ENABLERUN varchar(4000),
  RUNEXPRESSION varchar(4000),
  NAME varchar(4000),
  ONYEAR varchar(4000),
  ONMONTH varchar(4000),
  ONWEEKDAY varchar(4000),
  ONMONTHDAY varchar(4000),
  ONHOUR varchar(4000),
  ONMINUTE varchar(4000),
  ONSECOND varchar(4000),
  RERUNONERROR varchar(4000),
  RERUNNOSTOP varchar(4000),
  RERUNTIMESPAN numeric,
  RERUNTYPE varchar(4000),
  TASKSOURCE varchar(4000),
  TASKSOURCEIDMARK varchar(4000)
);
create table AD_SERVERTASKLOG (
  ID numeric primary key,
  CHECKTIME timestamp,
  LOGCONTENT varchar(4000),
  LOGLEVEL numeric,
  LOGSTATUS varchar(4000),
  LOGTIME timestamp,
  SERVERTASK_XID numeric,
  TASKNAME varchar(4000)
);
create table AD_USERROLE (
  ID numeric primary key,
  ISMAINROLE varchar(4000),
  SHEETPOINTER_XID numeric,
  USERNAME_XID numeric
);
create table AD_WORKFLOW (
  ID numeric primary key,
  CODE varchar(4000),
  CREATEDBY_XID numeric,
  CREATEDDATE timestamp,
  DOCTYPENAME varchar(4000),
  ISACTIVE varchar(4000),
  ISSTANDARD varchar(4000),
  ISSUBWORKFLOW varchar(4000),
  NAME varchar(4000),
  NOTUSING varchar(4000),
  ORGANIZATION_XID numeric,
  UPDATEDBY_XID numeric,
  UPDATEDDATE timestamp
);
create table AD_WORKFLOWDISABLE (
  ID numeric primary key,
  BILLID numeric,
  CREATETIME timestamp,
  FLOWID numeric,
  FLOWNAME varchar(4000),
  HASDO varchar(4000),
  NEWCODE varchar(4000),
  NEWFIELD1 varchar(4000),
  NEWFIELD2 varchar(4000),
  NEWFIELD3 varchar(4000),
  NEWINNERCODE varchar(4000),
  NEWISCOMPANY varchar(4000),
  NEWISPARENTBUDGET varchar(4000),
  NEWNAME varchar(4000),
  NEWORGMANAGER varchar(4000),
  NEWORGMCODE varchar(4000),
  NEWORGMID numeric,
  NEWPARENT varchar(4000),
  NEWPARENTID numeric,
  NEWSHOTNAME varchar(4000),
  NEWSORTCODE varchar(4000),
  OLDCODE varchar(4000),
  OLDFIELD1 varchar(4000),
  OLDFIELD2 varchar(4000),
  OLDFIELD3 varchar(4000),
  OLDINNERCODE varchar(4000),
  OLDISCOMPANY varchar(4000),
  OLDISPARENTBUDGET varchar(4000),
  OLDNAME varchar(4000),
  OLDORGMANAGER varchar(4000),
  OLDORGMCODE varchar(4000),
  OLDORGMID numeric,
  OLDPARENT varchar(4000),
  OLDPARENTID numeric,
  OLDSHOTNAME varchar(4000),
  OLDSORTCODE varchar(4000),
  OPERATE varchar(4000)
);
create table AD_WORKFLOWDISABLELOG (
  ID numeric primary key,
  BILLID numeric,
  CREATETIME timestamp,
  FLOWCODE_XID numeric,
  OPERATE varchar(4000)
);
create table AD_WORKFLOWNOTE (
  ID numeric primary key,
  ALLOWEDITDOCUMENT varchar(4000),
  ALLOWPRINTDOCUMENT varchar(4000),
  ALLOWUNCHECK varchar(4000),
  APPOINTCHECKEREXPRESSION varchar(4000),
  APPOINTUSERID numeric,
  AUTOCHECKOWNDOC varchar(4000),
  CANAUTOCHECK varchar(4000),
  CANBACKIN varchar(4000),
  CANEDITBUDGETINFO varchar(4000),
  CANREVERSE varchar(4000),
  CANSELECTBACKTONODE varchar(4000),
  CHECKFACTORLIST varchar(4000),
  CHECKWINDOWFACTORLIST varchar(4000),
  DBID varchar(4000),
  DOCSTATUS varchar(4000),
  DUTYDES varchar(4000),
  EDITATTACHER varchar(4000),
  EXECUTIVEAFTER varchar(4000),
  GROUPINDEX varchar(4000),
  ISASSIGN varchar(4000),
  ISAUTONODE varchar(4000),
  ISNEEDCA varchar(4000),
  MAXSTAYTIME varchar(4000),
  MUSTHAVEATTACHMENT varchar(4000),
  NODENAME varchar(4000),
  NODETYPE varchar(4000),
  NODEUSERLIST varchar(4000),
  NODEX varchar(4000),
  NODEY varchar(4000),
  NOTECODE varchar(4000),
  NOTENAME varchar(4000),
  ONLYDEPARTMENTMANAGER varchar(4000),
  PROCEDUREAFTER varchar(4000),
  PROCEDUREAFTERBACK varchar(4000),
  PROCEDUREAFTERREJECT varchar(4000),
  PROCEDUREBACKIN varchar(4000),
  PROCEDUREBEFOREBACK varchar(4000),
  PROCEDUREBEFOREREJECT varchar(4000),
  PROCEDUREINNODE varchar(4000),
  PROCEDURENAME varchar(4000),
  PROCESSNAME varchar(4000),
  PROCESSVOUCHER varchar(4000),
  SUBWORKFLOWID numeric,
  TICKETQTY numeric,
  TITLEDESCRIPTION varchar(4000)
);
create table AD_WORKFLOWNOTELIST (
  ID numeric primary key,
  CONDITIONPARAMETERS varchar(4000),
  CONDITIONPIM varchar(4000),
  CONDITIONPSM varchar(4000),
  DES varchar(4000),
  DESCRIPTION varchar(4000),
  DISPX varchar(4000),
  DISPY varchar(4000),
  NODEFROM_XID numeric,
  NODETO_XID numeric,
  NOTENAME_XID numeric,
  POINTLIST varchar(4000),
  SHEETPOINTER_XID numeric
);
create table AFTER_BORROWMONEY (
  ID numeric primary key,
  BORROWDOCID_XID numeric,
  PAYMENTAMOUNT numeric
);
create table AFTER_ENGAGECL (
  ID numeric primary key,
  BEFORECLID numeric,
  SHEETPOINTER_XID numeric,
  TRAVELERCOUNT varchar(4000),
  TRAVELERIDS varchar(4000),
  TRAVELPLACE varchar(4000),
  TRAVELPLACE_CODE varchar(4000)
);
create table AFTER_RESEARCHFUNDSCL (
  ID numeric primary key,
  BEFORECLID numeric,
  SHEETPOINTER_XID numeric,
  TRAVELERCOUNT varchar(4000),
  TRAVELERIDS varchar(4000),
  TRAVELPLACE varchar(4000),
  TRAVELPLACE_CODE varchar(4000)
);
create table ATTACHER (
  ID numeric primary key,
  CARDNAME varchar(4000),
  DATEMARK varchar(4000),
  DELETEABLE varchar(4000),
  DISCARD varchar(4000),
  DOCNAME varchar(4000),
  DOCTYPE varchar(4000),
  DOWNLOADABLE varchar(4000),
  EVERYONEVISIBLE varchar(4000),
  FILTERTYPE varchar(4000),
  FILTERVALUE varchar(4000),
  NODE_XID numeric,
  PREVIEWABLE varchar(4000),
  RECORDID numeric,
  SYSTEMUPLOAD varchar(4000),
  UPLOADUSERCODE_XID numeric,
  AMP varchar(4000),
  ATTACHERNUM varchar(4000),
  DESCRIPTION varchar(4000),
  DIRECTORYNAME_XID numeric,
  DOCUMENTID numeric,
  INVOICEID_XID numeric
);
create table BEFORE_BORROWMONEY (
  ID numeric primary key,
  APPLYAMOUNT numeric
);
create table BEFORE_BORROWMONEYTZ (
  ID numeric primary key,
  BORROWDOCID_XID numeric,
  INSERTTIME timestamp,
  ISREPAYMENT varchar(4000),
  REPAYMENTAMOUNT numeric,
  UPDATETIME timestamp
);
create table BEFORE_WORKMEAL (
  ID numeric primary key,
  APPLYAMOUNT numeric,
  APPLYREASON varchar(4000),
  BILLCODE varchar(4000),
  CREATECODE_XID numeric,
  ORGCODE_XID numeric
);
create table BUDGET_PROJECTLX (
  ID numeric primary key,
  ANNUAL_XID numeric,
  FCOSTSITEM_XID numeric,
  FCOSTSITEML varchar(4000),
  FINANCEACCOUNT_XID numeric,
  GKORG_XID numeric,
  INITIALAMOUNT numeric,
  NOTES varchar(4000),
  NUM numeric,
  ORGCODE_XID numeric,
  UNITPRICE numeric
);
create table C_BUDGETCONFIG (
  ID numeric primary key,
  APPLYFIELD varchar(4000),
  CATEGORY_XID numeric,
  CODE_XID numeric,
  PAYFIELD varchar(4000)
);
create table C_CONTRACTACCOUNT (
  ID numeric primary key,
  BANKNAME varchar(4000),
  BANKNO varchar(4000),
  BILLCODE varchar(4000),
  BILLCODE_XID numeric,
  CREATEDATE timestamp,
  INSERTTIME timestamp,
  ISEND varchar(4000),
  NAME varchar(4000),
  OPPOSITECOMADDRESS varchar(4000),
  OPPOSITEMAN varchar(4000),
  OPPOSITETELE varchar(4000),
  PROJECTNAME_XID numeric,
  CONTRACTCODE_XID numeric,
  ISSELECTED varchar(4000)
);
create table C_CONTRACTALTER (
  ID numeric primary key,
  ALTERCONTENT varchar(4000),
  CONTRACTAMOUNT numeric,
  CONTRACTAMOUNTPNY varchar(4000),
  ENDDATE timestamp,
  OLDCONTRACTCODE_XID numeric,
  STARTDATE timestamp
);
create table C_CONTRACTAPPROVAL (
  ID numeric primary key,
  AUDITMONEY numeric,
  BILLCODE varchar(4000),
  BILLPREFIX varchar(4000),
  CAPAUDITMONEY varchar(4000),
  CAPITALAMOUNT varchar(4000),
  CONTRACTAMOUNT numeric,
  CONTRACTCODE varchar(4000),
  CONTRACTCOMCODE_XID numeric,
  CONTRACTCONTENT varchar(4000),
  CONTRACTDEPARTCODE_XID numeric,
  CONTRACTGROUPING_XID numeric,
  CONTRACTNAME varchar(4000),
  CONTRACTSOURCE_XID numeric,
  CONTRACTTYPE_XID numeric,
  CREATECODE_XID numeric,
  CREATEDATE timestamp,
  ENDDATE timestamp,
  ISADDNEWBUDGET varchar(4000),
  ISAUDIT varchar(4000),
  ISDEADLINE varchar(4000),
  ISGUARANTEE varchar(4000),
  ISLSDRHT varchar(4000),
  ISNEWLCPROJECT varchar(4000),
  ISNEWSUPPLIER varchar(4000),
  ISNOBUDGETCONTROL varchar(4000),
  ISOLDCONTRACT varchar(4000),
  ISOUTLINE varchar(4000),
  ISPAYDATE timestamp,
  ISPERFORM varchar(4000),
  ISRENEWCONTRACT varchar(4000),
  ISSCIENCECLASS varchar(4000),
  ISSIGN varchar(4000),
  NEWSUPPLIER varchar(4000),
  OPPOSITECOMADDRESS varchar(4000),
  OPPOSITECOMBANK varchar(4000),
  OPPOSITECOMBANKNO varchar(4000),
  OPPOSITECOMNAME_XID numeric,
  OPPOSITEMAN varchar(4000),
  OPPOSITETELE varchar(4000),
  SINGLEQUANTITY numeric,
  STARTDATE timestamp,
  APPLYCODE varchar(4000),
  APPLYID numeric,
  BILLCODE_XID numeric,
  BUDGETAMOUNT numeric,
  BUDGETCODE varchar(4000),
  BUDGETFROREMAIN numeric,
  BUDGETFROZEN varchar(4000),
  BUDGETORGID numeric,
  BUDGETUSED varchar(4000),
  BUDGETUSEDREMAIN numeric,
  BUDGET_XID numeric,
  CAPPAYMONEY numeric,
  CGZBJE varchar(4000),
  CLINICALCODE_XID numeric,
  C_CONTRACTACCOUNT varchar(4000),
  GUARANTEETHING varchar(4000),
  ISBACKAUDIT varchar(4000),
  ISHORIZONTAL varchar(4000),
  MANAGER_XID numeric,
  MASTERCONTRACTBILL varchar(4000),
  MASTERCONTRACTCODE varchar(4000),
  MASTERCONTRACTID_XID numeric,
  MASTERCONTRACTNAME varchar(4000),
  OPPOSITECOMID numeric,
  PAYMONEY numeric,
  PERFORMANCEALLAMOUNT numeric,
  PROJECTNAME varchar(4000),
  PURBUYALLAMOUNT numeric,
  PURGOVCONTRACTCODE varchar(4000),
  TELEPHONE varchar(4000),
  TOPICNAME_XID numeric,
  USEORG varchar(4000),
  USEORGID numeric,
  USEORG_XID numeric,
  XD varchar(4000)
);
create table C_CONTRACTRENEW (
  ID numeric primary key,
  AUDITAMOUNT numeric,
  AUDITAMOUNTPNY varchar(4000),
  COMCODE_XID numeric,
  CONTRACTAMOUNT numeric,
  CONTRACTAMOUNTPNY varchar(4000),
  CONTRACTCONTENT varchar(4000),
  CONTRACTGROUPING_XID numeric,
  CONTRACTSOURCE_XID numeric,
  CONTRACTTYPE_XID numeric,
  ENDDATE timestamp,
  ISAUDIT varchar(4000),
  ISBUDGETCONTROL varchar(4000),
  ISDEADLINE varchar(4000),
  ISGUARANTEE varchar(4000),
  ISOUTLINE varchar(4000),
  ISPAYDATE timestamp,
  ISPERFORM varchar(4000),
  ISSIGN varchar(4000),
  NEWCONTRACTCODE varchar(4000),
  NEWCONTRACTNAME varchar(4000),
  OLDCONTRACTCODE_XID numeric,
  OPPOSITECOMADDRESS varchar(4000),
  OPPOSITECOMBANK varchar(4000),
  OPPOSITECOMBANKNO varchar(4000),
  OPPOSITECOMNAME varchar(4000),
  OPPOSITEMAN varchar(4000),
  OPPOSITETELE varchar(4000),
  ORGCODE_XID numeric,
  STARTDATE timestamp
);
create table C_CONTRACTSETTLELEDGER (
  ID numeric primary key,
  BILLCODE_XID numeric,
  CONTRACTCODE_XID numeric,
  INSERTTIME timestamp
);
create table C_CONTRACTSETTLEMONEY (
  ID numeric primary key,
  APPLYAMOUNT numeric,
  AUDITAMOUNT numeric,
  AUDITREMAINMONEY numeric,
  ISPAID varchar(4000),
  ISRATIONPAY varchar(4000),
  PAYDATE timestamp,
  PERFORMREASON varchar(4000),
  REMAINAMOUNT numeric,
  SHEETPOINTER_XID numeric,
  CARRYPERCENT varchar(4000)
);
create table D_BUDGETPROJUSER (
  ID numeric primary key,
  ANNUAL_XID numeric,
  COMPANY_XID numeric,
  FCOSTSITEMLN_XID numeric
);
create table D_BUDGETPROJUSERL (
  ID numeric primary key,
  ISLEADER varchar(4000),
  SHEETPOINTER_XID numeric,
  USERNAME_XID numeric
);
create table D_ECONOMICSACCOUNT (
  ID numeric primary key,
  CODE varchar(4000),
  NAME varchar(4000)
);
create table D_FINANCEACCOUNT (
  ID numeric primary key,
  AMOUNT numeric,
  CODE varchar(4000),
  CZAMOUNT numeric,
  FCZAMOUNT numeric,
  NAME varchar(4000),
  SHEETPOINTER_XID numeric,
  RATE_BUDGETTOPICXM varchar(4000),
  XMCODE varchar(4000),
  XMCODE_XID numeric,
  XMNAME varchar(4000)
);
create table D_FINANCECOSTSITEM (
  ID numeric primary key,
  ANNUAL_XID numeric,
  FCOSTSITEMC varchar(4000),
  FCOSTSITEMN varchar(4000),
  COMNAME_XID numeric,
  ISUSING varchar(4000)
);
create table D_FINANCECOSTSITEML (
  ID numeric primary key,
  FCOSTSITEMLC varchar(4000),
  FCOSTSITEMLN varchar(4000),
  FINANCECODE varchar(4000),
  ISGOVPURCHASE varchar(4000),
  ISITEM varchar(4000),
  ISPURCHASE varchar(4000),
  ISTOPIC varchar(4000),
  PURAGENTORG_XID numeric,
  PURETA timestamp,
  PURFORM_XID numeric,
  PURISIMPORT varchar(4000),
  PURMODE_XID numeric,
  PURPMCODE_XID numeric,
  PURPROJECTNAME varchar(4000),
  SHEETPOINTER_XID numeric,
  TOPICCHARGER_XID numeric,
  TOPICCLASSIFY_XID numeric,
  TOPICDATE timestamp,
  TOPICEDATE timestamp,
  TOPICPAYDATE timestamp,
  TOPICSDATE timestamp,
  BILLCODE varchar(4000),
  FCOSTSITEM_XID numeric,
  RATE_BUDGETTOPIC varchar(4000),
  TOPICNAME varchar(4000)
);
create table D_FINANCESUBJECT (
  ID numeric primary key,
  ISSJSQ varchar(4000)
);
create table D_FINANCESUBJECTL (
  ID numeric primary key
);
create table D_NODEUSERDESLIST (
  ID numeric primary key,
  CODE varchar(4000),
  NAME varchar(4000)
);
create table D_ORGANIZATION (
  ID numeric primary key,
  CODE varchar(4000),
  INNERCODE varchar(4000),
  INVALID varchar(4000),
  ISCOMPANY varchar(4000),
  ISGK varchar(4000),
  MANAGER_XID numeric,
  NAME varchar(4000),
  NOTES varchar(4000),
  PLATFORMCODE varchar(4000),
  SHOTNAME varchar(4000),
  COMCODE varchar(4000),
  COMPANYCODE varchar(4000),
  COMPANYID numeric,
  COMPANYINNERCODE varchar(4000),
  COMPANYNAME varchar(4000),
  ISPARENTBUDGET varchar(4000),
  ORGCODE varchar(4000),
  ORGID numeric,
  ORGINNERCODE varchar(4000),
  ORGNAME varchar(4000),
  SECTORSORT varchar(4000)
);
create table D_PARAMETER_LINE (
  ID numeric primary key,
  VALUECODE varchar(4000),
  CLREASONTYPE_XID numeric,
  D_PARAMETER varchar(4000),
  ISINVALID varchar(4000),
  NOTES varchar(4000),
  PARAMETERCODE varchar(4000),
  SHEETPOINTER_XID numeric,
  VALUENAME varchar(4000)
);
create table D_PAYEE (
  ID numeric primary key,
  BANKNAME varchar(4000),
  BANKNO varchar(4000),
  PAYEE varchar(4000),
  PAYEECODE varchar(4000)
);
create table D_PRINTRECORD (
  ID numeric primary key,
  BILLCODE varchar(4000),
  COMNAME varchar(4000),
  COMNAMEID varchar(4000),
  CURRENTTIMES varchar(4000),
  DOCTABLENAME varchar(4000),
  DOCTYPE varchar(4000),
  DOCUMENTID varchar(4000),
  ORGNAME varchar(4000),
  ORGNAMEID varchar(4000),
  PRINTDATE timestamp,
  USERNAME varchar(4000),
  USERNAMEID varchar(4000),
  TOTALNUM varchar(4000)
);
create table D_SYPROJECT (
  ID numeric primary key,
  BANKNAME varchar(4000),
  BANKNO varchar(4000),
  CHARGERNAME_XID numeric,
  CODE varchar(4000),
  INSERTSUUTIME timestamp,
  INVALID varchar(4000),
  ISTRANCHE varchar(4000),
  NAME varchar(4000),
  OPPOSITECOMADDRESS varchar(4000),
  OPPOSITEMAN varchar(4000),
  OPPOSITETELE varchar(4000),
  PROJECTCODE varchar(4000),
  PROJECTNAME varchar(4000)
);
create table D_USER (
  ID numeric primary key,
  CA varchar(4000),
  CODE varchar(4000),
  COMPANY_XID numeric,
  DUTYNAME_XID numeric,
  IDS varchar(4000),
  ISCANCELCA varchar(4000),
  ISVISIABLE varchar(4000),
  LASTMODIFIEDTIME timestamp,
  MOBILEPHONE varchar(4000),
  NAME varchar(4000),
  ORGNAME_XID numeric,
  PASSWORD varchar(4000),
  POST_XID numeric,
  PUBLICCODE varchar(4000),
  RANKNAME_XID numeric,
  SEX_XID numeric,
  CADRERANK_XID numeric,
  CAEQUIPNO varchar(4000),
  YPZC_XID numeric,
  JSZC_XID numeric,
  EMAIL varchar(4000),
  STAFF_NATURE varchar(4000),
  STAFF_STATUS varchar(4000)
);
create table D_EMPLOYNAME (
  ID numeric primary key,
  OLDEMPLOYNAME varchar(4000),
  YPZC_XID numeric
);
create table MDM_DEPT_MANNUAL (
  ID numeric primary key,
  DEPT_CODE varchar(4000),
  DEPT_NAME varchar(4000),
  ISOPERATION varchar(4000),
  NOTES varchar(4000),
  OTYPE varchar(4000),
  STAFF_CODE varchar(4000),
  STAFF_NAME varchar(4000),
  SUBOR_DEPT_NAME varchar(4000),
  SUPERIOR_DEPT_CODE varchar(4000),
  SUPERIOR_DEPT_NAME varchar(4000),
  UPDATE_DATE timestamp
);
create table MDM_USER_MANNUAL (
  ID numeric primary key,
  DEPT_CODE varchar(4000),
  DEPT_NAME varchar(4000),
  ISOPERATION varchar(4000),
  NOTES varchar(4000),
  OTYPE varchar(4000),
  STAFF_CODE varchar(4000),
  STAFF_NAME varchar(4000),
  SUBOR_DEPT_NAME varchar(4000),
  SUPERIOR_DEPT_CODE varchar(4000),
  SUPERIOR_DEPT_NAME varchar(4000),
  UPDATE_DATE timestamp,
  BANKNUMBER numeric,
  ID_NUMBER numeric,
  MAJOR_SKILL_POST_NAME varchar(4000),
  STAFF_CATEG_NAME varchar(4000),
  STAFF_CLASSIFY_NAME varchar(4000),
  SUBOR_DEPT_CODE varchar(4000)
);
create table ORGANIZATION_NODE (
  ID numeric primary key,
  CARDNAME varchar(4000),
  PARENTID numeric,
  RECORDID numeric,
  NODEPATH varchar(4000)
);
create table PUR_BUYAPPLY (
  ID numeric primary key,
  BANKNAME varchar(4000),
  BANKNO varchar(4000),
  BILLCODE varchar(4000),
  BILLCODE_XID numeric,
  CREATECODE_XID numeric,
  CREATEDATE timestamp,
  ISEND varchar(4000),
  NAME varchar(4000),
  OPPOSITECOMADDRESS varchar(4000),
  OPPOSITEMAN varchar(4000),
  OPPOSITETELE varchar(4000),
  ORGCODE_XID numeric,
  PROJECTNAME_XID numeric,
  ISNEEDBID varchar(4000),
  ISPREBUY varchar(4000)
);
create table PUR_GOVESUPPLIER (
  ID numeric primary key,
  BANKNAME varchar(4000),
  BANKNO varchar(4000),
  BILLCODE varchar(4000),
  BILLCODE_XID numeric,
  CHARGERNAME_XID numeric,
  CODE varchar(4000),
  CREATEDATE timestamp,
  INSERTSUUTIME timestamp,
  INVALID varchar(4000),
  ISEND varchar(4000),
  ISFIXEDASSETS varchar(4000),
  ISINVISIBLEASSETS varchar(4000),
  ISMATERIAL varchar(4000),
  ISMEDICINE varchar(4000),
  ISTRANCHE varchar(4000),
  NAME varchar(4000),
  OPPOSITECOMADDRESS varchar(4000),
  OPPOSITEMAN varchar(4000),
  OPPOSITETELE varchar(4000),
  PROJECTCODE varchar(4000),
  PROJECTNAME varchar(4000),
  PROJECTNAME_XID numeric,
  UPDATESUUTIME timestamp,
  CHARTERCODE varchar(4000),
  POSTCODE varchar(4000)
);
-- Purchase application bid lines (supplier as entered; trigger links or creates PUR_GOVESUPPLIER)
create table PUR_BUYAPPLYBID (
  ID numeric primary key,
  SHEETPOINTER_XID numeric,
  SUPPLIERNAME varchar(4000),
  SUPPLIERMAN varchar(4000),
  SUPPLIERADDR varchar(4000),
  SUPPLIERCONTRACT varchar(4000),
  SUPPLIERBANK varchar(4000),
  SUPPLIERBANKNO varchar(4000),
  SUPPLIERCODE_XID numeric
);
create table RATE_BUDGETACCOUNT (
  ID numeric primary key,
  ABSTRACT varchar(4000),
  AJUSTAMOUNT numeric,
  ALLOCATEAMOUNT numeric,
  ANNUAL_XID numeric,
  BUDGETAMOUNT numeric,
  BUDGETCODE varchar(4000),
  BUDGETREMAIN numeric,
  BUDGETSOURCE_XID numeric,
  BUDGETTHRESHOLD numeric,
  BUDGETYPE_XID numeric,
  CAPBUDGETAMOUNT varchar(4000),
  COMCODE_XID numeric,
  CREATEDATE timestamp,
  CREATOR_XID numeric,
  ECONOMICSACCOUNT_XID numeric,
  FCOSTSITEM_XID numeric,
  FCOSTSITEML_XID numeric,
  FINANCEACCOUNT_XID numeric,
  FISCALBUDGETID varchar(4000),
  FORWARDAMOUNT numeric,
  FORWARDAMOUNTREMAIN numeric,
  FROZENAMOUNT numeric,
  FROZENREMAIN numeric,
  FUNCTIONACCOUNT_XID numeric,
  FUNDSTYPE_XID numeric,
  FUNDSTYPEL_XID numeric,
  INDEXCODE varchar(4000),
  INDEXNAME varchar(4000),
  INITIALAMOUNT numeric,
  INITIALAMOUNTREMAIN numeric,
  ISALERT varchar(4000),
  ISCENTER varchar(4000),
  ISCZZJ varchar(4000),
  ISFORWARD varchar(4000),
  ISPROVINCE varchar(4000),
  ISRESOLVE varchar(4000),
  ISTOPICMATING varchar(4000),
  ISUSEDAMOUNT numeric,
  ISUSEDREMAIN numeric,
  TONEXTAMOUNT numeric,
  UPORGNAME_XID numeric,
  BILLCODE varchar(4000),
  FORWARDTYPE varchar(4000),
  NOTES1 varchar(4000),
  TOBUDGETID numeric,
  TOBUDGETORGID numeric,
  YSDM varchar(4000)
);
create table RATE_BUDGETDECLARELIST (
  ID numeric primary key,
  ADDDATE timestamp,
  AGOAMOUNT numeric,
  AMOUNT numeric,
  APPLYORG_XID numeric,
  BILLCODE varchar(4000),
  BNCGAMOUNT numeric,
  BNCGYHAMOUNT numeric,
  DATETIME timestamp,
  ECONOMICSAC_XID numeric,
  FCOSTSITEM_XID numeric,
  FCOSTSITEML_XID numeric,
  FINANCEACCOUNT varchar(4000),
  FL_XID numeric,
  FUNCTIONAN_XID numeric,
  GAIN varchar(4000),
  INITIALAMOUNT numeric,
  NAME_XID numeric,
  ORGNAME_XID numeric,
  PROJECTID numeric,
  UNITPRICE numeric,
  XMLY varchar(4000),
  YEAR_XID numeric,
  YSDM varchar(4000)
);
create table RATE_BUDGETREPORT (
  ID numeric primary key,
  ANNUAL_XID numeric,
  BILLCODE varchar(4000),
  GKORG_XID numeric,
  ISBBYJ varchar(4000)
);
create table RATE_BUDGETREPORTAGAIN (
  ID numeric primary key,
  ANNUAL_XID numeric,
  BILLCODE varchar(4000),
  GKORG_XID numeric,
  ISBBYJ varchar(4000)
);
create table RATE_BUDGETREPORTAGAINLTWODOWN (
  ID numeric primary key,
  SHEETPOINTER_XID numeric
);
create table RATE_BUDGETREPORTLONE (
  ID numeric primary key,
  BILLCODELIST_XID numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_BUDGETRESOLVEL (
  ID numeric primary key,
  BUDGETTHRESHOLD numeric,
  FORWARDTYPE varchar(4000),
  FROZENAMOUNT numeric,
  FROZENREMAIN numeric,
  ISFORWARD varchar(4000),
  ISUSEDAMOUNT numeric,
  ISUSEDREMAIN numeric,
  SHEETPOINTER_XID numeric,
  TOBUDGETID numeric,
  TOBUDGETORGID numeric,
  AJUSTAMOUNT numeric,
  BUDGETAMOUNT numeric,
  ORGCODE_XID numeric,
  REMAINAMOUNT numeric,
  CHILDCANUSE varchar(4000)
);
create table RATE_BUDGETSPLITACCOUNT (
  ID numeric primary key,
  ISSPLIT varchar(4000),
  SPLITID_XID numeric,
  TRANSFERID_XID numeric
);
create table RATE_BUDGETTOPIC (
  ID numeric primary key,
  BILLCODE varchar(4000),
  CREATEDATE timestamp,
  FINANCECODE varchar(4000),
  PAYDATE timestamp,
  TOPICAMOUNT numeric,
  TOPICCHARGERNAME_XID numeric,
  TOPICDATE timestamp,
  TOPICEDATE timestamp,
  TOPICNAME varchar(4000),
  TOPICSDATE timestamp,
  D_FINANCECOSTSITEML varchar(4000),
  FCOSTSITEMLC varchar(4000),
  ISDEAL varchar(4000),
  ISLSDR varchar(4000),
  PTISUSED varchar(4000),
  PTUSEDREMAIN numeric,
  TOPICPLANP varchar(4000),
  TOPICPLANW varchar(4000),
  WBISUSED varchar(4000),
  WBUSEDREMAIN numeric
);
create table RATE_BUDGETTOPICHISTORY (
  ID numeric primary key,
  AFTERTAX numeric,
  BEFORETAX numeric,
  BILLCODE varchar(4000),
  INDATE timestamp,
  SHEETPOINTER_XID numeric,
  TAX numeric,
  TOPICCODE_XID numeric,
  TRANSFERAMOUNT numeric
);
create table RATE_BUDGETTOPICPT (
  ID numeric primary key,
  AMOUNT numeric,
  CODE varchar(4000),
  CZAMOUNT numeric,
  FCZAMOUNT numeric,
  NAME varchar(4000),
  SHEETPOINTER_XID numeric,
  XMCODE_XID numeric
);
create table RATE_BUDGETTOPICPTPF (
  ID numeric primary key,
  BILLCODE varchar(4000),
  COMCODE_XID numeric,
  CREATECODE_XID numeric,
  CREATEDATE timestamp,
  FUNDSNATURE_XID numeric,
  PFCODE varchar(4000),
  TOPICCODE_XID numeric,
  PFAMOUNT numeric
);
create table RATE_BUDGETTOPICWB (
  ID numeric primary key,
  AMOUNT numeric,
  CODE varchar(4000),
  CZAMOUNT numeric,
  FCZAMOUNT numeric,
  NAME varchar(4000),
  SHEETPOINTER_XID numeric,
  XMCODE_XID numeric
);
create table RATE_BUDGETTOPICWBDZ (
  ID numeric primary key,
  BILLCODE varchar(4000),
  COMCODE_XID numeric,
  CREATECODE_XID numeric,
  CREATEDATE timestamp,
  SPLITCODE_XID numeric
);
create table RATE_BUDGETTOPICXM (
  ID numeric primary key,
  XMCODE varchar(4000),
  XMJOINTNAME varchar(4000),
  XMNAME varchar(4000)
);
create table RATE_BUDGETTYPE (
  ID numeric primary key,
  NAME varchar(4000),
  CODE varchar(4000)
);
create table RATE_DOCBUDGETAPPLY (
  ID numeric primary key,
  APPLYAMOUNT numeric,
  BUDGETAMOUNT numeric,
  BUDGETID_XID numeric,
  BUDGETORGID_XID numeric,
  CHECKDOCID numeric,
  DETAILDOCID numeric,
  DETAILDOCTABLENAME varchar(4000),
  FROZENAMOUNT numeric,
  FROZENREMAIN numeric,
  ISAPPLYAPPROVALLED varchar(4000),
  ISDEDUCTEDFROZEN varchar(4000),
  ISPAIDALL varchar(4000),
  ISPRIORAPPLY varchar(4000),
  ISUSEDAMOUNT numeric,
  ISUSEDREMAIN numeric,
  MAINDOCID numeric,
  MAINDOCTABLENAME varchar(4000),
  PAIDAMOUNT numeric,
  PAIDREMAINAMOUNT numeric,
  APPROVALLEDTIME timestamp,
  PURBILLCODE_XID numeric
);
create table RATE_DOCBUDGETAPPLYACCOUNT (
  ID numeric primary key,
  CREATETIME timestamp,
  CANCELTIME timestamp,
  DOCBUDGETAPPLYID_XID numeric,
  ISCANCELLED varchar(4000),
  ISINVALID varchar(4000),
  ISPAIDALL varchar(4000)
);
create table RATE_DOCBUDGETPAY (
  ID numeric primary key,
  ISPAYALL varchar(4000),
  PAYAMOUNT numeric,
  PAYMAINDOCID numeric,
  PAYMAINDOCTABLENAME varchar(4000),
  DOCBUDGETAPPLYID_XID numeric
);
create table RATE_DOCBUDGETPAYACCOUNT (
  ID numeric primary key
);
create table RATE_FUNDACCOUNT (
  ID numeric primary key,
  BUDGETCODE varchar(4000),
  BUDGETDOCTYPE varchar(4000),
  DOCID numeric,
  INSERTDATE timestamp,
  ISPAID varchar(4000)
);
-- Voucher push (GA): send definitions (header statement; detail statements by type budget/cost/settlement)
create table RATE_SYSTEMALL (
  ID numeric primary key,
  DOCTYPE_XID numeric,
  ISUSE varchar(4000),
  EXPREPIM varchar(4000),
  EXPREPSM varchar(4000),
  EXPREPARAM varchar(4000),
  STATEMENT varchar(4000)
);
create table RATE_SYSTEMALLM (
  ID numeric primary key,
  SHEETPOINTER_XID numeric,
  NUMBERTYPE_XID numeric,
  STATEMENT varchar(4000)
);
create table RATE_PORTUP (
  ID numeric primary key,
  BUSINESSCODE varchar(4000),
  BUSINESSID varchar(4000),
  COSTCODE varchar(4000),
  COSTNAME varchar(4000),
  CREATEDATE timestamp,
  CREATORCODE varchar(4000),
  CREATORNAME varchar(4000),
  DOCCODE varchar(4000),
  DOCID varchar(4000),
  DOCTYPE varchar(4000),
  ERRORMES varchar(4000),
  INSERTTIME timestamp,
  NOTES varchar(4000),
  RESFLAG varchar(4000),
  TOTALAMOUNT numeric,
  TYPECODE varchar(4000),
  TYPENAME varchar(4000),
  UNITCODE varchar(4000),
  UNITNAME varchar(4000)
);
create table RATE_PORTUPL (
  ID numeric primary key,
  ACCOUNTSCODE varchar(4000),
  ACCOUNTSNAME varchar(4000),
  AMOUNT numeric,
  BUDGECODE varchar(4000),
  BUDGEPROJECTCODE varchar(4000),
  BUDGEPROJECTNAME varchar(4000),
  BUDGEYEAR varchar(4000),
  BUSINESSCARD varchar(4000),
  BUSINESSID varchar(4000),
  COMPANYCODE varchar(4000),
  COMPANYNAME varchar(4000),
  DEPARTCODE varchar(4000),
  DEPARTNAME varchar(4000),
  DEPARTTYPE varchar(4000),
  DETAILCODE varchar(4000),
  DETAILID varchar(4000),
  DETAILTYPE varchar(4000),
  ESUBJECTCODE varchar(4000),
  ESUBJECTNAME varchar(4000),
  FCOSTSITEMCODE varchar(4000),
  FCOSTSITEMNAME varchar(4000),
  FSUBJECTCODE varchar(4000),
  FSUBJECTNAME varchar(4000),
  FUNDFROMCODE varchar(4000),
  FUNDFROMNAME varchar(4000),
  FUNDUSECODE varchar(4000),
  FUNDUSENAME varchar(4000),
  ISPAYBACK varchar(4000),
  NOPAYAMOUNT numeric,
  PAYAMOUNT numeric,
  PERSONALCODE varchar(4000),
  PERSONALNAME varchar(4000),
  SHEETPOINTER_XID numeric
);
create table ROLESTREE (
  ROLEID numeric primary key,
  CANCREATECHILDROLE varchar(4000),
  ROLECODE varchar(4000),
  ROLEENABLE varchar(4000),
  ROLENAME varchar(4000),
  DESCRIPTION varchar(4000),
  FATHERID_XID numeric
);
create table WORKHELPINFO (
  ID numeric primary key,
  CREATEDATE timestamp,
  ISPREFIX varchar(4000),
  MENUCODE varchar(4000),
  MENUEXECUTIVEID varchar(4000),
  MENUITEMID numeric,
  USERID numeric
);
create table XZ_HTCGSQMX (
  ID numeric primary key,
  PURBILLCODE_XID numeric,
  SHEETPOINTER_XID numeric
);
create table XZ_HTCGSQMXBUDGET (
  ID numeric primary key,
  BUDGETID numeric,
  BUDGETORGID numeric,
  CONTRACTAMOUNT numeric,
  PURBUYAPPLYLID_XID numeric,
  REMAINCONTRACTAMOUNT numeric,
  SHEETPOINTER_XID numeric,
  XZ_HTCGSQMX varchar(4000),
  ISSJWC varchar(4000)
);
create table ZS_EXT_DOCDATA (
  ID numeric primary key,
  APPLYAMOUNT numeric,
  APPLYORGID numeric,
  APPLYORGNAME varchar(4000),
  APPLYUSERID numeric,
  APPLYUSERNAME varchar(4000),
  ATTACHIDLIST varchar(4000),
  ATTACHNAMELIST varchar(4000),
  BILLCODE varchar(4000),
  BUDGETCODE varchar(4000),
  BUDGETID varchar(4000),
  BUDGETORGID varchar(4000),
  CAUSE varchar(4000),
  CHECKDOCID numeric,
  CHECKINFOSUGGESTLIST varchar(4000),
  CHECKINFOUSERIDLIST varchar(4000),
  CHECKINFOUSERNAMELIST varchar(4000),
  CHECKSTATE varchar(4000),
  CURRENTNODENAME varchar(4000),
  CURRENTNODETYPE varchar(4000),
  DOCCONTENTLIST varchar(4000),
  DOCID numeric,
  ERRORMESSAGE varchar(4000),
  ISAPPOINTCHECKUSER varchar(4000),
  ISRETURNEDSTART varchar(4000),
  ISSUBMIT varchar(4000),
  LASTOPERDATE timestamp,
  NEXTNODECHECKUSERIDLIST varchar(4000),
  NEXTNODECHECKUSERNAMELIST varchar(4000),
  NEXTNODEID numeric,
  NEXTNODENAME varchar(4000),
  NEXTNODETYPE varchar(4000),
  NOTES varchar(4000),
  PAYAMOUNT numeric
);
create table ZS_REPORT (
  ID numeric primary key,
  CATEGORYID numeric,
  CREATEDTIME timestamp,
  DESCRIPTION varchar(4000),
  GUID varchar(4000),
  ISVALID varchar(4000),
  LASTMODIFIEDTIME timestamp,
  NAME varchar(4000),
  REPORTTYPE varchar(4000),
  TITLE varchar(4000),
  WINDOWS varchar(4000),
  RS varchar(4000)
);
create table ZS_REPORT_DATASOURCE_PARAM (
  ID numeric primary key,
  ATTRIBUTE varchar(4000),
  DATATYPE varchar(4000),
  PARAMNAME varchar(4000),
  REPORTID numeric,
  TYPE numeric,
  UPDATETIME timestamp,
  CLASSNAME varchar(4000),
  DATASOURCEID numeric,
  DESCRIPTION varchar(4000)
);
create table ZS_REPORT_DRILLINGPARAMS (
  ID numeric primary key,
  CHILDPARAMNAME varchar(4000),
  CHILDREPORTID numeric,
  DRILLINGCOLUMN varchar(4000),
  DRILLINGCOLUMNID numeric,
  JUMPFUNNAME varchar(4000),
  PARENTCOLUMN varchar(4000),
  PARENTCOLUMNID numeric,
  PARENTREPORTID numeric,
  UPDATETIME timestamp,
  R varchar(4000)
);
create table AC_ACCOUNTHEADERELEMENT (
  ID numeric,
  ELEMENTTYPE_XID numeric,
  HEADERNAME varchar(4000)
);
create table AC_ACCOUNTITEMELEMENT (
  ID numeric,
  ELEMENTTYPE_XID numeric,
  ITEMNAME varchar(4000)
);
create table AC_CUSTOMINFO (
  ID numeric,
  CREATECODE_XID numeric,
  CREATETIME timestamp,
  PROINFO varchar(4000)
);
create table AC_ELEMENTTYPE (
  ID numeric,
  ELEMENTTYPE varchar(4000)
);
create table AD_AMOUNTVALIDATION (
  ID numeric,
  DOCTYPE_XID numeric
);
create table AD_APPLOGINCHECK (
  ID numeric,
  APPLYDATE timestamp,
  EMNO varchar(4000),
  EMTYPE varchar(4000),
  ISPUSHMSG varchar(4000),
  USERCODE_XID numeric
);
create table AD_CALDEFINE (
  ID numeric,
  HOLIDAY timestamp,
  MODIFYTIME timestamp,
  TYPE varchar(4000)
);
create table AD_CHANGECHECKER (
  ID numeric,
  DES varchar(4000),
  EXECUTESTATUS varchar(4000),
  EXECUTETIME timestamp
);
create table AD_CHANGECHECKER_NODE (
  ID numeric,
  LINENUMBER numeric,
  NODECODE varchar(4000),
  NODEID numeric,
  NODENAME varchar(4000),
  SHEETPOINTER_XID numeric
);
create table AD_CHANGECHECKER_USER (
  ID numeric,
  NEWUSERID numeric,
  NEWUSERNAME varchar(4000),
  SHEETPOINTER_XID numeric,
  USERID numeric,
  USERNAME varchar(4000)
);
create table AD_CHANGECHECKER_WORKFLOW (
  ID numeric,
  SHEETPOINTER_XID numeric,
  WORKFLOWID numeric,
  WORKFLOWNAME varchar(4000)
);
create table AD_CHANGENODECHECKER (
  ID numeric,
  EXECUTETIME timestamp,
  WORKFLOWID numeric
);
create table AD_CHANGENODECHECKER_LOG (
  ID numeric,
  DOCID numeric,
  RESULT varchar(4000)
);
create table AD_DATAPURVIEW (
  ID numeric primary key,
  CARD varchar(200),
  ROLEID_XID numeric,
  FACTOR varchar(200),
  FEATURE varchar(50),
  TYPE varchar(50),
  VALUE varchar(4000),
  MAXVALUE varchar(4000),
  MINVALUE varchar(4000)
);
create table AD_EARLYWARNING (
  ID numeric,
  WARNINGTITLE varchar(4000),
  WARNINGCONTENT varchar(4000),
  DEADLINE varchar(4000),
  DOCUMENTTYPE varchar(4000),
  OPERATORCODE_XID numeric,
  SHEETWINDOWNAME varchar(4000),
  TASKNAME_XID numeric
);
create table AD_EARLYWARNINGRIGHTS (
  ID numeric,
  SENDEE_XID numeric,
  SHEETPOINTER_XID numeric
);
create table AD_EARLYWARNRIGEXP (
  ID numeric,
  EXPRESSION varchar(4000),
  SHEETPOINTER_XID numeric
);
create table AD_FUNCTIONPURVIEW (
  ID numeric,
  EXECUTIVE varchar(4000),
  ROLEID_XID numeric
);
create table AD_IMPORTSETLINE (
  ID numeric,
  CARDNAME varchar(4000),
  SHEETPOINTER_XID numeric
);
create table AD_LOG (
  ID numeric primary key,
  IP varchar(100),
  OPERATINGDATE timestamp,
  OPERATION varchar(4000),
  GOALCARD varchar(100),
  USERID numeric,
  OPERATIONDETAIL text
);
create table AD_LOGININFORMATION (
  ID numeric,
  USERCODE varchar(200),
  EVENTTIME timestamp,
  EVENTIP varchar(100),
  ISLOGIN varchar(10)
);
create table AD_MENUTREE (
  ID numeric,
  CODE varchar(4000),
  DOCTYPE varchar(4000),
  ISPAY varchar(4000),
  ISYFK varchar(4000),
  NAME varchar(4000),
  SHOWNAME varchar(4000)
);
create table AD_NODECHECKERAPPBYUSER (
  ID numeric,
  CONEXPRESSION varchar(4000)
);
create table AD_NODECHECKERAPPUSER (
  ID numeric,
  AD_NODECHECKERAPPBYUSER varchar(4000),
  LINENUMBER numeric,
  NODECHECKER_XID numeric,
  SHEETPOINTER_XID numeric,
  SUBSTITUTE_XID numeric
);
create table AD_NODESUBSTITUTE (
  ID numeric,
  APPUSER_XID numeric,
  ISACTIVE varchar(4000),
  NODENAME_XID numeric,
  NODEUSERSUBSTITUTE_XID numeric,
  NODEUSER_XID numeric,
  RECORDID numeric,
  VALIDTIME timestamp,
  YYYYMMDD varchar(4000)
);
create table AD_OPERATIONPURVIEW (
  ID numeric,
  DELETEABLE varchar(4000),
  INSERTABLE varchar(4000),
  PRINTABLE varchar(4000),
  REPORTABLE varchar(4000),
  ROLEID_XID numeric,
  UPDATEABLE varchar(4000),
  "window" varchar(4000)
);
create table AD_OVERALLCONTROLORG (
  ID numeric,
  CHILDCANUSE varchar(4000),
  ORGCODE_XID numeric,
  SHEETPOINTER_XID numeric
);
create table AD_ROLEMENU (
  ID numeric,
  DOESVISIBLE varchar(4000),
  MENUITEMNAME_XID numeric,
  ROLENAME_XID numeric
);
create table AD_SEQUENCE (
  ID varchar(64) primary key,
  NAME varchar(200) not null,
  DESCRIPTION varchar(200),
  VFORMAT varchar(100),
  INCREMENTNO numeric,
  STARTNO numeric,
  CURRENTNEXT numeric,
  PREFIX varchar(200)
);
create table AD_USERMODIFY (
  ID numeric,
  CREATETIME timestamp,
  LINENUMBER numeric,
  NEWCOM varchar(4000),
  NEWCOMID numeric,
  NEWIDS varchar(4000),
  NEWNAME varchar(4000),
  NEWORG varchar(4000),
  NEWORGID numeric,
  NEWPARTORGID numeric,
  NEWPARTORGNAME varchar(4000),
  NEWROLEIDS varchar(4000),
  NEWROLENAMES varchar(4000),
  OLDCOM varchar(4000),
  OLDCOMID numeric,
  OLDIDS varchar(4000),
  OLDORG varchar(4000),
  OLDORGID numeric,
  OLDROLEIDS varchar(4000),
  OLDROLENAMES varchar(4000),
  PARTORGID numeric,
  PARTORGNAME varchar(4000),
  SHEETPOINTER_XID numeric,
  USERCODE varchar(4000),
  USERID numeric,
  USERNAME varchar(4000)
);
create table AD_WORKFLOWRELATION (
  ID numeric,
  NAME varchar(4000),
  RELATIONNAME varchar(4000),
  VARCHAR varchar(4000)
);
create table AD_WORKFLOWROLE (
  ID numeric,
  COMPANY_XID numeric,
  D_USER varchar(4000),
  R1 varchar(4000),
  RELATIONNAME_XID numeric,
  USERCODE_XID numeric
);
create table AD_WORKFLOWROLEDEPART (
  ID numeric,
  CHILDCANUSE varchar(4000),
  ORGNAME_XID numeric,
  SHEETPOINTER_XID numeric,
  XID varchar(4000)
);
create table AFTER_CHILDCAREFEE (
  ID numeric,
  BILLCODE varchar(4000),
  CREATECODE_XID numeric
);
create table AFTER_CHILDCAREFEEL (
  ID numeric,
  PAYMONTH varchar(4000),
  SHEETPOINTER_XID numeric
);
create table AFTER_ENGAGE (
  ID numeric,
  BILLCODE varchar(4000),
  COMCODE_XID numeric,
  CREATEDATE timestamp
);
create table AFTER_ENGAGEONWAYINFO (
  ID numeric,
  AFTERENGAGECLID numeric
);
create table AFTER_PAYEE (
  ID numeric,
  BILLCODE varchar(4000),
  ISYFK varchar(4000)
);
create table AFTER_RECEIPTINFO (
  ID numeric,
  DOCID numeric,
  DOCTABLENAME varchar(4000),
  RECEIPTAMOUNT numeric,
  RECEIPTNO varchar(4000),
  REMARK varchar(4000)
);
create table AFTER_RESEARCHFUNDS (
  ID numeric,
  BILLCODE varchar(4000),
  COMCODE_XID numeric,
  CREATEDATE timestamp
);
create table AFTER_SETTLEMENTINFO (
  ID numeric,
  AMOUNT numeric,
  BANKACCOUNT varchar(4000),
  BANKNAME varchar(4000),
  BANKNO varchar(4000),
  DOCID numeric,
  DOCTABLENAME varchar(4000),
  FINANCECODE_XID numeric,
  PAYEE varchar(4000),
  PAYEECODE_XID numeric,
  PAYWAY_XID numeric,
  USERBANKNAME varchar(4000),
  USERBANKNO varchar(4000)
);
create table ALLCOUNTRYAREA_NODE (
  ID numeric,
  PARENTID numeric,
  RECORDID numeric
);
create table APP_PUSHLOG (
  ID numeric,
  CONTENT varchar(4000),
  CREATETIME timestamp,
  ISPUSH varchar(4000),
  PUSHTIME timestamp,
  PUSHTITLE varchar(4000),
  PUSHUSERCODE_XID numeric
);
create table RATE_BUDGETTMP (
  ID numeric primary key,
  BUDGETAMOUNT numeric,
  BUDGETFROZEN numeric,
  ISUSEDREMAIN numeric,
  FROZENREMAIN numeric,
  BUDGETUSED numeric,
  DOCTYPE varchar(4000),
  BUDGET_XID numeric,
  ORGBUDGETID numeric,
  FCOSTSITEML_XID numeric,
  FINANCEACCOUNT_XID numeric,
  ORGNAME_XID numeric,
  USERNAME_XID numeric,
  UPORGNAME_XID numeric
);
create table BEFORE_ENGAGE (
  ID numeric,
  BILLCODE varchar(4000)
);
create table BEFORE_ENGAGECL (
  ID numeric,
  SHEETPOINTER_XID numeric,
  TRAVELERIDS varchar(4000),
  TRAVELSDATE timestamp,
  TRAVELEDATE timestamp,
  TRAVELPLACE_CODE varchar(4000),
  TRAVELPLACE varchar(4000)
);
create table BEFORE_ENGAGECHANGE (
  ID numeric
);
create table BEFORE_WORKMEALL (
  ID numeric,
  SHEETPOINTER_XID numeric
);
create table CP_CONFIG (
  ID numeric,
  FIELDLIST varchar(4000),
  ISSUPERVISE varchar(4000),
  NODECODE_XID numeric,
  PROMPTEXPRESSION varchar(4000),
  WORKFLOWCODE_XID numeric
);
create table C_CONTRACTAGREEMENTHC (
  ID numeric,
  AFTERSALESPERMISSION varchar(4000),
  BRAND varchar(4000),
  FACTORY varchar(4000),
  FACTORYLICENSE varchar(4000),
  FACTORYPERMISSION varchar(4000),
  INSERTTIME timestamp,
  ISUSING varchar(4000),
  MATERIALNAME varchar(4000),
  MODEL varchar(4000),
  REGISTERE varchar(4000),
  REGISTERNO varchar(4000),
  REGISTERS varchar(4000),
  SHEETPOINTER_XID numeric,
  SUPPLIER varchar(4000),
  SUPPLIERLICENSE varchar(4000),
  SUPPLIERPERMISSION varchar(4000),
  UNIT varchar(4000),
  UNITPRICE numeric
);
create table C_CONTRACTAGREEMENTZW (
  ID numeric,
  FACTORY varchar(4000),
  INSERTIME timestamp,
  ISUSING varchar(4000),
  MATERIALNAME varchar(4000),
  MODEL varchar(4000),
  REMARK varchar(4000),
  SHEETPOINTER_XID numeric,
  UNIT varchar(4000),
  UNITPRICE numeric
);
create table C_CONTRACTALTERPERFORMANCE (
  ID numeric,
  SHEETPOINTER_XID numeric
);
create table C_CONTRACTALTERPURBUDGET (
  ID numeric,
  C_CONTRACTALTERPURL varchar(4000),
  SHEETPOINTER_XID numeric
);
create table C_CONTRACTAUDIT (
  ID numeric
);
create table C_CONTRACTPRODUCT_XQ (
  ID numeric,
  SHEETPOINTER_XID numeric
);
create table C_CONTRACTRENEWPERFORMANCE (
  ID numeric,
  SHEETPOINTER_XID numeric
);
create table C_CONTRACTSETTLEAPPLY (
  ID numeric,
  APPLICATIONAMOUNT numeric,
  BILLCODE varchar(4000),
  CONTRACTCODE_XID numeric,
  CREATEDATE timestamp,
  PAYCLAUSE_XID numeric,
  PAYMENTAMOUNT numeric
);
create table C_CONTRACTSOURCECODE (
  ID numeric,
  CODE varchar(4000),
  CONTRACTSOURCE_XID numeric,
  TYPECODE varchar(4000)
);
create table C_CONTRACTTYPE (
  ID numeric,
  CONTRACTTYPE_XID numeric,
  CTYPECODE varchar(4000),
  CTYPENAME varchar(4000)
);
create table D_ASSETCLASS (
  ID numeric,
  CLASSNAME varchar(4000)
);
create table D_ATTACHERNDOC (
  ID numeric,
  DOCNAME_XID numeric
);
create table D_BUDGETTOPICTYPE (
  ID numeric,
  VALUENAME varchar(4000)
);
create table D_CLOSEACCOUNTS (
  ID numeric,
  BEGINDATE timestamp,
  BILLCODE varchar(4000),
  CLOSEORGNAME_XID numeric,
  ENABLE varchar(4000),
  ENDDATE timestamp,
  ISALLCLOSE varchar(4000),
  ISJUNIOR varchar(4000),
  ISPARTCONTAIN varchar(4000),
  ISPARTDEBAR varchar(4000),
  OPENMANCODE_XID numeric,
  OPENTIME timestamp
);
create table D_CLOSEACCOUNTSDOC (
  ID numeric,
  CLOSEDOC_XID numeric,
  CONTAINDOC_XID numeric,
  SHEETPOINTER_XID numeric
);
-- Period closing: included doc types (D_CLOSEACCOUNTSDOCBH) beside the excluded ones (D_CLOSEACCOUNTSDOC); exempt people by user
create table D_CLOSEACCOUNTSDOCBH (
  ID numeric,
  CONTAINDOC_XID numeric,
  SHEETPOINTER_XID numeric
);
create table D_CLOSEACCOUNTSPCRY (
  ID numeric,
  CODE_XID numeric,
  SHEETPOINTER_XID numeric
);
create table D_DOCTYPE (
  ID numeric,
  CARDNAME varchar(4000),
  DOCTYPE varchar(4000)
);
create table D_NEWYEARPAYCONTROL (
  ID numeric,
  ALLOWE varchar(4000),
  ALLOWS varchar(4000),
  ANNUAL_XID numeric
);
create table D_PARAMETER (
  ID numeric,
  PARAMETERCODE varchar(4000),
  PARAMETERNAME varchar(4000)
);
create table D_STOREDPLACE (
  ID numeric,
  PLACENAME varchar(4000)
);
create table D_USERCUMORG (
  ID numeric,
  ORGNAME_XID numeric,
  COMPANY_XID numeric,
  SHEETPOINTER_XID numeric
);
create table AD_RELATEDLINKS (
  ID numeric primary key,
  NAME varchar(4000),
  URL varchar(4000)
);
create table D_WAREHOUSE (
  ID numeric,
  HOUSECODE varchar(4000),
  HOUSENAME varchar(4000)
);
create table EXT_NODE (
  ID numeric,
  AD_CHANGENODECHECKER_LOG varchar(4000),
  DOCID numeric,
  LINENUMBER numeric,
  NODECODE varchar(4000),
  NODEID numeric,
  NODENAME varchar(4000),
  SHEETPOINTER_XID numeric
);
create table EXT_NODEUSER (
  ID numeric,
  LINENUMBER numeric,
  SHEETPOINTER_XID numeric,
  USERCODE varchar(4000),
  USERID numeric,
  USERNAME varchar(4000)
);
create table EXT_NODEUSERTODPT (
  ID numeric,
  CHECKUSERCODE varchar(4000),
  CHECKUSERID numeric,
  CHECKUSERNAME varchar(4000),
  ORGCODE varchar(4000),
  ORGID numeric,
  ORGNAME varchar(4000),
  SHEETPOINTER_XID numeric
);
create table EXT_NODEUSERTOUSER (
  ID numeric,
  CHECKUSERCODE varchar(4000),
  CHECKUSERID numeric,
  CHECKUSERNAME varchar(4000),
  SHEETPOINTER_XID numeric,
  USERCODE varchar(4000),
  USERID numeric,
  USERNAME varchar(4000)
);
create table EXT_WORDSMAP (
  ID numeric,
  DBFIELD varchar(4000),
  FIELD varchar(4000),
  IMPTABNAME varchar(4000),
  SHOWNAME varchar(4000)
);
create table FUND_EXPENDAPPLY (
  ID numeric,
  BUDGETORGID numeric,
  BUDGET_XID numeric
);
create table GKCONTRAST_TOPIC (
  ID numeric,
  TOPICCLASSFIY_XID numeric
);
create table GKORG_TOPIC (
  ID numeric,
  ISZF varchar(4000),
  ORGCODE_XID numeric,
  TOPICCLASSFIY_XID numeric
);
create table GKYZCONTRAST_TOPIC (
  ID numeric,
  CHECKNAME_XID numeric,
  ISAROLE varchar(4000),
  ISBROLE varchar(4000),
  TOPICCLASSIFY_XID numeric
);
create table JSP_BUDGETINFO (
  ID numeric,
  ADJUSTINFOID numeric,
  ADJUSTPLANMONEY numeric,
  ADJUSTTYPE varchar(4000),
  AJUSTDATE timestamp,
  BUDGETID numeric,
  CHARTITEMNAME varchar(4000),
  CHARTITEMNO varchar(4000),
  DEPARTNM varchar(4000),
  DEPARTNO varchar(4000),
  INSERTIME timestamp,
  PLANYEAR varchar(4000),
  TOPNAME varchar(4000),
  TOPNO varchar(4000),
  CHARGEITEMNAME varchar(4000),
  CHARGEITEMNO varchar(4000),
  FOLLOWMONEY numeric
);
-- budget-info import (part 008 BudgetServiceExternal.GetBudgetInfo): the outside system's department codes against our organisations
create table JSP_ORGCOMPARE (
  ID numeric primary key,
  DEPARTNO varchar(4000),
  ORGCODE_XID numeric
);
create table MENUTREE_NODE (
  ID numeric,
  PARENTID numeric,
  RECORDID numeric
);
create table PUR_BUYAPPLYL (
  ID numeric,
  APPLYAMOUNT numeric,
  BUDGETORGID numeric,
  BUDGET_XID numeric,
  ISSJWC varchar(4000),
  PAYMENTAMOUNT numeric,
  REMAINAMOUNT numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_ACCOMPANYINFO (
  ID numeric,
  ACCNAME varchar(4000),
  COMPANY varchar(4000),
  DUTY varchar(4000),
  SHEETPOINTER_XID numeric
);
create table RATE_ALLCOUNTRYAREA (
  ID numeric,
  CODE varchar(4000),
  ISMAINCITY varchar(4000),
  NAME varchar(4000)
);
create table RATE_ASSETALLOTL (
  ID numeric,
  ASSETNO_XID numeric
);
create table RATE_ASSETCHANGE (
  ID numeric
);
create table RATE_ASSETCHANGEL (
  ID numeric,
  ASSETCODE_XID numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_ASSETCHECKPLAN (
  ID numeric,
  APPLYREASON varchar(4000),
  BILLCODE varchar(4000),
  BILLPREFIX varchar(4000),
  COMCODE_XID numeric,
  CREATEDATE timestamp,
  NOTES varchar(4000),
  ORGCODE_XID numeric
);
create table RATE_ASSETCHECKPLANACC (
  ID numeric,
  CHECKTIME timestamp,
  CHECKTYPE varchar(4000),
  ISEND varchar(4000),
  PLANID numeric
);
create table RATE_ASSETCHECKPLANACCL (
  ID numeric,
  ASSETCODE_XID numeric,
  CHECKTIME timestamp,
  CHECKTYPE varchar(4000),
  ISCHECKED varchar(4000),
  ISSUCCESSFUL varchar(4000),
  NOTE varchar(4000),
  PLANID numeric
);
create table RATE_ASSETCHECKPLANACCP (
  ID numeric,
  ASSETCODE varchar(4000),
  ASSETID numeric,
  ASSETNAME varchar(4000),
  CHECKTIME timestamp,
  CHECKTYPE varchar(4000),
  NOTE varchar(4000),
  PLANID numeric,
  STOREPLACE varchar(4000),
  USEORG varchar(4000),
  USEPERSON varchar(4000)
);
create table RATE_ASSETCLASSCHECKPLAN (
  ID numeric,
  CHECKNUMBER numeric,
  CHECKRANGE varchar(4000),
  ENDDATE timestamp,
  RANGECODE varchar(4000),
  RESPONSABLEPERSON_XID numeric,
  SHEETPOINTER_XID numeric,
  STARTDATE timestamp
);
create table RATE_ASSETINFO (
  ID numeric,
  NUM numeric,
  ACCUMULATEDDEPRECIATION numeric,
  ASSETCARDTYPE_XID numeric,
  ASSETCLASSNAME_XID numeric,
  ASSETNAME varchar(4000),
  ASSETNO varchar(4000),
  ASSETSTATE_XID numeric,
  ASSETVALUE numeric,
  BRANDMODEL varchar(4000),
  BUILDINGSTRUCTURE_XID numeric,
  CREATECODE_XID numeric,
  CREATEDATE timestamp,
  CREATEORG_XID numeric,
  DURABLEYEARS numeric,
  EMISSION varchar(4000),
  ENGINENUMBER numeric,
  GAINWAY_XID numeric,
  HOUSEAREA numeric,
  HOUSEOWNER varchar(4000),
  HOUSEUSE varchar(4000),
  INSTORENO varchar(4000),
  LICENSEPLATE varchar(4000),
  LOCATION varchar(4000),
  MANAGEORG_XID numeric,
  ORGCODE_XID numeric,
  ORGNAME varchar(4000),
  OWNERPROOF varchar(4000),
  OWNERPROOFCODE varchar(4000),
  PRODUCTFACTORY_XID numeric,
  PURPOSE_XID numeric,
  RECEIVEDDATE timestamp,
  REGISTRATIONNO varchar(4000),
  STORAGEPLACE_XID numeric,
  UNITPRICE numeric,
  UNIT_XID numeric,
  USEDIRECTION_XID numeric,
  USEPERSON_XID numeric,
  USETIMES varchar(4000),
  VEHICLEMODEL varchar(4000),
  ZJCODE varchar(4000)
);
create table RATE_ASSETMANUFACTURER (
  ID numeric,
  MANUFACTURERNAME varchar(4000)
);
create table RATE_ASSETORGCHECKPLAN (
  ID numeric,
  CHECKNUMBER numeric,
  ENDDATE timestamp,
  ORGNAME_XID numeric,
  RESPONSABLEPERSON_XID numeric,
  SHEETPOINTER_XID numeric,
  STARTDATE timestamp
);
create table RATE_ASSETPUTIN (
  ID numeric,
  COMCODE_XID numeric,
  CREATEDATE timestamp
);
create table RATE_ASSETPUTINL (
  ID numeric,
  AMOUNT numeric,
  NUM numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_ASSETSCRAP (
  ID numeric,
  COMCODE_XID numeric,
  CREATEDATE timestamp
);
create table RATE_ASSETSCRAPL (
  ID numeric,
  ASSETNO_XID numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_BILLPREFIX (
  ID numeric,
  DOCPREFIX varchar(4000),
  TYPENAME_XID numeric,
  CUSTOMIZEDEXPRESSION varchar(4000),
  CUSTOMIZEDEXPRESSIONPSM varchar(4000),
  CUSTOMIZEDEXPRESSIONPARAM varchar(4000)
);
create table RATE_BUDGETACCOUNTL (
  ID numeric,
  AJUSTAMOUNT numeric,
  AMOUNT numeric,
  BUDGETID numeric,
  CANCELTIME timestamp,
  DOCID numeric,
  DOCTYPE varchar(4000),
  FROZENREMAIN numeric,
  INSERTTIME timestamp,
  INVALID varchar(4000),
  ISCANCEL varchar(4000),
  NOTES varchar(4000),
  OPCATEGORY varchar(4000),
  PARENTDOCID numeric,
  PARENTDOCTYPE varchar(4000),
  STATUS_XID numeric
);
create table RATE_BUDGETACCOUNTORGL (
  ID numeric,
  NOTES varchar(4000)
);
create table RATE_BUDGETCHANGE (
  ID numeric,
  CHANGETYPE_XID numeric
);
create table RATE_BUDGETCHANGEA (
  ID numeric,
  BUDGETCODE_XID numeric,
  SHEETPOINTER_XID numeric,
  TYPE_XID numeric,
  FCOSTSITEM_XID numeric,
  FCOSTSITEML varchar(4000),
  AMOUNT numeric,
  ISMODIFY varchar(4000)
);
create table RATE_BUDGETCHANGEADD (
  ID numeric,
  SHEETPOINTER_XID numeric,
  TYPE_XID numeric
);
create table RATE_BUDGETCHANGEL (
  ID numeric,
  AMOUNT numeric,
  APPLYTYPE_XID numeric,
  BILLCODE_XID numeric,
  CBILL_XID numeric,
  CHANGETYPE_XID numeric,
  INVALID varchar(4000)
);
create table RATE_BUDGETCHANGEM (
  ID numeric,
  BUDGETCODE_XID numeric,
  SHEETPOINTER_XID numeric,
  TYPE_XID numeric,
  FCOSTSITEM_XID numeric,
  FCOSTSITEML varchar(4000),
  AMOUNT numeric,
  ISMODIFY varchar(4000)
);
create table RATE_BUDGETCHANGEMINUS (
  ID numeric,
  AMOUNT numeric,
  BUDGETID numeric,
  BUDGETORGID numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_BUDGETCHANGEORGL (
  ID numeric,
  INVALID varchar(4000)
);
create table RATE_BUDGETCHANGERSVA (
  ID numeric,
  ISMODIFY varchar(4000),
  SHEET_XID numeric
);
create table RATE_BUDGETCHANGERSVM (
  ID numeric,
  ISMODIFY varchar(4000),
  SHEET_XID numeric
);
create table RATE_BUDGETFORWARD (
  ID numeric,
  ANNUAL_XID numeric,
  COMCODE_XID numeric,
  FORWARDTYPE_XID numeric
);
create table RATE_BUDGETFORWARDL (
  ID numeric,
  BUDGETID numeric,
  BUDGETORGID numeric,
  NEWBUDGETID numeric,
  NEWBUDGETORGID numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_BUDGETREPORTAGAINLTWO (
  ID numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_BUDGETREPORTGOVL (
  ID numeric,
  MXID numeric
);
create table RATE_BUDGETREPORTLONER (
  ID numeric,
  BUDGETSOURCE_XID numeric,
  FCOSTSITEML varchar(4000),
  FCOSTSITEM_XID numeric,
  FINANCEACCOUNT varchar(4000),
  SHEETPOINTER_XID numeric
);
create table RATE_BUDGETREPORTLONERL (
  ID numeric,
  ECONOMICSAN_XID numeric,
  ISCOLLEGE varchar(4000),
  ISCZZJ varchar(4000),
  ISOUT varchar(4000),
  SHEETPOINTER_XID numeric,
  TWOUPAMOUNT numeric
);
create table RATE_BUDGETREPORTR (
  ID numeric,
  ANNUAL_XID numeric,
  APPLYORGCODE_XID numeric,
  ORGNAME_XID numeric
);
create table RATE_BUDGETREPORTTWODOWN (
  ID numeric,
  AMOUNT numeric
);
create table RATE_BUDGETSPLIT (
  ID numeric,
  AFTERTAXAMOUNT numeric,
  FUNDSCODE varchar(4000),
  FUNDSNATURE_XID numeric,
  FUNDSTYPELINE_XID numeric,
  FUNDSTYPE_XID numeric
);
create table RATE_BUDGETSPLITL (
  ID numeric,
  SHEETPOINTER_XID numeric,
  TOPICCODE_XID numeric,
  TRANSFERAMOUNT numeric
);
create table RATE_BUDGETTOPICAUTHORIZE (
  ID numeric,
  SQTYPE_XID numeric,
  TOPICCODE_XID numeric
);
create table RATE_BUDGETTOPICAUTHORIZEL (
  ID numeric,
  SHEETPOINTER_XID numeric,
  USERCODE_XID numeric
);
create table RATE_BUDGETTOPICFJ (
  ID numeric,
  AMOUNT numeric,
  PERCENTAGE varchar(4000),
  SHEETPOINTER_XID numeric,
  XMCODE_XID numeric
);
create table RATE_BUDGETTOPICJLPLL (
  ID numeric,
  ISSUEAMOUNT numeric,
  SHEETPOINTER_XID numeric,
  TOPICCODE_XID numeric
);
create table RATE_BUDGETTOPICPTDZ (
  ID numeric,
  AMOUNT numeric,
  ANNUAL varchar(4000),
  BILLCODE varchar(4000),
  PAYMENTAMOUNT numeric,
  REMAINAMOUNT numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_BUDGETTOPICPTPFL (
  ID numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_BUDGETTOPICPTPLL (
  ID numeric,
  ISSUEAMOUNT numeric,
  SHEETPOINTER_XID numeric,
  TOPICCODE_XID numeric
);
create table RATE_BUDGETTOPICWBDZL (
  ID numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_BUDGETXM (
  ID numeric,
  XMNAME varchar(4000),
  YSXMCODE_XID numeric
);
create table RATE_COMBIDDINGAPPLY (
  ID numeric,
  APPLYCODE_XID numeric,
  BILLCODE varchar(4000)
);
create table RATE_COMSELFAPPLY (
  ID numeric,
  APPLYCODE_XID numeric,
  BILLCODE varchar(4000)
);
create table RATE_EQUIPMENTAPPLY (
  ID numeric,
  AMOUNT numeric,
  APPLYAMOUNT numeric,
  BILLCODE varchar(4000),
  BUDGETCOSTSITEML varchar(4000),
  BUDGET_XID numeric,
  NOTES2 varchar(4000),
  ORGCODE_XID numeric,
  ORGID numeric,
  ORGNAME varchar(4000)
);
-- Accrual payment (SelnoTia): payables per accrual and their payment history
create table RATE_FUNDAGEACCOUNT (
  ID numeric,
  BILLCODE varchar(4000),
  BUDGETCODE varchar(4000),
  BUDGETDOCTYPE varchar(4000),
  CREATEMAN_XID numeric,
  INSERTDATE timestamp,
  PAYDATE timestamp,
  PAYMENTAMOUNT numeric,
  STATUS varchar(4000)
);
create table RATE_FUNDAGEHISTORY (
  ID numeric,
  BILLCODE varchar(4000),
  CREATEMAN_XID numeric,
  LINENUMBER numeric,
  PAYDATE timestamp,
  PAYMENTAMOUNT numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_FUNDDOCTYPE (
  ID numeric,
  CARDNAME varchar(4000),
  CODE_XID numeric,
  PAYCARDNAME varchar(4000),
  RELATIONFIELD varchar(4000),
  USETYPE varchar(4000)
);
create table RATE_FUNDHISTORY (
  ID numeric,
  APPLYDOCID numeric,
  APPLYMAN_XID numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_GOVBUYINFO (
  ID numeric,
  BUDGETID_XID numeric
);
create table RATE_GUESTINFO (
  ID numeric,
  GUESTDUTY varchar(4000),
  GUESTNAME varchar(4000),
  GUESTORG varchar(4000),
  ISMAIN varchar(4000),
  SHEETPOINTER_XID numeric
);
create table RATE_INSTALLMENT (
  ID numeric,
  APPLYCODE varchar(4000),
  CREATECODE_XID numeric,
  DOCNAME_XID numeric
);
create table RATE_INSTALLMENTACCOUNT (
  ID numeric,
  BILLCODE_XID numeric,
  BILLDATE timestamp,
  PAYMENTAMOUNT numeric
);
create table RATE_MATERIALAPPLYACCOUNT (
  ID numeric,
  CANCELNUMBER numeric,
  CANCHECKNUMBER numeric,
  CHECKNUMBER numeric,
  DOCID_XID numeric,
  INSERTTIME timestamp,
  MATERIALID_XID numeric,
  NUM numeric,
  PARENTDOCID_XID numeric,
  RESERVEDCANCELNUMBER numeric,
  RESERVEDCHECKNUMBER numeric
);
create table RATE_MATERIALAPPLYL (
  ID numeric,
  INQUIRYUNITPRICE numeric,
  MATERIALID_XID numeric,
  PURCHASETYPE_XID numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_MATERIALAPPLYMAINACCOUNT (
  ID numeric,
  APPLYID_XID numeric,
  ISCHECKALL varchar(4000)
);
create table RATE_MATERIALCANCEL (
  ID numeric,
  PURCHASEID_XID numeric
);
create table RATE_MATERIALCANCELACCOUNT (
  ID numeric,
  APPLYACCOUNTID_XID numeric,
  CANCELNUMBER numeric,
  DOCID_XID numeric,
  INSERTTIME timestamp,
  PARENTDOCID_XID numeric
);
create table RATE_MATERIALCANCELL (
  ID numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_MATERIALCHECK (
  ID numeric,
  PURCHASEID_XID numeric
);
create table RATE_MATERIALCHECKACCOUNT (
  ID numeric,
  APPLYACCOUNTID_XID numeric,
  CHECKNUMBER numeric,
  DOCID_XID numeric,
  INSERTTIME timestamp,
  ISPUTIN varchar(4000),
  OUTNUMBER numeric,
  PARENTDOCID_XID numeric,
  PUTINISUSED varchar(4000)
);
create table RATE_MATERIALCHECKL (
  ID numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_MATERIALINFO (
  ID numeric,
  ALARMSTOCK numeric,
  AVERAGEPRICE numeric,
  DYNAMICSTOCK numeric,
  ISINVALID varchar(4000),
  MATERIALCLASSCODE varchar(4000),
  NAME varchar(4000),
  PUTINNUMBER numeric,
  SCATTERRATIO numeric,
  STOCKNUMBER numeric,
  UNITPRICE numeric
);
create table RATE_MATERIALOUTL (
  ID numeric,
  AMOUNT numeric,
  MATERIALID_XID numeric,
  OUTNUMBER numeric,
  OUTTYPE_XID numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_MATERIALPLAN (
  ID numeric,
  WAREHOUSE_XID numeric
);
create table RATE_MATERIALPLANACCOUNT (
  ID numeric,
  DOCID_XID numeric,
  INSERTTIME timestamp,
  ISUSED varchar(4000),
  MATERIALID_XID numeric,
  PARENTDOCID_XID numeric
);
create table RATE_MATERIALPLANL (
  ID numeric,
  MATERIALID_XID numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_MATERIALPUTINL (
  ID numeric,
  CHECKACCOUNTID_XID numeric,
  INSTOREAMOUNT numeric,
  SHEETPOINTER_XID numeric
);
create table RATE_MATERIALUSERROLE (
  ID numeric,
  CLASSCODE varchar(4000),
  ROLENAME_XID numeric
);
create table RATE_OPERTYPEDIC (
  ID numeric,
  CODE_XID numeric,
  COMNAME_XID numeric
);
create table RATE_OPERTYPEDICLINE (
  ID numeric,
  ANNUAL_XID numeric,
  FCOSTITEMNAME_XID numeric,
  FCOSTSCATEGORY_XID numeric,
  FINANCEACCOUNT_XID numeric,
  SHEETPOINTER_XID numeric,
  SUBJECTL_XID numeric,
  SUBJECT_XID numeric
);
create table RATE_OTHERAPPLY (
  ID numeric,
  BILLCODE varchar(4000)
);
create table RATE_OTHERCOSTS (
  ID numeric,
  APPLYCODE_XID numeric,
  BUDGETAMOUNT numeric,
  BUDGETFROREMAIN numeric
);
create table RATE_YSBBSJDZB (
  ID numeric,
  BBID numeric,
  CONTENH varchar(4000),
  CONTENQ varchar(4000),
  TYPE varchar(4000)
);
create table TOPICXM_NODE (
  ID numeric,
  PARENTID numeric,
  RECORDID numeric
);
create table WECHATWORK_USERRELATED (
  ID numeric,
  USERCODE_XID numeric,
  WECHATWORKUSERID varchar(4000)
);
create table ZS_BDA_ASSET (
  ID numeric,
  ADDEDAMOUNT numeric,
  ADDEDNUMBER numeric,
  ANNUALCODE varchar(4000),
  ANNUALNAME varchar(4000),
  ANNUAL_XID numeric,
  CHANGEDNUMBER numeric,
  COMCODE varchar(4000),
  COMNAME varchar(4000),
  COM_XID numeric,
  DEPRECIATEDAMOUNT numeric,
  DISPOSEDAMOUNT numeric,
  DISPOSEDNUMBER numeric,
  FOUNDAMOUNT numeric,
  FOUNDNUMBER numeric,
  MISSEDAMOUNT numeric,
  MISSEDNUMBER numeric,
  TOTALAMOUNT numeric,
  TOTALNUMBER numeric,
  UPATETIME timestamp
);
create table ZS_BDA_BUDGET_ANNUAL (
  ID numeric,
  ALARMCOUNT_CURRENTANNUAL varchar(4000),
  ALARMCOUNT_CURRENTMONTH varchar(4000),
  ANNUALCODE varchar(4000),
  ANNUALNAME varchar(4000),
  ANNUAL_XID numeric,
  APPLYPERCENTAGE varchar(4000),
  COMCODE varchar(4000),
  COMNAME varchar(4000),
  COM_XID numeric,
  OVERTIMEALARMCOUNT numeric,
  PAYPERCENTAGE varchar(4000),
  PLANEXECALARMCOUNT varchar(4000),
  TOTALBUDGETAMOUNT numeric,
  TOTALEXECAMOUNT numeric,
  TOTALFROZENAMOUNT numeric,
  TOTALREMAINAMOUNT numeric,
  UPDATETIME timestamp
);
create table ZS_BDA_BUDGET_FCOSTSITEML (
  ID numeric,
  ACCUMULATEAPPLYAMOUNT numeric,
  ACCUMULATEPAYAMOUNT numeric,
  ACCUMULATEPLANAMOUNT numeric,
  ANNUALCODE varchar(4000),
  BUDGETAMOUNT numeric,
  COMCODE varchar(4000),
  FCOSSTITEM_XID numeric,
  FCOSTSITEMCODE varchar(4000),
  FCOSTSITEMLCODE varchar(4000),
  FCOSTSITEMLNAME varchar(4000),
  FCOSTSITEML_XID numeric,
  FCOSTSITEMNAME varchar(4000),
  FROZENAMOUNT numeric,
  FROZENREMAIN numeric,
  ISUSEDAMOUNT numeric,
  ISUSEDREMAIN numeric,
  ANNUAL_XID numeric,
  ANNUALNAME varchar(4000),
  UPDATETIME timestamp,
  COM_XID numeric,
  COMNAME varchar(4000),
  M01_PLANAMOUNT numeric,
  M02_PLANAMOUNT numeric,
  M03_PLANAMOUNT numeric,
  M04_PLANAMOUNT numeric,
  M05_PLANAMOUNT numeric,
  M06_PLANAMOUNT numeric,
  M07_PLANAMOUNT numeric,
  M08_PLANAMOUNT numeric,
  M09_PLANAMOUNT numeric,
  M10_PLANAMOUNT numeric,
  M11_PLANAMOUNT numeric,
  M12_PLANAMOUNT numeric,
  M01_APPLYAMOUNT numeric,
  M02_APPLYAMOUNT numeric,
  M03_APPLYAMOUNT numeric,
  M04_APPLYAMOUNT numeric,
  M05_APPLYAMOUNT numeric,
  M06_APPLYAMOUNT numeric,
  M07_APPLYAMOUNT numeric,
  M08_APPLYAMOUNT numeric,
  M09_APPLYAMOUNT numeric,
  M10_APPLYAMOUNT numeric,
  M11_APPLYAMOUNT numeric,
  M12_APPLYAMOUNT numeric,
  M01_PAYAMOUNT numeric,
  M02_PAYAMOUNT numeric,
  M03_PAYAMOUNT numeric,
  M04_PAYAMOUNT numeric,
  M05_PAYAMOUNT numeric,
  M06_PAYAMOUNT numeric,
  M07_PAYAMOUNT numeric,
  M08_PAYAMOUNT numeric,
  M09_PAYAMOUNT numeric,
  M10_PAYAMOUNT numeric,
  M11_PAYAMOUNT numeric,
  M12_PAYAMOUNT numeric
);
create table ZS_BDA_BUDGET_FINANCEACC (
  ID numeric,
  ANNUALCODE varchar(4000),
  COMCODE varchar(4000),
  FCOSTSITEMLCODE varchar(4000),
  ANNUAL_XID numeric,
  ANNUALNAME varchar(4000),
  COM_XID numeric,
  COMNAME varchar(4000),
  FCOSSTITEM_XID numeric,
  FCOSTSITEMCODE varchar(4000),
  FCOSTSITEMNAME varchar(4000),
  FCOSTSITEML_XID numeric,
  FCOSTSITEMLNAME varchar(4000),
  FINANCEACCOUNT_XID numeric,
  FINANCEACCOUNTCODE varchar(4000),
  FINANCEACCOUNTNAME varchar(4000),
  UPDATETIME timestamp,
  TOTALBUDGETAMOUNT numeric,
  TOTALFROZENAMOUNT numeric,
  TOTALEXECAMOUNT numeric,
  TOTALREMAINAMOUNT numeric,
  APPLYPERCENTAGE numeric,
  PAYPERCENTAGE numeric
);
create table ZS_BDA_CONTRACT (
  ID numeric,
  ANNUALCODE varchar(4000),
  COMCODE varchar(4000)
);
create table ZS_BDA_DOC_APPROVE (
  ID numeric,
  ACCUMULATEAPPLYAMOUNT numeric,
  ACCUMULATEAPPROVEDDOCNUMBER numeric,
  ACCUMULATEDOCNUMBER numeric,
  ACCUMULATEPAYAMOUNT numeric,
  ANNUALCODE varchar(4000),
  ANNUALNAME varchar(4000),
  ANNUAL_XID numeric,
  APPLYAMOUNT numeric,
  APPROVALTIMES_AVG numeric,
  APPROVEDDOCNUMBER numeric,
  APPROVETIME_AVG numeric,
  APPROVETIME_MAX numeric,
  APPROVETIME_MIN numeric,
  BLOCKEDDOCNUMBER numeric,
  CATEGORY varchar(4000),
  COMCODE varchar(4000),
  COMNAME varchar(4000),
  COM_XID numeric,
  DOCNUMBER numeric,
  DOCTYPE varchar(4000),
  M01_APPLYAMOUNT numeric,
  M01_APPROVEDDOCNUMBER numeric,
  M01_DOCNUMBER numeric,
  M01_PAYAMOUNT numeric,
  M02_APPLYAMOUNT numeric,
  M02_APPROVEDDOCNUMBER numeric,
  M02_DOCNUMBER numeric,
  M02_PAYAMOUNT numeric,
  M03_APPLYAMOUNT numeric,
  M03_APPROVEDDOCNUMBER numeric,
  M03_DOCNUMBER numeric,
  M03_PAYAMOUNT numeric,
  M04_APPLYAMOUNT numeric,
  M04_APPROVEDDOCNUMBER numeric,
  M04_DOCNUMBER numeric,
  M04_PAYAMOUNT numeric,
  M05_APPLYAMOUNT numeric,
  M05_APPROVEDDOCNUMBER numeric,
  M05_DOCNUMBER numeric,
  M05_PAYAMOUNT numeric,
  M06_APPLYAMOUNT numeric,
  M06_APPROVEDDOCNUMBER numeric,
  M06_DOCNUMBER numeric,
  M06_PAYAMOUNT numeric,
  M07_APPLYAMOUNT numeric,
  M07_APPROVEDDOCNUMBER numeric,
  M07_DOCNUMBER numeric,
  M07_PAYAMOUNT numeric,
  M08_APPLYAMOUNT numeric,
  M08_APPROVEDDOCNUMBER numeric,
  M08_DOCNUMBER numeric,
  M08_PAYAMOUNT numeric,
  M09_APPLYAMOUNT numeric,
  M09_APPROVEDDOCNUMBER numeric,
  M09_DOCNUMBER numeric,
  M09_PAYAMOUNT numeric,
  M10_APPLYAMOUNT numeric,
  M10_APPROVEDDOCNUMBER numeric,
  M10_DOCNUMBER numeric,
  M10_PAYAMOUNT numeric,
  M11_APPLYAMOUNT numeric,
  M11_APPROVEDDOCNUMBER numeric,
  M11_DOCNUMBER numeric,
  M11_PAYAMOUNT numeric,
  M12_APPLYAMOUNT numeric,
  M12_APPROVEDDOCNUMBER numeric,
  M12_DOCNUMBER numeric,
  M12_PAYAMOUNT numeric,
  PAYAMOUNT numeric,
  UPDATETIME timestamp,
  WARNEDDOCNUMBER numeric
);
create table ZS_BDA_DOC_APPROVER (
  ID numeric,
  ANNUALCODE varchar(4000),
  ANNUALNAME varchar(4000),
  ANNUAL_XID numeric,
  APPROVEDTIMES varchar(4000),
  APPROVEDTIME_AVG numeric,
  APPROVERCODE varchar(4000),
  APPROVERNAME varchar(4000),
  APPROVER_XID numeric,
  COMCODE varchar(4000),
  COMNAME varchar(4000),
  COM_XID numeric,
  DOCTYPE varchar(4000),
  NODECODE varchar(4000),
  NODENAME varchar(4000),
  NODE_XID numeric,
  OVERTIMETIMES varchar(4000),
  REVOCATIONTIMES varchar(4000),
  SENDBACKTIMES varchar(4000),
  UPDATETIME timestamp
);
create table ZS_BDA_DOC_APPROVE_NODE (
  ID numeric,
  ANNUALCODE varchar(4000),
  ANNUALNAME varchar(4000),
  ANNUAL_XID numeric,
  APPROVEDTIMES varchar(4000),
  APPROVEDTIME_AVG numeric,
  COMCODE varchar(4000),
  COMNAME varchar(4000),
  COM_XID numeric,
  DOCTYPE varchar(4000),
  NODECODE varchar(4000),
  NODENAME varchar(4000),
  NODE_XID numeric,
  OVERTIMETIMES varchar(4000),
  REVOCATIONTIMES varchar(4000),
  SENDBACKTIMES varchar(4000),
  UPDATETIME timestamp
);
create table ZS_BDA_ORGPAYDOCINFO (
  ID numeric,
  ANNUALCODE varchar(4000),
  COMCODE varchar(4000),
  ORGNAME varchar(4000)
);
create table ZS_BDA_PROCUREMENT (
  ID numeric,
  ANNUALCODE varchar(4000),
  COMCODE varchar(4000)
);
create table ZS_BDA_TRAVEL (
  ID numeric,
  ANNUALCODE varchar(4000),
  CITYCODE varchar(4000),
  CITYNAME varchar(4000),
  COMCODE varchar(4000),
  COUNTYCODE varchar(4000),
  COUNTYNAME varchar(4000),
  NAME varchar(4000),
  PROVINCECODE varchar(4000),
  PROVINCENAME varchar(4000),
  TRIPSNUMBER numeric,
  VALUE varchar(4000),
  ANNUAL_XID numeric,
  ANNUALNAME varchar(4000),
  CITY_XID numeric,
  COM_XID numeric,
  COMNAME varchar(4000),
  COUNTY_XID numeric,
  PROVINCE_XID numeric,
  UPATETIME timestamp
);
create table ZS_BDA_VEHICLE (
  ID numeric,
  ANNUALCODE varchar(4000),
  COMCODE varchar(4000)
);
create table ZS_CLOSEACCOUNTCATCH (
  ID numeric,
  BEGINDATE timestamp,
  BILLCODE varchar(4000),
  DOCXID varchar(4000),
  ENDDATE timestamp,
  NOPEOPLE varchar(4000),
  ORGID numeric,
  TYPE varchar(4000),
  UPDATETIME timestamp
);
create table ZS_DOCMIDDLETABLE (
  ID numeric,
  APPLYORGID numeric,
  APPLYORGNAME varchar(4000),
  BILLCODE varchar(4000),
  BUDGETAMOUNT numeric,
  DOCDESC varchar(4000),
  ERRORMESSAGE varchar(4000),
  NOTES varchar(4000)
);
create table ZS_EXT_DOC_FCONTRAST (
  ID numeric,
  APPLYORGIDFIELD varchar(4000),
  DOCTYPE varchar(4000),
  CAUSEFIELD varchar(4000),
  DOCCONTENTLISTFIELD varchar(4000),
  BUDGETIDFIELD varchar(4000),
  BUDGETORGIDFIELD varchar(4000),
  APPLYAMOUNTFIELD varchar(4000),
  PAYAMOUNTFIELD varchar(4000),
  DOCKEYNAME varchar(4000)
);
create table ZS_INSTREPO_ARTICLE (
  ID numeric,
  CONTENTTEXT varchar(4000),
  KEYWORD varchar(4000),
  TITLE varchar(4000)
);
create table ZS_REPORT_CALCCOLUMNS (
  ID numeric,
  COLUMNLIST varchar(4000),
  REPORTID numeric,
  SORTORDER numeric,
  TITLE varchar(4000),
  TYPE varchar(4000),
  UPDATETIME timestamp
);
create table ZS_REPORT_CATEGORY (
  ID numeric,
  CATEGORYNAME varchar(4000)
);
create table ZS_REPORT_DATACOLUMN (
  ID numeric,
  COLUMNID numeric,
  COLUMNNAME varchar(4000),
  DATASOURCEID numeric,
  DATATYPE varchar(4000),
  FORMATTER varchar(4000),
  HEADNAME varchar(4000),
  REPORTID numeric,
  SORTORDER numeric
);
create table ZS_REPORT_CHART (
  ID numeric,
  CHARTNAME varchar(4000),
  CHARTTYPE varchar(4000),
  REPORTID numeric,
  CHARTCOLUMNY varchar(4000),
  CHARTHEIGHT varchar(4000),
  CHARTCOLUMNX numeric,
  CHARTCOLUMN1 numeric,
  CHARTCOLUMN2 numeric,
  CHARTCOLUMN3 numeric,
  CHARTCOLUMN4 numeric,
  CHARTCOLUMN5 numeric,
  CHARTCOLUMN6 numeric,
  CHARTCOLUMN7 numeric,
  CHARTCOLUMN8 numeric,
  CHARTCOLUMN9 numeric,
  CHARTCOLUMN10 numeric,
  CHARTCOLUMN11 numeric,
  CHARTCOLUMN12 numeric,
  CHARTCOLUMN13 numeric,
  CHARTCOLUMN14 numeric,
  CHARTCOLUMN15 numeric,
  SORTORDER numeric
);
create table ZS_REPORT_DATASOURCE (
  ID numeric,
  DATASOURCETYPE varchar(4000),
  NAME varchar(4000),
  REPORTID numeric,
  SQLSTRING varchar(4000)
);
create table ZS_REPORT_DATASOURCE_PROC (
  ID numeric,
  NAME varchar(4000),
  REPORTID numeric,
  SORTORDER numeric,
  TYPE varchar(4000),
  UPDATETIME timestamp
);
create table ZS_REPORT_HEADER (
  ID numeric,
  ALIGNTYPE varchar(4000),
  BGCOLOR varchar(4000),
  COLUMNID numeric,
  CSSCONFIG varchar(4000),
  FORMATPARAM varchar(4000),
  FORMATTYPE varchar(4000),
  HEADDESC varchar(4000),
  HEADNAME varchar(4000),
  HEADWIDTH varchar(4000),
  NEEDDECRYPT varchar(4000),
  PARENTID numeric,
  REPORTID numeric,
  SORTABLE varchar(4000),
  SORTORDER numeric,
  WIDTHTYPE varchar(4000)
);
create table ZS_REPORT_STATCOLUMN (
  ID numeric,
  REPORTID numeric
);
create table ZS_REPORT_RESTRICTION (
  ID numeric,
  DATASOURCESISVALID varchar(4000),
  ISALLOWNULL varchar(4000),
  ISMULTIPLESELECTION varchar(4000),
  ISTIMEINTERVAL varchar(4000),
  REPORTID numeric,
  REPORTPARAMID numeric,
  RESTRICTIONNAME varchar(4000),
  SQLSTRING varchar(4000),
  TYPE numeric,
  COLUMNID numeric,
  SORTORDER numeric
);

-- 拼音首字母(ParamUtil 的 pylike 运算符): 汉字按GBK编码区间取声母首字母，其它字符原样(大写)
create or replace function fun_getpyshort(str varchar) returns varchar language plpgsql immutable as $$
declare
  result varchar := '';
  ch varchar;
  code int;
  b bytea;
  bounds int[] := array[45217,45253,45761,46318,46826,47010,47297,47614,48119,49062,49324,49896,50371,50614,50622,50906,51387,51446,52218,52698,52980,53689,54481];
  letters varchar := 'ABCDEFGHJKLMNOPQRSTWXYZ';
  i int;
begin
  if str is null then return null; end if;
  for n in 1..char_length(str) loop
    ch := substr(str, n, 1);
    if ascii(ch) < 128 then
      result := result || upper(ch);
    else
      b := convert_to(ch, 'GBK');
      code := get_byte(b, 0) * 256 + get_byte(b, 1);
      if code < 45217 or code > 55289 then
        result := result || ch;
      else
        i := 23;
        while code < bounds[i] loop i := i - 1; end loop;
        result := result || substr(letters, i, 1);
      end if;
    end if;
  end loop;
  return result;
end $$;

-- part 008 plug-ins: columns the budget plug-ins read and write
set client_min_messages = warning;
alter table C_BUDGETCONFIG add column if not exists ISCTLBUDGETPSM varchar(4000), add column if not exists ISCTLBUDGETPIM varchar(4000),
  add column if not exists ISCTLBUDGETPARAM varchar(4000);
alter table RATE_BUDGETACCOUNTORGL add column if not exists AJUSTAMOUNT numeric, add column if not exists AMOUNT numeric,
  add column if not exists BUDGETID numeric, add column if not exists CANCELTIME timestamp, add column if not exists DOCID numeric,
  add column if not exists DOCTYPE varchar(4000), add column if not exists FROZENREMAIN numeric, add column if not exists INSERTTIME timestamp,
  add column if not exists INVALID varchar(4000), add column if not exists ISCANCEL varchar(4000), add column if not exists OPCATEGORY varchar(4000),
  add column if not exists PARENTDOCID numeric, add column if not exists PARENTDOCTYPE varchar(4000);

-- part 008 plug-ins: tables and columns of the entities the plug-ins create by card name
create table if not exists AD_CHANGECHECKER_NODE (ID numeric primary key);
alter table AD_CHANGECHECKER_NODE add column if not exists LINENUMBER numeric, add column if not exists NODECODE varchar(4000), add column if not exists NODEID numeric, add column if not exists NODENAME varchar(4000), add column if not exists SHEETPOINTER_XID numeric;
create table if not exists AD_CHANGENODECHECKER_LOG (ID numeric primary key);
alter table AD_CHANGENODECHECKER_LOG add column if not exists DOCID numeric, add column if not exists NODEID numeric, add column if not exists RELCODE varchar(4000), add column if not exists RELID numeric, add column if not exists RELNAME varchar(4000), add column if not exists TYPENAME varchar(4000), add column if not exists USERCODE varchar(4000), add column if not exists USERID numeric, add column if not exists USERNAME varchar(4000);
create table if not exists RATE_BUDGETCHANGEACCOUNT (ID numeric primary key);
alter table RATE_BUDGETCHANGEACCOUNT add column if not exists BILLCODE varchar(4000), add column if not exists BUDGETID numeric, add column if not exists BUDGETORGID numeric, add column if not exists CHANGEAMOUNT numeric, add column if not exists CHANGETIME timestamp;
create table if not exists RATE_BUDGETCHANGEL (ID numeric primary key);
alter table RATE_BUDGETCHANGEL add column if not exists AMOUNT numeric, add column if not exists APPLYTYPE_XID numeric, add column if not exists BILLCODE_XID numeric, add column if not exists CBILL_XID numeric, add column if not exists CHANGETYPE_XID numeric, add column if not exists INVALID varchar(4000);
create table if not exists RATE_BUDGETCHANGEORGL (ID numeric primary key);
alter table RATE_BUDGETCHANGEORGL add column if not exists AMOUNT numeric, add column if not exists BILLCODE_XID numeric, add column if not exists BUDGETORG_XID numeric, add column if not exists CBILL_XID numeric, add column if not exists CHANGETYPE_XID numeric, add column if not exists INVALID varchar(4000);
create table if not exists RATE_COMMODIT (ID numeric primary key);
alter table RATE_COMMODIT add column if not exists AMOUNT numeric, add column if not exists NUM numeric, add column if not exists PRODUCT_NAME_XID numeric, add column if not exists SHEETPOINTER_XID numeric, add column if not exists TAX numeric;
create table if not exists RATE_FUNDAGEACCOUNT (ID numeric primary key);
alter table RATE_FUNDAGEACCOUNT add column if not exists BILLCODE varchar(4000), add column if not exists BUDGETCODE varchar(4000), add column if not exists BUDGETDOCTYPE varchar(4000), add column if not exists CREATEMAN_XID numeric, add column if not exists INSERTDATE timestamp, add column if not exists PAYDATE timestamp, add column if not exists PAYMENTAMOUNT numeric, add column if not exists STATUS varchar(4000);
create table if not exists RATE_FUNDAGEHISTORY (ID numeric primary key);
alter table RATE_FUNDAGEHISTORY add column if not exists BILLCODE varchar(4000), add column if not exists CREATEMAN_XID numeric, add column if not exists LINENUMBER numeric, add column if not exists PAYDATE timestamp, add column if not exists PAYMENTAMOUNT numeric, add column if not exists SHEETPOINTER_XID numeric;
create table if not exists RATE_GOVBUYINFO (ID numeric primary key);
alter table RATE_GOVBUYINFO add column if not exists ANNUAL_XID numeric, add column if not exists BUDGETID_XID numeric, add column if not exists PURAGENTORGCODE_XID numeric, add column if not exists PURAMOUNT numeric, add column if not exists PURFORM_XID numeric, add column if not exists PURMODE_XID numeric, add column if not exists PURPAIDAMOUNT numeric, add column if not exists PURPLACE_XID numeric, add column if not exists PURPMCODE_XID numeric, add column if not exists PURPOLICY varchar(4000), add column if not exists PURPROJECTNAME varchar(4000), add column if not exists PURSUPPLIERNATURE_XID numeric;
create table if not exists RATE_OPERTYPEDICLINE (ID numeric primary key);
alter table RATE_OPERTYPEDICLINE add column if not exists ANNUAL_XID numeric, add column if not exists FCOSTITEMNAME_XID numeric, add column if not exists FCOSTSCATEGORY_XID numeric, add column if not exists FINANCEACCOUNT_XID numeric, add column if not exists SHEETPOINTER_XID numeric, add column if not exists SUBJECT_XID numeric, add column if not exists SUBJECTL_XID numeric;
create table if not exists RATE_YSBBSJDZB (ID numeric primary key);
alter table RATE_YSBBSJDZB add column if not exists BBID numeric, add column if not exists BILLCODE varchar(4000), add column if not exists CONTENH varchar(4000), add column if not exists CONTENQ varchar(4000), add column if not exists MAN_XID numeric, add column if not exists TABLENAME varchar(4000), add column if not exists TYPE varchar(4000), add column if not exists XGDATE timestamp;

-- parts 004/011: device approval state, attachment bytes, message inbox
alter table AD_APPLOGINCHECK add column if not exists STATUS varchar(4000), add column if not exists CONFIRMDATE timestamp;
create table if not exists ATTACHERBYTE (ID numeric primary key, DOCTYPE varchar(4000), DOCNAME varchar(4000), DOCDATA bytea);
create table if not exists D_ATTACHERNMAN (ID numeric primary key, CODE varchar(4000), NAME varchar(4000));
alter table ZS_INSTREPO_ARTICLE add column if not exists ISPUBLISH numeric, add column if not exists FLOWIDS varchar(4000);
-- 移动端消息列表(分页，PageIndex 从1起)：OUT PageCount 为页数，msgs 游标为本页消息
create or replace function GetMobileMessageList(userId text, PageIndex integer, PageSize integer, out PageCount numeric, out msgs refcursor)
language plpgsql as $$
begin
  select ceil(count(*)::numeric / greatest(PageSize, 1)) into PageCount from APP_PUSHLOG where PUSHUSERCODE_XID = userId::numeric;
  open msgs for select ID as "msgId", PUSHTIME as "pushtime", PUSHTITLE as "msgTitle", CONTENT as "msgInfo" from APP_PUSHLOG
    where PUSHUSERCODE_XID = userId::numeric order by PUSHTIME desc nulls last, ID desc
    limit greatest(PageSize, 1) offset (greatest(PageIndex, 1) - 1) * greatest(PageSize, 1);
end $$;
-- parts 002/003: plainest workflow document card Rate_FlowApply
create table RATE_FLOWAPPLY (
  ID numeric primary key,
  BILLCODE varchar(4000),
  CAUSE varchar(4000),
  AMOUNT numeric,
  ATTACHER numeric
);
-- model elements kept in the database (IModelService, ModelController.getCardWindow): a row per card window /
-- sheet window / document type, MODELXML holding its elements as PanCardWindow.xml / PanOtherWindow.xml / PanRole.xml do
create table AD_CARDWINDOW (ID numeric primary key, NAME varchar(4000), DESCRIPTION varchar(4000), MODELXML text);
create table AD_SHEETWINDOW (ID numeric primary key, NAME varchar(4000), DESCRIPTION varchar(4000), MODELXML text);
create table AD_DOCTYPE (ID numeric primary key, NAME varchar(4000), DESCRIPTION varchar(4000), MODELXML text);
-- company and date of the asset-change documents (BDAController.updBDAStatsDataAsset counts them per company and year)
alter table RATE_ASSETCHANGE add column if not exists COMCODE_XID numeric, add column if not exists CREATEDATE timestamp;
-- Oracle's implicit conversion where text meets a number in a comparison (to_char(d,'yyyy') = 2026, varchar column = 0):
-- the text is read as a number, as Oracle does
do $$ declare op text; n int := 0; begin
  foreach op in array array['=', '<>', '<', '>', '<=', '>='] loop
    n := n + 1;
    execute format('create function ora_text_num%s(text, numeric) returns boolean language sql immutable as ''select $1::numeric %s $2''', n, op);
    execute format('create function ora_num_text%s(numeric, text) returns boolean language sql immutable as ''select $1 %s $2::numeric''', n, op);
    execute format('create operator %s (leftarg = text, rightarg = numeric, function = ora_text_num%s)', op, n);
    execute format('create operator %s (leftarg = numeric, rightarg = text, function = ora_num_text%s)', op, n);
  end loop;
end $$;
-- Oracle's USER_TAB_COLUMNS (the user's own tables, names in upper case), read by the Oracle SQL to see whether a column
-- exists (print count ISPRINTUP, the DAL's column list); orafce's view is not granted and keeps lower-case names
create view user_tab_columns as select upper(table_name)::varchar as table_name, upper(column_name)::varchar as column_name,
  upper(data_type)::varchar as data_type, coalesce(character_maximum_length, numeric_precision) as data_length
  from information_schema.columns where table_schema = 'public';
-- part 009 stored procedures, exec_sp: SysFuncServiceStubImpl.SaveDataPurview deletes / updates the data-permission rows
-- listed in the table the caller made (TempTableName), matched by ID and role; OUT flag 'Y' done, 'N' failed (message = the error)
create or replace function DeleteDataPurview(TempTableName text, out flag varchar, out message varchar) language plpgsql as $$
begin
  execute 'delete from AD_DATAPURVIEW d using ' || TempTableName || ' t where d.ID = t.ID and d.ROLEID_XID = t.RoleID';
  flag := 'Y'; message := '';
exception when others then
  flag := 'N'; message := SQLERRM;
end $$;
create or replace function UpdateDataPurview(TempTableName text, out flag varchar, out message varchar) language plpgsql as $$
begin
  execute 'update AD_DATAPURVIEW d set FEATURE = t.FEATURE, FACTOR = t.FACTOR, TYPE = t.TYPE, CARD = t.CARD, VALUE = t.VALUE,'
    || ' MINVALUE = t.MINVALUE, MAXVALUE = t.MAXVALUE from ' || TempTableName || ' t where d.ID = t.ID and d.ROLEID_XID = t.RoleID';
  flag := 'Y'; message := '';
exception when others then
  flag := 'N'; message := SQLERRM;
end $$;
-- part 008 card trigger Rate_BudgetReportAgainLTwo: the 二上 line's fields the audit trail reads
alter table RATE_BUDGETREPORTAGAINLTWO add column if not exists YSDM varchar(4000), add column if not exists FCOSTSITEM_XID numeric, add column if not exists FCOSTSITEML_XID numeric, add column if not exists FCOSTSITEML varchar(4000), add column if not exists ECONOMICSAN_XID numeric, add column if not exists BUDGETSOURCE_XID numeric, add column if not exists FINANCEACCOUNT varchar(4000), add column if not exists BUDGETAMOUNT numeric, add column if not exists AGOAMOUNT numeric, add column if not exists BNCGAMOUNT numeric, add column if not exists BNCGYHAMOUNT numeric, add column if not exists ISZFCG varchar(4000), add column if not exists ZFCGAMOUNT numeric, add column if not exists NOTE varchar(4000), add column if not exists AMOUNT numeric, add column if not exists UNITPRICE numeric;
-- budget adjustment with the fund pool (BudgetFunction.BudgetChage_SZLTrue): the document's header and its decrease/increase lines
alter table RATE_BUDGETCHANGE add column if not exists ANNUAL_XID numeric, add column if not exists COMPANY_XID numeric, add column if not exists CREATECODE_XID numeric, add column if not exists GKORG_XID numeric, add column if not exists ISMIXBUDGETCHANGE varchar(4000), add column if not exists BILLCODE varchar(4000);
alter table RATE_BUDGETCHANGEMINUS add column if not exists ISGOVBUY varchar(4000);
alter table RATE_BUDGETCHANGEADD add column if not exists AMOUNT numeric, add column if not exists BUDGETID numeric, add column if not exists BUDGETORGID numeric, add column if not exists ISGOVBUY varchar(4000), add column if not exists GKORG_XID numeric;
alter table D_FINANCEACCOUNT add column if not exists ISONEOFF varchar(4000);
-- annual budget release (BudgetFunction.BudgetImport2): the release document and its lines per budget project and department
create table if not exists RATE_BUDGETXD (ID numeric primary key, YEAR_XID numeric, COMCODE_XID numeric);
create table if not exists RATE_BUDGETXDL (ID numeric primary key, SHEETPOINTER_XID numeric, YSXMCODE_XID numeric, GKORGCODE_XID numeric, YWORGCODE_XID numeric, AMOUNT numeric);
-- budget control on documents through the older ledger (BudgetFunction.BudgetDeductionTrue): the rule's document condition and
-- multiple-payment switch; the expense application's amount
alter table C_BUDGETCONFIG add column if not exists DOCCONDITIONPSM varchar(4000), add column if not exists DOCCONDITIONPARAM varchar(4000), add column if not exists ISMULTIPLE varchar(4000);
alter table FUND_EXPENDAPPLY add column if not exists AMOUNT numeric;
-- delegate approvers on nodes whose approvers an executive picks (Substitute.SettingSubStituteByUserExp): the node of each condition
alter table AD_NODECHECKERAPPBYUSER add column if not exists SHEETPOINTER_XID numeric;
-- columns the shipped cards and the jobs on them read and write
-- organisation adjustment request: the request (AD_OrgManage) it belongs to (api/Nk/ModifyOrg)
alter table AD_ORGMODIFY add column if not exists SHEETPOINTER_XID numeric;
-- contract renewal: batch renewal flag (api/PurContract/HTXQCheck)
alter table C_CONTRACTRENEW add column if not exists ISBATCH varchar(4000);
-- renewal limits in the settings row (api/PurContract/HTXQCheck)
alter table AD_OVERALLCONTROL add column if not exists ISCTLRENEWCOUNT varchar(4000);
alter table AD_OVERALLCONTROL add column if not exists ISCTLRENEWAMOUNT varchar(4000);
alter table AD_OVERALLCONTROL add column if not exists MAXRENEWCOUNT numeric;
alter table AD_OVERALLCONTROL add column if not exists MAXRENEWAMOUNT numeric;
-- borrowing (借款申请) and repayment (还款申请) documents: bill code, prepayment flag, budget and amounts (api/Nk/BudgetValid, budget plug-ins, invoice warning)
alter table BEFORE_BORROWMONEY add column if not exists BILLCODE varchar(4000);
alter table BEFORE_BORROWMONEY add column if not exists CAUSE varchar(4000);
alter table BEFORE_BORROWMONEY add column if not exists YFK varchar(4000);
alter table BEFORE_BORROWMONEY add column if not exists PAYMENTAMOUNT numeric;
alter table BEFORE_BORROWMONEY add column if not exists BUDGET_XID numeric;
alter table BEFORE_BORROWMONEY add column if not exists BUDGETORGID numeric;
alter table AFTER_BORROWMONEY add column if not exists BILLCODE varchar(4000);
-- budget adjustment: department lines of the adjustment rows (预算调整, api/Nk/CheckBeforeSubmitYstz)
alter table RATE_BUDGETCHANGERSVA add column if not exists AMOUNT numeric;
alter table RATE_BUDGETCHANGERSVA add column if not exists BUDGETORGID numeric;
alter table RATE_BUDGETCHANGERSVA add column if not exists BUDGETORG_XID numeric;
alter table RATE_BUDGETCHANGERSVA add column if not exists CHILDCANUSE varchar(4000);
alter table RATE_BUDGETCHANGERSVM add column if not exists AMOUNT numeric;
alter table RATE_BUDGETCHANGERSVM add column if not exists BUDGETORGID numeric;
alter table RATE_BUDGETCHANGERSVM add column if not exists BUDGETORG_XID numeric;
alter table RATE_BUDGETCHANGERSVM add column if not exists CHILDCANUSE varchar(4000);
-- contract audit: audited amount and contract written back to the approval (executive 合同审计金额回写)
alter table C_CONTRACTAUDIT add column if not exists APPLYAMOUNT numeric;
alter table C_CONTRACTAUDIT add column if not exists CONTRACTCODE_XID numeric;
-- contract change, renewal and the cards they write (合同修订变更补充处理, 合同变更预算验证, 合同续签单据处理, api/PurContract/GetContractChangeInfo, GetContractChangeList; 合同审批 trigger; budget plug-ins)
alter table C_CONTRACTALTER add column if not exists COMCODE_XID numeric;
alter table C_CONTRACTALTER add column if not exists OPPOSITECOMNAME varchar(4000);
alter table C_CONTRACTALTER add column if not exists OPPOSITEMAN varchar(4000);
alter table C_CONTRACTALTER add column if not exists OPPOSITECOMADDRESS varchar(4000);
alter table C_CONTRACTALTER add column if not exists OPPOSITETELE varchar(4000);
alter table C_CONTRACTALTER add column if not exists OPPOSITECOMBANK varchar(4000);
alter table C_CONTRACTALTER add column if not exists OPPOSITECOMBANKNO varchar(4000);
alter table C_CONTRACTALTER add column if not exists BILLCODE varchar(4000);
alter table C_CONTRACTALTER add column if not exists CREATEDATE timestamp;
alter table C_CONTRACTALTERPERFORMANCE add column if not exists OLDTKID numeric;
alter table C_CONTRACTALTERPERFORMANCE add column if not exists APPLYAMOUNT numeric;
alter table C_CONTRACTALTERPERFORMANCE add column if not exists AUDITAMOUNT numeric;
alter table C_CONTRACTALTERPERFORMANCE add column if not exists AUDITREMAINMONEY numeric;
alter table C_CONTRACTALTERPERFORMANCE add column if not exists PAYDATE timestamp;
alter table C_CONTRACTALTERPERFORMANCE add column if not exists PERFORMREASON varchar(4000);
alter table C_CONTRACTALTERPERFORMANCE add column if not exists REMAINAMOUNT numeric;
alter table C_CONTRACTALTERPERFORMANCE add column if not exists ISRATIONPAY varchar(4000);
create table if not exists C_CONTRACTRENEWBATCH (
  ID numeric primary key,
  SHEETPOINTER_XID numeric,
  BILLCODE_XID numeric,
  NEWCONTRACTNAME varchar(4000),
  NEWCONTRACTDATES timestamp,
  NEWCONTRACTDATEE timestamp
);
alter table C_CONTRACTPRODUCT_XQ add column if not exists PRODUCT_NAME_XID numeric;
alter table C_CONTRACTPRODUCT_XQ add column if not exists NUM numeric;
alter table C_CONTRACTPRODUCT_XQ add column if not exists AMOUNT numeric;
alter table C_CONTRACTPRODUCT_XQ add column if not exists TAX numeric;
create table if not exists RATE_COMMODIT (
  ID numeric primary key,
  SHEETPOINTER_XID numeric,
  PRODUCT_NAME_XID numeric,
  NUM numeric,
  AMOUNT numeric,
  TAX numeric
);
alter table C_CONTRACTAPPROVAL add column if not exists CLINICALNAME varchar(4000);
alter table C_CONTRACTAPPROVAL add column if not exists CLINICALCODE_INSERT varchar(4000);
alter table C_CONTRACTAPPROVAL add column if not exists CLINICALCHARGERCODE_XID numeric;
alter table C_CONTRACTAPPROVAL add column if not exists ISTRANCHE varchar(4000);
alter table PUR_BUYAPPLYL add column if not exists BUDGETID numeric;
alter table PUR_BUYAPPLYL add column if not exists ISONETIME varchar(4000);
alter table PUR_BUYAPPLYL add column if not exists ISPREBUY varchar(4000);
alter table D_FINANCESUBJECT add column if not exists FCOSTSITEMC varchar(4000);
alter table D_FINANCESUBJECT add column if not exists FCOSTSITEMN varchar(4000);
alter table D_FINANCESUBJECT add column if not exists ISINVALID varchar(4000);
alter table D_FINANCESUBJECT add column if not exists ISJJG varchar(4000);
alter table D_FINANCESUBJECT add column if not exists ISOTHER varchar(4000);
alter table D_FINANCESUBJECTL add column if not exists SHEETPOINTER_XID numeric;
alter table D_FINANCESUBJECTL add column if not exists FCOSTSITEMLC varchar(4000);
alter table D_FINANCESUBJECTL add column if not exists FCOSTSITEMLN varchar(4000);
alter table D_FINANCESUBJECTL add column if not exists ISINVALID varchar(4000);
alter table D_FINANCESUBJECTL add column if not exists ISJJG varchar(4000);
alter table D_FINANCESUBJECTL add column if not exists ISOTHER varchar(4000);
alter table D_FINANCESUBJECTL add column if not exists ISPURBUY varchar(4000);
alter table D_FINANCESUBJECTL add column if not exists ISSJSQ varchar(4000);
alter table RATE_GOVBUYINFO add column if not exists ANNUAL_XID numeric;
alter table RATE_GOVBUYINFO add column if not exists PURPROJECTNAME varchar(4000);
alter table RATE_GOVBUYINFO add column if not exists PURAMOUNT numeric;
alter table RATE_GOVBUYINFO add column if not exists PURPAIDAMOUNT numeric;
alter table RATE_GOVBUYINFO add column if not exists PURPOLICY varchar(4000);
alter table RATE_GOVBUYINFO add column if not exists PURFORM_XID numeric;
alter table RATE_GOVBUYINFO add column if not exists PURMODE_XID numeric;
alter table RATE_GOVBUYINFO add column if not exists PURPLACE_XID numeric;
alter table RATE_GOVBUYINFO add column if not exists PURAGENTORGCODE_XID numeric;
alter table RATE_GOVBUYINFO add column if not exists PURPMCODE_XID numeric;
alter table RATE_GOVBUYINFO add column if not exists PURSUPPLIERNATURE_XID numeric;
-- the suffix column after PREFIX, which the contract renewal and change plug-ins fill when they add a contract-code prefix row
alter table AD_SEQUENCE add column if not exists SUFFIX varchar(200);
-- Oracle's SYS_GUID(), which the contract renewal and change plug-ins put into AD_SEQUENCE rows of a new contract-code prefix
create or replace function sys_guid() returns varchar language sql as $$ select replace(gen_random_uuid()::text, '-', '') $$;
-- amount check details (plug-in 金额信息验证)
create table AD_AMOUNTVALIDATIONMX (
  ID numeric,
  SHEETPOINTER_XID numeric,
  CANCELLATION varchar(4000),
  CONTROL varchar(4000),
  LEXPRESSION varchar(4000),
  LPSM varchar(4000),
  LPARA varchar(4000),
  REXPRESSION varchar(4000),
  RPSM varchar(4000),
  RPARA varchar(4000),
  NOTE varchar(4000)
);
-- carry-forward details (plug-in 年度预算结转, next-year budgets)
create table RATE_BUDGETFORWARDDETAIL (
  ID numeric,
  SHEETPOINTER_XID numeric,
  BUDGETID numeric,
  FCOSTSITEM varchar(4000),
  FCOSTSITEML varchar(4000),
  FINANCEACCOUNT varchar(4000)
);
-- government-purchase budget declaration (plug-in 自动生成政府采购预算信息)
create table RATE_BUDGETREPORTGOV (
  ID numeric,
  PROJECTNAME varchar(4000)
);
create table RATE_BUDGETREPORTGOVPM (
  ID numeric,
  SHEETPOINTER_XID numeric,
  AGENTORG_XID numeric,
  PURCHASEFORM_XID numeric,
  PURCHASEMODE_XID numeric,
  PURCHASEPLACE_XID numeric,
  SHOPPINGC_XID numeric,
  PURCHASEPOLICY varchar(4000),
  SUPPLIERNATURE_XID numeric
);
alter table RATE_BUDGETREPORTGOVL add column if not exists SHEETPOINTER_XID numeric, add column if not exists PURAMOUNT numeric;
-- matching-fund batch release (plug-ins 科研配套奖励经费下达, 配套资金批量下达预算写入)
create table RATE_BUDGETTOPICPTPL (
  ID numeric,
  BILLCODE varchar(4000)
);
-- mixed budget adjustment raising a new project (plug-in 预算调整执行2)
alter table RATE_BUDGETCHANGEADD add column if not exists BUDGETTYPE_XID numeric, add column if not exists FCOSTSITEM_XID numeric, add column if not exists FCOSTSITEML varchar(4000), add column if not exists FINANCEACCOUNT varchar(4000), add column if not exists BUDGETUSEORG_XID numeric, add column if not exists ISPURBUY varchar(4000);
alter table D_FINANCECOSTSITEML add column if not exists GKORG_XID numeric;
-- tables and columns of the research-funds meeting lines, travel on-way info and budget carry-forward cards
-- travel on-way info made from the trip lines of a travel request (api/ResearchFunds/GenerateOnWayInfo)
alter table AFTER_ENGAGEONWAYINFO add column if not exists ARRIVALPLACE varchar(4000);
alter table AFTER_ENGAGEONWAYINFO add column if not exists ARRIVALTIME timestamp;
alter table AFTER_ENGAGEONWAYINFO add column if not exists BEFOREDOCID numeric;
alter table AFTER_ENGAGEONWAYINFO add column if not exists BEFOREDOCTABLENAME varchar(4000);
alter table AFTER_ENGAGEONWAYINFO add column if not exists CREATEUSERID numeric;
alter table AFTER_ENGAGEONWAYINFO add column if not exists DOCTABLENAME varchar(4000);
alter table AFTER_ENGAGEONWAYINFO add column if not exists ONWAYSPEND numeric;
alter table AFTER_ENGAGEONWAYINFO add column if not exists ORIGINPLACE varchar(4000);
alter table AFTER_ENGAGEONWAYINFO add column if not exists ORIGINTIME timestamp;
-- meeting lines of a research-funds request (api/ResearchFunds/getSQHYChild)
create table BEFORE_RESEARCHFUNDSHYSZ (
  ID numeric primary key,
  SHEETPOINTER_XID numeric
);
create table BEFORE_RESEARCHFUNDSHYXY (
  ID numeric primary key,
  SHEETPOINTER_XID numeric
);
-- budget lines to carry forward (api/Nk/CreateBudgetSelectDataNormal2)
create table RATE_BUDGETFORWARDTMP (
  ID numeric primary key,
  BUDGETAMOUNT numeric,
  BUDGETFROZEN numeric,
  ISUSEDREMAIN numeric,
  FROZENREMAIN numeric,
  BUDGETUSED numeric,
  BUDGET_XID numeric,
  ORGBUDGETID numeric,
  ORGNAME_XID numeric,
  FCOSTSITEML_XID numeric,
  FINANCEACCOUNT_XID numeric,
  UPORGNAME_XID numeric
);
-- budget lines already carried forward, by department budget (api/Nk/CreateBudgetSelectDataNormal2)
alter table RATE_BUDGETFORWARDDETAIL add column if not exists BUDGETORGID numeric;
-- work-meal notice (executive 工作餐消息提醒), first-submission line trail and project sync (trigger Rate_BudgetReportLone, plug-in 增改项目同步到项目对照库_一上)
alter table BEFORE_WORKMEALL add column if not exists MEALDATE timestamp, add column if not exists DINERNUM numeric;
alter table RATE_BUDGETREPORTLONE add column if not exists YSDM varchar(4000), add column if not exists FCOSTSITEM_XID numeric, add column if not exists FCOSTSITEML_XID numeric, add column if not exists FCOSTSITEML varchar(4000), add column if not exists ECONOMICSAN_XID numeric, add column if not exists BUDGETSOURCE_XID numeric, add column if not exists FINANCEACCOUNT varchar(4000), add column if not exists BUDGETAMOUNT numeric, add column if not exists AGOAMOUNT numeric, add column if not exists BNCGAMOUNT numeric, add column if not exists BNCGYHAMOUNT numeric, add column if not exists ISZFCG varchar(4000), add column if not exists ZFCGAMOUNT numeric, add column if not exists NOTES varchar(4000), add column if not exists FUNCTIONAN_XID numeric, add column if not exists FL_XID numeric, add column if not exists AMOUNT numeric, add column if not exists UNITPRICE numeric;
-- topic fund detail (plug-ins 写入外拨资金明细, 写入配套资金明细): the lines' project and amount; the topic's plan/used amounts are numbers
alter table RATE_BUDGETTOPICWBDZ add column if not exists FUNDNATURE varchar(4000);
alter table RATE_BUDGETTOPICWBDZL add column if not exists XMCODE_XID numeric, add column if not exists AMOUNT numeric;
alter table RATE_BUDGETTOPICPTPFL add column if not exists XMCODE_XID numeric, add column if not exists AMOUNT numeric;
alter table RATE_BUDGETTOPIC alter column PTISUSED type numeric using PTISUSED::numeric, alter column TOPICPLANP type numeric using TOPICPLANP::numeric, alter column TOPICPLANW type numeric using TOPICPLANW::numeric, alter column WBISUSED type numeric using WBISUSED::numeric;
-- contract change budget check (plug-ins 合同变更预算验证, 合同修订变更补充处理): the changed purchase lines and their budget rows
create table C_CONTRACTALTERPURL (
  ID numeric,
  SHEETPOINTER_XID numeric
);
alter table C_CONTRACTALTERPURBUDGET add column if not exists BUDGETID numeric, add column if not exists BUDGETORGID numeric, add column if not exists CONTRACTAMOUNT numeric;
-- contract's government purchase detail (api/Nk/GetGovDetail): the purchase lines' suppliers, the unit purchase plan lines
alter table PUR_BUYAPPLYL add column if not exists SUPPLIERID varchar(4000);
create table PUR_UNITAPPLYL (
  ID numeric,
  SHEETPOINTER_XID numeric,
  SUPPLIERID varchar(4000)
);
-- budget check on detail lines and pay ratio (api/Nk/BudgetValid, executive 预算验证提交前通用): the rule's detail table, the pay document's over-ratio
alter table C_BUDGETCONFIG add column if not exists DOCDETAILTABLE varchar(4000);
alter table RATE_FUNDDOCTYPE add column if not exists ISOVER varchar(4000), add column if not exists OVERRATIO numeric;
-- budget/topic columns and tables the topic and release executives read (预算资金到账拆分_写入台账, 写入下拨资金记录, 预算到账通知, 课题负责人授权执行,
-- 写入预算项目维护_预算下达_002规培 on the 预算下达 card Rate_BudgetXD)
alter table RATE_BUDGETSPLIT add column if not exists TRANSFERDATE timestamp, add column if not exists BILLCODE varchar(4000), add column if not exists AMOUNT numeric;
alter table RATE_BUDGETSPLITL add column if not exists ZJAMOUNT numeric, add column if not exists JJAMOUNT numeric, add column if not exists ZJTAX numeric, add column if not exists JJTAX numeric;
alter table RATE_BUDGETXD add column if not exists BILLCODE varchar(4000), add column if not exists CREATECODE_XID numeric, add column if not exists ORGCODE_XID numeric,
  add column if not exists FUNDSNATURE_XID numeric, add column if not exists FUNDSTYPE_XID numeric, add column if not exists FUNDSTYPELINE_XID numeric, add column if not exists FUNDSCODE varchar(4000),
  add column if not exists AMOUNT numeric, add column if not exists GPSZJXAMOUNT numeric, add column if not exists GPSJAMOUNT numeric, add column if not exists GPQTAMOUNT numeric, add column if not exists GPTQAMOUNT numeric;
create table if not exists RATE_TOPICSPLITUSER (ID numeric primary key, NOTICEUSERCODE_XID numeric);
create table if not exists RATE_BUDGETTOPICAUTHORIZEQ (ID numeric primary key, SHEETPOINTER_XID numeric, USERCODE_XID numeric, ISQX varchar(4000));
-- contract archive time (合同存档编号), settlement's ration-pay/framework flags (trigger Rate_DocBudgetPay), the expenditure application's department (api/Nk/BudgetValid QTZC), the other application's budget a contract settlement is checked against (QTCLHT)
alter table C_CONTRACTAPPROVAL add column if not exists ARCHIVETIME timestamp;
alter table C_CONTRACTSETTLEAPPLY add column if not exists ISRATIONPAY varchar(4000), add column if not exists ISOUTLINE varchar(4000);
alter table FUND_EXPENDAPPLY add column if not exists ORGCODE_XID numeric;
alter table RATE_OTHERAPPLY add column if not exists BUDGET_XID numeric;
-- BillCode on the main cards of the 合同续签 and 支出申请 document types (WorkFlowService records every document's BillCode)
alter table C_CONTRACTRENEW add column if not exists BILLCODE varchar(4000);
alter table FUND_EXPENDAPPLY add column if not exists BILLCODE varchar(4000);
-- pay ledger of the budget pay executives (预算申请支付扣减2, 作废单据预算支付返还: card Rate_DocBudgetPayAccount)
alter table RATE_DOCBUDGETPAYACCOUNT add column if not exists CREATETIME timestamp, add column if not exists CANCELTIME timestamp, add column if not exists DOCBUDGETPAYID_XID numeric,
  add column if not exists ISCANCELLED varchar(4000), add column if not exists ISINVALID varchar(4000), add column if not exists ISPAID varchar(4000), add column if not exists ISTHELASTPAID varchar(4000),
  add column if not exists PAYAMOUNT numeric;
-- trigger cards C_ContractWarrantyApply (contract the warranty application is for) and Rate_BudgetReportAgainLTwoDown (second-down amount its trigger sums)
create table C_CONTRACTWARRANTYAPPLY (
  ID numeric primary key,
  CONTRACTCODE_XID numeric
);
alter table RATE_BUDGETREPORTAGAINLTWODOWN add column if not exists TWODOWNAMONUT numeric;
-- contract change's bill code and creation date (api/PurContract/GetContractChangeList)
alter table C_CONTRACTALTER add column if not exists BILLCODE varchar(4000), add column if not exists CREATEDATE timestamp;
-- 其他付款 document (Rate_OtherCosts) fields the 其他支出 (QTZC) budget check and budget executives read, the expenditure application amount they freeze (QTZC 事前申请), the installment bill code api/Nk/GetDataFqfk lists
alter table RATE_OTHERCOSTS add column if not exists BILLCODE varchar(4000), add column if not exists ISSJSQ varchar(4000), add column if not exists APPLYAMOUNT numeric, add column if not exists PAYMENTAMOUNT numeric, add column if not exists BUDGET_XID numeric, add column if not exists BUDGETORGID numeric;
alter table FUND_EXPENDAPPLY add column if not exists APPLYAMOUNT numeric;
alter table RATE_INSTALLMENT add column if not exists BILLCODE varchar(4000);
