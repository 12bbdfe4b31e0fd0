/*
 * Shows every column of a loaded XSD schema as one row of an editable table and writes edits back
 * into that schema. Setting XsdFile reads the schema into the private ds and adds a row per
 * column, filled from the column's extended properties. Each row change passes through
 * OnRowChanging, which copies differing values onto the column through CalcProperty and raises
 * OnExpressionChanged. GetMapper groups the tagged columns for reading logs, and XsdSchema or
 * SaveXsd return the edited schema. ds stays null until XsdFile has been set.
 */
namespace CONTEST.Model
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    public class CalcPropertyContainer : DataTable
    {
        private DataSet ds;

        private string file;

        public delegate void ExpressionChangedDelegate(string table, string column, string expression);

        public event ExpressionChangedDelegate OnExpressionChanged;

        /// <summary>
        /// Takes the first run of digits in the Expression of the row whose Column is "DupeRule",
        /// so "within 30 min" gives 30. With no such row the result is 0. An Expression without
        /// digits leaves the group empty, and int.Parse then throws a FormatException.
        /// </summary>
        public int DupeTime
        {
            get
            {
                foreach (DataRow r in Rows)
                {
                    if (r["Column"].ToString() == "DupeRule")
                    {
                        var x = r["Expression"].ToString();
                        var xRegEx = new System.Text.RegularExpressions.Regex("(?<dupe>\\d+)");
                        var m = xRegEx.Match(x);
                        return int.Parse(m.Groups["dupe"].ToString());
                    }
                }

                return 0;
            }
        }

        public string CodePage
        {
            get
            {
                return "windows-1251";
            }
        }

        public CalcPropertyContainer()
        {
            Columns.Add("Table", typeof(string));
            Columns.Add("Column", typeof(string));
            Columns.Add("Expression", typeof(string));
            Columns.Add("Hidden", typeof(bool));
            Columns.Add("Tag", typeof(string));
            Columns.Add("Position", typeof(int));
            Columns.Add("Length", typeof(int));
            Columns.Add("Format", typeof(string));
            // Type may not be null, so every added row must carry a type number.
            var c = Columns.Add("Type", typeof(int));
            c.DefaultValue = false;
            c.AllowDBNull = false;
        }

        /// <summary>
        /// Builds Tag -&gt; table name -&gt; columns and skips columns without a Tag. A log line
        /// starting with a Tag is later split into a row of each table listed under it, using the
        /// listed columns in schema order.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<CalcProperty>>> GetMapper()
        {
            var result = new Dictionary<string, Dictionary<string, List<CalcProperty>>>();

            foreach (DataTable t in ds.Tables)
            {
                foreach (DataColumn c in t.Columns)
                {
                    var p = new CalcProperty(c);
                    if (string.IsNullOrEmpty(p.Tag))
                    {
                        continue;
                    }

                    if (!result.ContainsKey(p.Tag))
                    {
                        result.Add(p.Tag, new Dictionary<string, List<CalcProperty>>());
                    }

                    if (!result[p.Tag].ContainsKey(t.TableName))
                    {
                        result[p.Tag].Add(t.TableName, new List<CalcProperty>());
                    }

                    result[p.Tag][t.TableName].Add(p);
                }
            }

            return result;
        }

        /// <summary>
        /// Type is applied first because changing it blanks Expression and moves where the
        /// expression is kept. Expression is then compared against the store for the new type. A
        /// DBNull Tag or Format reads as an empty string, which differs from a missing entry
        /// (null), so an empty entry gets written. This also runs for each row that XsdFile adds.
        /// </summary>
        protected override void OnRowChanging(DataRowChangeEventArgs e)
        {
            DataRow row = e.Row;
            var oldExpression = string.Empty;

            try
            {
                DataColumn c = ds.Tables[row["Table"].ToString()].Columns[row["Column"].ToString()];
                var p = new CalcProperty(c);
                oldExpression = c.Expression;

                if ((int)row["Type"] != (int)p.Typ)
                {
                    p.Typ = (CalcProperty.Types)row["Type"];
                }
                
                if (row["Expression"].ToString() != p.Expression)
                {
                    p.Expression = row["Expression"].ToString();
                    // A successful expression write clears the error left by an earlier failed
                    // one.
                    row.ClearErrors();
                }

                if ((bool)row["Hidden"] != p.Hidden)
                {
                    p.Hidden = (bool)row["Hidden"];
                }

                if ((int)row["Position"] != p.Position)
                {
                    p.Position = (int)row["Position"];
                }

                if ((int)row["Length"] != p.Length)
                {
                    p.Length = (int)row["Length"];
                }

                if (row["Format"].ToString() != p.Format)
                {
                    p.Format = row["Format"].ToString();
                }

                if (row["Tag"].ToString() != p.Tag)
                {
                    p.Tag = row["Tag"].ToString();
                }

                if (this.OnExpressionChanged != null)
                {
                    this.OnExpressionChanged(row["Table"].ToString(), row["Column"].ToString(), row["Expression"].ToString());
                }
            }
            catch (Exception ex)
            {
                // An exception, such as one from an invalid computed expression, is recorded on
                // the row's Expression cell and the column's previous DataColumn.Expression is put
                // back. The row change itself still goes ahead.
                row.SetColumnError("Expression", ex.Message);
                ds.Tables[row["Table"].ToString()].Columns[row["Column"].ToString()].Expression = oldExpression;
            }

            base.OnRowChanging(e);
        }

        public string XsdSchema
        {
            get
            {
                return ds.GetXmlSchema();
            }
        }

        public void SaveXsd(string fileName)
        {
            ds.WriteXmlSchema(fileName);
        }

        public string XsdFile
        {
            get
            {
                return file;
            }

            set
            {
                try
                {
                    // A fresh DataSet replaces the previous schema. If reading fails, the rows are
                    // cleared and file keeps its old value.
                    ds = new DataSet();
                    ds.ReadXmlSchema(value);
                    Clear();
                    foreach (DataTable t in ds.Tables)
                    {
                        foreach (DataColumn c in t.Columns)
                        {
                            var e = c.Expression;

                            CalcProperty.Types? extendType = null;
                            if (c.ExtendedProperties.ContainsKey("Type"))
                            {
                                extendType = (CalcProperty.Types)int.Parse(c.ExtendedProperties["Type"].ToString());
                            }

                            // For regex types the pattern sits in the "Expression" extended
                            // property, so it is shown instead of DataColumn.Expression.
                            if (extendType == CalcProperty.Types.RegexById || extendType == CalcProperty.Types.RegexByName || extendType == CalcProperty.Types.RegExAppended)
                            {
                                if (c.ExtendedProperties.ContainsKey("Expression"))
                                {
                                    e = c.ExtendedProperties["Expression"].ToString();
                                }
                            }

                            // Values follow the column order set in the constructor. A missing Tag
                            // or Format becomes DBNull, and a missing Position, Length or Type
                            // becomes 0.
                            Rows.Add(new object[] { 
                                    c.Table.TableName, 
                                    c.ColumnName, 
                                    e, 
                                    c.ExtendedProperties.ContainsKey("Hidden"), 
                                    c.ExtendedProperties.ContainsKey("Tag") ? c.ExtendedProperties["Tag"] : DBNull.Value,
                                    c.ExtendedProperties.ContainsKey("Position") ? int.Parse(c.ExtendedProperties["Position"].ToString()) : 0, 
                                    c.ExtendedProperties.ContainsKey("Length") ? int.Parse(c.ExtendedProperties["Length"].ToString()) : 0, 
                                    c.ExtendedProperties.ContainsKey("Format") ? c.ExtendedProperties["Format"] : DBNull.Value,
                                    c.ExtendedProperties.ContainsKey("Type") ? int.Parse(c.ExtendedProperties["Type"].ToString()) : 0 });
                        }
                    }

                    file = value;
                }
                catch (Exception)
                {
                    Clear();
                }
            }
        }
    }
}
