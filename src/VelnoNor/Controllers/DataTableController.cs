using VelnoNor.Core;
using PanSchema.DomainObject;
using Newtonsoft.Json;
using AlveLix;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

namespace VelnoNor.Controllers
{
    //データテーブル取得用コントローラーで使用するデータストレージ

    /// <summary>
    /// カードウィンドウ検索条件
    /// </summary>
    public class CardWindowDataTable:AlveLix.DocLimitData
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name = "";

        /// <summary>
        /// Start
        /// </summary>
        public string Start = "";

        /// <summary>
        /// Last
        /// </summary>
        public string Last = "";

        /// <summary>
        /// FilterListリスト
        /// </summary>
        public List<Filter> FilterList = null;

        /// <summary>
        /// QueryListリスト(AND)
        /// </summary>
        public List<Query> QueryListAnd = null;

        /// <summary>
        /// QueryListリスト(OR)
        /// </summary>
        public List<List<Query>> QueryListOr = null;

        /// <summary>
        /// OrderByListリスト
        /// </summary>
        public List<Order> OrderByList = null;
        
        /// <summary>
        /// WinValueListリスト
        /// </summary>
        public List<WinValue> WinValueList = null;

        /// <summary>
        /// SysParamListリスト
        /// </summary>
        public List<string> SysParamList = null;
    }

    /// <summary>
    /// カードウィンドウ検索条件Filter
    /// </summary>
    public class Filter
    {
        /// <summary>
        /// Type
        /// </summary>
        public string Type = "";

        /// <summary>
        /// Id
        /// </summary>
        public string Id = "";
    }

    /// <summary>
    /// カードウィンドウ検索条件Query
    /// </summary>
    public class Query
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
        /// Operator
        /// </summary>
        public string Operator = "";

        /// <summary>
        /// Type
        /// </summary>
        public string Type = "";
    }

    /// <summary>
    /// カードウィンドウ検索条件Order
    /// </summary>
    public class Order
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name = "";

        /// <summary>
        /// Direction
        /// </summary>
        public string Direction = "";
    }
}
