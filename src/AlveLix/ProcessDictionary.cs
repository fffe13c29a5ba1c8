/*
 * Returns a copy of a string dictionary whose entries are added in key or value order, ascending
 * or descending. Both public methods pass to Sort. Sort loads the pairs into a temporary
 * DataTable, orders the rows with DataTable.Select, and rebuilds a new Dictionary from them.
 */
using System;
using System.Collections.Generic;

namespace AlveLix
{
    public static class ProcessDictionary
    {
        public static Dictionary<string, string> SortByKey(Dictionary<string, string> sourceDictionary, bool ascending)
        {
            return Sort(sourceDictionary, true, ascending);
        }

        public static Dictionary<string, string> SortByValue(Dictionary<string, string> sourceDictionary, bool ascending)
        {
            return Sort(sourceDictionary, false, ascending);
        }

        private static Dictionary<string, string> Sort(Dictionary<string, string> sourceDictionary, bool orderByKey, bool ascending)
        {
            System.Data.DataTable local = new System.Data.DataTable("sort");
            local.Columns.Add("KeyField", System.Type.GetType("System.String"));
            local.Columns.Add("ValueField", System.Type.GetType("System.String"));

            // For example, orderByKey false with ascending true gives "ValueField asc".
            string sortExpress =  ((orderByKey ? "KeyField" : "ValueField") + " " + (ascending ? "asc" : "desc"));
            foreach (string sKey in sourceDictionary.Keys)
            {
                local.Rows.Add(new string[] {sKey, sourceDictionary[sKey]});
            }

            // The empty filter selects every row. The sort uses DataTable string comparison, which
            // is case-insensitive by default.
            System.Data.DataRow[] theRows = local.Select("", sortExpress);
            // The order is carried only by the insertion order of this new dictionary, and the
            // source dictionary is left unchanged.
            Dictionary<string, string> newDictionary = new Dictionary<string,string>();
            foreach (System.Data.DataRow tempRow in theRows)
            {
                newDictionary.Add((string)tempRow["KeyField"], (string)tempRow["ValueField"]);
            }
            return newDictionary;
        }
    }
}
