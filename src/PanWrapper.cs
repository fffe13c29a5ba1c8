/*
 * Builds the JSON envelope. The public overloads choose Success Y for a list or N for an
 * exception. The private core puts both values into a Hashtable and serializes it with Json.NET.
 */
using System;
using System.Collections;
using Newtonsoft.Json;

/// <summary>
/// JSON包装器：{"Success":"Y|N","Result":...}
/// </summary>
public static class PanWrapper
{
    public static string Wrapper(ArrayList list)
    {
        return Wrapper("Y", list);
    }

    public static string Wrapper(Exception ex)
    {
        // Only ex.Message is sent, so the stack trace and inner exceptions are lost; a null ex
        // throws NullReferenceException.
        return Wrapper("N", ex.Message);
    }

    private static string Wrapper(string success, object result)
    {
        Hashtable hs = new Hashtable();
        hs.Add("Success", success);
        hs.Add("Result", result);
        JsonSerializerSettings settings = new JsonSerializerSettings();
        // Any DateTime inside the result is written as text in this 24-hour pattern, without a
        // time zone or fractional seconds.
        settings.DateFormatString = "yyyy-MM-dd HH:mm:ss";
        return JsonConvert.SerializeObject(hs, settings);
    }
}
