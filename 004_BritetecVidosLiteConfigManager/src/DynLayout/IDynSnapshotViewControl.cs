/*
 * What DynSnapshotViewBase<T> drives on
 * its video control, for the desktop (DynSnapshotViewControl) and the web (WebDynSnapshotViewControl)
 * variant: setup from the layout attributes, connect/disconnect, the VCA configuration and the
 * page life cycle (reset, freeze, cleanup).
 */
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public interface IDynSnapshotViewControl
	{
		IDynControl ParentDynControl { get; set; }
		int MaxWidth { set; }
		int MaxHeight { get; set; }
		int HeightOffset { get; set; }
		int Stream { get; set; }
		bool Autoconnect { get; set; }
		bool TimeLine { get; set; }
		bool Recording { get; set; }
		bool StreamSelector { get; set; }
		bool PtzButton { get; set; }
		bool VideoButtonsEnabled { get; set; }
		Url Url { get; set; }
		byte[] VCAConfig { get; set; }
		ILiveVideo LiveVideo { get; }
		ConfigHelper Vca { get; }

		void Initialize(MonitorEncoder encoder, IDynControl parent, bool withContextMenu = true);
		IDevice GetDevice();
		void SetValue(string id, object val, ValueOptions vo = null);
		void Connect();
		void Disconnect();
		void ConfigureVideoButtons();
		void Reset();
		void Freeze(bool on);
		void Cleanup();
		void Hide();
	}
}
