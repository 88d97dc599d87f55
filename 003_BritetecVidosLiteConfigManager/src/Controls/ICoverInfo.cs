/*
 * Exposes whether a cover is visible and an event with no arguments for unlock requests.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public interface ICoverInfo
    {
        event Action unlockRequested;
        bool CoverVisible { get; }
    }
}
