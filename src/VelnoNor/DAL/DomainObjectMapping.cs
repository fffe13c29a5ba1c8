/*
 * Builds the NHibernate hbm.xml mapping as one string by reflection. HbmXml first writes the
 * import and class entry for AdDataPurview on table AD_DATAPURVIEW. It then adds a class entry for
 * each type in this assembly whose namespace is "PanSchema.DomainObject" and that derives from
 * AbstractDomainObject; each uses its class name as the table name. AppendClass emits the id and
 * property elements, and TypeName chooses the NHibernate type for each property.
 */
using System;
using System.Reflection;
using System.Text;
using Nullables;
using Nullables.NHibernate;
using VelnoNor.Core;

namespace VelnoNor.DAL
{
    /// <summary>
    /// 实体的NHibernate映射(hbm.xml)：PanSchema.DomainObject 下每个实体类对应同名表，属性对应同名列，主键ID由AD_SEQUENCE分配
    /// </summary>
    public static class DomainObjectMapping
    {
        public static string HbmXml()
        {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\"?><hibernate-mapping xmlns=\"urn:nhibernate-mapping-2.2\">");
            // The import rename lets HQL name AdDataPurview as PanSchema.Core.AdDataPurview,
            // whatever namespace the class really has.
            xml.Append("<import class=\"" + ClassName(typeof(AdDataPurview)) + "\" rename=\"PanSchema.Core.AdDataPurview\"/>");
            AppendClass(xml, typeof(AdDataPurview), "AD_DATAPURVIEW");
            // Only types compiled into this same assembly are scanned.
            foreach (Type type in typeof(DomainObjectMapping).Assembly.GetTypes())
            {
                if (type.Namespace == "PanSchema.DomainObject" && typeof(AbstractDomainObject).IsAssignableFrom(type))
                {
                    AppendClass(xml, type, type.Name);
                }
            }
            return xml.Append("</hibernate-mapping>").ToString();
        }

        /// <summary>
        /// Gives "Namespace.Type, AssemblyName" with no version. For example, type A.B in assembly
        /// C gives "A.B, C", which is the form the name and type attributes take.
        /// </summary>
        private static string ClassName(Type type)
        {
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }

        private static void AppendClass(StringBuilder xml, Type type, string table)
        {
            // DeclaredOnly skips inherited properties, so members declared on AbstractDomainObject
            // are not mapped as columns.
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            // The id is the property named ID in any letter case; if there is none, the first
            // declared property is used. A type with no public declared properties throws
            // IndexOutOfRangeException here.
            PropertyInfo id = Array.Find(properties, p => p.Name.ToUpper() == "ID") ?? properties[0];
            xml.Append("<class name=\"" + ClassName(type) + "\" table=\"" + table + "\" lazy=\"false\">");
            // The assigned generator means NHibernate creates no id, so the object must already
            // carry its id when it is saved.
            xml.Append("<id name=\"" + id.Name + "\" column=\"" + id.Name + "\" type=\"Decimal\"><generator class=\"assigned\"/></id>");
            foreach (PropertyInfo p in properties)
            {
                // Only AdDataPurview's ROLEID is stored under a different column, ROLEID_XID;
                // every other property uses its own name as the column.
                string column = type == typeof(AdDataPurview) && p.Name == "ROLEID" ? "ROLEID_XID" : p.Name;
                // The id is skipped because it was already written as the id element, and
                // read-only properties are left unmapped.
                if (p != id && p.CanWrite)
                {
                    xml.Append("<property name=\"" + p.Name + "\" column=\"" + column + "\" type=\"" + TypeName(p.PropertyType) + "\"/>");
                }
            }
            xml.Append("</class>");
        }

        /// <summary>
        /// The two Nullables wrappers map to their NHibernate user types by assembly-qualified
        /// name. Any other type passes its bare CLR name, such as String or Decimal, for NHibernate
        /// to resolve.
        /// </summary>
        private static string TypeName(Type type)
        {
            if (type == typeof(NullableDecimal)) return ClassName(typeof(NullableDecimalType));
            if (type == typeof(NullableDateTime)) return ClassName(typeof(NullableDateTimeType));
            return type.Name;
        }
    }
}
