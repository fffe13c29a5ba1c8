
/*
 * Holds one expression-function description as a plain data record that XmlSerializer maps to and
 * from XML, with each scalar setting stored as an attribute and the use types as a nested list.
 */
namespace PanSchemaSimpleExpression
{
    public class PanExpressionFunction
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Name { get { return this._Name; } set { this._Name = value; } }
        [System.Xml.Serialization.XmlAttribute]
        public string ClassName { get { return this._ClassName; } set { this._ClassName = value; } }
        [System.Xml.Serialization.XmlAttribute]
        public string Description { get { return this._Description; } set { this._Description = value; } }
        [System.Xml.Serialization.XmlAttribute]
        public string Category { get { return this._Category; } set { this._Category = value; } }
        [System.Xml.Serialization.XmlAttribute]
        public bool RunDB { get { return this._RunDB; } set { this._RunDB = value; } }
        [System.Xml.Serialization.XmlAttribute]
        public bool UseInDBWhere { get { return this._UseInDBWhere; } set { this._UseInDBWhere = value; } }
        [System.Xml.Serialization.XmlAttribute]
        public bool RunClient { get { return this._RunClient; } set { this._RunClient = value; } }
        [System.Xml.Serialization.XmlAttribute]
        public bool RunServer { get { return this._RunServer; } set { this._RunServer = value; } }
        /// <summary>
        /// Serialized as a UseTypes wrapper element holding one UseType child per array entry.
        /// </summary>
        [System.Xml.Serialization.XmlArray("UseTypes")]
        [System.Xml.Serialization.XmlArrayItem("UseType")]
        public PanExpressionFunctionUseType[] UseTypes { get { return this._UseTypes; } set { this._UseTypes = value; } }
        /// <summary>
        /// String fields start non-null, so an attribute missing from the XML leaves its property
        /// non-null rather than null.
        /// </summary>
        private string _Name="";
        private string _ClassName = "";
        private string _Description = "";
        private string _Category = "";
        private bool _RunDB = false;
        private bool _RunClient = false;
        private bool _RunServer = false;
        /// <summary>
        /// Unlike the other flags this one defaults to true, so a record lacking the UseInDBWhere
        /// attribute loads with it set.
        /// </summary>
        private bool _UseInDBWhere = true;
        /// <summary>
        /// Stays null when no UseTypes element is read, so callers must check before iterating.
        /// </summary>
        private PanExpressionFunctionUseType[] _UseTypes = null;
    }
}
