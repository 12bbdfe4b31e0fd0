/*
 * Wraps one DataColumn and keeps its parsing settings as ExtendedProperties entries, so they are
 * saved with the schema. Strings and ints are stored as values, and ints are read back through
 * ToString and int.Parse. Booleans are stored only by whether a key is present. Where the
 * expression lives depends on Typ: the three regex types keep it in an "Expression" entry and the
 * others use DataColumn.Expression, so Typ decides which store Expression reads and writes.
 */
namespace CONTEST.Model
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text.RegularExpressions;

    public class CalcProperty
    {
        public enum Types
        {
            Substring = 0,
            Whole,
            Csv,
            Ssv,
            Space,
            RegexById,
            RegexByName,
            Calculated,
            RegExAppended
        }

        private DataColumn Column;

        /// <summary>
        /// Pattern-to-Regex cache shared by every instance. An entry is added on first use and
        /// nothing removes it, so each distinct pattern string is compiled once.
        /// </summary>
        private static volatile Dictionary<string, Regex> regExps = new Dictionary<string, Regex>();

        private static Regex CreateRegEx(string p)
        {
            if (!regExps.ContainsKey(p))
            {
                regExps.Add(p, new Regex(p));
            }

            return regExps[p];
        }

        private static void SetString(DataColumn c, string name, string value)
        {
            if (c.ExtendedProperties.ContainsKey(name))
            {
                c.ExtendedProperties[name] = value;
            }
            else
            {
                c.ExtendedProperties.Add(name, value);
            }
        }

        private static string GetString(DataColumn c, string name)
        {
            if (c.ExtendedProperties.ContainsKey(name))
            {
                return c.ExtendedProperties[name].ToString();
            }

            return null;
        }

        private static void SetInt(DataColumn c, string name, int value)
        {
            if (c.ExtendedProperties.ContainsKey(name))
            {
                c.ExtendedProperties[name] = value;
            }
            else
            {
                c.ExtendedProperties.Add(name, value);
            }
        }

        /// <summary>
        /// A missing key reads as 0, so a column without a Type entry behaves as Substring. Values
        /// go through ToString because entries read back from an XSD schema can arrive as strings.
        /// </summary>
        private static int GetInt(DataColumn c, string name)
        {
            if (c.ExtendedProperties.ContainsKey(name))
            {
                return int.Parse(c.ExtendedProperties[name].ToString());
            }

            return 0;
        }

        /// <summary>
        /// The stored value does not matter. True adds the key only when it is absent and false
        /// removes it only when present, so a repeated set does not make a duplicate Add.
        /// </summary>
        private static void SetBool(DataColumn c, string name, bool value)
        {
            if (value && !GetBool(c, name))
            {
                c.ExtendedProperties.Add(name, true);
            }

            if (!value && GetBool(c, name))
            {
                c.ExtendedProperties.Remove(name);
            }
        }

        private static bool GetBool(DataColumn c, string name)
        {
            if (c.ExtendedProperties.ContainsKey(name))
            {
                return true;
            }

            return false;
        }

        public CalcProperty(DataColumn column)
        {
            this.Column = column;
        }

        /// <summary>
        /// Returns the cached compiled Expression for the three regex types and null for every
        /// other type.
        /// </summary>
        public Regex RegEx
        {
            get
            {
                if (Typ == Types.RegexByName || Typ == Types.RegexById || Typ == Types.RegExAppended)
                {
                    return CreateRegEx(Expression);
                }

                return null;
            }
        }

        public string Table
        {
            get
            {
                return Column.Table.TableName;
            }
        }

        public string Name
        {
            get
            {
                return Column.ColumnName;
            }
        }

        /// <summary>
        /// For example, a Calculated column's text is a DataColumn computed expression, while a
        /// RegexByName pattern stays in the extended entry. Setting DataColumn.Expression throws on
        /// an invalid expression, and CalcPropertyContainer catches that.
        /// </summary>
        public string Expression
        {
            get
            {
                if (Typ == Types.RegexById || Typ == Types.RegexByName || Typ == Types.RegExAppended)
                {
                    return GetString(Column, "Expression");
                }

                return Column.Expression;
            }

            set
            {
                if (Typ == Types.RegexById || Typ == Types.RegexByName || Typ == Types.RegExAppended)
                {
                    SetString(Column, "Expression", value);
                    return;
                }

                Column.Expression = value;
            }
        }

        public string Tag
        {
            get
            {
                return GetString(Column, "Tag");
            }

            set
            {
                SetString(Column, "Tag", value);
            }
        }

        public string Format
        {
            get
            {
                return GetString(Column, "Format");
            }

            set
            {
                SetString(Column, "Format", value);
            }
        }

        public int Position
        {
            get
            {
                return GetInt(Column, "Position");
            }

            set
            {
                SetInt(Column, "Position", value);
            }
        }

        public bool Hidden
        {
            get
            {
                return GetBool(Column, "Hidden");
            }

            set
            {
                SetBool(Column, "Hidden", value);
            }
        }

        public Types Typ
        {
            get
            {
                return (Types)GetInt(Column, "Type");
            }

            set
            {
                // Expression is blanked while Typ still holds the old type, so the old store is
                // cleared. Going from Calculated to RegexByName empties DataColumn.Expression.
                // Setting the same type keeps the expression.
                if (value != Typ)
                {
                    Expression = string.Empty;
                    SetInt(Column, "Type", (int)value);
                }
            }
        }

        public int Length
        {
            get
            {
                return GetInt(Column, "Length");
            }

            set
            {
                SetInt(Column, "Length", value);
            }
        }
    }
}
