/*
 * Extends ICoverInfo with showing and hiding a cover, optionally with a StatusInfo. It also adds a
 * progress value, an error flag with a DisabledControlCoverMode, and an unlock request.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public interface ICover : ICoverInfo
    {
        bool CoverVisible { get; }
        void HideCover();
        void Show();
        void Show(StatusInfo status);
        void Dispose();
        void RequestUnlock();
        void SetProgress(int value);
        void SetMode(bool isError, DisabledControlCoverMode mode);
    }
}
