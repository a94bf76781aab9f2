/*
 * Turns CRLF-separated script text into a list of command objects, and maps alternative English
 * and German spellings to canonical command and unit words. ParseToCommandQueue fills the static
 * tables on first use, hands each line to ScriptCommand.ParseScriptCommand and collects per-line
 * errors. A second pass then resolves each GOTO's tag to a list index, after all tags exist, so
 * forward jumps work too. ReadValueWithUnit splits a value such as "2,5 SEC" into a number and a
 * translated unit. The tables are static, so every engine shares them.
 */
using System;
using System.Collections.Generic;

namespace item.ControllerCore.ScriptEngine
{
    public static class ScriptParser
    {
        /// <summary>
        /// Maps an alias to its canonical word; lookups are exact and case-sensitive, and every
        /// alias is stored in upper case.
        /// </summary>
        private static Dictionary<string, string> ScriptTranslations = new Dictionary<string, string>();
        private static List<string> ScriptCommands = new List<string>();

        internal static List<ScriptCommand> ParseToCommandQueue(ScriptEngine engine, string input, ref Dictionary<int, string> ScriptErrors)
        {
            if (ScriptTranslations.Count <= 0)
                LoadTranslationTables();

            List<ScriptCommand> rslt = new List<ScriptCommand>();

            // Only CRLF splits lines. A script with bare LF line endings is read as one line.
            // Blank lines are kept, so each error is keyed by its line in the source text.
            string[] lines = input.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            for (int i = 0; i < lines.Length; ++i)
            {
                // A line can add a command, an error, both or neither, since the two checks below
                // are independent.
                ScriptCommand cmd = ScriptCommand.ParseScriptCommand(engine, lines[i], out string errMessage);
                if (cmd != null)
                    rslt.Add(cmd);
                if (!String.IsNullOrWhiteSpace(errMessage))
                    ScriptErrors[i] = errMessage;
            }

            foreach(var cmd in rslt)
            {
                if(cmd.Command == ScriptCommandType.GOTO)
                {
                    ScriptCommand_GOTO goTo = cmd as ScriptCommand_GOTO;
                    // Uses the local list, because engine.Script isn't assigned until this method
                    // returns; an unknown tag gives -1.
                    goTo.TagIndex = ScriptEngine.GetTagIndex(rslt, goTo.Tag);
                }
            }

            return rslt;
        }

        /// <summary>
        /// Words with no alias, including the canonical ones, come back unchanged.
        /// </summary>
        public static string Translate(string word)
        {
            if (ScriptTranslations.ContainsKey(word))
                return ScriptTranslations[word];
            else
                return word;
        }

        /// <summary>
        /// Digits and punctuation go to the number and letters to the unit; anything else, such as
        /// spaces or '+', is dropped, even between characters ("1 0S" gives 10 and "SEC"). '-'
        /// counts as punctuation, so "-5" parses as -5. Example: "1,5 MINUTES" gives 1.5 and "MIN",
        /// which WAITSIGNAL turns into 90000 ms.
        /// </summary>
        public static KeyValuePair<double, string> ReadValueWithUnit(string value)
        {
            string valueString = "";
            string unitString = "";
            double result = Double.NaN;

            foreach (var c in value)
            {
                if (char.IsDigit(c) || char.IsPunctuation(c))
                    valueString += c.ToString();
                else if (char.IsLetter(c))
                    unitString += c.ToString();
            }

            if(valueString.Length > 0)
            {
                // Text that still won't parse, such as "1.2.3", leaves the result at NaN, which
                // callers test for.
                try
                {
                    // The comma is turned into a dot and the invariant culture is used, so "2,5"
                    // and "2.5" both give 2.5 on any machine.
                    result = Double.Parse(valueString.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch(Exception) { }
            }

            if (unitString.Length > 0)
            {
                // An unknown unit comes back unchanged; "MS" has no alias and passes through as it
                // is.
                unitString = Translate(unitString);             
            }

            return new KeyValuePair<double, string>(result, unitString);
        }

        /// <summary>
        /// Called once, while the table is empty; Dictionary.Add throws on a duplicate key, so each
        /// alias may appear only once.
        /// </summary>
        private static void LoadTranslationTables()
        {
            ScriptCommands.Add("STARTSCRIPT");
            ScriptCommands.Add("ENDSCRIPT");
            ScriptCommands.Add("WAITSIGNAL");
            ScriptCommands.Add("MOVE");
            ScriptCommands.Add("SIGNAL");
            ScriptCommands.Add("PAUSE");
            ScriptCommands.Add("MS");
            ScriptCommands.Add("SEC");
            ScriptCommands.Add("MIN");
            ScriptCommands.Add("M");
            ScriptCommands.Add("MM");
            ScriptCommands.Add("CM");

            ScriptTranslations.Add("WAIT", "WAITSIGNAL");
            ScriptTranslations.Add("WART", "WAITSIGNAL");
            ScriptTranslations.Add("WARTE", "WAITSIGNAL");
            ScriptTranslations.Add("WARTEN", "WAITSIGNAL");
            ScriptTranslations.Add("WAITFOR", "WAITSIGNAL"); 
            ScriptTranslations.Add("WARTEAUF", "WAITSIGNAL");
            ScriptTranslations.Add("BEWEG", "MOVE");                
            ScriptTranslations.Add("BEWEGE", "MOVE");               
            ScriptTranslations.Add("BEWEGEN", "MOVE");              
            ScriptTranslations.Add("GEH", "MOVE");
            ScriptTranslations.Add("GEHE", "MOVE");
            ScriptTranslations.Add("GEHEN", "MOVE");
            ScriptTranslations.Add("GO", "MOVE");

            ScriptTranslations.Add("MILLISECONDS", "MS");
            ScriptTranslations.Add("MILISECONDS", "MS");
            ScriptTranslations.Add("MILLISECOND", "MS");
            ScriptTranslations.Add("MILISECOND", "MS");
            ScriptTranslations.Add("MILLISEKUNDE", "MS");
            ScriptTranslations.Add("MILISEKUNDE", "MS");
            ScriptTranslations.Add("MILLISEKUNDEN", "MS");
            ScriptTranslations.Add("MILISEKUNDEN", "MS");
            ScriptTranslations.Add("MSECS", "MS");
            ScriptTranslations.Add("MSEC", "MS");
            ScriptTranslations.Add("SECONDS", "SEC");
            ScriptTranslations.Add("SECOND", "SEC");
            ScriptTranslations.Add("SECS", "SEC");
            ScriptTranslations.Add("SEKUNDE", "SEC");
            ScriptTranslations.Add("SEKUNDEN", "SEC");
            // With this alias, a bare "5S" means seconds.
            ScriptTranslations.Add("S", "SEC");
            ScriptTranslations.Add("MINUTEN", "MIN");
            ScriptTranslations.Add("MINS", "MIN");
            ScriptTranslations.Add("MINUTE", "MIN");
            ScriptTranslations.Add("MINUTES", "MIN");

            ScriptTranslations.Add("METER", "M");
            ScriptTranslations.Add("METERS", "M");
            ScriptTranslations.Add("MTR", "M");
            ScriptTranslations.Add("MTRS", "M");

            ScriptTranslations.Add("CENTIMETER", "CM");
            ScriptTranslations.Add("CENTIMETERS", "CM");
            ScriptTranslations.Add("ZENTIMETER", "CM");
            ScriptTranslations.Add("ZENTIMETERS", "CM");
            ScriptTranslations.Add("CMTR", "CM");
            ScriptTranslations.Add("CMTRS", "CM");

            ScriptTranslations.Add("MILIMETER", "MM");
            ScriptTranslations.Add("MILLIMETER", "MM");
            ScriptTranslations.Add("MILIMETERS", "MM");
            ScriptTranslations.Add("MILLIMETERS", "MM");
            ScriptTranslations.Add("MMTR", "MM");
            ScriptTranslations.Add("MMTRS", "MM");

            ScriptTranslations.Add("SIGNALISIERE", "SIGNAL");
            ScriptTranslations.Add("SIGNALISIER", "SIGNAL");

            ScriptTranslations.Add("PAUSIERE", "PAUSE");
            ScriptTranslations.Add("PAUSIER", "PAUSE");
        }
    }
}
