/*
 * Runs a named server-side executive through the system function layer, choosing between two
 * RunExecutive overloads depending on whether the current context has a document type. The
 * one-argument overload passes an empty parameter, which means no input is sent. Any message
 * returned is appended to the inherited Message.
 */
using AlveLix.DBOperation;
using AlveLix;
using PanServerExternalFunction;

namespace VelnoNor.Server.Common
{
    /// <summary>
    /// 流程执行体
    /// </summary>
    public class ProcessExecutive:PanServerExternalFunction.SyviVo
    {
        /// <summary>
        /// 运行流程执行体
        /// </summary>
        /// <param name="executiveName">流程执行体名称</param>
        public bool RunServerExecutive(string executiveName)
        {
           return RunServerExecutive(executiveName, "");
        }
        /// <summary>
        /// 运行流程执行体
        /// </summary>
        /// <param name="executiveName">流程执行体名称</param>
        /// <param name="paramter">参数</param>
        /// <returns></returns>
        public bool RunServerExecutive(string executiveName, string paramter)
        {
            object[] inputParms = new object[0];
            object[] outputParms = new object[0];
            string message = "";
            bool result = false;
            // Without a document type the plain overload is used with an output array; with one,
            // the card name, record ID, document type and check document ID are passed as well,
            // and no output array.
            if (this.DocType == null || this.DocType=="")
            {
                // Only a non-empty parameter is sent, as a one-element array; otherwise the empty
                // array stays.
                if (paramter != "")
                    inputParms = new object[]{paramter};
                result = this.RunServerFunction.SystemFunction.RunExecutive(executiveName, ref inputParms, ref outputParms, ref message);
            }
            else
            {
                if (paramter != "")
                    inputParms = new object[]{paramter};
                result = this.RunServerFunction.SystemFunction.RunExecutive(executiveName, this.CardName, this.CurrentRecordID, this.DocType, this.CheckDocID, ref inputParms, ref message);
            }
            // Appends instead of replacing, so messages from earlier calls are kept.
            this.Message += message;
            return result;
        }
    }
}
