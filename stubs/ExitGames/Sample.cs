// Stands in for the counter sample of ExitGames.Diagnostics.Counter: one sample read from a line "<sender> <app> <counter> <value> [<unixtime>]".
using System;
using System.Globalization;

namespace ExitGames.Diagnostics.Counter
{
    public class Sample
    {
        public string Sender, App, Counter;
        public double Value;
        public long Time;

        /// <summary>Returns null for a line of the wrong shape, a bad number or a name with a path separator or "..".</summary>
        public static Sample Parse(string line, long now)
        {
            var f = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            var s = new Sample { Time = now };
            if (f.Length < 4 || f.Length > 5
                || !double.TryParse(f[3], NumberStyles.Float, CultureInfo.InvariantCulture, out s.Value)
                || (f.Length == 5 && !long.TryParse(f[4], NumberStyles.None, CultureInfo.InvariantCulture, out s.Time)))
            {
                return null;
            }
            for (int i = 0; i < 3; i++)
            {
                if (f[i].IndexOfAny(new[] { '/', '\\' }) >= 0 || f[i].Contains(".."))
                {
                    return null;
                }
            }
            s.Sender = f[0];
            s.App = f[1];
            s.Counter = f[2];
            return s;
        }
    }
}
