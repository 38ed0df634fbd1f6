/*
 * Holds a macro's name, its visible and checked flags and a Used marker, and converts it to and
 * from a JSON object with the keys name and visible. ParseJson reads the name first, then the
 * visible flag.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CinemaManager
{
	public class MacroInfo
    {       
        public string _macroName;
	    public string MacroName { get  { return _macroName; } }

        public bool _checked = false;
	    public bool Checked { get { return _checked; } set { _checked = value; } }

        public bool _visible = true;
	    public bool Visible  { get { return _visible; }  set { _visible = value ; } }

         public bool Used = false;

		public MacroInfo(string macroName)
		{
            _macroName = macroName;
        }
        public override string ToString()
        {
            // Adds " (not used)" unless Used is set.
            return MacroName+(Used ? "" : " (not used)");
        }

        public static MacroInfo ParseJson(string json)
        {
            JObject jo = (JObject) JsonConvert.DeserializeObject(json);
            string macroName = (string) jo["name"] ;
            MacroInfo mi = new MacroInfo(macroName);
            
            // A missing or non-boolean visible value is logged, not thrown, and Visible stays
            // true.
            try
            {
                mi.Visible = (bool)jo["visible"];
            }
            catch (Exception ex)
            {
                 string message = string.Format("Exception: {0} \n\nStack: {1}", ex.Message, ex.StackTrace);
                 FileLogger.Error ( null, message );
            }
           
            return mi;
        }

        /// <summary>
        /// Writes only name and visible, so Checked and Used are not kept in the JSON.
        /// </summary>
        public JObject GetJson()
        {
            JObject jo = new JObject();
            jo.Add("name", new JValue(MacroName));
            jo.Add("visible", new JValue(Visible));
            return jo;
        }
	}
}
