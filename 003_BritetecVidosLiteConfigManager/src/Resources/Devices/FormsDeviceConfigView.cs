using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Settings;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
	/// <summary>
	/// Class defines a view object with properties for setting device configurations
	/// </summary>
	public class FormsDeviceConfigView : DeviceConfigView, IFormsConfigView
	{
		// navigation tool strip
		DynToolStrip m_navMenu;
		// panel holding the tab pages
		System.Windows.Forms.Panel m_tabPagePanel;
		// content panel
		System.Windows.Forms.Panel Panel;
		// system monitor widget shown beside the navigation menu
		Controls.DevSysMonitorControl m_devSysMonitorControl;


		/// <summary>
		/// Gets or sets is view active or not
		/// </summary>
		public override bool ActiveView
		{
			get
			{
				return base.ActiveView;
			}
			set
			{
				base.ActiveView = value;
				//here the window main menu configuration
				if (value)
				{
					//windows main menu configuration
					if (GlobalState.Instance.MainWindow != null)
					{
						GlobalState.Instance.MainWindow.SetSaveButtonState(m_saveEnabled);
					}
					FormsControl.Show();
				}
				else
				{
					FormsControl.Hide();
				}
			}
		}

		/// <summary>
		/// real time system monitor widget type control
		/// </summary>
		public override Controls.DevSysMonitorControl DevSysMonitorControl
		{
			get
			{
				if (TopMenu.TopMenuControl != null)
				{
					return TopMenu.TopMenuControl.m_devSysMonitorControl;
				}
				else
				{
					return m_devSysMonitorControl;
				}
			}
		}

		// Accessor for content panel
		public Panel FormsControl
		{
			get
			{
				return Panel;
			}
		}

		/// <summary>
		/// Called to turn full screen mode on or off.  In full screen mode the navigation menu is hidden if it has no items.
		/// </summary>
		public bool FullScreenMode
		{
			set
			{
				if (FormsControl.InvokeRequired)
				{ 
					FormsControl.BeginInvoke(new System.Action(() => FullScreenMode = value));
					return;
				}
				else
				{
					int navMenuItemsCount = m_navMenu?.Items.Count ?? 0;
					bool enableNavMenu = navMenuItemsCount > 0 || !value;
					if (m_navMenu != null)
						m_navMenu.Visible = enableNavMenu;
					if (m_devSysMonitorControl != null)
						m_devSysMonitorControl.Visible = enableNavMenu;

					LayoutPanel();
				}
			}
		}

		protected string tr(string text)
		{
			return Britetec.Translator.Translate("DeviceConfigView", text);
		}

		#region Construction/Destruction
		public FormsDeviceConfigView(ResourceView resourceView)
			:base(resourceView)
		{
			//
			// m_tabContainer
			//
			Panel = new NonScalingPanel();
			Panel.SuspendLayout();
			Panel.Dock = System.Windows.Forms.DockStyle.Fill;
			Panel.AutoScroll = false;
			Panel.ForeColor = System.Drawing.SystemColors.ControlText;
			Panel.Location = new System.Drawing.Point(0, 0);
			Panel.Padding = new System.Windows.Forms.Padding(0);
			Panel.Margin = new System.Windows.Forms.Padding(0);
			Panel.Name = "m_tabContainer";
			Panel.Size = new System.Drawing.Size(800, 712);
			Panel.TabIndex = 1;
			Panel.BackColor = ColorScheme.TabPageBackgroundColor;
			Panel.Tag = this;

			//
			// m_headerPanel
			//
			FormsDynTabControl dynTabControl = m_dynTabControl as FormsDynTabControl;

			// Initialize toolstrip
			m_navMenu = new DynToolStrip();
			m_navMenu.Location = new System.Drawing.Point(0, 0);
			m_navMenu.Name = "m_dynToolStrip";
			m_navMenu.TabIndex = 0;
			m_navMenu.Text = "";

			m_navMenu.ButtonChecked += new ButtonCheckedEvent(dynTabControl.SelectGroup);
			m_navMenu.ButtonSelecting += new System.ComponentModel.CancelEventHandler(OnBeforeSelectGroup);

			m_navMenu.Margin = new Padding(0);
			m_navMenu.Padding = new Padding(0);

			if (TopMenu.TopMenuControl == null)
			{
				m_navMenu.Dock = DockStyle.None;
				m_navMenu.Anchor = AnchorStyles.Left | AnchorStyles.Top;

				m_devSysMonitorControl = new DevSysMonitorControl(CustomBorder.BorderStyleEn.None, true, true, true, WinUtil.REM_3_0);
				m_devSysMonitorControl.MaximumSize = new Size(WinUtil.REM(200), WinUtil.REM_3_0);
				m_devSysMonitorControl.Location = new System.Drawing.Point(Panel.Width - m_devSysMonitorControl.Width, 0);
				m_devSysMonitorControl.Padding = new Padding(0);
				m_devSysMonitorControl.Anchor = AnchorStyles.Top | AnchorStyles.Right;

				m_devSysMonitorControl.BackColor = IxdalinColors.IxdalinWhite;
				m_devSysMonitorControl.SizeChanged += new System.EventHandler(Panel_SizeChanged);
				Panel.SizeChanged += new System.EventHandler(Panel_SizeChanged);
			}
			else
			{
				m_navMenu.Dock = DockStyle.Top;
			}
			Panel_SizeChanged(Panel, new System.EventArgs());

			//
			// m_tabContainer
			//
			m_tabPagePanel = new System.Windows.Forms.Panel();
			m_tabPagePanel.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right |
							 System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Top;
			m_tabPagePanel.AutoScroll = true;
			m_tabPagePanel.Location = new System.Drawing.Point(0, m_navMenu.Bottom);
			m_tabPagePanel.Padding = new System.Windows.Forms.Padding(WinUtil.REM_0_75, WinUtil.REM_0_75, WinUtil.REM_0_75, 0);
			m_tabPagePanel.Margin = new System.Windows.Forms.Padding(0);
			m_tabPagePanel.Name = "m_tabContainer";

			LayoutPanel();

			m_tabPagePanel.TabIndex = 1;
			m_tabPagePanel.BackColor = ColorScheme.DeviceConfigViewTabBackground;

			// Add Control
			dynTabControl.FormsControl.Top = 0;
			dynTabControl.FormsControl.Left = 0;
			dynTabControl.FormsControl.Dock = DockStyle.Fill;
			dynTabControl.ToolStrip = m_navMenu;
			dynTabControl.groupChanged += m_navMenu.CheckButton;
			dynTabControl.groupMapChanged += OnGroupMapChanged;
			m_tabPagePanel.Controls.Add(dynTabControl.FormsControl);

			Panel.Controls.Add(m_tabPagePanel);
			Panel.Controls.Add(m_navMenu);
			if (m_devSysMonitorControl != null)
			{
				Panel.Controls.Add(m_devSysMonitorControl);
				m_devSysMonitorControl.BringToFront();
			}

			resourceView.selectedTargetChanged += new SelectedTargetChangedEvent(this.SelectedTargetsChanged);
			resourceView.freeze += new FreezeEvent(this.OnFreeze);
			resourceView.deviceStatusChanged += new Device.StatusChangedEvent(this.DeviceStatusChanged);
			Panel.ResumeLayout(false);

			// Load config into view
			ConfigXmlCollections.ConfigXmlCollectionFactory.Instance.Load(ConfigXmlCollections.CollectionType.Devices, false, (config) =>
			{
				this.OnConfigCreated(false);
			});
		
			InitDynLayout();
		}

		void OnBeforeSelectGroup(object sender, System.ComponentModel.CancelEventArgs eventArgs)
		{
			ToolStripButton button = (ToolStripButton)sender;
			if (button == null || m_dynTabControl == null || m_dynTabControl.SelectedPage == null || m_navMenu == null)
			{
				return;
			}
			var selectPage = new System.Action(() =>
			{
				try
				{
					button?.PerformClick();
				}
				catch (System.ObjectDisposedException)
				{
					// when toolstrip is disposed because of rebuilding dyn tab control we can't do anything
				}
			});
			var beforeUnload = m_dynTabControl.SelectedPage.DynControls.Where(c => c is IDynBeforeUnload).Cast<IDynBeforeUnload>().FirstOrDefault(c => c.IsBeforeUnloadSupported);
			if (beforeUnload != null)
			{
				var ev = new System.ComponentModel.CancelEventArgs();
				beforeUnload.OnBeforeUnload(ev, () =>
				{
					// PerformClick won't work directly because a second toolstrip switch resets the button,
					// so it is called later on the GUI thread
					m_navMenu.BeginInvoke(selectPage);
				});
				if (ev.Cancel)
				{
					eventArgs.Cancel = true;
				}
			}
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion

		/// <summary>
		/// Configuration was changed
		/// </summary>
		/// <param name="enabled"></param>
		public override void SaveButtonEnabled(bool enabled)
		{
			base.SaveButtonEnabled(enabled);

			if (GlobalState.Instance.MainWindow != null)
			{
				GlobalState.Instance.MainWindow.SetSaveButtonState(enabled);
			}
		}

		/// <summary>
		/// The plugin knows that it is time to release all of its object
		/// references.  This indirectly releases the device being viewed 
		/// so that a new connection can be made to the device.
		/// </summary>
		public override void Shutdown()
		{
			if (m_navMenu != null && m_dynTabControl != null)
			{
				m_navMenu.Clear();
				m_navMenu.ButtonChecked -= m_dynTabControl.SelectGroup;
				m_navMenu.ButtonSelecting -= OnBeforeSelectGroup;
			}

			if (m_resourceView != null)
			{
				m_resourceView.selectedTargetChanged -= new SelectedTargetChangedEvent(SelectedTargetsChanged);
				m_resourceView.freeze -= new FreezeEvent(OnFreeze);
				m_resourceView.deviceStatusChanged -= new Device.StatusChangedEvent(DeviceStatusChanged);
			}

			base.Shutdown();

			if (DevSysMonitorControl != null)
			{
				DevSysMonitorControl.SizeChanged -= new EventHandler(Panel_SizeChanged);
				DevSysMonitorControl.ReleaseDevice();
			}
			if (Panel != null)
			{
				Panel.SizeChanged -= new EventHandler(Panel_SizeChanged);
			}
		}

		protected override void SwitchDevSysMonitorControl(bool start)
		{
			if (MainStartup.m_library)
			{
				return;
			}

			if (start)
			{
				if (!Settings.Settings.SuspendDevSysMonitor)
				{
					DevSysMonitorControl?.Start();
				}
			}
			else
			{
				DevSysMonitorControl?.Stop();
			}
		}

		#region Base Class Implementation
		protected override System.Windows.Forms.Control GetTabControl()
		{
			System.Windows.Forms.Control tabControl = null;
			if (m_dynTabControl != null
				&& m_dynTabControl is FormsDynTabControl
				&& (m_dynTabControl as FormsDynTabControl).FormsControl != null)
				tabControl = (m_dynTabControl as FormsDynTabControl).FormsControl;

			return tabControl;
		}

		protected override void OnConfigCreated(bool isReload)
		{
			System.Action create = () => base.OnConfigCreated(isReload);

			//Parent may not be created at this time. We do not create UI in scopes parent is created.
			//Therefore we wait until it is created.
			if (this.FormsControl.Parent == null)
			{
				System.EventHandler parentChanged = null;
				parentChanged = new System.EventHandler((sender, e) =>
				{
					FormsControl.ParentChanged -= parentChanged;
					OnConfigCreated(isReload);
				});

				this.FormsControl.ParentChanged += parentChanged;
			}
			else if (!this.FormsControl.Parent.IsHandleCreated) // The parent is not created yet. We need to wait until it has been created.
			{
				Control parent = this.FormsControl.Parent;
				System.EventHandler handleCreated = null;
				handleCreated = new System.EventHandler((sender, e) =>
				{
					parent.HandleCreated -= handleCreated;
					// Check if the dynamic control is on the GUI thread.
					// Prevent cross thread invokation.
					this.FormsControl.BeginInvoke(new System.Action(() =>
					{
						this.OnConfigCreated(isReload);
					}));
				});

				parent.HandleCreated += handleCreated;
			}
			else
			{
				//Execute it on the GUI thread
				FormsControl.Parent.BeginInvoke(create);
			}
		}

		public override void UpdateHeadControls(Britetec.VidosLite.ConfigManager.DynLayout.IIoTarget targets)
		{
			if (DevSysMonitorControl == null)
			{
				return;
			}

			if (DevSysMonitorControl.InvokeRequired)
			{
				DevSysMonitorControl.BeginInvoke(new System.Action(() => UpdateHeadControls(targets)));
				return;
			}

			base.UpdateHeadControls(targets);

			DevSysMonitorControl.ReleaseDevice();
			var devs = targets.Devices;
			if (devs.Count() >= 0 && devs.Count() < 100)
			{
				DevSysMonitorControl.SetDevice(devs);
				SwitchDevSysMonitorControl(true);
			}

			Panel_SizeChanged(this, new System.EventArgs());
		}

		protected override void InitDynLayoutUpadeSystemMonitor()
		{
			if (DevSysMonitorControl == null)
			{
				return;
			}

			DevSysMonitorControl.ReleaseDevice();
			var devs = m_resourceView.Targets.Devices;
			if (devs.Count() >= 0 && devs.Count() < 100)
			{
				DevSysMonitorControl.SetDevice(devs);
				SwitchDevSysMonitorControl(true);
			}

			Panel_SizeChanged(this, new System.EventArgs());
		}

		/// <summary>
		/// Called to do layout that does not depend on the contents of the floating control
		/// panels.  Thus, this is called once when the View is constructed and never again.
		/// </summary>
		public override void InitDynLayout()
		{
			Highlight(HighlightMode.ConfigDifferences, null);
			base.InitDynLayout();
		}

		protected override void CreateDynTabControl()
		{
			m_dynTabControl = new FormsDynTabControl(m_resourceView, this);
		}

		protected override List<string> SetConfigXml(ConfigXmlCollections.ConfigXml configXml)
		{
			List<string> groups = base.SetConfigXml(configXml);

			if (m_navMenu != null)
			{
				m_navMenu.Clear();
				m_navMenu.AddButtons(groups);
			}

			DoLayout(groups.Count);
			return groups;
		}

		private void OnGroupMapChanged(IEnumerable<string> obj)
		{
			m_navMenu?.SetVisibleButtons(obj);
			DoLayout(obj.Count());
		}

		private void DoLayout(int pageGroupsCount)
		{
			LayoutPanel();
		}

		/// <summary>
		/// Overridable function used to update navigation layout.
		/// </summary>
		protected override void UpdateHeaderLayout()
		{
			if (m_navMenu != null)
			{
				DoLayout(m_navMenu.ButtonsCount);
			}
		}
		#endregion

		public void Highlight(HighlightMode mode, IEnumerable<string> controls = null)
		{
			FormsDynTabControl dynTabControl = m_dynTabControl as FormsDynTabControl;
			List<string> groups = new List<string>();
			List<string> tabs = new List<string>();

			if (dynTabControl == null)
			{
				return;
			}

			if (controls == null)
			{
				controls = Enumerable.Empty<string>();
			}

			if (controls.Count() > 0 && dynTabControl.ConfigXml != null)
			{
				foreach (string fieldCID in controls)
				{
					foreach (ConfigXmlCollections.ConfigXmlNode node in dynTabControl.ConfigXml.GetElement(fieldCID).Where(n => n != null))
					{
						bool allowed = true;
						for (ConfigXmlCollections.ConfigXmlNode current = node; current != null; current = current.Parent)
						{
							if (!DynLayoutTools.Permitted((Attributes)current.Attributes, dynTabControl.ResourceView, DynLayoutTools.PermmitedLevels.Other))
							{
								allowed = false;
								break;
							}
						}

						if (allowed)
						{
							tabs.Add(node.Page.AbsoluteCID);
							groups.Add(node.Page.PageGroup);
						}
					}
				}
			}

			ConfigManager.Controls.Highlight.Set(mode, groups.Distinct().ToArray(), tabs.Distinct().ToArray(), controls.ToArray(), m_navMenu, dynTabControl.FormsControl, dynTabControl.SelectedPage as FormsDynTabPage);
		}

		internal void LayoutPanel()
		{
			// tab page panel comes after header and dev sys panel.
			// Since there are two separate controls (for margin control), we need to take it into account when setting the container location and boundaries.
			if (m_tabPagePanel == null || m_navMenu == null)
			{
				return;
			}

			// Position
			var hdrBottom = m_navMenu.Visible ? m_navMenu.Bottom : m_navMenu.Top;
			m_tabPagePanel.Location = new System.Drawing.Point(0, hdrBottom);

			// Size
			m_tabPagePanel.Size = new System.Drawing.Size(Panel.Width, Panel.Height - hdrBottom);
		}

		private void Panel_SizeChanged(object sender, System.EventArgs e)
		{
			if (m_devSysMonitorControl != null)
			{
				// DevSys control is no more visible(overlapped) by the header control when the navMenu control is assigned a maximum size reflecting the DevSys control width.
				int navMenuMaxWidth = Math.Max(0, Panel.Width - (m_devSysMonitorControl.Width + WinUtil.REM_1));

				if (m_navMenu != null)
				{
					m_navMenu.MaximumSize = new System.Drawing.Size(navMenuMaxWidth , m_navMenu.Height);
					m_navMenu.MinimumSize = m_navMenu.MaximumSize;
				}
				m_devSysMonitorControl.Location = new System.Drawing.Point(navMenuMaxWidth, 0);
				m_devSysMonitorControl.Padding = new Padding(0);
			}

			LayoutPanel();
		}

		public override void Clear()
		{
			base.Clear();
			m_navMenu?.Clear();
		}

		private class NonScalingPanel : Panel
		{
			protected override bool ScaleChildren
			{
				get
				{
					return false;
				}
			}
		}
	}
}
