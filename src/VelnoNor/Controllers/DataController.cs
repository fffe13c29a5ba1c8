using VelnoNor.Core;
using PanSchema.DomainObject;

using Newtonsoft.Json;
using AlveLix;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Description;

namespace VelnoNor.Controllers
{
    //更新データ用
    /// <summary>
    /// 更新データ
    /// </summary>
    //各プロパティをsetする用
    public class UpdateData
    {
        /// <summary>
        /// カード名
        /// </summary>
        public string CardName = "";

        /// <summary>
        /// ID
        /// </summary>
        public string IdValue = "";

        /// <summary>
        /// 項目データリスト
        /// </summary>
        public List<FieldValue> FieldValueList = null;

        /// <summary>
        /// マスターリスト
        /// </summary>
        public List<WinValue> WinValueList = null;

        /// <summary>
        /// システムパラメータリスト
        /// </summary>
        public List<string> SysParamList = null;

        /// <summary>
        /// 明細リスト
        /// </summary>
        public List<ChildData> ChildDataList = null;

        /// <summary>
        /// 配賦先予産日明細
        /// </summary>
        public List<ChildData> ApplyBudgetDataList = null;

        /// <summary>
        /// 請求詳細明細
        /// </summary>
        public List<ChildData> PayBudgetDataList = null;

        /// <summary>
        /// 利用者情報（領収証発行に必要な内容を集めた明細
        /// </summary>
        public ChildData ReceiptInfo = null;

        /// <summary>
        /// 利用者情報（精算通知発行に必要な内容を集めた明細
        /// </summary>
        public ChildData SettlementInfo = null;
    }

    //項目データ用
    /// <summary>
    /// 項目データ
    /// </summary>
    public class FieldValue
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name = "";

        /// <summary>
        /// Value
        /// </summary>
        public string Value = "";
        
        /// <summary>
        /// Xid
        /// </summary>
        public string XID = "";
        
        /// <summary>
        /// Type
        /// </summary>
        public string Type = "";
    }

    //マスターリスト用
    /// <summary>
    /// マスターリスト
    /// </summary>
    public class WinValue
    {
        /// <summary>
        /// CardName
        /// </summary>
        public string CardName = "";

        /// <summary>
        /// Level
        /// </summary>
        public string Level = "";

        /// <summary>
        /// ParamType
        /// </summary>
        public string ParamType = "";

        /// <summary>
        /// Cellリスト
        /// </summary>
        public List<WinValueCell> Cell = null;
    }

    //WinValue用
    /// <summary>
    /// WinValue
    /// </summary>
    public class WinValueCell
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name = "";

        /// <summary>
        /// Value
        /// </summary>
        public string Value = "";
    }

    /// <summary>
    /// 明細リスト
    /// </summary>
    public class ChildData
    {
        /// <summary>
        /// カード名
        /// </summary>
        public string CardName = "";

        /// <summary>
        /// 明細テーブル番号
        /// </summary>
        public string Level = "";

        /// <summary>
        /// ■処理オペレーションタイプ１　削除
        /// </summary>
        public List<string> DeleteList = null;

        /// <summary>
        /// ■処理オペレーションタイプ２　更新
        /// </summary>
        public List<UpdateData> UpdateList = null;

        /// <summary>
        /// ■処理オペレーションタイプ３　登録
        /// </summary>
        public List<UpdateData> InsertList = null;
    }
}
