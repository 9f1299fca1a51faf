using System;
using System.Collections.Generic;
using System.Globalization;

namespace MegatuneII.Library
{
    /// <summary>
    /// The logged tags, in column order, for the .msl file logger and the web logger.
    /// Tag is the name in the controller's tag database (TagsBGmegasquirt2.xml, TagsMS2Extra.xml,
    /// TagsVEMS.xml), LogTag the column (and web parameter) name, Scale an expression in "v1", the
    /// raw value, for ToolUtil.Evaluate; a Scale of two characters or fewer logs the raw value.
    /// Raw units expected: MegaSquirt-2 map, tps, advance, batt and afr in tenths, mat and clt in
    /// tenths of °F, pw in 0.666 µs steps; VEMS map in kPa, tps in %, afr as the EGO byte, mat and
    /// clt in °C + 100, pw in 0.1 ms, advance in degrees, batt in tenths of a volt.
    /// </summary>
    public class MsLogger
    {
        public class LogItem
        {
            public string Tag;
            public string LogTag;
            public string Scale;
            public int DecimalPlaces;

            public LogItem(string aTag, string aLogTag, string aScale, int aDecimalPlaces)
            {
                Tag = aTag;
                LogTag = aLogTag;
                Scale = aScale;
                DecimalPlaces = aDecimalPlaces;
            }
        }

        public List<LogItem> items = new List<LogItem>();

        /// <summary>
        /// The scales follow the active controller and the AFR/lambda and °C/°F settings, with the
        /// conversions of MsDatabase.
        /// </summary>
        public MsLogger()
        {
            ApplSettings s = Program.formMain.ApplSetting;
            bool vems = (s.Controller == ControllerTypes.VEMS);
            bool lambda = (s.EgoDisplay == AfrDisplay.Lambda);
            bool celcius = (s.TemperatureDisplay == TempDisplay.Celcius);
            string ego, temp;
            if (vems)
            {
                // MsDatabase.Ego's rich branch; its lean one (above 211) cannot be written here,
                // since ToolUtil.Evaluate turns the commas of IIF into dots.
                ego = lambda ? "(v1+306)/470" : "(v1+306)/470*14.7";
                temp = celcius ? "v1-100" : "1.8*v1-148";
            }
            else
            {
                ego = lambda ? "v1*0.1/14.7" : "v1*0.1";
                temp = celcius ? "(v1-320)*0.05555" : "v1/10";
            }
            items.Add(new LogItem("seconds", "SecL", "v1", 0));
            items.Add(new LogItem("rpm", "RPM", "v1", 0));
            items.Add(new LogItem("map", "MAP", vems ? "v1" : "v1*0.1", 1));
            items.Add(new LogItem("tps", "TP", vems ? "v1" : "v1*0.1", 1));
            items.Add(new LogItem("afr", lambda ? "Lambda" : "AFR", ego, lambda ? 3 : 2));
            items.Add(new LogItem("mat", "MAT", temp, 1));
            items.Add(new LogItem("clt", "CLT", temp, 1));
            items.Add(new LogItem("pw", "PW", vems ? "v1*0.1" : "v1*0.000666", 3));
            items.Add(new LogItem("advance", "Advance", vems ? "v1" : "v1*0.1", 1));
            items.Add(new LogItem("batt", "Batt", "v1*0.1", 1));
        }

        public List<string> GetTags()
        {
            List<string> tags = new List<string>();
            foreach (LogItem item in items)
                tags.Add(item.Tag);
            return tags;
        }

        /// <summary>
        /// The .msl column line: "Time" and then the LogTags, tab-separated.
        /// </summary>
        public string GetHeader()
        {
            string header = "Time";
            foreach (LogItem item in items)
                header += "\t" + item.LogTag;
            return header;
        }

        /// <summary>
        /// The current date and time as a file name part, e.g. 2010-05-31_14.05.09.
        /// </summary>
        public static string CreateDateTime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss", CultureInfo.InvariantCulture);
        }
    }
}
