/*
 * Carries an error text and an optional list of detail lines, setting AlertType to Error when both
 * are supplied and Alert otherwise.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace AlveLix
{
    /// <summary>
    /// Summary description for PanException.
    /// </summary>
    public class PanException : System.Exception
    {
        public string AlertType = "Alert";
        /// <summary>
        /// Hides the inherited Message property, so code holding the object as Exception reads the
        /// base text, which the list-only constructor leaves at its default.
        /// </summary>
        public string Message = "";
        public IList<string> Detail = null;

        public PanException(string mssage) : base(mssage)
        {
            AlertType = "Alert";
            Message = mssage;
        }
        public PanException(IList<string> detail)
        {
            AlertType = "Alert";
            Detail = detail;
        }

        public PanException(string mssage, IList<string> detail) : base(mssage)
        {
            AlertType = "Error";
            Message = mssage;
            Detail = detail;
        }
    }
}
