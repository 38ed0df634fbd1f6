/*
 * Builds a text report of an exception by reading every public instance property through
 * reflection. It prints "Type" first and then one "Name: value" line for each property, writing a
 * null value as the word "null".
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

public class ExceptionDetail
{
    public static string GetInfo(Exception exception)
    {
        StringBuilder buffer = new StringBuilder();

        Dictionary<string, string> details = new Dictionary<string, string>();

        Type exType = exception.GetType();

        // The properties come from the runtime type, so a derived exception's own properties are
        // listed alongside Message, StackTrace and the other base ones.
        PropertyInfo[] properties = exType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

        string name;

        object valueObject;

        foreach (PropertyInfo property in properties)
        {
            name = property.Name;

            valueObject = property.GetValue(exception, null);

            if (valueObject == null)
            {
                details.Add(name, "null");
            }
            else
            {
                details.Add(name, valueObject.ToString());
            }
        }

        buffer.AppendFormat("Type: {0} \r\n", exType.ToString());

        foreach (KeyValuePair<string, string> pair in details)
        {
            // Stack traces begin with "   at", so a value that starts with three spaces is put on
            // the line after its name rather than beside it.
            if (pair.Value.StartsWith("   "))
            {
                buffer.AppendFormat("{0}:\r\n{1} \r\n", pair.Key, pair.Value);
            }
            else
            {
                buffer.AppendFormat("{0}: {1} \r\n", pair.Key, pair.Value);
            }
        }

        return buffer.ToString();
    }
}
