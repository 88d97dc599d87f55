/*
 * Read side of a cover: its visibility plus an unlock request event.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Controls {
    public interface ICoverInfo {
        bool CoverVisible { get; }
        event System.Action unlockRequested;
    }
}
