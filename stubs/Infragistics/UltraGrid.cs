// Stand-in for Infragistics' UltraGrid (a commercial grid that no registry serves here):
// only the members that CONTEST calls, built on WinForms' DataGridView. Band 0 is the bound
// list's columns, each further band a child list's (as a DataView's relations give);
// InitializeLayout is raised once bound, InitializeRow for each row as it is shown or changed;
// rows are added by the bound list only.
namespace Infragistics.Win.UltraWinGrid
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Appearance = Infragistics.Win.Appearance;

    public enum AutoFitStyle
    {
        None,
        ResizeAllColumns
    }

    public delegate void InitializeLayoutEventHandler(object sender, InitializeLayoutEventArgs e);

    public delegate void InitializeRowEventHandler(object sender, InitializeRowEventArgs e);

    public class InitializeLayoutEventArgs : EventArgs
    {
        public InitializeLayoutEventArgs(UltraGridLayout layout)
        {
            Layout = layout;
        }

        public UltraGridLayout Layout { get; private set; }
    }

    public class InitializeRowEventArgs : EventArgs
    {
        public InitializeRowEventArgs(UltraGridRow row)
        {
            Row = row;
        }

        public UltraGridRow Row { get; private set; }
    }

    public class UltraGrid : DataGridView
    {
        public UltraGrid()
        {
            DisplayLayout = new UltraGridLayout(this);
            AllowUserToAddRows = false;
        }

        public event InitializeLayoutEventHandler InitializeLayout;

        public event InitializeRowEventHandler InitializeRow;

        public UltraGridLayout DisplayLayout { get; private set; }

        protected override void OnDataBindingComplete(DataGridViewBindingCompleteEventArgs e)
        {
            base.OnDataBindingComplete(e);
            if (e.ListChangedType == ListChangedType.Reset)
            {
                DisplayLayout.Bind(DataSource);
                if (InitializeLayout != null)
                {
                    InitializeLayout(this, new InitializeLayoutEventArgs(DisplayLayout));
                }
            }

            RaiseInitializeRow(0, Rows.Count);
        }

        /// <summary>
        /// In this stub InitializeRow fires each time a row is painted, unlike UltraGrid, which
        /// raises it when a row is first initialized or its data changes.
        /// </summary>
        protected override void OnRowPrePaint(DataGridViewRowPrePaintEventArgs e)
        {
            RaiseInitializeRow(e.RowIndex, 1);
            base.OnRowPrePaint(e);
        }

        private void RaiseInitializeRow(int first, int count)
        {
            for (var i = first; InitializeRow != null && i < first + count && i < Rows.Count; i++)
            {
                InitializeRow(this, new InitializeRowEventArgs(new UltraGridRow(Rows[i])));
            }
        }
    }

    public class UltraGridLayout
    {
        private readonly UltraGrid grid;

        private AutoFitStyle autoFitStyle;

        public UltraGridLayout(UltraGrid grid)
        {
            this.grid = grid;
            MaxBandDepth = 100;
            Appearances = new AppearancesCollection();
            Bands = new List<UltraGridBand>();
        }

        public int MaxBandDepth { get; set; }

        public AppearancesCollection Appearances { get; private set; }

        /// <summary>
        /// Setting CaptionVisible has no effect in this stub, unlike UltraGrid, which uses it to
        /// show or hide the grid's caption.
        /// </summary>
        public DefaultableBoolean CaptionVisible { get; set; }

        public List<UltraGridBand> Bands { get; private set; }

        public AutoFitStyle AutoFitStyle
        {
            get
            {
                return autoFitStyle;
            }

            set
            {
                autoFitStyle = value;
                grid.AutoSizeColumnsMode = value == AutoFitStyle.ResizeAllColumns ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            }
        }

        internal void Bind(object source)
        {
            Bands.Clear();
            var accessors = new List<PropertyDescriptor>();
            while (source != null && Bands.Count < MaxBandDepth)
            {
                var band = new UltraGridBand();
                PropertyDescriptor child = null;
                foreach (PropertyDescriptor p in ListBindingHelper.GetListItemProperties(source, accessors.Count == 0 ? null : accessors.ToArray()))
                {
                    if (typeof(IList).IsAssignableFrom(p.PropertyType))
                    {
                        child = child ?? p;
                    }
                    else
                    {
                        band.Columns.Add(new UltraGridColumn(p.Name, Bands.Count == 0 ? grid.Columns[p.Name] : null));
                    }
                }

                Bands.Add(band);
                if (child == null)
                {
                    break;
                }

                accessors.Add(child);
            }
        }
    }

    public class AppearancesCollection : Dictionary<string, Appearance>
    {
        public Appearance Add(string key)
        {
            var appearance = new Appearance();
            Add(key, appearance);
            return appearance;
        }
    }

    public class UltraGridBand
    {
        public UltraGridBand()
        {
            Columns = new ColumnsCollection();
        }

        public ColumnsCollection Columns { get; private set; }
    }

    public class ColumnsCollection : KeyedCollection<string, UltraGridColumn>
    {
        protected override string GetKeyForItem(UltraGridColumn item)
        {
            return item.Key;
        }
    }

    public class UltraGridColumn
    {
        private readonly DataGridViewColumn column;

        public UltraGridColumn(string key, DataGridViewColumn column)
        {
            Key = key;
            this.column = column;
        }

        public string Key { get; private set; }

        /// <summary>
        /// Columns of any band after the first get no DataGridView column, so setting Format or
        /// Hidden on them does nothing in this stub, whereas UltraGrid applies both to that band's
        /// columns.
        /// </summary>
        public string Format
        {
            set
            {
                if (column != null)
                {
                    column.DefaultCellStyle.Format = value;
                }
            }
        }

        public bool Hidden
        {
            set
            {
                if (column != null)
                {
                    column.Visible = !value;
                }
            }
        }
    }

    public class UltraGridRow
    {
        private readonly DataGridViewRow row;

        public UltraGridRow(DataGridViewRow row)
        {
            this.row = row;
            Cells = new CellsCollection(row);
        }

        public CellsCollection Cells { get; private set; }

        public Appearance Appearance
        {
            set
            {
                // Only the appearance's back color reaches the row in this stub, while UltraGrid
                // also applies its other settings, such as fore color and font.
                row.DefaultCellStyle.BackColor = value == null ? Color.Empty : value.BackColor;
            }
        }
    }

    public class CellsCollection
    {
        private readonly DataGridViewRow row;

        public CellsCollection(DataGridViewRow row)
        {
            this.row = row;
        }

        public UltraGridCell this[string key]
        {
            get
            {
                return new UltraGridCell(row.Cells[key]);
            }
        }
    }

    public class UltraGridCell
    {
        private readonly DataGridViewCell cell;

        public UltraGridCell(DataGridViewCell cell)
        {
            this.cell = cell;
        }

        public string Text
        {
            get
            {
                return Convert.ToString(cell.FormattedValue);
            }
        }
    }
}
