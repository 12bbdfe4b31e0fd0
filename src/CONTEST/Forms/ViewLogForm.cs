/*
 * Shows log rows in a grid that fills the form, colouring each row by its Status cell and hiding
 * columns that the data table marks. The constructor registers the named "red" and "violet"
 * appearances that the row handler later looks up by name. Bind hands the data to the grid. The
 * layout handler then sets the time format on the parent and child bands and, for a DataView
 * source, hides flagged columns.
 */
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;

namespace CONTEST.Forms
{
	public class ViewLogForm : Form
	{
        private System.ComponentModel.IContainer components;		

        public ViewLogForm()
		{
			InitializeComponent();
            // Hooked after InitializeComponent so that logGrid exists; rows are only initialized
            // once Bind supplies data.
            logGrid.InitializeRow += LogGridInitializeRow;
            // allow the use of rows 3 deep for current + saved operators. 
            logGrid.DisplayLayout.MaxBandDepth = 2;
            
            Infragistics.Win.Appearance red = logGrid.DisplayLayout.Appearances.Add("red");
            red.BackColor = Color.Red;

            Infragistics.Win.Appearance violet = logGrid.DisplayLayout.Appearances.Add("violet");
            violet.BackColor = Color.Violet;
        }

        private void LogGridInitializeRow(object sender, InitializeRowEventArgs e)
        {
            // Empty Status clears any colour, "P" gives violet, and any other non-empty value,
            // such as "X", gives red.
            if (e.Row.Cells["Status"].Text != "")
            {
                if (e.Row.Cells["Status"].Text == "P")
                {
                    e.Row.Appearance = logGrid.DisplayLayout.Appearances["violet"];
                }
                else
                {
                    e.Row.Appearance = logGrid.DisplayLayout.Appearances["red"];
                }
            }
            else
            {
                // Resetting to null keeps a row that is initialized again with an empty Status
                // from keeping its earlier colour.
                e.Row.Appearance = null;
            }
        }

        public void Bind(object v)
        {
            logGrid.DataSource = v;
        }


        private void LogGridInitializeLayout(object sender, InitializeLayoutEventArgs e)
        {
            // make date/time in 24-hour mins/time, as the logs give it.
            e.Layout.Bands[0].Columns["Time"].Format = "HH:mm";
            // Band 1 is indexed directly, so the bound data must have a child band with a "Time"
            // column.
            e.Layout.Bands[1].Columns["Time"].Format = "HH:mm";

            // Only a DataView source gets column hiding; child-band columns are matched by key
            // against the parent table's columns.
            if (logGrid.DataSource is DataView view)
            {
                DataTable t = view.Table;
                foreach (UltraGridBand band in e.Layout.Bands)
                {
                    foreach (UltraGridColumn c in band.Columns)
                    {
                        DataColumn dc = t.Columns[c.Key];
                        if (dc != null)
                        {
                            // The key's presence alone hides the column, whatever value it holds.
                            c.Hidden = dc.ExtendedProperties.ContainsKey("Hidden");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
            this.logGrid = new UltraGrid();
            ((System.ComponentModel.ISupportInitialize)(this.logGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // logGrid
            //
            // fill the size of the control so as to use the extra screen size. 
            this.logGrid.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
            this.logGrid.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
            this.logGrid.Dock = DockStyle.Fill;
            this.logGrid.Location = new Point(0,0);
            this.logGrid.Name = "logGrid";
            this.logGrid.Size = new Size(766,436);
            this.logGrid.TabIndex = 0;
            this.logGrid.Text = "ultraGrid1";
            this.logGrid.InitializeLayout += new InitializeLayoutEventHandler(LogGridInitializeLayout);
            // 
            // ViewLogForm
            // 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(766, 436);
			this.Controls.Add(this.logGrid);
			this.Name = "ViewLogForm";
            this.Text = "Log view";
            ((System.ComponentModel.ISupportInitialize)(this.logGrid)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        private UltraGrid logGrid;
    }
}
