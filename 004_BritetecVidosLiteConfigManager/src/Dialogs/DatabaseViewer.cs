/*
 * Shows the configuration database as indented XML in one window that is reused.
 * ShowDatabaseViewer creates that window on first use, and the constructor stores itself in
 * m_instance. It then reloads from the given configuration and shows the window. Closing it from
 * the title bar or the Close button only hides it and closes the search dialog, so the same
 * instance and its search state come back next time. Reload reads again from the last
 * configuration passed in.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class DatabaseViewer : System.Windows.Forms.Form
	{
		/// <summary>
		/// Holds the one window, assigned by the constructor and kept because closing only hides
		/// it.
		/// </summary>
		private static DatabaseViewer m_instance;
		private SearchTask m_searchTask;
		/// <summary>
		/// Kept so that Reload can read again from the same source.
		/// </summary>
		private ISystemConfig m_systemConfig;
		private System.Windows.Forms.RichTextBox m_richTextBox;
		private Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button m_buttonReload;
		private Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button m_buttonClose;
		private Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button m_buttonFind;
		private System.ComponentModel.Container components = null;

		private string tr(string text)
		{
			return Britetec.Translator.Translate("DatabaseViewer", text);
		}

		public DatabaseViewer()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
			m_instance = this;

			m_buttonFind.Text   = tr("Find...");
            m_buttonReload.Text = "&Reload";
            m_buttonClose.Text  = "&Close";
            Icon = Britetec.VidosLite.ConfigManager.Icons.IconManager.GetIcon("log");

            // The search works directly on the text box, and HideSelection is false, so found text
            // stays highlighted while the search dialog has focus.
            m_searchTask = new SearchTask(m_richTextBox, new SearchOptions());
            IxdalinDialog.SetStartPosition(this);

            BackColor = ColorScheme.DialogBackgroundColor;
            FormClosing += new FormClosingEventHandler(this_Closing);
            // KeyPreview is set in InitializeComponent, so the form sees key presses before the
            // text box and passes them to the search.
            this.KeyDown += new KeyEventHandler(m_searchTask.OnKeyDown);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabaseViewer));
            this.m_richTextBox = new System.Windows.Forms.RichTextBox();
            this.m_buttonReload = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.m_buttonClose = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.m_buttonFind = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.SuspendLayout();
            // 
            // m_richTextBox
            // 
            this.m_richTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_richTextBox.BackColor = System.Drawing.Color.White;
            this.m_richTextBox.HideSelection = false;
            this.m_richTextBox.Location = new System.Drawing.Point(8, 8);
            this.m_richTextBox.Name = "m_richTextBox";
            this.m_richTextBox.ReadOnly = true;
            this.m_richTextBox.Size = new System.Drawing.Size(704, 288);
            this.m_richTextBox.TabIndex = 0;
            this.m_richTextBox.Text = "";
            // 
            // m_buttonReload
            // 
            this.m_buttonReload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonReload.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonReload.Location = new System.Drawing.Point(560, 304);
            this.m_buttonReload.Name = "m_buttonReload";
            this.m_buttonReload.Size = new System.Drawing.Size(75, 23);
            this.m_buttonReload.TabIndex = 1;
            this.m_buttonReload.Text = "&Reload";
            this.m_buttonReload.Click += new System.EventHandler(this.m_buttonReload_Click);
            // 
            // m_buttonClose
            // 
            this.m_buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonClose.Location = new System.Drawing.Point(640, 304);
            this.m_buttonClose.Name = "m_buttonClose";
            this.m_buttonClose.Size = new System.Drawing.Size(75, 23);
            this.m_buttonClose.TabIndex = 2;
            this.m_buttonClose.Text = "&Close";
            this.m_buttonClose.Click += new System.EventHandler(this.m_buttonClose_Click);
            // 
            // m_buttonFind
            // 
            this.m_buttonFind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonFind.Location = new System.Drawing.Point(479, 304);
            this.m_buttonFind.Name = "m_buttonFind";
            this.m_buttonFind.Size = new System.Drawing.Size(75, 23);
            this.m_buttonFind.TabIndex = 3;
            this.m_buttonFind.Text = "Find...";
            this.m_buttonFind.UseVisualStyleBackColor = true;
            this.m_buttonFind.Click += new System.EventHandler(this.m_buttonFind_Click);
            // 
            // DatabaseViewer
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(720, 334);
            this.Controls.Add(this.m_buttonFind);
            this.Controls.Add(this.m_buttonClose);
            this.Controls.Add(this.m_buttonReload);
            this.Controls.Add(this.m_richTextBox);
            this.KeyPreview = true;
            this.Name = "DatabaseViewer";
            this.Text = "Database Viewer";
            this.ResumeLayout(false);
        }
		#endregion

		#region public interface
		public static void ShowDatabaseViewer(ISystemConfig systemConfig)
		{
			if (m_instance == null)
			{
				// The new object is not stored here, because the constructor has already set
				// m_instance.
				new DatabaseViewer();
			}

			m_instance.LoadCurrentDatabase( systemConfig );

			m_instance.Show();
		}

		public static void HideDatabaseViewer()
		{
			m_instance.Hide();
		}

		#endregion

		#region private helper methods
		private void LoadCurrentDatabase(ISystemConfig systemConfig)
		{
			m_systemConfig = systemConfig;
			// With no configuration, the text and title from the last load stay as they were.
			if (m_systemConfig == null)
			{
				return;
			}

			if (m_systemConfig != null && m_systemConfig.IsDBOpen)
			{
				XmlDocument xmlDoc = new XmlDocument();
				// Reads the value at path "/" and parses it as XML, and LoadXml throws if that
				// text is not well-formed.
				xmlDoc.LoadXml(m_systemConfig.GetValue("/", ""));

				StringWriter sw = new StringWriter();
				XmlTextWriter xmlWriter = new XmlTextWriter(sw);
				// Writing the parsed document back out with indentation turns the raw XML into one
				// element per line for reading.
				xmlWriter.Formatting = Formatting.Indented;
				xmlDoc.Save(xmlWriter);
				xmlWriter.Close();

				// The window title shows the ID of the configuration being viewed.
				this.Text = m_systemConfig.ID;
				m_richTextBox.Text = sw.ToString();
			}
			else
			{
				// When the database is not open, the text is cleared instead of showing stale
				// content.
				m_richTextBox.Clear();
			}
		}
		#endregion

		private void this_Closing(object sender, FormClosingEventArgs e)
		{
			// Application exit, session end and similar closes are let through, and the next
			// ShowDatabaseViewer then creates a new window.
			if (e.CloseReason != CloseReason.UserClosing && e.CloseReason != CloseReason.None)
			{
				m_searchTask.KillSearchDialog();
				m_instance = null;
				return;
			}

			// Cancelling the close keeps the window alive, so the next ShowDatabaseViewer reuses
			// it instead of touching a disposed form.
			e.Cancel = true;
			m_searchTask.KillSearchDialog();
			this.Hide();
		}

		private void m_buttonFind_Click(object sender, System.EventArgs e)
		{
			m_searchTask.ShowSearchDialog();
		}

		private void m_buttonReload_Click(object sender, System.EventArgs e)
		{
			// Uses the configuration stored by the last load, and if that was null nothing
			// changes.
			LoadCurrentDatabase( m_systemConfig );
		}

		private void m_buttonClose_Click(object sender, System.EventArgs e)
		{
			m_searchTask.KillSearchDialog();
			this.Hide();
		}
	}
}
