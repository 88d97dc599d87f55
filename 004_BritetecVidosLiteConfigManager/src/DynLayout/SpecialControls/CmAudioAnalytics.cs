/*
 * Control manager for audio analytics that follows the same load, reset and save sequence as the
 * other special controls, but issues no device reads and writes nothing. Once values are loaded,
 * InitGUI deserializes a fixed gunshot JSON into the nested AaiGunshot, DataGS and DataGunshot
 * classes, sets the threshold and serializes the object again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
  public class CmAudioAnalytics : DynControlManager<object>
  {
    public class CIDs
    { // CIDs = Control-IDs
      public const string
        Enabled = "Enabled";
      
    };

	  /// <summary>
	  /// Built once by GetClassInfo and shared by every instance.
	  /// </summary>
	  static private ClassInfo m_classInfo = null;

    private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();

    /// <summary>
    /// Device snapshot replaced on every LoadValues.
    /// </summary>
    private List<IDevice> m_devices;

    public CmAudioAnalytics() : base()
    {
      m_control = new object();
    }

    protected override void OnValueChanged(IDynControl iDynControl)
    {
      base.OnValueChanged(iDynControl);
      SetValueChanged();
    }

    public override ClassInfo ClassInfo
    {
      get { return GetClassInfo(); }
    }

    public static new IDynControl CreateDynControl(Attributes a)
    {
	    return new CmAudioAnalytics();
    }

    public static new IDynControl CreateDynControlParams()
    {
	    return new CmAudioAnalytics();
    }

    public static new ClassInfo GetClassInfo()
    {
	    if (m_classInfo == null)
	    {
		    m_classInfo = new ClassInfo();
			m_classInfo.SetName("CmAudioAnalytics");
			m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
			m_classInfo.createControl = CreateDynControl;
			m_classInfo.createWebControl = CreateDynControl;
	    }
	    return m_classInfo;
    }

		/// <summary>
		/// Load values from the camera
		/// </summary>
    public override void LoadValues()
    {
			// With no targets the method returns before Reset, keeping the previous state.
			if (Info.IDynParentControl.IResourceView.Targets.Devices == null) return;

			Reset();

			m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();

			BeginLoad();

			// The loop body is empty, so BeginLoad and EndLoad run with no requests issued.
			foreach (var device in m_devices)
      {
      }

			EndLoad();
		}

		/// <summary>
		/// Set values to the camera.
		/// </summary>
		public override void SaveValues()
    {
      // always switch control to saving state to avoid value changing while saving on all controls
      if (State != ControlState.Saving) SetState(ControlState.Saving);

		  // Only the state switch and the Begin/End pair run; nothing is written.
		  BeginSave();

			EndSave();            
		}

    /// <summary>
    /// Overrides Control.Reset() which calls the controlManager reset function
    /// Resets all variables that are used for synchronisation during receiving a task
    /// </summary>
    public override void Reset()
    {
      base.Reset();
      m_deviceValueCollection.Clear();
    }

    protected override void OnValuesLoaded()
    {
      // A frozen control ignores newly loaded values.
      if (State == ControlState.Freeze) return;
      ProcessReceivedValues();
    }

    public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection> { };
    public class ValueCollection : ValueCollectionBase { };

    #region Implementation

    #region Utility

    private static string tr(string text)
    {
      return Translator.Translate("CmAudioAnalytics", text);
    }

    #endregion
    
    private void ProcessReceivedValues()
    {
      InitGUI();
    }

    private void InitGUI()
    {
      // Fixed sample data: threshold 100, sensitivity 5, mode "outdoor".
      var json = "{\r\n\t\"AAI_GUNSHOT\": {\r\n\t\t\"data\": {\r\n\t\t\t\"threshold\": 100,\r\n\t\t\t\"sensitivity\": 5,\r\n\t\t\t\"mode\": \"outdoor\"\r\n\t\t}\r\n\t}\r\n}";
      AaiGunshot analytic = JsonSerializer.Deserialize<AaiGunshot>(json);
      // Changes the deserialized threshold from 100 to 80 before serializing.
      analytic.AAI_GUNSHOT.data.threshold = 80;
      JsonSerializer.Serialize(analytic);
    }

    /// <summary>
    /// System.Text.Json matches JSON keys to property names case-sensitively by default, so
    /// AAI_GUNSHOT, data, threshold, sensitivity and mode must keep exactly these spellings.
    /// </summary>
    public class AaiGunshot
    {
      public DataGS AAI_GUNSHOT
      {
        get;
        set;
      }
    }

    public class DataGS
    {
      public DataGunshot data
      {
        get;
        set;
      }
    }

    public class DataGunshot
    {
      public int threshold
      {
        get;
        set;
      }
      public int sensitivity
      {
        get;
        set;
      }
      public string mode
      {
        get;
        set;
      }
    }

    #endregion
  }
}
