/*
 * Calls a named public method on an object that PanEnvironment.GetObjectDef returns for a class
 * name. It returns null when either the object or the method is not found.
 */
using System.Reflection;

namespace AlveLix
{
    public static class ProcessInvoke
    {
        /// <summary>
        /// 接口
        /// </summary>
        /// <param name="className"></param>
        /// <param name="methodName"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static object Run(string className, string methodName, object[] param)
        {
            //接口加载
            object theObj = PanEnvironment.GetObjectDef.Invoke(className);
            if (theObj == null)
                return null;

            //创建对调用方法的引用
            MethodInfo theMethod = theObj.GetType().GetMethod(methodName);
            if (theMethod == null)
                return null;

            //调用接口目标方法
            object result = theMethod.Invoke(theObj, param);
            return result;
        }
    }
}
