/*
 * Validates names in two ways. A regex accepts a letter followed by up to 23 letters or digits. A
 * case-insensitive lookup checks the name against reserved words read from an XML file in the
 * application base directory. That word set is built on first lookup and cached in a static
 * Hashtable.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace SelvaNo.Common
{
    /// <summary>
    /// 校验是否为保留关键字
    /// </summary>
    public static class ValidateKeyWordByRegex
    {
        private static string KeyWordFilePath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "CSharpOracleSqlserverKeyWord.xml");
        private static System.Collections.Hashtable _keyWordHt = new System.Collections.Hashtable();


        public static bool IsLegalTableName(string matchedStr)
        {

            //字母开头，后接0-23位数字或字母
            Regex regKeyWord = new Regex(@"^[a-zA-Z]{1}[0-9a-zA-Z]{0,23}\z");

            // "\z" anchors at the true end of the string, so a trailing newline fails. For example
            // "A1" passes, while "1A" and any 25-character name fail.
            return regKeyWord.IsMatch(matchedStr);
        }
        


        public static bool MatchKeyWord(string matchedStr)
        {


            // Keys are stored upper-cased, so upper-casing the input makes the match
            // case-insensitive.
            matchedStr = matchedStr.ToUpper();
            System.Collections.Hashtable ht = GetKeyWordHt();
            if (ht.ContainsKey(matchedStr))
            {
                return true;
            }
            return false;
        }


        private static System.Collections.Hashtable GetKeyWordHt()
        {
            // An empty table means not yet loaded. If the XML yields no words, the count stays
            // zero and the file is re-read on every lookup.
            if (_keyWordHt.Count == 0)
            {
                System.Collections.Hashtable ht = new System.Collections.Hashtable();

                XmlNode xnDoc = KeyWordXml.DocumentElement;
                foreach (XmlNode xn in xnDoc.ChildNodes)
                {
                    // Words are the grandchildren of the root element; duplicates across groups
                    // are kept once.
                    foreach (XmlNode xnword in xn.ChildNodes)
                    {

                        if (!ht.ContainsKey(xnword.InnerText.ToUpper()))
                        {
                            ht.Add(xnword.InnerText.ToUpper(), xnword.InnerText.ToUpper());
                        }
                    }
                }
                _keyWordHt = ht;
            }

            return _keyWordHt;
        }


        /// <summary>
        /// Each access creates and loads a new document. A missing file yields an empty root, so no
        /// word matches.
        /// </summary>
        public static XmlDocument KeyWordXml
        {
            get
            {
                XmlDocument doc = new XmlDocument();
                if (File.Exists(KeyWordFilePath))
                {
                    doc.Load(KeyWordFilePath);
                }
                else
                {
                    doc.LoadXml("<KeyWord></KeyWord>");
                }
                return doc;
            }
        }
    }
}
