/*
 * Holds the display and alert settings of one column and converts them to and from a JSON object.
 * ParseJson builds an instance from text and GetJson writes the same nine keys back, so the key
 * names in both methods must stay in step. Width is a public field outside that JSON and is
 * carried by neither method. The category attributes group the properties when they are edited in
 * a property grid, and ToString supplies the header for display.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace CinemaManager
{
    public class ColumnInfo
    {
        /// <summary>
        /// Solid is the fallback: ParseJson picks Flash only when the stored text equals "flash",
        /// ignoring case, so a missing or unknown value reads as Solid.
        /// </summary>
        public enum ColorState { Solid, Flash };

        private string _headerText;
        private bool _acknowledgementRequired;
        private string _macroName = "";
        private Color _color = Color.PaleGreen;
        private ColorState _colorState = ColorState.Solid;
        private int _colorDuration = 10;
        public double Width;
        private string _sound;
        private int _soundDuration = 10;
        private bool _loopSound;

        public ColumnInfo(string name)
        {
            HeaderText = name;
        }

        public static ColumnInfo ParseJson(String json)
        {
            // The cast throws if the text is not a JSON object. This happens before the try block,
            // so such input reaches the caller instead of being logged.
            JObject data = (JObject)JsonConvert.DeserializeObject(json);
            // The name is read outside the try, so a missing "name" key still yields an instance,
            // with a null header.
            ColumnInfo info = new ColumnInfo((string)data["name"]);
            // Assignments run in order and stop at the first failure. A missing or mistyped key
            // therefore keeps its own default and the defaults of every key after it. The error is
            // logged and the partly filled instance is still returned.
            try
            {
                // The colour is stored as a signed ARGB integer. An opaque colour has alpha 255
                // and so gives a negative number, which int.Parse accepts with its minus sign.
                // GetJson writes it as a JSON number, and the string cast turns that back into its
                // digits.
                info.Color = Color.FromArgb(int.Parse((string)data["column_color"]));
                info.ColorDuration = (int)data["color_duration"];
                info.BackgroundState = (data["background_state"] != null && ((string)data["background_state"]).Equals("flash", StringComparison.CurrentCultureIgnoreCase)) ? ColorState.Flash : ColorState.Solid;
                info.AcknowledgementRequired = (bool)data["acknowledgement_required"];
                info.Sound = (string)data["sound"];
                info.SoundDuration = (int)data["sound_duration"];
                info.LoopSound = (bool)data["loop_sound"];
                info.MacroName = (string)data["macro"];
            }
            catch (Exception ex)
            {
                string s = String.Format("Exception: {0} \n\nStack: {1}", ex.Message, ex.StackTrace);
                FileLogger.Error(null, s);
            }
            return info;
        }

        public JObject GetJson()
        {
            JObject obj = new JObject();
            obj.Add("name", new JValue(HeaderText));
            obj.Add("column_color", new JValue(Color.ToArgb()));
            obj.Add("color_duration", new JValue(ColorDuration));
            // Written as "solid" or "flash", the lower-case enum names that ParseJson compares
            // against.
            obj.Add("background_state", new JValue(BackgroundState.ToString().ToLower()));
            obj.Add("acknowledgement_required", new JValue(AcknowledgementRequired));
            obj.Add("sound", new JValue(Sound));
            obj.Add("sound_duration", new JValue(SoundDuration));
            obj.Add("loop_sound", new JValue(LoopSound));
            obj.Add("macro", new JValue(MacroName));
            return obj;
        }

        [CategoryAttribute("General")]
        public string HeaderText
        {
            set { _headerText = value; }
            get { return _headerText; }
        }

        [CategoryAttribute("General")]
        public bool AcknowledgementRequired
        {
            get { return _acknowledgementRequired; }
            set { _acknowledgementRequired = value; }
        }

        [CategoryAttribute("Macro")]
        public string MacroName
        {
            get { return _macroName; }
            set { _macroName = value; }
        }

        [CategoryAttribute("Background")]
        public Color Color
        {
            set { _color = value; }
            get { return _color; }
        }

        [CategoryAttribute("Background")]
        public ColorState BackgroundState
        {
            set { _colorState = value; }
            get { return _colorState; }
        }


        [CategoryAttribute("Background")]
        public int ColorDuration
        {
            set { _colorDuration = value; }
            get { return _colorDuration; }
        }

        // not "Sound": Mono's PropertyGrid hides a category named like one of its properties
        [CategoryAttribute("Sounds"), Editor(typeof(SelectFileEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Sound
        {
            get { return _sound; }
            set { _sound = value; }
        }

        [CategoryAttribute("Sounds")]
        public int SoundDuration
        {
            get { return _soundDuration; }
            set { _soundDuration = value; }
        }

        [CategoryAttribute("Sounds")]
        public bool LoopSound
        {
            get { return _loopSound; }
            set { _loopSound = value; }
        }

        /// <summary>
        /// Lets controls that list these objects show the header text.
        /// </summary>
        public override string ToString()
        {
            return HeaderText;
        }
    }
}
