/*
 * Pairs the target file for one upload with the IFirmwareUpload client that sends it; the file is
 * fixed at construction.
 */
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
	public class StartFirmwareUploadArgs
	{
		public TargetFile File { get; private set; }

		public IFirmwareUpload Client { get; set; }

		public StartFirmwareUploadArgs(TargetFile file)
		{
			File = file;
		}
	}
}
