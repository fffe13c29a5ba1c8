/*
 * Returns a NameValueCollection copy whose entries are added in key or value order, using the same
 * DataTable Select approach as the dictionary helper. It also offers a key lookup that goes
 * through StringProecss.IsSame.
 */
using System;
using System.Collections.Specialized;

namespace AlveLix
{
    public static class ProcessNameValueCollection
    {
        public static NameValueCollection SortByKey(NameValueCollection sourceNameValueCollection, bool ascending)
        {
            return Sort(sourceNameValueCollection, true, ascending);
        }

        public static NameValueCollection SortByValue(NameValueCollection sourceNameValueCollection, bool ascending)
        {
            return Sort(sourceNameValueCollection, false, ascending);
        }

        private static NameValueCollection Sort(NameValueCollection sourceNameValueCollection, bool orderByKey, bool ascending)
        {
            System.Data.DataTable local = new System.Data.DataTable("sort");
            local.Columns.Add("KeyField", System.Type.GetType("System.String"));
            local.Columns.Add("ValueField", System.Type.GetType("System.String"));

            string sortExpress =  ((orderByKey ? "KeyField" : "ValueField") + " " + (ascending ? "asc" : "desc"));
            // Keys lists each distinct key once, even when the key has several values.
            foreach (string sKey in sourceNameValueCollection.Keys)
            {
                // The indexer joins all the values of a key with commas. A key with values a and b
                // becomes one row "a,b", so the rebuilt collection holds one joined value.
                local.Rows.Add(new string[] {sKey, sourceNameValueCollection[sKey]});
            }

            // The empty filter keeps every row, and the sort expression orders them, for example
            // "KeyField desc".
            System.Data.DataRow[] theRows = local.Select("", sortExpress);
            NameValueCollection newNameValueCollection = new NameValueCollection();
            foreach (System.Data.DataRow tempRow in theRows)
            {
                newNameValueCollection.Add((string)tempRow["KeyField"], (string)tempRow["ValueField"]);
            }
            return newNameValueCollection;
        }

        /// <summary>
        /// 判断 NameValueCollection 中是否包含指定的key的项
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool HasKey(NameValueCollection collection, string key)
        {
            // This is a linear scan over AllKeys. Each key is compared with StringProecss.IsSame,
            // passing false as its third argument. The first match returns true.
            foreach (string param in collection.AllKeys)
            {
                if (StringProecss.IsSame(key, param, false))
                {
                    return true;
                }
            }
            return false;
        }        
    }
}
