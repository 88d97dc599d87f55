/*
 * Dialog listing configuration differences for one device in a read-only grid with three columns:
 * setting name, value in revision A and value in revision B, the last two headed by the revision
 * labels passed in. The constructor builds the designer controls, applies icon and colours, then
 * calls Init, which adds the columns and fills one row per ConfigDiffrence.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public class DiffrencesView : IxdalinForm
    {

        private System.ComponentModel.IContainer components;
        private DiffrenceView2.DiffrenceGrid m_gridView;

        /// <summary>
        /// Every caption goes through this with the DiffrencesView context.
        /// </summary>
        private string tr(string text) { return Translator.Translate("DiffrencesView", text); }

        public DiffrencesView(string urlID, List<ConfigDiffrence> diff, string revA, string revB)
        {
            // Must run first: it creates m_gridView, which Init uses.
            InitializeComponent();
            this.Icon = IconManager.CmIcon;
            this.BackColor = ColorScheme.DialogBackgroundColor;
            Init(urlID, diff, revA, revB);
        }

        /// <summary>
        /// Each call appends three more columns and another set of rows, so a second call on the
        /// same form leaves six columns. The title is the translated prefix, which ends in a space,
        /// followed by urlID.
        /// </summary>
        public void Init(string urlID, List<ConfigDiffrence> diff, string revA, string revB)
        {
            Text = tr("Backup differences ") + urlID;
            var col = new DataGridViewTextBoxColumn();
            col.HeaderText = tr("Setting");
            col.Name = "Setting";
            col.ReadOnly = true;
            col.Width = 300;
            m_gridView.Columns.Add(col);

            col = new DataGridViewTextBoxColumn();
            col.HeaderText = revA;
            col.Name = "Old";
            col.ReadOnly = true;
            col.Width = 200;
            m_gridView.Columns.Add(col);

            col = new DataGridViewTextBoxColumn();
            col.HeaderText = revB;
            col.Name = "New";
            col.ReadOnly = true;
            col.Width = 200;
            m_gridView.Columns.Add(col);

            FillDiffrences(diff);
        }

        /// <summary>
        /// One cell per column is created before the first three are filled, so the grid needs at
        /// least three columns, as Init provides; an empty list leaves the grid empty, and a null
        /// list throws.
        /// </summary>
        private void FillDiffrences(List<ConfigDiffrence> diffrences)
        {
            foreach (var pair in diffrences)
            {
                var row = new DataGridViewRow();

                for (int i = 0; i < m_gridView.ColumnCount; i++)
                {
                    var cell = new DataGridViewTextBoxCell();
                    row.Cells.Add(cell);
                }

                row.Cells[0].Value = pair.Name;
                row.Cells[1].Value = pair.ValueRevA;
                row.Cells[2].Value = pair.ValueRevB;

                m_gridView.Rows.Add(row);
            }
        }

        /// <summary>
        /// Frees the designer components before the base form disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_gridView = new DiffrenceView2.DiffrenceGrid();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
            this.SuspendLayout();
            // 
            // m_gridView
            // 
            this.m_gridView.AllowUserToAddRows = false;
            this.m_gridView.AllowUserToDeleteRows = false;
            this.m_gridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_gridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_gridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.m_gridView.Location = new System.Drawing.Point(0, 0);
            this.m_gridView.Name = "m_gridView";
            this.m_gridView.RowHeadersVisible = false;
            this.m_gridView.Size = new System.Drawing.Size(784, 561);
            this.m_gridView.TabIndex = 0;
            // 
            // DiffrencesView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.m_gridView);
            this.Name = "DiffrencesView";
            this.Text = "Diff";
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
