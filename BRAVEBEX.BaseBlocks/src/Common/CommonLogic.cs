/*
 * Matches an instrument name against a list of names and patterns.
 */
using System;
using System.Collections.Generic;

namespace BRAVEBEX.BaseBlocks.Common
{
    public class CommonLogic
    {
        public static Boolean InstrumentIsMatch(String tickInstrument, List<String> instruments)
        {
            // An empty entry matches every instrument.
            if (instruments.Contains("")) return true;
            if (instruments.Contains(tickInstrument)) return true;

            foreach (String key in instruments)
            {
                // A star at either end matches by suffix or prefix. For example, EUR* and *USD
                // both match EURUSD, and a lone * matches all. A star only in the middle, as in
                // E*D, matches nothing.
                if (key.Contains("*"))
                {
                    String temp = key.Replace("*", "");

                    Boolean startMatch = key.StartsWith("*") && tickInstrument.EndsWith(temp);
                    Boolean endsMatch = key.EndsWith("*") && tickInstrument.StartsWith(temp);
                    if (startMatch || endsMatch)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
