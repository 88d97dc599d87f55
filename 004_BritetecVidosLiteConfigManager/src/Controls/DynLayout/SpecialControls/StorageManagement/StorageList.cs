/*
 * Holds a camera's recording storage list as an array of fixed 20-byte descriptors. The list is
 * fetched and written through asynchronous device read and write calls, and all their responses
 * come back through one handler that sorts them by opcode. A parsed list read either replaces the
 * cached array and raises the read-done event, or, when every descriptor matches a cached one,
 * updates the cached descriptors in place and raises a change event for each one whose status data
 * moved. The nested descriptor type handles the byte layout and the display and status text. It
 * also reads and edits the iSCSI entries under /system/storage of a server configuration, using
 * per-LUN and per-target counters shared between entries to decide whether to remove a LUN, a
 * target or a whole iSCSI node.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////////
	/// CLASS: StorageList
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// This class represents a list of storage devices. It provides managed as well as 
	/// available storage devices. 
	/// </summary>		
	public class StorageList
	{
		/// <summary>
		/// By DINION supported management mode.
		/// </summary>
		public enum ManagementMode : byte 
		{
			/// <summary>
			/// Manual.
			/// </summary>
			MANUAL = 0,
			/// <summary>
			/// Video manager VRM.
			/// </summary>
			VRM = 1, 
			/// <summary>
			/// Video manager VRM autonomous replacement.
			/// </summary>
			VRM_ANR = 2,
			/// <summary>
			/// Only local.
			/// </summary>
			ONLY_LOCAL = 3, 
			/// <summary>
			/// Dual recording using VRM.
			/// </summary>
			DUAL_VRM = 4
		};

		/// <summary>
		/// Definition of the delegate that will be called if the response of the <see cref="ReadAvailableStorageList"/> was retrieved.
		/// </summary>
		public delegate void AvailableStorageReadHandler              (StorageList sender, bool success, StorageDescriptor.StorageType[] storage);
		/// <summary>
		/// Definition of the delegate that will be called if the response of the <see cref="UpdateManagedStorageList"/> was retrieved.
		/// </summary>
		public delegate void ManagedStorageReadHandler                (StorageList sender, bool success, StorageDescriptor[] storage);
		/// <summary>
		/// Event is raised when a managed storage device has changed in any way. E.g. status.
		/// If you want to be informed about changes invoke <see cref="UpdateManagedStorageList"/> periodically.
		/// </summary>
		public event ManagedStorageChangedHandler                         ManagedStorageChanged;
		/// <summary>
		/// Definition of the delegate that will be called if a managed storage device has changed.
		/// </summary>
		public delegate void ManagedStorageChangedHandler(StorageList sender, StorageDescriptor storage);
		/// <summary>
		/// Definition of the delegate that will be called if the response of the <see cref="WriteManagedStorageList"/> was retrieved.
		/// </summary>
		public delegate void ManagedStorageWriteHandler               (StorageList sender, bool success);

		/// <summary>
		/// Device that carries the read and write requests. Only the request methods use it, so
		/// parsing also works on an instance built with a null device.
		/// </summary>
		private IDevice            m_device;
		/// <summary>
		/// Cached descriptor array, null until the first parse or Add. ParseConfStorageList either
		/// swaps it for a new array or updates its elements in place, so descriptors already handed
		/// out through Storage or events can see later status changes.
		/// </summary>
		private StorageDescriptor[]             m_storage;

		/// <summary>
		/// Occurs if the response of the <see cref="ReadAvailableStorageList"/> was retrieved.
		/// </summary>
		public event AvailableStorageReadHandler AvailableStorageReadDone;
		/// <summary>
		/// Occurs if the response of the <see cref="UpdateManagedStorageList"/> was retrieved.
		/// </summary>
		public event ManagedStorageReadHandler   ManagedStorageReadDone;
		/// <summary>
		/// Occurs if the response of the <see cref="WriteManagedStorageList"/> was retrieved.
		/// </summary>
		public event ManagedStorageWriteHandler  ManagedStorageWriteDone;

		/// <summary>
		/// The device to which this instance of <see cref="StorageList"/> is related to.
		/// </summary>
		public IDevice Device
		{
			get { return m_device; }
		}

		/// <summary>
		/// Returns the currently managed storage list, or <see langword="null"/> if it is not initialized yet.
		/// </summary>
		public StorageDescriptor[] Storage
		{
			// Exposes the cached array itself, not a copy.
			get { return m_storage; }
		}

		/// <summary>
		/// Translation.
		/// </summary>
		public static string tr(string text)
		{
			// Display text in this file passes through here under the StorageManagement context;
			// fixed strings such as "USB", "RAM" and "Compact Flash" do not.
			return Translator.Translate("StorageManagement", text);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public StorageList(IDevice device)
		{
			m_device = device;
		}

		/// <summary>
		/// Fast version to convert byte[] into view-item.
		/// </summary>
		public static List<ValueViewItem> GetValueViewItems(byte[] value)
		{
			// A throwaway instance with no device is enough, because parsing touches only the
			// cached array and the events, and none of those events are subscribed here.
			StorageList sl = new StorageList(null);
			sl.ParseConfStorageList(value);
			if (sl.Storage == null)
			{
				return null;
			}

			List<ValueViewItem> items = new List<ValueViewItem>();
			// Each descriptor becomes one numbered node, starting at "Descriptor 1", whose
			// children are built from the descriptor's VVItems table; a 40-byte buffer gives two
			// nodes.
			for (int i = 0; i < sl.Storage.Length; ++i)
			{
				ValueViewItem item = new ValueViewItem("Descriptor " + (i + 1).ToString());
				item.Nodes = RcppValueView.Get(typeof(StorageDescriptor), sl.Storage[i]);
				items.Add(item);
			}
			return items;
		}

		/// <summary>
		/// Explicially updates the internal managed storage list. Check <see cref="Storage"/> for 
		/// the new content.
		/// </summary>
		public void UpdateManagedStorageList()
		{
			// The instance is passed as the option's tag. The answer arrives later in
			// OnValueResponse, which parses it and raises ManagedStorageReadDone or
			// ManagedStorageChanged.
			m_device.ReadDeviceValue(OpCodes.opCodeCONF_RETRIEVE_STORAGE_LIST, 0, new ValueOptions(OnValueResponse, this));
		}

		/// <summary>
		/// Explicietly writes a managed storage list.
		/// </summary>
		/// <param name="newlist">the new list</param>
		public void WriteManagedStorageList(StorageDescriptor[] newlist)
		{
			// The payload is the descriptors' 20-byte blocks laid end to end in list order, so
			// three descriptors give 60 bytes with the second at offset 20. The given list is not
			// stored in m_storage.
			byte[] extendedBuffer = new byte[StorageDescriptor.len * newlist.Length];
			for (int i = 0; i < newlist.Length; i++)
				newlist[i].ToByteArray().CopyTo(extendedBuffer, i * StorageDescriptor.len);

			// Completion is reported through OnValueResponse as ManagedStorageWriteDone, with true
			// on success and false on error.
			m_device.WriteDeviceValue(OpCodes.opCodeCONF_STORAGE_LIST, 0, extendedBuffer, new ValueOptions(OnValueResponse, null));
		}

		/// <summary>
		/// Explicially reads the list of available storage types. The result is delivered by
		/// <see cref="AvailableStorageReadDone"/>.
		/// </summary>
		public void ReadAvailableStorageList()
		{
			// ParseConfStorageMediumAvail turns the answer into storage types, and
			// AvailableStorageReadDone reports them.
			m_device.ReadDeviceValue(OpCodes.opCodeCONF_RETRIEVE_STORAGE_MEDIUM_AVAIL, 0, new ValueOptions(OnValueResponse, this));
		}

		/// <summary>
		/// Convert array of bytes to list of available storageTypes
		/// </summary>
		private StorageDescriptor.StorageType[] AvailableStorageFromByteArray(byte[] data)
		{
			List<StorageDescriptor.StorageType> storageTypes = new List<StorageDescriptor.StorageType>();
			// The buffer is read as consecutive 4-byte unsigned values, one storage type each.
			// Values that are not StorageType members are dropped without failing, so the result
			// can be shorter than Length / 4; an empty buffer gives an empty array.
			for (int i = 0; i < data.Length; i += 4)
			{
				uint result = ConvertArray.ToUInt32(data, i);
				if (Enum.IsDefined(typeof(StorageDescriptor.StorageType), (StorageDescriptor.StorageType)result))
				{
					storageTypes.Add((StorageDescriptor.StorageType)result);
				}
			}
			return storageTypes.ToArray();
		}

		/// <summary>
		/// Will be invoke after %Device sent a response.
		/// %Device is the base device of communication. 
		/// </summary>
		/// <param name="id">tag or OpCode</param>
		/// <param name="val">if <see cref="ValueOptions.Error"/> is false it contains the value of the response</param>
		/// <param name="vo">the option for the query to map it to its send operation. In addition it contains information about the current state of the communication.</param>
		private void OnValueResponse(string id, object val, ValueOptions vo)
		{
			// Failures are routed by opcode to the matching completion event with a false flag. A
			// failed available-storage read still passes an empty array, while a failed list read
			// passes null.
			if (vo.Error)
			{
				if (RcppUtil.IsEqualTag(id, OpCodes.opCodeCONF_RETRIEVE_STORAGE_LIST) && ManagedStorageReadDone != null)
					ManagedStorageReadDone(this, false, null);
				else if (RcppUtil.IsEqualTag(id, OpCodes.opCodeCONF_RETRIEVE_STORAGE_MEDIUM_AVAIL) && AvailableStorageReadDone != null)
					AvailableStorageReadDone(this, false, new StorageDescriptor.StorageType[0]);
				else if (RcppUtil.IsEqualTag(id, OpCodes.opCodeCONF_STORAGE_LIST) && ManagedStorageWriteDone != null)
					ManagedStorageWriteDone(this, false);
			} 
			else if (!vo.IsReadOperation)
			{
				// A successful write carries no payload, so only the write-done event is raised.
				if (RcppUtil.IsEqualTag(id, OpCodes.opCodeCONF_STORAGE_LIST) && ManagedStorageWriteDone != null)
					ManagedStorageWriteDone(this, true);
			} 
			else
			{
				// Successful reads carry the raw byte buffer. A null buffer is ignored and raises
				// no event.
				byte[] data = (byte[])val;
				if (data == null)
					return;
				if (RcppUtil.IsEqualTag(id, OpCodes.opCodeCONF_RETRIEVE_STORAGE_LIST))
					ParseConfStorageList(data);
				else if (RcppUtil.IsEqualTag(id, OpCodes.opCodeCONF_RETRIEVE_STORAGE_MEDIUM_AVAIL))
					ParseConfStorageMediumAvail(data);
			}
		}

		/// <summary>
		/// Parses a data buffer of type opCodeCONF_RETRIEVE_STORAGE_LIST. Translates and validates the
		/// data into the internal structures.
		/// </summary>
		/// <param name="data">The buffer of the OpCode.</param>
		public void ParseConfStorageList(byte[] data)
		{
			// Integer division ignores any trailing bytes beyond a whole multiple of 20, and an
			// empty buffer yields an empty array.
			int storageDescriptorCount = data.Length / StorageDescriptor.len;
			StorageDescriptor[] sd = new StorageDescriptor[storageDescriptorCount];

			// Running count of export-enabled entries with no IP address, used to number the local
			// entries in order.
			byte targetIdx = 0;
			for (int i = 0; i < storageDescriptorCount; ++i)
			{
				// Blocks are parsed in order from offset 0, which FromByteArray needs in order to
				// reset and advance its shared export counter.
				sd[i] = StorageDescriptor.FromByteArray(data, (short)(i * StorageDescriptor.len));

				// An IP address of zero marks a local medium. Such an entry reporting LUN 0 is
				// rewritten to LUN 1, with a target index equal to the number of exported local
				// entries before it. For example, two exported local entries with LUN 0 get target
				// indexes 0 and 1, both with LUN 1.
				if (sd[i].ipAddress == 0)
				{
					if(sd[i].lun == 0)
					{
						sd[i].lun = 1;
						sd[i].targetIdx = targetIdx;
					}
					if (sd[i].export == StorageDescriptor.iSCSIExport.iSCSI_ENABLED)
						targetIdx++;
				}
			}

			// check if this is different from the currently managed list
			bool theSame = false;
			// The lists count as unchanged only if they have the same length and every new
			// descriptor finds a cached one with the same type, IP, target and LUN. The first new
			// descriptor without a match ends the search and leaves theSame false.
			if (m_storage != null && storageDescriptorCount == m_storage.Length)
			{
				if (storageDescriptorCount == 0)
					theSame = true;
				else
				{
					for (int i = 0; i < storageDescriptorCount; i++)
					{
						StorageDescriptor tmp = sd[i];
						theSame = false;
						for (int j = 0; j < storageDescriptorCount; j++)
						{
							// Matches are updated in place while the comparison is still running,
							// and a change event is raised for each one whose status, export,
							// migration, format or fill data differ. So with equal lengths and one
							// unmatched entry, earlier matches have already been updated and
							// signalled before the list is replaced.
							if (m_storage[j].CompareTo(tmp))
							{
								theSame = true;
								if (m_storage[j].Update(tmp))
								{
									if (ManagedStorageChanged != null)
										ManagedStorageChanged(this, m_storage[j]);
								}
							}
						}
						if (!theSame)
							break;
					}
				}
			}
			// Only a new or differently composed list replaces the cache and raises
			// ManagedStorageReadDone. A list that matched entry for entry raises only the
			// per-descriptor change events above, so periodic polling of an unchanged set gives no
			// read-done event.
			if (!theSame || m_storage == null)
			{
				m_storage = sd;
				if (ManagedStorageReadDone != null)
					ManagedStorageReadDone(this, true, m_storage);
			}
		}

		/// <summary>
		/// Parses a data buffer of type opCodeCONF_RETRIEVE_STORAGEMEDIA_AVAIL. Translates and validates the
		/// data into the internal structures.
		/// </summary>
		/// <param name="data">The buffer of the OpCode.</param>
		public void ParseConfStorageMediumAvail(byte[] data)
		{
			// Undefined type values were already dropped, so listeners only see defined
			// StorageType members.
			StorageDescriptor.StorageType[] storageTypes = AvailableStorageFromByteArray(data);

			if (AvailableStorageReadDone != null)
				AvailableStorageReadDone(this, true, storageTypes);
		}

		/// <summary>
		/// Adds a new storage device.
		/// </summary>
		/// <param name="sd">The device.</param>
		public void Add(StorageDescriptor sd)
		{
			// The first Add on an uninitialised list starts from an empty array.
			if (m_storage == null)
				m_storage = new StorageDescriptor[0];

			int len = m_storage.Length;
			// Array.Resize allocates a new array, so an array obtained earlier through Storage
			// keeps its old contents. The device is not told of the addition until a list is
			// written with WriteManagedStorageList.
			Array.Resize(ref m_storage, len + 1);
			m_storage[len] = sd;
		}

		/// <summary>
		/// Remove given storage descriptor from list of managed storage descriptor.
		/// </summary>
		/// <param name="sd">is to remove</param>
		public void Remove(StorageDescriptor sd)
		{
			// Descriptors are matched by their IP\target\LUN text, not by reference or type, so
			// every entry with that address is removed. The list must already be initialised.
			List<StorageDescriptor> storageList = new List<StorageDescriptor>();
			for (int i = 0; i < m_storage.Length; ++i)
			{
				if (m_storage[i].FullStorageAddress != sd.FullStorageAddress)
				{
					storageList.Add(m_storage[i]);
				}
			}
			m_storage = storageList.ToArray();
		}

		/// <summary>
		/// String presentation of the list of managed storage devices.
		/// </summary>
		/// <returns>list of iSCSI address</returns>
		public override string ToString()
		{
			// Entries are joined with ", " using each descriptor's display name. The list must not
			// be null.
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < m_storage.Length; ++i)
			{
				if (sb.Length > 0)
					sb.Append(", ");
				sb.Append(m_storage[i].ToString());
			}
			return sb.ToString();
		}
			
		/// <summary>
		/// Converts the internal structure into a byte array that can be sent over the network.
		/// </summary>
		/// <returns>The byte array.</returns>
		public byte[] ToByteArray()
		{
			// Same 20-byte block layout as WriteManagedStorageList, built from the cached array
			// instead of a given one.
			byte[] buffer = new byte[StorageDescriptor.len * m_storage.Length];
			for (int i = 0; i < m_storage.Length; ++i)
				m_storage[i].ToByteArray().CopyTo(buffer, i * StorageDescriptor.len);
			return buffer;
		}

		/// <summary>
		/// The type argument uses the StorageMap bits, where bit n stands for StorageType value n;
		/// for example, SD (11) is found when bit 1 &lt;&lt; 11 = 2048 is set. Returns true at the
		/// first descriptor of a requested type whose manager is neither offline nor in error. An
		/// empty list gives false, and the list must not be null.
		/// </summary>
		public bool HasStorage(StorageDescriptor.StorageMap type)
		{
			foreach (StorageDescriptor sd in m_storage)
			{
				if ((sd.mgrStatus != StorageDescriptor.ManagerStatus.OFFLINE) && 
					(sd.mgrStatus != StorageDescriptor.ManagerStatus.ERROR) && 
					((1 << (int)sd.type) & (int)type) != 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Sums fsSpan.Size over all descriptors, in the unit that ToSingleStatusString treats as
		/// megabytes. The list must be initialised.
		/// </summary>
		public ulong GetTotalSize()
		{
			ulong total = 0;
			foreach (StorageDescriptor sd in m_storage)
				total += sd.fsSpan.Size;
			return total;
		}
    
		/// <summary>
		/// Represents a storage device (iSCSI, local, or virtual) and all relevant operational and configuration data.
		/// </summary>
		public class StorageDescriptor : IValueView, IReflectionAware
		{
			/// <summary>
			/// Status byte 14 of a block. _MICRO_VRM is assigned by CreateMicroVrmDescriptor, and
			/// ToStatusString maps it to the remote access text.
			/// </summary>
			public enum ManagerStatus : byte
			{
				INACTIVE			= 0x0,		
				STARTING			= 0x1,
				FORMATING		= 0x2,			
				MIGRATING		= 0x3,			
				OFFLINE			= 0x4,				
				ONLINE			= 0x5,			
				STOPPING		= 0x6,			
				ERROR			  = 0x7,
				WRITE_PROTECTION   = 0x8,
				/// <summary>
				/// Micro Vrm
				/// </summary>
				_MICRO_VRM		  = 0xff
			}

			/// <summary>
			/// Span Manager.
			/// </summary>
			public enum SpanManager : byte
			{
				/// <summary>
				/// Span manager off.
				/// </summary>
				OFF							= 0x0,
				/// <summary>
				/// Span manager on.
				/// </summary>
				ON							= 0x1, 
				/// <summary>
				/// Span manager format and start.
				/// </summary>
				FORMAT_AND_START			= 0x2, 
				/// <summary>
				/// Span manager migrate and start.
				/// </summary>
				MIGRATE_AND_START			= 0x3, 
				/// <summary>
				/// Span manager read only mode.
				/// </summary>
				READ_ONLY_MODE				= 0x4  
			}
    
			/// <summary>
			/// Map of storageTypes to support determining if certain types are present in a device's list of recorder options
			/// </summary>		
			[Flags]
			public enum StorageMap
			{
				/// <summary>
				/// File is a storage map.
				/// </summary>
				FILE				  = (1 << (int)StorageType.FILE),					  // 0100													
				/// <summary>
				/// Ram is a storage map.
				/// </summary>
				RAM					= (1 << (int)StorageType.RAM),						// 1000
				/// <summary>
				/// Is is a storage map.
				/// </summary>
				ISCSI				= (1 << (int)StorageType.ISCSI),					// 10000
				/// <summary>
				/// USB is a storage map.
				/// </summary>
				USB					= (1 << (int)StorageType.USB),						// 100000
				/// <summary>
				/// IDE is a storage map.
				/// </summary>
				IDE					= (1 << (int)StorageType.IDE),						// 100000000
				/// <summary>
				/// CF is a storage map.
				/// </summary>
				CF					= (1 << (int)StorageType.CF),						// 1000000000
				/// <summary>
				/// SD is a storage map.
				/// </summary>
				SD					= (1 << (int)StorageType.SD),						// 100000000000
				/// <summary>
				/// SD notinserted is a storage map.
				/// </summary>
				SD_NOT_INSERTED		= (1 << (int)StorageType.SD_NOT_INSERTED),			// 100000000000000
				/// <summary>
				/// Span files is a storage map.
				/// </summary>
				SPAN_FILES			= (1 << (int)StorageType.SPAN_FILES),				// 1000000000000
				/// <summary>
				/// Second sd supported
				/// </summary>
				SECOND_SD			= (1 << (int)StorageType.SECOND_SD),					// 1000000000000000000
				/// <summary>
				/// Second sd not inserted supported.
				/// </summary>
				SECOND_SD_NOT_INSERTED = (1 << (int)StorageType.SECOND_SD_NOT_INSERTED),	// 10000000000000000000
			
				/// <summary>
				/// sd over USD  .
				/// </summary>
				SD_OVER_USD   = (1 << 22),	// 10000000000000000000000
				/// <summary>
				/// FIRST_LOCAL.
				/// </summary>
				FIRST_LOCAL   = (1 << (int)StorageType.USB) | (1 << (int)StorageType.IDE) | (1 << (int)StorageType.CF) | (1 << (int)StorageType.SD) | (1 << (int)StorageType.SPAN_FILES) | SD_OVER_USD,

				/// <summary>
				/// ALL show also BVIP iSCSI   .
				/// </summary>
				ALL = 0xFFFFFF // 111111111111111111111111
			}
			
			/// <summary>
			/// The type of the storage as defined by <see cref="StorageType"/>
			/// </summary>
			public enum StorageType : int		// the types must be int, even so its a byte value
			{
				/// <summary>
				/// FILE.
				/// </summary>
				FILE					  = 2,						//byte 2		
				/// <summary>
				/// RAM.
				/// </summary>
				RAM						= 3,						//byte 3			
				/// <summary>
				/// ISCSI.
				/// </summary>
				ISCSI					= 4,						//byte 4			
				/// <summary>
				/// USB.
				/// </summary>
				USB						= 5,						//byte 5			
				/// <summary>
				/// IDE.
				/// </summary>
				IDE						= 8,						//byte 8			
				/// <summary>
				/// CF.
				/// </summary>
				CF						= 9,						//byte 9			
				/// <summary>
				/// SD.
				/// </summary>
				SD						= 11,						//byte 11			
				/// <summary>
				/// SD Not inserted.
				/// </summary>
				SD_NOT_INSERTED			= 14,						//byte 14			
				/// <summary>
				/// Span Files (not supported over CS but over RCP+).
				/// </summary>
				SPAN_FILES				= 12,						//byte 12			
				/// <summary>
				/// These two types own bits 18 and 19 of StorageMap. IsLocal counts SECOND_SD as
				/// local through an extra mask.
				/// </summary>
				SECOND_SD				= 18,						//byte 18			
				SECOND_SD_NOT_INSERTED	= 19,						//byte 19		

				/// <summary>
				/// Values above 31 cannot own a StorageMap bit. C# takes int shift counts modulo
				/// 32, so 1 &lt;&lt; 254 lands on bit 30 and 1 &lt;&lt; 255 on bit 31, both outside
				/// FIRST_LOCAL, SECOND_SD and ALL.
				/// </summary>
				_MICRO_VRM				= 0xfe,						//byte 254
				_UNKNOWN			= 0xff						//byte 255			
			}

			/// <summary>
			/// Supported iSCSI export.
			/// </summary>
			public enum iSCSIExport : byte
			{
				/// <summary>
				/// %iSCSI export local only.
				/// </summary>
				LOCAL_ONLY					= 0,
				/// <summary>
				/// %iSCSI export enabled.
				/// </summary>
				iSCSI_ENABLED				= 1
			}

			/// <summary>
			/// The class carries the underlying data according to the returned unit of the CS utility functions.
			/// </summary>
			public class StorageInfo
			{
				/// <summary>
				/// Value of the id attribute of the iscsi node the entry was found under.
				/// </summary>
				public string			iscsiId;
				/// <summary>
				/// Value of the id attribute of the enclosing target node.
				/// </summary>
				public string			targetId;
				/// <summary>
				/// Value of the id attribute of the lun node itself.
				/// </summary>
				public string			lunId;
				/// <summary>
				/// Text of the lun's owner child, or null when there is none. WriteToVrmDb writes
				/// the device IP here for remote storage.
				/// </summary>
				public string			lunOwner;
				/// <summary>
				/// Text of the lun's type child, or null when there is none.
				/// </summary>
				public string			type;

				/// <summary>
				/// True when the iscsi node's group attribute is exactly "unmanaged".
				/// </summary>
				public bool             unmanaged;

				/// <summary>
				/// Reference wrapper around a count, so that several entries can share one count
				/// and see each other's changes to it.
				/// </summary>
				public class Counter
				{
					public int			number;
				}

				/// <summary>
				/// Shared by every entry of the same target; counts that target's lun nodes that
				/// have an id.
				/// </summary>
				public Counter			luns;

				/// <summary>
				/// Shared by every entry of the same iscsi node; counts all its target nodes,
				/// including those without an id or without luns.
				/// </summary>
				public Counter			targets;
			}

			/// <summary>
			/// Size of class <see cref="StorageDescriptor"/>
			/// </summary>
			public static int len = 20;

			/// <summary>
			/// The type of the storage as defined by <see cref="StorageType"/>
			/// </summary>
			public StorageType			type;							//byte 0-3
			/// <summary>
			/// Ip address if type is iSCSI.
			/// </summary>
			public uint					ipAddress;						//byte 4-7
			/// <summary>
			/// the iSCSI target index.
			/// </summary>
			public byte					targetIdx;						//byte 8
			/// <summary>
			/// The logical unit number.
			/// </summary>
			public byte					lun;							//byte 9

			/// <summary>
			/// Export state.
			/// </summary>
			public iSCSIExport			export;
			/// <summary>
			/// spoan manager state.
			/// </summary>
			public SpanManager			spanManager;
			/// <summary>
			/// Status of span manager.
			/// </summary>
			public ManagerStatus		mgrStatus;						//byte 14
			/// <summary>
			/// Error of status
			/// </summary>
			public byte					mgrError;						//byte 15

			/// <summary>
			/// Byte 18 of the block. FromByteArray also reads the same byte into
			/// migrationStatus.error.
			/// </summary>
			public byte					flags;							//byte 18
			/// <summary>
			/// Storage threshold flags
			/// </summary>
			public byte storageThreshold;

			/// <summary>
			/// Shared across all instances. It counts the export-enabled descriptors parsed so far
			/// in the current buffer and resets when a block at offset 0 is parsed, so buffers must
			/// be parsed one at a time from offset 0.
			/// </summary>
			internal static byte			_num_exported;					// helper object only - not part of block
			/// <summary>
			/// Number of export-enabled descriptors that came before this one in its buffer, set by
			/// FromByteArray.
			/// </summary>
			internal byte				_discoveryIdx;					// helper object only - not part of block

			public struct MigrationStatus
			{				
				/// <summary>
				/// Taken from byte 16 of the block. ToStatusString shows the stage plus one out of
				/// the member count, so COPY_DATA (3) reads as step 4 of 5.
				/// </summary>
				public enum Stage : byte
				{
					/// <summary>
					/// INIT.
					/// </summary>
					INIT			= 0,				
					/// <summary>
					/// FORMAT_SPANS.
					/// </summary>
					FORMAT_SPANS	= 1,				
					/// <summary>
					/// UPDATE_HEADER.
					/// </summary>
					UPDATE_HEADER   = 2,				
					/// <summary>
					/// COPY_DATA.
					/// </summary>
					COPY_DATA		= 3,				
					/// <summary>
					/// DONE.
					/// </summary>
					DONE		    = 4					
				};

				public Stage stage;
				/// <summary>
				/// Percent done of the current stage, from byte 17.
				/// </summary>
				public byte progress;
				/// <summary>
				/// From byte 18. Any nonzero value makes ToStatusString show a migration error
				/// instead of progress.
				/// </summary>
				public byte error;
			}
			/// <summary>
			/// Migration status.
			/// </summary>
			public MigrationStatus		migrationStatus;

			/// <summary>
			/// Fill state.
			/// </summary>
			public byte					fmtProgress;						//byte 10
			/// <summary>
			/// Utilization state.
			/// </summary>
			public byte					utilization;						//byte 11

			/// <summary>
			/// ToSingleStatusString shows Size as megabytes and GetTotalSize sums it; error feeds
			/// the text shown in the ERROR state.
			/// </summary>
			public FsSpanReader.FsSpan fsSpan;
			/// <summary>
			/// Set by CreateLocal for descriptors created on the client instead of read from a
			/// block.
			/// </summary>
			public bool          newlyAdd;
			
			/// <summary>
			/// Number of migration stages, five here, used as the denominator of the migration
			/// status text.
			/// </summary>
			private int m_numSteps = Enum.GetValues(typeof(MigrationStatus.Stage)).Length;

			/// <summary>
			/// Constructor, cobstruct empty storage descriptor.
			/// </summary>
			public StorageDescriptor()
			{
				// nothing to do ...
			}

			/// <summary>
			/// Constructor, construct storage descriptor with specified <see cref="StorageType"/>
			/// </summary>
			/// <param name="_type">is the storage type</param>
			public StorageDescriptor(StorageType _type)
			{
				// All other fields keep their defaults, so IP, target and LUN are zero.
				type = _type;
			}
			
			/// <summary>
			/// Helper function. Creates a storage device for a local storage medium.
			/// </summary>
			/// <param name="_type">The type of the local storage.</param>
			/// <returns></returns>
			public static StorageDescriptor CreateLocal(StorageType _type)
			{
				// Local media use IP 0, target 0 and LUN 1, the same values ParseConfStorageList
				// gives the first exported local entry it reads back with LUN 0.
				return new StorageDescriptor(_type) { newlyAdd = true, targetIdx = 0, lun = 1, export = iSCSIExport.iSCSI_ENABLED, spanManager = SpanManager.ON };
			}

			/// <summary>
			/// Creates a storage descriptor from a buffer.
			/// </summary>
			/// <param name="data">The buffer</param>
			/// <param name="offset">The offset in the buffer</param>
			public static StorageDescriptor FromByteArray(byte[] data, short offset)
			{
				StorageDescriptor sd = new StorageDescriptor();
				// Block layout: bytes 0-3 type, 4-7 IP, 8 target, 9 LUN, 10 format progress, 11
				// utilization, 12 export, 13 span manager, 14 status, 15 error, 16-17 migration
				// stage and progress, 18 flags, 19 threshold. The offset is a short, so it must
				// stay within short range.
				sd.type = (StorageType)ConvertArray.ToUInt32(data, offset);				
				sd.ipAddress = ConvertArray.ToUInt32(data, offset + 4);
				sd.targetIdx = data[offset + 8];
				sd.lun = data[offset + 9];
				sd.fmtProgress = data[offset + 10];
				sd.utilization = data[offset + 11];
				sd.export = (iSCSIExport)data[offset + 12];
				sd.spanManager = (SpanManager)data[offset + 13];
				sd.mgrStatus = (ManagerStatus)data[offset + 14];
				sd.mgrError = data[offset + 15];
				sd.flags = data[offset + 18];
				sd.storageThreshold = data[offset + 19];

				// fsSpan is not part of the block; its internal error starts as unknown.
				sd.fsSpan.internalError = FsSpanReader.FsSpan.InternalErrorType.UNKNOWN;
				sd.migrationStatus = new MigrationStatus();
				sd.migrationStatus.stage = (MigrationStatus.Stage)data[offset + 16];
				sd.migrationStatus.progress = data[offset + 17];
				sd.migrationStatus.error = data[offset + 18];

				// The first block of a buffer restarts the shared export count, which is why
				// callers parse blocks in order from offset 0.
				if(offset == 0)
				{
					_num_exported = 0;
				}

				// For three blocks with export enabled, disabled and enabled, the discovery
				// indexes are 0, 1 and 1, and the counter ends at 2.
				sd._discoveryIdx = _num_exported;

				if(sd.export == iSCSIExport.iSCSI_ENABLED)
				{
					_num_exported++;
				}

				return sd;
			}

			/// <summary>
			/// Items shown in the value view.
			/// </summary>
			/// <see cref="IValueView"/>
			public string[,] VVItems
			{
				get
				{
					// Each row pairs a display label with a member name. The IP row names the
					// string property IpAddress instead of the raw uint field.
					return new string[,] 
					{
						{ "StorageType",	"type" }, 
						{ "IP-Address",		"IpAddress" }, 
						{ "Target index",	"targetIdx" },
						{ "Lun",			"lun" },
						{ "Fmt progress",	"fmtProgress" },
						{ "Utilization",	"utilization" },
						{ "iSCSI export",	"export" },
						{ "Span manager",	"spanManager" },
						{ "Mgr status",		"mgrStatus" }, 
						{ "Mgr error",		"mgrError" },
						{ "Flags",			"flags" }, 
						{ "Storage threshold", "storageThreshold" }
					};
				}
			}
			#region FullStorageAddress
			/// <summary>
			/// IpAddress.
			/// </summary>
			public string IpAddress
			{
				// NetUtil converts between the stored uint and its text form in both directions.
				get { return NetUtil.GetIpAddressString(ipAddress); }
				set { ipAddress = NetUtil.GetIpAddressInt(value); }
			}
			
			/// <summary>
			/// Address of the remote span manager for descriptors made by CreateMicroVrmDescriptor.
			/// Their display name shows it instead of ipAddress, and it is not part of the byte
			/// block.
			/// </summary>
			internal uint _microVrmIp;
			
			/// <summary>
			/// Returns the fully address of storage.
			/// </summary>
			/// <returns><c>string</c>. fully address of storage.</returns>
			public string FullStorageAddress {
				get
				{
					// Key in the form IP\target\LUN. Remove matches on it, and the iSCSI display
					// name prints the same text after its prefix.
					return IpAddress + @"\" + targetIdx + @"\" + lun;
				}
			}
			#endregion

			/// <summary>
			/// Returns <see langword="true"/> if the storage is a local medium.
			/// </summary>
			public bool IsLocal
			{
				// A type counts as local if its bit lies in FIRST_LOCAL (USB, IDE, CF, SD, span
				// files and bit 22) or it is the second SD card. FILE, RAM, ISCSI and
				// SD_NOT_INSERTED are not local.
				get { return ((1 << (int)type) & (int)(StorageMap.FIRST_LOCAL | StorageMap.SECOND_SD)) != 0; }
			}

			/// <summary>
			/// Returns <see langword="true"/> if the storage is the second SD card.
			/// </summary>
			public bool IsSecondSD
			{
				// Only SECOND_SD passes; SECOND_SD_NOT_INSERTED has a different bit and gives
				// false.
				get { return ((1 << (int)type) & (int)StorageMap.SECOND_SD) != 0; }
			}

			/// <summary>
			/// Creates a temporary storage descriptor to identify a newly managed
			/// storage device based on the given span manager sent by VRM. The param span is parsed
			/// to create a corresponding instance of <see cref="StorageDescriptor"/> that can be added to the
			/// list of managed storage of this device.
			/// </summary>
			/// <param name="span">The span manager data.</param>
			/// <returns>The new storage descriptor.</returns>
			public static StorageDescriptor CreateMicroVrmDescriptor(RecSpanManager.RecSpanMgrData span)
			{
				// Type and status are both set to the _MICRO_VRM markers, so ToString shows the
				// span manager address and ToStatusString shows the remote access text.
				var storage = new StorageDescriptor();

				storage.ipAddress = span.storageIp;
				storage._microVrmIp = span.spanMgrIp;
				storage.spanManager = SpanManager.ON;
				storage.lun = span.lun;
				storage.targetIdx = span.targetIdx;
				storage.type = StorageType._MICRO_VRM;
				storage.mgrStatus = ManagerStatus._MICRO_VRM;
				storage.fsSpan.internalError = FsSpanReader.FsSpan.InternalErrorType.UNKNOWN;

				return storage;
			}

			/// <summary>
			/// Is used in <see cref="StorageList.ParseConfStorageList"/> to order the data for the 
			/// given interface.
			/// </summary>
			/// <param name="s">The storage device with which it is compared.</param>
			/// <returns><see langword="true"/> if <c>this</c> an <paramref name="s"/> are same.</returns>
			public bool CompareTo(StorageDescriptor s)
			{
				// Identity check only: descriptors match when type, IP, target and LUN agree,
				// whatever their status or progress.
				return s.ipAddress == ipAddress && s.lun == lun && s.targetIdx == targetIdx && s.type == type;
			}
			
			/// <summary>
			/// Updates the object. This is a workaround to avoid unnecessary events.
			/// </summary>
			/// <param name="s">The new data.</param>
			/// <returns><see langword="true"/> if the update determines a change of the properties.</returns>
			public bool Update(StorageDescriptor s)
			{
				// test for changes
				bool changed = 
					(this.mgrStatus != s.mgrStatus) ||
					(this.export != s.export) ||
					(this.migrationStatus.stage != s.migrationStatus.stage) ||
					(this.migrationStatus.progress != s.migrationStatus.progress) ||
					(this.migrationStatus.error != s.migrationStatus.error) ||
					(this.fmtProgress != s.fmtProgress) ||
					(this.utilization != s.utilization);
          
				// Only these five values are copied. Span manager, error, flags and threshold keep
				// their earlier values, and differences in them do not count as a change.
				this.fmtProgress      = s.fmtProgress;
				this.utilization      = s.utilization;
				this.mgrStatus        = s.mgrStatus;
				this.export           = s.export;
				this.migrationStatus  = s.migrationStatus;

				return changed;
			}

			/// <summary>
			/// Converts the <see cref="StorageDescriptor"/> into a byte array that can be sent over the network.
			/// </summary>
			/// <returns>The byte array.</returns>
			public byte[] ToByteArray()
			{
				// Only bytes 0-9 and 12-14 are written. The progress, utilization, error,
				// migration, flags and threshold bytes stay zero in the block.
				byte[] buffer = new byte[len];

				ConvertArray.ToUInt32Arr((uint)type).CopyTo(buffer, 0); // type
				ConvertArray.ToUInt32Arr(ipAddress).CopyTo(buffer, 4);  // ipAddress
				buffer[8] = targetIdx;
				buffer[9] = lun;
				buffer[12] = (byte)export;
				buffer[13] = (byte)spanManager;
				buffer[14] = (byte)mgrStatus;
				return buffer;
			}

			/// <summary>
			/// Returns the display name of the storage.
			/// </summary>
			/// <returns>The display name.</returns>
			public override string ToString()
			{
				switch (type)
				{
					// Types not listed here fall back to object.ToString, which gives the class
					// name.
					case StorageType.IDE : return tr("IDE hard disk");
					case StorageType.CF  : return "Compact Flash";
					case StorageType.SD  : return tr("SD card");
					case StorageType.FILE: return tr("File");
					case StorageType.ISCSI:
						return @"iSCSI " + IpAddress + @"\" + targetIdx + @"\" + lun;
					case StorageType.RAM: return "RAM";
					case StorageType.USB: return "USB";
					case StorageType._MICRO_VRM:
						// Prints _microVrmIp, not ipAddress, before the target and LUN.
						return "BVIP iSCSI " + NetUtil.GetIpAddressString(_microVrmIp) + @"\" + targetIdx + @"\" + lun;
				}
				return base.ToString();
			}

			/// <summary>
			/// Returns the status of the storage as text.
			/// </summary>
			/// <returns>The status text.</returns>
			public string ToStatusString()
			{
				// WRITE_PROTECTION and any status byte outside the enum fall through to the
				// Unknown text.
				switch (mgrStatus)
				{
					case ManagerStatus.INACTIVE :
						return tr("Inactive");
					case ManagerStatus.STARTING:
						return tr("Starting");
					case ManagerStatus.FORMATING :
						return string.Format(tr("Formatting: {0}%"), fmtProgress);
					case ManagerStatus.MIGRATING:
					{
						string txt = "";
						if(migrationStatus.error == 0)
						{
							txt = tr("Migrating:") + " ";
							// The stage is shifted to count from one: stage COPY_DATA with
							// progress 40 ends with "(4/5) 40%".
							txt = txt + "(" +  (byte)(migrationStatus.stage + 1) + "/" + m_numSteps + ") ";
							txt = txt + migrationStatus.progress + "%";
						}
						else
						{
							txt = "migration error";
						}
						return txt;
					}
					case ManagerStatus.OFFLINE :
						return tr("Offline");
					case ManagerStatus.ONLINE :
						// Utilization is a used percentage, so utilization 37 shows as free 63%.
						return string.Format(tr("Online (free {0}%)"), 100 - utilization);
					case ManagerStatus.STOPPING :
						return tr("Stopping");
					case ManagerStatus.ERROR :
					// Uses the span error text when span data reports a specific error, and the
					// generic text otherwise.
					if (fsSpan.error != StorageStatus.Error.SPAN_OK)
						return StorageStatus.GetErrorString(fsSpan.error);
					else
						return tr("Error");
					case ManagerStatus._MICRO_VRM :
						return tr("Remote access");
				}
				return tr("Unknown");
			}

			private static double ScaleSize(double megabytes, out string units)
			{
				// The thresholds are strict: 1024 stays 1024 MB, 1025 becomes just over 1 GB, and
				// 3145728 becomes 3 TB.
				if (megabytes > (1024.0 * 1024.0))
				{
					units = "TB";
					megabytes = megabytes / 1024.0 / 1024.0;
				}
				else if (megabytes > 1024)
				{
					units = "GB";
					megabytes = megabytes / 1024.0;
				}
				else
					units = "MB";

				return megabytes;
			}

			/// <summary>
			/// Returns a packed string that displays the given size in scaled units.
			/// If the argument is greater than 1024*1024, the resulting string uses
			/// TB, if greater than 1024 it uses GB, otherwise MB.
			/// </summary>
			/// <param name="megabytes">The size in megabytes</param>
			/// <returns>The string</returns>
			public static string MegaBytesToString(double megabytes)
			{
				string units;
				megabytes = ScaleSize(megabytes, out units);

				// The 0.## format drops trailing zeros, so 1536 gives "1.5 GB" and 2048 gives "2
				// GB"; the decimal separator follows the current culture.
				return string.Format("{0:0.##} {1}", megabytes, units);
			}

			/// <summary>
			/// Useful if multiple storages exist (e.g. iSCSI) 
			/// </summary>
			/// <returns>The status text.</returns>
			public string ToSingleStatusString()
			{
				// Online storage with a known size shows usage against capacity; utilization 25
				// with Size 2048 gives 25% of 2 GB in use. Any other case uses the plain status
				// text.
				if (mgrStatus == ManagerStatus.ONLINE && fsSpan.Size != 0)
				{
					string units;
					double megabytes = ScaleSize(fsSpan.Size, out units);

					return string.Format(tr("{0}% of {1:0.##} {2} in use"), utilization, megabytes, units);
				}
				return ToStatusString();
			}

			/// <summary>
			/// Convert the <see cref="StorageType"/> to <c>string</c>.
			/// </summary>
			/// <param name="type">The <see cref="StorageType"/>.</param>
			/// <returns>The string from the corresponding <see cref="StorageType"/></returns>
			public static string ToShortString(StorageDescriptor.StorageType type)
			{
				// Unlike ToString, this gives no address. Unlisted types show their low byte in
				// hex, so SPAN_FILES (12) shows as Unknown (0xc).
				switch (type)
				{
					case StorageType.IDE : return tr("IDE hard disk");
					case StorageType.CF  : return "Compact Flash";
					case StorageType.SD  : return tr("SD card");
					case StorageType.FILE: return tr("File");
					case StorageType.ISCSI : return "iSCSI";
					case StorageType.RAM: return "RAM";
					case StorageType.USB: return "USB";
					case StorageType._MICRO_VRM : return "BVIP iSCSI";
					default : return string.Format("Unknown (0x{0:x})", (byte)type);
				}
			}

			/// <summary>
			/// Returns a list of <see cref="StorageInfo"/>'s.
			/// </summary>
			/// <param name="onlyUnmanaged"><see langword="true"/> returns only unmanaged
			/// storage info.</param>
			/// <param name="systemConfig">The current system configuration.</param>
			/// <returns>The list of elements.</returns>
			public static List<StorageInfo> GetDbStorageInfo(bool onlyUnmanaged, ISystemConfig systemConfig)
			{
				// Stays null when the configuration is not a server configuration, or when a
				// failure happens before the list is created.
				List<StorageInfo> info = null;
				try
				{
					if (!(systemConfig is SystemConfigServer))
						return info;

					// The stored value is an XML fragment that may hold several sibling nodes, so
					// it is wrapped in a root element before parsing. An empty value gives an
					// empty list.
					string storageDescription = systemConfig.GetValue("/system/storage", "");

					XmlDocument doc = new XmlDocument();
					doc.LoadXml("<root>" + storageDescription + "</root>");

					XmlNode root = doc.FirstChild;

					info = new List<StorageInfo>();

					// Walks iscsi, then target, then lun nodes and adds one entry per lun that has
					// an id. Any iscsi, target or lun node without an id contributes no entries.
					foreach (XmlNode storageNode in root.ChildNodes)
					{
						if ((storageNode.Name == "iscsi") && (storageNode.Attributes != null))
						{
							XmlNode groupNode = storageNode.Attributes.GetNamedItem("group");
							// Only the exact group value "unmanaged" counts. When onlyUnmanaged is
							// true, all other iscsi nodes are skipped.
							bool unmanaged = (groupNode != null) && (groupNode.Value == "unmanaged");
							if (unmanaged || !onlyUnmanaged)
							{
								StorageInfo.Counter targetsCounter = new StorageInfo.Counter();
								// Index of this iscsi node's first entry, so that once all its
								// targets are counted the same targets counter can be attached to
								// each of its entries.
								int iscsiStart = info.Count;

								XmlNode idNode = storageNode.Attributes.GetNamedItem("id");
								if (idNode != null)
								{
									string iscsiId = idNode.Value;

									foreach (XmlNode iscsiNode in storageNode)
									{
										if (iscsiNode.Name == "target")
										{
											StorageInfo.Counter lunsCounter = new StorageInfo.Counter();
											// Index of this target's first entry, used to attach
											// the finished luns counter to each of its entries.
											int lunStart  = info.Count;

											idNode = iscsiNode.Attributes.GetNamedItem("id");
											if (idNode != null)
											{
												string targetId = idNode.Value;

												foreach (XmlNode targetNode in iscsiNode.ChildNodes)
												{
													if (targetNode.Name == "lun")
													{
														idNode = targetNode.Attributes.GetNamedItem("id");
														if (idNode != null)
														{
															string lunId = idNode.Value;
															string lunOwner = null;
															string devType = null;
															foreach (XmlNode control in targetNode)
															{
																if (control.Name == "owner")
																	lunOwner = control.InnerText;
																else if (control.Name == "type")
																	devType = control.InnerText;
															}
															// Counts luns with an id in this target; every entry
															// of the target later gets this same counter object.
															lunsCounter.number++;
															StorageInfo si = new StorageInfo();
															si.lunId = lunId;
															si.iscsiId = iscsiId;
															si.lunOwner = lunOwner;
															si.targetId = targetId;
															si.unmanaged = unmanaged;
															si.type = devType;
															info.Add(si);
														}
													}
												}
											}

											// Counted for every target node, even one without an
											// id or luns. Example: target A with luns 0 and 1 and
											// target B with lun 0 give three entries with luns
											// counts 2, 2 and 1, and a targets count of 2 for all
											// three.
											targetsCounter.number++;
											for (int i = lunStart; i < info.Count; i++)
												info[i].luns = lunsCounter;
										}
									}
								}

								for (int i = iscsiStart; i < info.Count; i++)
									info[i].targets = targetsCounter;
							}
						}
					}
				}
				catch (Exception) { }
				// An exception swallowed by the empty catch above leaves whatever was built so
				// far, so a failure part way through returns a partial list.
				return info;
			}

			/// <summary>
			/// Removes all storage devices from the VRM configuration that correspond to one of the systems.
			/// </summary>
			/// <param name="deviceUrlIdsBySystemConfig">List of system to which storage are sending or not</param>
			/// <returns>-1 if device list is empty otherwise 0.</returns>
			public static int RemoveCompleteFromVrmDb(Dictionary<string, List<string>> deviceUrlIdsBySystemConfig)
			{
				// An empty dictionary returns -1. Otherwise 0 is returned, even if no
				// configuration was found or nothing was removed.
				if (deviceUrlIdsBySystemConfig.Count == 0)
					return -1;

				foreach (KeyValuePair<string, List<string>> serverUrlandDevice in deviceUrlIdsBySystemConfig )
				{
					// Keys are configuration identifiers looked up in SystemConfigCollection.
					// Values list device identifiers, each compared with both the lun owner and
					// the iscsi id.
					ISystemConfig systemConfig = SystemConfigCollection.Get(serverUrlandDevice.Key);

					// Only primary server configurations are edited; unknown keys, non-server
					// configurations and backup servers are skipped.
					if (systemConfig != null && systemConfig.Type == SCDBType.Server && !systemConfig.IsBackupServer)
					{
						// Only unmanaged entries are considered.
						List<StorageInfo> info = StorageDescriptor.GetDbStorageInfo(true, systemConfig);

						if (info != null)
						{
							foreach (StorageInfo si in info)
							{
								if (serverUrlandDevice.Value.Contains(si.lunOwner) || serverUrlandDevice.Value.Contains(si.iscsiId))
								{
									// Starts from the whole iscsi node and narrows to the lun or
									// the target while siblings remain. Entries without an owner
									// always remove the whole iscsi node.
									string id = "/system/storage/iscsi[@id='" + si.iscsiId + "']";
									//remove only lun if there are more there only target is available or
									//remove the whole iscsi instance 
									if (si.lunOwner != null)
									{
										// The counters are shared by reference, so decrementing
										// here lets later entries of the same node see how many
										// siblings remain. In the three-entry example from
										// GetDbStorageInfo, the first lun is removed alone (2 to
										// 1), the second removes target A (2 to 1), and the third
										// removes the whole iscsi node.
										if (si.luns.number > 1) // remove the whole lun-node
										{
											id += "/target[@id='" + si.targetId + "']";
											id += "/lun[@id='" + si.lunId + "']";
											si.luns.number--;
										}
										else if (si.targets.number > 1) // remove the whole target-node
										{
											id += "/target[@id='" + si.targetId + "']";
											si.targets.number--;
										}
									}
									systemConfig.RemoveValue(id);
								}
							}
						}
					}
				}
				return 0;
			}

			/// <summary>
			/// Updates the VRM database according to the add flag.
			/// </summary>
			/// <param name="systemConfig">The systemconfig.</param>
			/// <param name="add">If true, the device is added, otherwise removed.</param>
			/// <param name="deviceIp">The device ip.</param>
			/// <param name="pwd">The iscsi password. Use null if not required.</param>
			/// <param name="type">The type.</param>
			public int WriteToVrmDb(ISystemConfig systemConfig, bool add, uint deviceIp, string pwd, int type)
			{
				// this shouldn't happen because the storage node is only added to the UI in case a VRM exists
				if (systemConfig == null)
				{
					// Returns -1 when no configuration is given, and 0 otherwise, whether or not a
					// matching entry was found to remove.
					return -1;
				}

				string deviceIpStr = NetUtil.GetIpAddressString(deviceIp);
				string iscsiId = IpAddress;
				// Storage with IP 0, or with the device's own IP, is the device's own medium: it
				// is keyed by the device IP and gets no owner. Remote storage is keyed by its own
				// IP and records the device IP as owner.
				bool localAccess = ipAddress == 0 || ipAddress == deviceIp;
				if (localAccess)
					iscsiId = deviceIpStr;

				string id = @"/system/storage/iscsi[@id='" + iscsiId + @"']";

				if (add)
				{
					// Adding marks the whole iscsi node as unmanaged with type "other" and sets
					// the password only when one is given. It then creates the lun under the
					// descriptor's target index and LUN with the given type number.
					systemConfig.SetValue(id + "/type", "other");
					systemConfig.SetValue(id + "/@group", "unmanaged");
					if (pwd != null && pwd.Length > 0)
					{
						systemConfig.SetValue(id + "/password", pwd);
					}

					id += @"/target[@id='" + targetIdx + @"']";
					id += @"/lun[@id='" + lun + @"']";
					systemConfig.SetValue(id + @"/type", type.ToString());
					// the owner value reflects the serial number. If the path to the serial is client it mean 
					//  that it is the only one which can change the writing or delete right.
					if(!localAccess)
						systemConfig.SetValue(id + @"/owner", deviceIpStr);
				}
				else
				{
					// Removal searches only unmanaged entries and compares iscsi id, target and
					// LUN as text. It removes the lun alone while its target has other luns, else
					// the target while the iscsi node has other targets, else the whole iscsi
					// node.
					List<StorageInfo> info = StorageDescriptor.GetDbStorageInfo(true, systemConfig);
					if (info != null && info.Count > 0)
					{
						foreach (StorageInfo si in info)
						{
							if (si.iscsiId == iscsiId && si.targetId == targetIdx.ToString() && si.lunId == lun.ToString())
							{
								id = @"/system/storage/iscsi[@id='" + si.iscsiId + @"']";
								if (si.luns.number > 1) // remove the whole lun-node
								{
									id += @"/target[@id='" + si.targetId + @"']";
									id += @"/lun[@id='" + si.lunId + @"']";
								}
								else if (si.targets.number > 1) // remove the whole target-node
								{
									id += @"/target[@id='" + si.targetId + @"']";
								}
								systemConfig.RemoveValue(id);
							}
						}
					}
				}
				return 0;
			}

			/// <summary>
			/// This method test the state of boolean attribute @unmanaged to obtained different 
			///  value in system:storage:iscsi with same Id
			/// </summary>
			/// <param name="iscsiId"> is the value of IP target</param>
			/// <param name="device"> is the base device of communication</param>
			/// <returns>The @unmanaged attribut state</returns>
			public static bool IsIscsiInSystem(string iscsiId, IDevice device)
			{
				// Get system configuration and devices of the current device
				List<GenericContainer2<ISystemConfig, SCDevice>> systemConfigAndSCDevice = SystemConfigCollection.GetSystemConfigAndSCDevice(device.URL.ID);

				// Returns false when the device belongs to no configuration.
				if (systemConfigAndSCDevice.Count == 0)
					return false;

				//For all system config and associated devices
				foreach (var systemconfigAndSCDevice in systemConfigAndSCDevice)
				{
					// Get current system configuration
					var systemConfig = systemconfigAndSCDevice.Value1;
					// A null configuration ends the search with false, without checking later
					// configurations.
					if (systemConfig == null)
						return false;

					// Get  all iscsi values in vrmdb system storage and create list
					List<StorageInfo> info = StorageDescriptor.GetDbStorageInfo(false, systemConfig);

					//Check each element of the list
					if (info != null && info.Count > 0)
					{
						// Managed and unmanaged entries are both searched. The first entry with
						// the same iscsi id, in configuration order, decides the result: true when
						// that entry is not unmanaged.
						foreach (StorageInfo si in info)
						{
							if (si.iscsiId == iscsiId)
								//return the state of unmanaged attribute for the current iscsi element
								return !si.unmanaged;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// This method test the state of boolean attribute @unmanaged to obtained different 
			///  value in system:storage:iscsi with same Id
			/// This method differs from the above by passing a different set of parameters
			/// </summary>
			/// <param name="systemConfig"> is vrm database</param>
			/// <param name="desc"> is an iscsi connection</param>
			/// <param name="device_ip"> is the client ip</param>
			/// <returns>True or false</returns>
			public static bool IsIscsiUnmanagedAndNotOwned(ISystemConfig systemConfig, SM_IscsiDevice.IscsiLun desc, string device_ip)
			{
				// Without a configuration, the storage counts as unmanaged and not owned.
				if (systemConfig == null)
					return true;

				// All entries are searched, and a match needs the same IP text, target index and
				// LUN.
				List<StorageInfo> info = StorageDescriptor.GetDbStorageInfo(false, systemConfig);

				string id = desc.IpAddressString;
				string lunId = desc.LunId.ToString();
				string targetId = desc.TargetIdx.ToString();

				if (info != null && info.Count > 0)
				{
					foreach (StorageInfo si in info)
					{
						if (si.iscsiId == id  && lunId == si.lunId && targetId == si.targetId)
						{
							// An unmanaged lun with no owner, or owned by this device IP, gives
							// true. A managed lun, or one owned by another address, gives false.
							if (si.unmanaged)
							{
								if(si.lunOwner == null || si.lunOwner == device_ip)
									return true;
							}
							//return false (=managed) if the device is already managed by someone else (another client)
							//or is managed by us (connected via cable to another coder and exported over serial no ...)
							return false;
						}
					}
				}
				return true; // return a good value because this state has no follow up
			}
		}
	}
}
