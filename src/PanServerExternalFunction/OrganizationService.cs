/*
 * Defines plain organization data: a list type and an entity with a numeric id, a code, a name and
 * an optional parent id. Code and name start as empty strings rather than null.
 */
using System.Collections.Generic;

namespace PanServerExternalFunction
{
    /// <summary>
    /// Adds no members of its own; it only names the List&lt;Organization&gt; type.
    /// </summary>
    public class OrganizationList : List<Organization>
    {


    }

    public class Organization
    {
        private decimal _OrganizationId;

        public decimal OrganizationId
        {
            get { return _OrganizationId; }
            set { _OrganizationId = value; }
        }
        private string _OrganizationCode = "";

        public string OrganizationCode
        {
            get { return _OrganizationCode; }
            set { _OrganizationCode = value; }
        }
        private string _OrganizationName = "";

        public string OrganizationName
        {
            get { return _OrganizationName; }
            set { _OrganizationName = value; }
        }
        /// <summary>
        /// Stays null until a parent is assigned, so a missing parent reads as null rather than as
        /// zero.
        /// </summary>
        private decimal? _ParentOrganizationId = null;

        public decimal? ParentOrganizationId
        {
            get { return _ParentOrganizationId; }
            set { _ParentOrganizationId = value; }
        }
    }
}
