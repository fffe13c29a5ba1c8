/*
 * Holds, per card name, the column names used for amount, notes, bill code, company ID and
 * organization ID. LoadFieldConfig reads them from an XML file into the static DocTypeConfig
 * dictionary, keyed by CardName, and any attribute left out of the file keeps the default written
 * here.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelvaNo
{
    public class PanDocTypeConfig
    {
        /// <summary>
        /// Read from a FieldConfigs element whose FieldConfig children each become one
        /// PanFieldConfig.
        /// </summary>
        [XmlArray("FieldConfigs")]
        [XmlArrayItem("FieldConfig")]
        public List<PanFieldConfig> PanFieldConfigs = new List<PanFieldConfig>();
    }

    public class PanFieldConfig
    {
        /// <summary>
        /// Becomes the dictionary key in LoadFieldConfig; a missing attribute leaves it "".
        /// </summary>
        [XmlAttribute]
        public string CardName = "";

        [XmlAttribute]
        public string Amount = "Amount";

        [XmlAttribute]
        public string Notes = "Notes";

        [XmlAttribute]
        public string BillCode = "BillCode";

        [XmlAttribute]
        public string CompanyID = "ComCode_xID";

        [XmlAttribute]
        public string OrgID = "OrgCode_xID";
    }

    public static class PanDocTypeConfigBase
    {
        public static Dictionary<string, PanFieldConfig> DocTypeConfig = new Dictionary<string, PanFieldConfig>();

        public static void LoadFieldConfig(string filepath)
        {
            // Earlier entries are dropped first; a repeated CardName makes Add throw part way
            // through, leaving the dictionary partly filled.
            DocTypeConfig.Clear();
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // A null resolver keeps the loader from fetching external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(filepath);
            XmlSerializer xmlSer = new XmlSerializer(typeof(PanDocTypeConfig));
            // The root element is deserialized as PanDocTypeConfig, so it has to carry the name
            // XmlSerializer expects for that type.
            System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(doc.DocumentElement.OuterXml, System.Xml.XmlNodeType.Element, null);
            PanDocTypeConfig panDocTypeConfig = (PanDocTypeConfig)xmlSer.Deserialize(reader);
            foreach (PanFieldConfig config in panDocTypeConfig.PanFieldConfigs)
            {
                DocTypeConfig.Add(config.CardName, config);
            }
        }
    }
}
