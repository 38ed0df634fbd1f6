/*
 * Builds a plain-text report of an exception. It reads every public instance property through
 * reflection into a name-to-text map, then writes a Type line followed by one "name: value" line
 * per property, each ending in CRLF.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

public class ExceptionDetail
{
	public static string GetInfo(Exception exception)
	{
		StringBuilder builder = new StringBuilder();

		Dictionary<string, string> exceptionData = new Dictionary<string, string>();

		var myType = exception.GetType();

		PropertyInfo[] properties = myType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
		foreach (PropertyInfo property in properties)
		{
			string name = property.Name;
			object val = property.GetValue(exception, null);

			if (val == null)
			{
				// A null value is stored as the text "null", so the property still gets its line.
				exceptionData.Add(name, "null");
			}
			else
			{
				exceptionData.Add(name, val.ToString());
			}
		}

		builder.AppendFormat("Type: {0} \r\n", myType.ToString());

		foreach (var de in exceptionData)
		{
			// Values starting with three spaces, as stack trace lines do, begin on a new line
			// under their name.
			if (de.Value.StartsWith("   "))
			{
				builder.AppendFormat("{0}:\r\n{1} \r\n", de.Key, de.Value);
			}
			else
			{
				builder.AppendFormat("{0}: {1} \r\n", de.Key, de.Value);
			}
		}

		return builder.ToString();
	}
}
