/*
 * Preset button with the Secondary type at the Standard size instead of the base default Tiny.
 */
namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
	public class StandardButton : Button
	{
		public StandardButton() : base(ButtonStyle.ButtonType.Secondary, IxdalinStyle.Size.Standard)
		{
		}
	}
}
