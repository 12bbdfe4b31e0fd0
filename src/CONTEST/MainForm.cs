/*
 * Runs the contest-log checker window. Rules loaded from an .xsd file fill the upper grid. Logs
 * found in a watched folder are read into a ContestDataSet, whose Qso table fills the lower grid
 * through a DataTableProxy. OpenConfiguration must succeed first, because it creates the rules and
 * the data set that every other action reads; until then only the open button is enabled. Each
 * file the watcher reports is read into the current set with grid notices held back until the read
 * ends, and editing a calculated rule pushes its expression into the matching column.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using CONTEST.Forms;
using CONTEST.Model;
using CONTEST.Utilities;
using Infragistics.Win.UltraWinGrid;
using Utilities;

namespace CONTEST
{
    public class MainForm : Form
    {
        /// <summary>
        /// Raises OnFileChanged with a path for each matching file once Run is set to true.
        /// </summary>
        private readonly FolderWatcher watcher = new FolderWatcher();

        private CalcPropertyContainer rules;

        /// <summary>
        /// Replaced as a whole by NewDataSet, so a read already holding the old instance finishes
        /// on that detached set.
        /// </summary>
        private ContestDataSet data;

        private DataTableProxy proxy;

        public MainForm()
        {
            InitializeComponent();
            watcher.OnFileChanged += WatcherFileChanged;
            foreach (ToolStripItem item in toolStrip.Items)
            {
                // Until a configuration is loaded, rules and data are null, so only the open
                // button may act.
                item.Enabled = item == openButton;
            }
        }

        public void OpenConfiguration(string file)
        {
            var container = new CalcPropertyContainer { XsdFile = file };
            // The load counts as failed when XsdFile does not read back as the path just assigned;
            // the current rules and data are then left as they were.
            if (container.XsdFile != file)
            {
                MessageBox.Show(this, "Cannot read the configuration " + file, Text);
                return;
            }

            rules = container;
            rules.OnExpressionChanged += RulesExpressionChanged;
            rulesGrid.DataSource = rules;
            // Builds a fresh data set from the new schema, which drops every QSO read under the
            // previous configuration.
            NewDataSet();
            foreach (ToolStripItem item in toolStrip.Items)
            {
                item.Enabled = true;
            }
        }

        public void SaveConfiguration(string file)
        {
            rules.SaveXsd(file);
        }

        public void WatchFolder(string folder)
        {
            // Path and extension are set before Run, so the watcher starts on this folder and
            // reports only .log files.
            watcher.FolderPath = folder;
            watcher.Extension = ".log";
            watcher.Run = true;
        }

        public void Check()
        {
            // Discards every QSO read so far and starts the watcher again, so every log is read
            // anew under the current rules.
            NewDataSet();
            watcher.Run = true;
        }

        public void SaveLogs(string folder)
        {
            // The rules' code page picks the encoding, the same one used when the logs were read.
            data.SaveLogs(folder, Encoding.GetEncoding(rules.CodePage));
        }

        public void Export(string file)
        {
            ExcelExporter.Export(qsoGrid, file);
        }

        public void ViewLog()
        {
            var form = new ViewLogForm();
            form.Bind(new DataView(data.Tables["Qso"]));
            form.Show(this);
        }

        private void NewDataSet()
        {
            data = new ContestDataSet { XsdSchema = rules.XsdSchema, DupeTime = rules.DupeTime };
            BindQsos();
        }

        private void BindQsos()
        {
            proxy = new DataTableProxy(data.Tables["Qso"].DefaultView, this);
            qsoGrid.DataSource = proxy;
        }

        private void WatcherFileChanged(string file)
        {
            // Local copies, so the read and its flush use one set and one proxy even if NewDataSet
            // replaces the fields meanwhile.
            var set = data;
            var view = proxy;
            // Holds the proxy's change notices during the read; the finally block releases and
            // flushes them even when ReadLog throws.
            view.IsUpdating = true;
            try
            {
                set.ReadLog(file, rules.GetMapper(), Encoding.GetEncoding(rules.CodePage));
            }
            finally
            {
                view.IsUpdating = false;
                view.Flush();
            }
        }

        private void RulesExpressionChanged(string table, string column, string expression)
        {
            var c = data.Tables[table].Columns[column];
            // Only a column whose rule type is Calculated takes the expression; a missing column
            // or any other type is ignored. Rebinding afterwards shows the recomputed values.
            if (c != null && new CalcProperty(c).Typ == CalcProperty.Types.Calculated)
            {
                c.Expression = expression;
                BindQsos();
            }
        }

        private void Ask(FileDialog dialog, Action<string> job)
        {
            // The dialog passed in is disposed here whether or not the user confirms, and job runs
            // only on OK.
            using (dialog)
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    job(dialog.FileName);
                }
            }
        }

        private void AskFolder(string description, Action<string> job)
        {
            using (var dialog = new FolderBrowserDialog { Description = description })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    job(dialog.SelectedPath);
                }
            }
        }

        private void OpenButtonClick(object sender, EventArgs e)
        {
            Ask(new OpenFileDialog { Filter = "Check configuration (*.xsd)|*.xsd" }, OpenConfiguration);
        }

        private void SaveButtonClick(object sender, EventArgs e)
        {
            // Writes back to the file the configuration was opened from.
            SaveConfiguration(rules.XsdFile);
        }

        private void SaveAsButtonClick(object sender, EventArgs e)
        {
            Ask(new SaveFileDialog { Filter = "Check configuration (*.xsd)|*.xsd" }, SaveConfiguration);
        }

        private void FolderButtonClick(object sender, EventArgs e)
        {
            AskFolder("The folder of the Cabrillo logs (*.log)", WatchFolder);
        }

        private void CheckButtonClick(object sender, EventArgs e)
        {
            Check();
        }

        private void SaveLogsButtonClick(object sender, EventArgs e)
        {
            AskFolder("The folder for the checked logs (*.chk)", SaveLogs);
        }

        private void ExportButtonClick(object sender, EventArgs e)
        {
            Ask(new SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" }, Export);
        }

        private void ViewLogButtonClick(object sender, EventArgs e)
        {
            ViewLog();
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// viewLogButton is the only button without an image. The horizontal split puts the rules
        /// grid above the read-only QSO grid.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip = new ToolStrip();
            this.openButton = new ToolStripButton("Open configuration", Properties.Resources.Generic_Document, OpenButtonClick);
            this.saveButton = new ToolStripButton("Save configuration", Properties.Resources.SaveHH, SaveButtonClick);
            this.saveAsButton = new ToolStripButton("Save configuration as", Properties.Resources.SaveAsHH, SaveAsButtonClick);
            this.folderButton = new ToolStripButton("Logs folder", Properties.Resources.Network, FolderButtonClick);
            this.checkButton = new ToolStripButton("Check", Properties.Resources.Calculator, CheckButtonClick);
            this.saveLogsButton = new ToolStripButton("Save checked logs", Properties.Resources.FloppyDisk, SaveLogsButtonClick);
            this.exportButton = new ToolStripButton("Export to Excel", Properties.Resources.copy, ExportButtonClick);
            this.viewLogButton = new ToolStripButton("View log", null, ViewLogButtonClick);
            this.split = new SplitContainer();
            this.rulesGrid = new UltraGrid();
            this.qsoGrid = new UltraGrid();
            ((System.ComponentModel.ISupportInitialize)(this.rulesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.qsoGrid)).BeginInit();
            this.split.Panel1.SuspendLayout();
            this.split.Panel2.SuspendLayout();
            this.split.SuspendLayout();
            this.SuspendLayout();
            //
            // toolStrip
            //
            this.toolStrip.Items.AddRange(new ToolStripItem[] { this.openButton, this.saveButton, this.saveAsButton, this.folderButton, this.checkButton, this.saveLogsButton, this.exportButton, this.viewLogButton });
            this.toolStrip.Name = "toolStrip";
            //
            // split
            //
            this.split.Dock = DockStyle.Fill;
            this.split.Orientation = Orientation.Horizontal;
            this.split.Name = "split";
            this.split.Panel1.Controls.Add(this.rulesGrid);
            this.split.Panel2.Controls.Add(this.qsoGrid);
            this.split.SplitterDistance = 200;
            //
            // rulesGrid
            //
            this.rulesGrid.DisplayLayout.AutoFitStyle = AutoFitStyle.ResizeAllColumns;
            this.rulesGrid.Dock = DockStyle.Fill;
            this.rulesGrid.Name = "rulesGrid";
            //
            // qsoGrid
            //
            this.qsoGrid.DisplayLayout.AutoFitStyle = AutoFitStyle.ResizeAllColumns;
            this.qsoGrid.Dock = DockStyle.Fill;
            this.qsoGrid.Name = "qsoGrid";
            this.qsoGrid.ReadOnly = true;
            //
            // MainForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1100, 700);
            this.Controls.Add(this.split);
            this.Controls.Add(this.toolStrip);
            this.Name = "MainForm";
            this.Text = "CONTEST";
            ((System.ComponentModel.ISupportInitialize)(this.rulesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.qsoGrid)).EndInit();
            this.split.Panel1.ResumeLayout(false);
            this.split.Panel2.ResumeLayout(false);
            this.split.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private ToolStrip toolStrip;
        private ToolStripButton openButton;
        private ToolStripButton saveButton;
        private ToolStripButton saveAsButton;
        private ToolStripButton folderButton;
        private ToolStripButton checkButton;
        private ToolStripButton saveLogsButton;
        private ToolStripButton exportButton;
        private ToolStripButton viewLogButton;
        private SplitContainer split;
        private UltraGrid rulesGrid;
        private UltraGrid qsoGrid;
    }
}
