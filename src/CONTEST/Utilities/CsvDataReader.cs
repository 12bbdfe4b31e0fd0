/*
 * Pulls one field out of a single log line for a CalcProperty, choosing the method by its Typ, and
 * returns an empty string when the field is absent. The space and tab splits are made on first
 * request and cached, so one reader serves all of a line's properties.
 */
namespace CONTEST.Utilities
{
    using System;
    using System.Text.RegularExpressions;
    using CONTEST.Model;

    public class CsvDataReader
    {
        private readonly string Src;
        private string[] spaces;
        private string[] csv;

        public CsvDataReader(string s)
        {
            Src = s;
        }

        public string GetString(CalcProperty p)
        {
            switch (p.Typ)
            {
                // Fixed columns: Position 5 and Length 3 on a 6-character line overrun, so the
                // result is empty.
                case CalcProperty.Types.Substring:
                    if (p.Position + p.Length <= Src.Length)
                    {
                        return Src.Substring(p.Position, p.Length);
                    }
                    else
                    {
                        break;
                    }

                case CalcProperty.Types.Whole:
                    return Src;

                // Runs of spaces collapse to one before splitting, so "A  B C" gives A, B, C. A
                // leading space makes the first field empty.
                case CalcProperty.Types.Space:
                    if (spaces == null)
                    {
                        var ms = Src;
                        while (ms.Contains("  "))
                        {
                            ms = ms.Replace("  ", " ");
                        }

                        spaces = ms.Split(' ');
                    }

                    if (spaces.Length > p.Position)
                    {
                        return spaces[p.Position];
                    }

                    break;
                // Splits on tab characters, the separator SaveLog writes.
                case CalcProperty.Types.Csv:
                    if (csv == null)
                    {
                        csv = Src.Split('\t');
                    }

                    if (csv.Length > p.Position)
                    {
                        return csv[p.Position];
                    }

                    break;

                // Position picks the n-th whole match, counted from 0.
                case CalcProperty.Types.RegexById:
                    var mc = p.RegEx.Matches(Src);
                    if (mc.Count > p.Position)
                    {
                        return mc[p.Position].ToString();
                    }
                    else
                    {
                        return string.Empty;
                    }

                case CalcProperty.Types.RegexByName:
                case CalcProperty.Types.RegExAppended:
                    // Takes the first match and returns the group named like the column. A pattern
                    // without that group gives an empty string.
                    var m = p.RegEx.Match(Src);
                    if (m.Success)
                    {
                        return m.Groups[p.Name].ToString();
                    }
                    else
                    {
                        return string.Empty;
                    }
            }

            // Ssv, Calculated and every branch that finds nothing end here.
            return string.Empty;
        }
    }
}
