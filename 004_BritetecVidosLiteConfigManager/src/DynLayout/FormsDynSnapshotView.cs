/*
 * Desktop variant of the snapshot view layout element.
 */
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public  class FormsDynSnapshotView : DynSnapshotViewBase<DynSnapshotViewControl>
	{
	}
}
