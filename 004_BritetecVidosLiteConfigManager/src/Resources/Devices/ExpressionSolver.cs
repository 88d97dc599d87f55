/*
 * Evaluates the names and
 * functions of a filter expression for one device (the device list's advanced filter,
 * NSTreeListView.FilterAS) the way the pages evaluate them for their devices
 * (DynLayoutTools.FastExpressionProvider), without a resource view or parent control.
 */
using System.Collections;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class ExpressionSolver : DynLayoutTools.FastExpressionProvider
    {
        public ExpressionSolver(IDevice device)
            : base(new ArrayList { device }, null)
        {
        }
    }
}
