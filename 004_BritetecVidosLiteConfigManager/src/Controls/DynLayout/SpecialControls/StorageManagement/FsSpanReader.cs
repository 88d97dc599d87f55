/*
 * The file-system span data of a
 * recording storage as StorageList keeps it per storage (size in megabytes, span error, internal
 * error). Nothing in the program reads span data yet, so a span stays at its defaults (size 0,
 * SPAN_OK) with the internal error StorageList sets.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    public class FsSpanReader
    {
        public struct FsSpan
        {
            public enum InternalErrorType
            {
                NONE = 0,
                UNKNOWN = 1
            }

            public ulong Size;
            public StorageStatus.Error error;
            public InternalErrorType internalError;
        }
    }
}
