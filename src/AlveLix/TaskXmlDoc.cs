/*
 * An XmlDocument whose root is Tasks, either created empty or loaded from a file. GetNodeByCode
 * finds a Task child by its code attribute using an XPath query.
 */
using System;
using System.Xml;
namespace AlveLix
{
    /// <summary>
    /// 任务配置
    /// 2014-7-15变更
    /// 由于任务的记数表也的XML文档，所以所谓的父类不起任何作用
    /// 正确的结构应该是一个更为上级的XML文档，来负责管理任务记数表与任务配置表
    ///  并且放弃我在项目中所谓继承与多态的概念
    /// 但是此类保留，以备保课程设计对象。但无任何类依赖关系调用它
    /// </summary>
    public class TaskXmlDoc: XmlDocument
    {
        public TaskXmlDoc()
        {
            this.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Tasks></Tasks>");
            
        }

        public TaskXmlDoc(String TaskFilePath)
        {
            // Load throws if the file is missing or the XML is malformed.
            this.Load(TaskFilePath);
        }



        public XmlNode RootNode
        {
            get
            {
                return this.DocumentElement;
            }
        }

        public static TaskXmlDoc addTask(String taskCode, String taskLastRunTime, String nameSpace, String className, String dllName)
        {
            TaskXmlDoc x = new TaskXmlDoc();
            XmlNode node = x.DocumentElement;
            return x;
        }

        public XmlNode GetNodeByCode(String taskCode)
        {
            // XPath 1.0 string literals have no escape for quotes, so a code containing ' is built
            // with concat. For example, a'b becomes concat('a',"'",'b').
            String codeLiteral = (taskCode != null && taskCode.Contains("'"))
                ? "concat('" + taskCode.Replace("'", "',\"'\",'") + "')"
                : "'" + taskCode + "'";
            // The path is relative to the document node, so it matches only when the root element
            // is Tasks. It returns null when no Task has that code.
            XmlNode taskNode = this.SelectSingleNode("Tasks/Task[@code=" + codeLiteral + "]"); ;
            return taskNode;
        }

    }
}
