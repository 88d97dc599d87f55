/*
 * Edits the keyboard's camera sequence table in m_valueCollection.KbdConfig.Salvos, shown as one
 * row per sequence with Key and Duration fields. OnValueChanged sends row button events to Add,
 * Remove, EditCamera (a two-tree drag-and-drop dialog) and EditCameraSalvo (a comma-separated text
 * list), and writes typed Key and Duration values straight into the matching sequence. Add and
 * Remove call InitGUI to rebuild the rows. LoadValues reads the table from the device, IsValidData
 * rejects duplicate keys, and SaveValues writes the sequence byte array back. During the dialog,
 * Editor_dragDropHandleNodes shapes dropped nodes and sets m_updateEditorRightTreeSteps, which
 * Editor_dragDropDone checks before renumbering steps.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Utility;

#endregion

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	public class CmIpMatrixSalvo : CmIpMatrixBase
	{
		#region Static

		/// <summary>
		/// Created on first use by GetClassInfo and then shared by every instance.
		/// </summary>
		protected static ClassInfo m_classInfo;

		#endregion

		#region Constants

		public const ushort MaxSalvoKeys = 32;

		#endregion

		#region Member

		/// <summary>
		/// Counter for IDs of right-tree nodes. It only grows, so IDs stay distinct and the same
		/// camera can appear in several steps.
		/// </summary>
		private int m_rightTreeNodeID;

		/// <summary>
		/// Set by the drag handler when a drop changes step positions, and read by
		/// Editor_dragDropDone to decide whether to renumber.
		/// </summary>
		private bool m_updateEditorRightTreeSteps;

		#endregion

		#region Overrides

		protected override void OnValueChanged(IDynControl iDynControl)
		{
			// Ignores events raised before the first InitGUI has finished, because
			// m_guiInitialized is set only at its end.
			if (!m_guiInitialized)
				return;

			base.OnValueChanged(iDynControl);

			CmTarget cmt = ControlManagerTools.Parse(iDynControl);
			// For the button targets, IsValueChanged is cleared so the click itself is not a
			// pending change. The action calls SetValueChanged only if it really alters data, so a
			// cancelled dialog leaves the panel unchanged.
			switch (cmt.Name)
			{
				case "Add":
					iDynControl.IsValueChanged = false;
					Add();
					return;

				case "Remove":
					iDynControl.IsValueChanged = false;
					Remove((ushort)cmt.Index);
					return;

				case "Cameras":
					iDynControl.IsValueChanged = false;
					EditCamera((ushort)cmt.Index);
					return;

				case "EditCameras":
					iDynControl.IsValueChanged = false;
					EditCameraSalvo((ushort)cmt.Index);
					return;
				default:
					// Other targets, such as the Key and Duration fields, mark the panel changed
					// and then fall through to update the sequence.
					SetValueChanged();
					break;
			}

			// cmt.Index is the row number, which matches the Salvos order because InitGUI numbers
			// the rows 0, 1, … in the same enumeration.
			ConfKbdConfigSalvo2 salvo = m_valueCollection.KbdConfig.GetSalvoByIndex((ushort)cmt.Index);
			if (salvo == null)
				return;

			switch (cmt.Name)
			{
				case "Key":
					salvo.Key = iDynControl.ValueString.ToUInt16(10);
					break;
				case "Duration":
					salvo.Duration = iDynControl.ValueString.ToUInt16(10);
					break;
			}
		}

		#endregion

		#region Interface Implementation: IDynControl

		/// <summary>
		/// Ask Control for own ClassInfo
		/// </summary>
		public override ClassInfo ClassInfo
		{
			get { return GetClassInfo(); }
		}

		#endregion

		#region Static public

		/// <summary>
		/// Create the control
		/// </summary>
		public static IDynControl CreateDynControl(Attributes a)
		{
			return new CmIpMatrixSalvo();
		}

		public static IDynControl CreateDynControlParams()
		{
			return new CmIpMatrixSalvo();
		}

		/// <summary>
		/// Get the unique ClassInfo
		/// </summary>
		public static ClassInfo GetClassInfo()
		{
			if (m_classInfo == null)
			{
				m_classInfo = new ClassInfo();

				m_classInfo.SetName("cmipmatrixsalvo");
				m_classInfo.createControl = CreateDynControl;
				m_classInfo.createWebControl = CreateDynControl;
			}
			return m_classInfo;
		}

		#endregion

		#region Interface implementation

		/// <summary>
		/// Load values from device
		/// </summary>
		public override void LoadValues()
		{
			List<KeyValuePair<OpCode, ushort>> valueRead = new List<KeyValuePair<OpCode, ushort>>();
			valueRead.Add(new KeyValuePair<OpCode, ushort>(OpCode.IP_UNITS, 0));
			valueRead.Add(new KeyValuePair<OpCode, ushort>(OpCode.COMPACT_UNIT_IP_1, 0));
			valueRead.Add(new KeyValuePair<OpCode, ushort>(OpCode.COMPACT_UNIT_IP_50, 5));

			LoadValues(valueRead);
		}

		/// <summary>
		/// Save values to device
		/// </summary>
		public override void SaveValues()
		{
			List<RWValueContainer> valueWrite = new List<RWValueContainer>();
			valueWrite.Add(new RWValueContainer(OpCode.COMPACT_UNIT_IP_51, 4,
				m_valueCollection.KbdConfig.GetByteArray(ConfKbdConfig.TypeEn.Salvo), RcppDataType.None));

			SaveValues(valueWrite);
		}

		public override bool IsValidData()
		{
			// Counts how often each key occurs. For keys 3, 5, 3 the result is {3:2, 5:1}, so key
			// 3 is reported and saving is refused.
			Dictionary<ushort, int> keys = new Dictionary<ushort, int>();

			int i = 0;
			foreach (ConfKbdConfigSalvo2 salvo in m_valueCollection.KbdConfig.Salvos)
			{
				// When the key is found, TryGetValue loads its current count into i, so i++ gives
				// the new count.
				if (!keys.TryGetValue(salvo.Key, out i))
					keys.Add(salvo.Key, 1);
				else
				{
					i++;
					keys[salvo.Key] = i;
				}
			}
			foreach (KeyValuePair<ushort, int> item in keys)
			{
				if(item.Value > 1)
				{
					TopMostMessageBox.Show(string.Format(tr("Camera sequence key \"{0}\" is used more than once.\nAssign unique keys!"), item.Key), 
						tr("Save camera sequences"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
					// Stops at the first duplicate found, so only one key is named per attempt.
					return false;
				}
			}
			return true;
		}

		#endregion

		#region Common private

		private int GetCreateRightTreeNodeID()
		{
			// Increments before returning, so the first ID handed out is 1.
			m_rightTreeNodeID++;
			return m_rightTreeNodeID;
		}

		protected string GetCameraName(ushort cameraKey)
		{
			// Returns placeholder text for a key with no matching camera, so a typed key that
			// matches no camera still shows a row.
			ConfKbdConfigCameraStr camera = m_valueCollection.KbdConfig.GetCameraByKey(cameraKey);
			if (camera == null)
				return tr("<Camera not found>");

			return GetCameraName(camera);
		}

		#endregion

		#region GUI

		protected override void InitGUI()
		{
			if (m_device == null)
				return;

			// Adds one value-map entry per sequence ("0", "1", …), and these become the row
			// indices used in the targets.
			ValueMapCreator vmc = new ValueMapCreator();
			{
				int idx = 0;
				foreach (ConfKbdConfigSalvo2 salvo in m_valueCollection.KbdConfig.Salvos)
				{
					vmc.Add(idx.ToString());
					idx++;
				}
			}

			SuspendLayout();
			SetValmapControls(vmc.Create(1));
			{

				int idx = 0;
				foreach (ConfKbdConfigSalvo2 salvo in m_valueCollection.KbdConfig.Salvos)
				{
					// Fills each row's fields from the sequence at the same index.
					GetSlave(ControlManagerTools.ComposeTarget(idx, "Key")).ValueString = salvo.Key.ToString();
					GetSlave(ControlManagerTools.ComposeTarget(idx, "Duration")).ValueString = salvo.Duration.ToString();
					idx++;
				}
			}
			ResumeLayout();

			m_guiInitialized = true;
		}

		private CNode CreateNodeCameraLeft(ushort key, string name)
		{
			// The left node uses the camera key as both name and ID, with the key in Tag. Its
			// columns are number and name.
			return new CNode(key.ToString(), key.ToString(), key)
			{
				ColText = new SortedList<int, string>
				{
					{ 0, key.ToString() },
					{ 1, name }
				}
			};
		}

		private CNode CreateNodeCameraRight(int id, ushort salvoIndex, ushort key, string name)
		{
			// The ID comes from the counter so duplicate cameras get distinct nodes. Text is the
			// step number, and Tag holds the camera key that EditCamera reads back.
			return new CNode(salvoIndex.ToString(), id.ToString(), key)
			{
				ColText = new SortedList<int, string>
				{
					{ 0, salvoIndex.ToString() },
					{ 1, key.ToString() },
					{ 2, name }
				}
			};
		}
		
		#endregion

		#region OnClick

		private void Add()
		{
			HashSet<ushort> usedSalvos = new HashSet<ushort>();
			foreach (ConfKbdConfigSalvo2 salvo in m_valueCollection.KbdConfig.Salvos)
			{
				usedSalvos.Add(salvo.Key);
			}

			ushort nextUnusedKey = 0;
			// Looks for an unused key between 1 and 32. If the call returns false, no sequence is
			// added and nothing is marked changed.
			if (!Ut.GetFirstFreeValue(ref nextUnusedKey, usedSalvos, 1, MaxSalvoKeys))
				return;

			ConfKbdConfigSalvo2 newSalvo = new ConfKbdConfigSalvo2(5, 1, 1, nextUnusedKey);

			m_valueCollection.KbdConfig.Salvos.Add(newSalvo);

			// Rebuilds the rows so the new sequence appears as the last row.
			InitGUI();
			SetValueChanged();
		}

		private void Remove(ushort index)
		{
			ConfKbdConfigSalvo2 salvo = m_valueCollection.KbdConfig.GetSalvoByIndex(index);
			if (salvo == null)
				return;

			DialogResult dr = TopMostMessageBox.Show(string.Format(tr("Do you want to remove sequence \"{0}\"?"), salvo.Key), tr("Remove Sequence"),
				System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
			// Only an explicit Yes removes the sequence.
			if (dr != DialogResult.Yes)
				return;

			m_valueCollection.KbdConfig.Salvos.Remove(salvo);

			// Rebuilding shifts the row indices of all later sequences down by one.
			InitGUI();
			SetValueChanged();
		}

		private void EditCamera(ushort index)
		{
			ConfKbdConfigSalvo2 salvo = m_valueCollection.KbdConfig.GetSalvoByIndex(index);
			if (salvo == null)
				return;

			// The left tree lists every camera and the right tree the sequence's current steps.
			// Both drag handlers are attached so every drop passes through
			// Editor_dragDropHandleNodes.
			DoubleTreeEditorDialog dlg = new DoubleTreeEditorDialog(
				new DoubleTreeEditor.InitialParams(DoubleTreeEditor.ControlCapabilitiesEn.CreateLabel, null),
				new DoubleTreeEditor.InitialParams(DoubleTreeEditor.ControlCapabilitiesEn.CreateLabel, null));
			dlg.Width = 700;
			dlg.Text = tr("Edit camera list");
			dlg.Editor.SplitContainer.SplitterDistance = 300;

			dlg.Editor.LabelLeft.Text = tr("Available devices");
			dlg.Editor.LabelRight.Text = tr("Allocated devices");
			dlg.Editor.dragDropHandleNodes += Editor_dragDropHandleNodes;
			dlg.Editor.dragDropDone += Editor_dragDropDone;

			dlg.Editor.TreeControlLeft.TreeView.MultiSelect = false;
			dlg.Editor.TreeControlLeft.AllowDrop = true;
			dlg.Editor.TreeControlLeft.DragDropEnabled = false;
			// The left tree refuses drops from itself and onto child nodes.
			dlg.Editor.TreeControlLeft.NoDropToOwnTree = true;
			dlg.Editor.TreeControlLeft.NoDropToChildNodes = true;

			List<KeyValuePair<string, int>> heads = new List<KeyValuePair<string, int>>();
			heads.Add(new KeyValuePair<string, int>(tr("No"), -20));
			heads.Add(new KeyValuePair<string, int>(tr("Name"), -70));
			dlg.Editor.TreeControlLeft.AddColumnHeads(heads);

			List<CNode> nodes = new List<CNode>();
			foreach (ConfKbdConfigCameraStr cam in m_valueCollection.KbdConfig.Cameras)
			{
				nodes.Add(CreateNodeCameraLeft(cam.Key, GetCameraName(cam)));
			}
			
			dlg.Editor.TreeControlLeft.AddNodes(nodes, true);

			dlg.Editor.TreeControlRight.TreeView.MultiSelect = true;
			dlg.Editor.TreeControlRight.AllowDrop = true;
			dlg.Editor.TreeControlRight.DragDropEnabled = false;
			dlg.Editor.TreeControlRight.NoDropToChildNodes = true;

			heads.Clear();
			heads.Add(new KeyValuePair<string, int>(tr("Step"), -20));
			heads.Add(new KeyValuePair<string, int>(tr("No"), -20));
			heads.Add(new KeyValuePair<string, int>(tr("Name"), -50));
			dlg.Editor.TreeControlRight.AddColumnHeads(heads);

			nodes.Clear();
			// Steps are numbered from 1 in the order of CameraTableKeys.
			ushort step = 1;
			foreach (ushort cameraKey in salvo.CameraTableKeys)
			{
				nodes.Add(CreateNodeCameraRight(GetCreateRightTreeNodeID(), step, cameraKey, GetCameraName(cameraKey)));
				step++;
			}

			dlg.Editor.TreeControlRight.AddNodes(nodes, true);

			List<CNode> cameraList = null;
			// The right tree is read only on OK, and the dialog is disposed either way. A null
			// list means cancel, which leaves the sequence untouched.
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				cameraList = dlg.Editor.TreeControlRight.GetNodes();
			}
			dlg.Dispose();

			if (cameraList == null)
				return;

			List<ushort> newCameraTableKeys = new List<ushort>();
			foreach (CNode cn in cameraList)
			{
				// Tag holds the camera key set by CreateNodeCameraRight. The node order becomes
				// the new step order.
				newCameraTableKeys.Add(((ushort)cn.Tag).ToUInt16());
			}

			salvo.CameraTableKeys = newCameraTableKeys;

			SetValueChanged();
		}

		private void EditCameraSalvo(ushort index)
		{
			ConfKbdConfigSalvo2 salvo = m_valueCollection.KbdConfig.GetSalvoByIndex(index);
			if (salvo == null)
				return;

			// Joins the keys with commas, for example 3, 7, 12 becomes "3,7,12".
			StringBuilder sb = new StringBuilder();
			foreach (ushort camKey in salvo.CameraTableKeys)
			{
				if (sb.Length > 0)
					sb.Append(",");
				sb.Append(camKey.ToString());
			}

			string content = "";
			TextViewer viewer = new TextViewer(sb.ToString(), 3, false, false);
			viewer.Width = 1000;
			viewer.Text = tr("Edit camera list");
			if (viewer.ShowDialog() == DialogResult.OK)
			{
				content = viewer.Value;
				viewer.Dispose();
			}
			else
			{
				viewer.Dispose();
				return;
			}

			// Splits on commas and trims spaces. Entries that IsNumber rejects are skipped, so "3,
			// x ,7" gives [3, 7].
			string[] nodes = content.Split(",".ToCharArray());
			List<ushort> newCameraTableKeys = new List<ushort>();

			foreach (string value in nodes)
			{
				string val = value.Trim(' ');
				if (!val.IsNumber())
					continue;

				newCameraTableKeys.Add(val.ToUInt16(10));
			}
			
			// Duplicate keys and keys without a camera are kept as typed.
			salvo.CameraTableKeys = newCameraTableKeys;

			SetValueChanged();
		}
		
		#endregion

		#region Events

		/// <summary>
		/// Returns one result per dragged node. Only drops into the right tree are reshaped, and
		/// drops elsewhere keep the default result.
		/// </summary>
		private List<DoubleTreeEditor.DragDropHandleNodesResult> Editor_dragDropHandleNodes(DoubleTreeEditor.DragDropHandleNodesEventArgs e)
		{
			List<DoubleTreeEditor.DragDropHandleNodesResult> res = new List<DoubleTreeEditor.DragDropHandleNodesResult>();
			foreach (CNode node in e.SourceNodes)
			{
				DoubleTreeEditor.DragDropHandleNodesResult r = new DoubleTreeEditor.DragDropHandleNodesResult(node);
				res.Add(r);

				if (e.DestinationTree.Name == "TreeControlRight")
				{
					ushort key = node.Tag.ToUInt16();
					// Moving within the right tree: a drop on empty space appends a copy numbered
					// index+1 and asks for renumbering. A drop onto a node swaps the two cameras.
					// For example, with step 1 on camera 4 and step 3 on camera 9, dragging step 1
					// onto step 3 gives step 1 camera 9 and step 3 camera 4.
					if (e.SourceTree.Name == "TreeControlRight")
					{
						if (e.DestinationNode == null)
						{
							r.NewDestinationNode = CreateNodeCameraRight(GetCreateRightTreeNodeID(), (ushort)(node.Index + 1), key, GetCameraName(key));
							m_updateEditorRightTreeSteps = true;
						}
						else
						{
							ushort keyDest = e.DestinationNode.Tag.ToUInt16();
							r.NewSourceNode = CreateNodeCameraRight(GetCreateRightTreeNodeID(), (ushort)(node.Index + 1), keyDest, GetCameraName(keyDest));
							r.ReplaceSourceNode = node;

							r.NewDestinationNode = CreateNodeCameraRight(GetCreateRightTreeNodeID(), (ushort)(e.DestinationNode.Index + 1), key, GetCameraName(key));
							r.ReplaceDestinationNode = e.DestinationNode;
						}
					}
					else
					{
						// From the left tree: a drop on empty space appends with step Count+1. A
						// drop on a node takes that node's step number and asks for renumbering,
						// since the later steps shift.
						if (e.DestinationNode == null)
						{
							
							r.NewDestinationNode = CreateNodeCameraRight(GetCreateRightTreeNodeID(),
								(ushort)(e.DestinationTree.TreeView.Nodes.Count + 1), key, GetCameraName(key));

						}
						else
						{
							r.NewDestinationNode = CreateNodeCameraRight(GetCreateRightTreeNodeID(), (ushort)(e.DestinationNode.Index + 1), key, GetCameraName(key));
							m_updateEditorRightTreeSteps = true;
						}
                        // The camera stays in the left list so it can be added again.
                        r.RemoveSourceNode = false;
					}
				}

			}
			return res;
		}

		private void Editor_dragDropDone(DoubleTreeEditor editor)
		{
			// Renumbering runs only after a drop that changed positions, setting each top-level
			// right node's text to 1..n in tree order.
			if (!m_updateEditorRightTreeSteps)
				return;

			int salvoIndex = 1;
			foreach (DBTreeListViewNode n in editor.TreeControlRight.TreeView.Nodes)
			{
				n.Text = salvoIndex.ToString();
				salvoIndex++;
			}
		}
		#endregion
	}
}
