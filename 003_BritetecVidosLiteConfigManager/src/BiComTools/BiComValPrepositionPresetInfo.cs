/*
 * Keeps per-preset light and IR light flags in two byte arrays of the same length. The flags are
 * filled either from a raw preset record or by setting one flag at a time, and are read back with
 * -1 for an out-of-range index.
 */
namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComValPrepositionPresetInfo
    {
        public byte[] Lights { get; }

        public byte[] IrLights { get; }

        public BiComValPrepositionPresetInfo(int count)
        {
            Lights = new byte[count];
            IrLights = new byte[count];
            for (int i = 0; i < Lights.Length; i++)
            {
                Lights[i] = 0;
                IrLights[i] = 0;
            }
        }

        public int GetLights(int index)
        {
            // -1 cannot be a stored byte, so it marks an invalid index.
            if (index < 0 || index >= Lights.Length)
            {
                return -1;
            }

            return Lights[index];
        }

        public int GetIrLights(int index)
        {
            if (index < 0 || index >= IrLights.Length)
            {
                return -1;
            }

            return IrLights[index];
        }

        /// <summary>
        /// From a raw record, byte 50 is the light flag and byte 53 the IR light flag. A record of
        /// 51 to 53 bytes sets only the light flag, and a shorter record or a bad index changes
        /// nothing.
        /// </summary>
        public void Set(byte[] arr, int index)
        {
            if (arr == null || arr.Length <= 50 || index < 0)
            {
                return;
            }

            if (Lights == null || index >= Lights.Length)
            {
                return;
            }

            Lights[index] = arr[50];
            if (arr.Length <= 53)
            {
                return;
            }

            if (IrLights == null || index >= IrLights.Length)
            {
                return;
            }

            IrLights[index] = arr[53];
        }

        public void SetLights(int index, bool status)
        {
            if (Lights == null || index < 0 || index >= Lights.Length)
            {
                return;
            }

            // Stored as 1 or 0; an out-of-range index is ignored.
            Lights[index] = (byte)(status ? 1u : 0u);
        }

        public void SetIrLights(int index, bool status)
        {
            if (IrLights == null || index < 0 || index >= IrLights.Length)
            {
                return;
            }

            IrLights[index] = (byte)(status ? 1u : 0u);
        }
    }
}
