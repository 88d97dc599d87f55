/*
 * Forwards camera device addresses for keyboard camera slots 4 to 24 to a sibling page, and
 * prepares the line, stream and preset fields of slots 17 to 32 when the page loads. Each slot has
 * two handlers that read the inherited Value. One runs when values arrive and one runs on a user
 * action. Both call ExecMethod on "../IP_MATRIX_CAMERAS_1_1" with the method name "DeviceChanged".
 * The received-values path is filtered and the user-action path is not. The load handler only sets
 * value maps and enabled state, and it sends nothing.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib {
	using System.IO;
	using System.Resources;
	using System.Runtime.Remoting;
	using System.Windows.Forms;
	using System.Xml.Serialization;
	public partial class ConfigXmlLib:ConfigXmlLibBase {
		#region Handler functions

		/// <summary>
		/// Runs when values for the slot 4 address field are received. It forwards the address only
		/// if two guards pass in turn, so a received value alone does not always lead to a
		/// DeviceChanged call.
		/// </summary>
		private void HK_E7C5FC3D5556C3CDD5CE012DEC49032AFA60A403__OnValuesReceived ()
		{
			// When MultipleValue returns true for CID, the handler returns at once, so no
			// DeviceChanged call is made for this slot.
			if (MultipleValue (CID))
				return;

			// Value is compared as a string against the exact text 0.0.0.0. That text is not
			// forwarded, and any other text is.
			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA4", "cm:CONF_KBD_CONFIG_CAMERA4:Line", "cm:CONF_KBD_CONFIG_CAMERA4:Stream", "cm:CONF_KBD_CONFIG_CAMERA4:Preset");
		}

		private void HK_65E206DC856B396577251A330CE46A73BBBBB3D2__OnGuiAction ()
		{
			// The argument order is fixed: the new address, the slot id, then the Line, Stream and
			// Preset field ids. Each field id is cm: plus the slot id plus a field suffix.
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA4", "cm:CONF_KBD_CONFIG_CAMERA4:Line", "cm:CONF_KBD_CONFIG_CAMERA4:Stream", "cm:CONF_KBD_CONFIG_CAMERA4:Preset");
		}

		/// <summary>
		/// Slot 5 follows the same received-values pattern as slot 4, and only the slot id differs.
		/// Copying a handler for another slot means changing all four CAMERA numbers together.
		/// </summary>
		private void HK_FF31C255B79284B5DA28B4B1F84DC89CC43514F0__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA5", "cm:CONF_KBD_CONFIG_CAMERA5:Line", "cm:CONF_KBD_CONFIG_CAMERA5:Stream", "cm:CONF_KBD_CONFIG_CAMERA5:Preset");
		}

		/// <summary>
		/// This is the user-action counterpart for slot 5, and like every GUI handler it sends the
		/// value unfiltered.
		/// </summary>
		private void HK_001CE3F101A68EF7C0E89395AC1FACD040C58066__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA5", "cm:CONF_KBD_CONFIG_CAMERA5:Line", "cm:CONF_KBD_CONFIG_CAMERA5:Stream", "cm:CONF_KBD_CONFIG_CAMERA5:Preset");
		}

		private void HK_1551D6DD3C997124E90AFDB43265B7AC47AA5B78__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA6", "cm:CONF_KBD_CONFIG_CAMERA6:Line", "cm:CONF_KBD_CONFIG_CAMERA6:Stream", "cm:CONF_KBD_CONFIG_CAMERA6:Preset");
		}

		/// <summary>
		/// ExecMethod is called directly in each handler. Any change to the target path or to the
		/// DeviceChanged method name must therefore be repeated in every handler.
		/// </summary>
		private void HK_10EEAAFA60989E92295EC80EF8C5562B010ED67C__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA6", "cm:CONF_KBD_CONFIG_CAMERA6:Line", "cm:CONF_KBD_CONFIG_CAMERA6:Stream", "cm:CONF_KBD_CONFIG_CAMERA6:Preset");
		}

		private void HK_734546F9E91E9D57515903A53107AC0616F89F5F__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA7", "cm:CONF_KBD_CONFIG_CAMERA7:Line", "cm:CONF_KBD_CONFIG_CAMERA7:Stream", "cm:CONF_KBD_CONFIG_CAMERA7:Preset");
		}

		private void HK_66BADA58DCEE6EF29846115E8B105769D7DE623B__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA7", "cm:CONF_KBD_CONFIG_CAMERA7:Line", "cm:CONF_KBD_CONFIG_CAMERA7:Stream", "cm:CONF_KBD_CONFIG_CAMERA7:Preset");
		}

		private void HK_955A0793FE26F1B0B8DC81E5EAC56226D14CDDD6__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA8", "cm:CONF_KBD_CONFIG_CAMERA8:Line", "cm:CONF_KBD_CONFIG_CAMERA8:Stream", "cm:CONF_KBD_CONFIG_CAMERA8:Preset");
		}

		private void HK_66F601287954F4E0CB778D66689D01C127DB30E8__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA8", "cm:CONF_KBD_CONFIG_CAMERA8:Line", "cm:CONF_KBD_CONFIG_CAMERA8:Stream", "cm:CONF_KBD_CONFIG_CAMERA8:Preset");
		}

		private void HK_2634A672BAC0D8DDC9478D1AA5DE64D4AD664576__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA9", "cm:CONF_KBD_CONFIG_CAMERA9:Line", "cm:CONF_KBD_CONFIG_CAMERA9:Stream", "cm:CONF_KBD_CONFIG_CAMERA9:Preset");
		}

		private void HK_2125CAB89E66ACB84DE85F9DF4676401BC128221__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA9", "cm:CONF_KBD_CONFIG_CAMERA9:Line", "cm:CONF_KBD_CONFIG_CAMERA9:Stream", "cm:CONF_KBD_CONFIG_CAMERA9:Preset");
		}

		/// <summary>
		/// Slot 10 is the first two-digit id. The ids are literal strings with no padding, so they
		/// read CAMERA10 and not CAMERA010.
		/// </summary>
		private void HK_DBEE769C19C284CC8125E1C673F3FBD73E128B04__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA10", "cm:CONF_KBD_CONFIG_CAMERA10:Line", "cm:CONF_KBD_CONFIG_CAMERA10:Stream", "cm:CONF_KBD_CONFIG_CAMERA10:Preset");
		}

		private void HK_FB38A348E740E091D4B8A2074CBA7F2704EBF05C__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA10", "cm:CONF_KBD_CONFIG_CAMERA10:Line", "cm:CONF_KBD_CONFIG_CAMERA10:Stream", "cm:CONF_KBD_CONFIG_CAMERA10:Preset");
		}

		private void HK_D088FC3B46312386306CC1487F5E82B26A2201D4__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA11", "cm:CONF_KBD_CONFIG_CAMERA11:Line", "cm:CONF_KBD_CONFIG_CAMERA11:Stream", "cm:CONF_KBD_CONFIG_CAMERA11:Preset");
		}

		private void HK_64EC2F9E829EF2DF171A05B4BEB1A6A2150E2D22__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA11", "cm:CONF_KBD_CONFIG_CAMERA11:Line", "cm:CONF_KBD_CONFIG_CAMERA11:Stream", "cm:CONF_KBD_CONFIG_CAMERA11:Preset");
		}

		private void HK_D16D9B6DE86949800D80362DB04C16C586D75C4E__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA12", "cm:CONF_KBD_CONFIG_CAMERA12:Line", "cm:CONF_KBD_CONFIG_CAMERA12:Stream", "cm:CONF_KBD_CONFIG_CAMERA12:Preset");
		}

		private void HK_4430471B3813893FB3F5F13C12F5E69F17883F4A__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA12", "cm:CONF_KBD_CONFIG_CAMERA12:Line", "cm:CONF_KBD_CONFIG_CAMERA12:Stream", "cm:CONF_KBD_CONFIG_CAMERA12:Preset");
		}

		private void HK_5BDE2CD9635F6D398470D0F0893E03A522400EFD__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA13", "cm:CONF_KBD_CONFIG_CAMERA13:Line", "cm:CONF_KBD_CONFIG_CAMERA13:Stream", "cm:CONF_KBD_CONFIG_CAMERA13:Preset");
		}

		private void HK_95187D4821F7A793C0A73674FC15FE4F45C54DEB__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA13", "cm:CONF_KBD_CONFIG_CAMERA13:Line", "cm:CONF_KBD_CONFIG_CAMERA13:Stream", "cm:CONF_KBD_CONFIG_CAMERA13:Preset");
		}

		private void HK_52ECA2AF2FAC6A7F3BF7684E3C941A48754010D3__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA14", "cm:CONF_KBD_CONFIG_CAMERA14:Line", "cm:CONF_KBD_CONFIG_CAMERA14:Stream", "cm:CONF_KBD_CONFIG_CAMERA14:Preset");
		}

		private void HK_3E3BEAD120BAEAF9E2FE87A78D4B3258DB980DB4__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA14", "cm:CONF_KBD_CONFIG_CAMERA14:Line", "cm:CONF_KBD_CONFIG_CAMERA14:Stream", "cm:CONF_KBD_CONFIG_CAMERA14:Preset");
		}

		/// <summary>
		/// Nothing here keeps the previous address. If both guards pass, the same slot 15 address
		/// is sent again each time values are received.
		/// </summary>
		private void HK_D4288D74D8C875187B44A1B363D4E638844002D0__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA15", "cm:CONF_KBD_CONFIG_CAMERA15:Line", "cm:CONF_KBD_CONFIG_CAMERA15:Stream", "cm:CONF_KBD_CONFIG_CAMERA15:Preset");
		}

		private void HK_3E3D64F6833F32097ED0691809F7FF5B5B7C08F6__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA15", "cm:CONF_KBD_CONFIG_CAMERA15:Line", "cm:CONF_KBD_CONFIG_CAMERA15:Stream", "cm:CONF_KBD_CONFIG_CAMERA15:Preset");
		}

		private void HK_FB67DDA3B6FB46BE1435AB8F03D9EE185D93AF30__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA16", "cm:CONF_KBD_CONFIG_CAMERA16:Line", "cm:CONF_KBD_CONFIG_CAMERA16:Stream", "cm:CONF_KBD_CONFIG_CAMERA16:Preset");
		}

		private void HK_1A228E1CF49137C6365EE4E74F26D4D3CFC25A08__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA16", "cm:CONF_KBD_CONFIG_CAMERA16:Line", "cm:CONF_KBD_CONFIG_CAMERA16:Stream", "cm:CONF_KBD_CONFIG_CAMERA16:Preset");
		}

		/// <summary>
		/// Runs on page load and prepares slots 17 to 32 in one loop rather than in one handler per
		/// slot. It never calls ExecMethod, so no DeviceChanged call comes from loading.
		/// </summary>
		private void HK_0C0EFAC4A356B459486D025E726522E984E6A33F__OnLoad ()
		{
			// The upper bound is inclusive, so i takes 16 values, from 17 through 32.
			for (int i=17; i<=32; i++) {
			// The ids are built by concatenation. For example, i = 17 gives
			// cm:CONF_KBD_CONFIG_CAMERA17:Line, which is the same id the slot 17 handlers pass as
			// a literal.
			string CONF_KBD_CONFIG_LINE="cm:CONF_KBD_CONFIG_CAMERA"+i+":Line";
			string CONF_KBD_CONFIG_STREAM="cm:CONF_KBD_CONFIG_CAMERA"+i+":Stream";

			// The map is a pipe-separated list of pairs in which each of 1 to 8 maps to itself,
			// which gives eight line choices.
			SetValueMap ("1=1|2=2|3=3|4=4|5=5|6=6|7=7|8=8", CONF_KBD_CONFIG_LINE);
			// The stream map has the same form but only two self-mapped choices, 1 and 2.
			SetValueMap ("1=1|2=2", CONF_KBD_CONFIG_STREAM);
			// Enabling comes after both maps are set, so the fields become usable with their
			// choices already in place.
			Enable (true, CONF_KBD_CONFIG_LINE);
			Enable (true, CONF_KBD_CONFIG_STREAM);
			// The Preset field is enabled but gets no value map in this loop. Its id is built
			// inline instead of through a local variable.
			Enable (true, "cm:CONF_KBD_CONFIG_CAMERA" + i + ":Preset");
			}
		}

		/// <summary>
		/// Slot 17 is the first slot that the load loop also covers. The loop fills its Line and
		/// Stream maps, while this handler only forwards the address.
		/// </summary>
		private void HK_C44ECBADBF67E52810BD27034E7A98373292045F__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA17", "cm:CONF_KBD_CONFIG_CAMERA17:Line", "cm:CONF_KBD_CONFIG_CAMERA17:Stream", "cm:CONF_KBD_CONFIG_CAMERA17:Preset");
		}

		/// <summary>
		/// This user-action handler for slot 17 sends the same argument list as the received-values
		/// handler above, without the guards.
		/// </summary>
		private void HK_29E2659E1910F8D63B1B2B1CFEB7D67954365071__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA17", "cm:CONF_KBD_CONFIG_CAMERA17:Line", "cm:CONF_KBD_CONFIG_CAMERA17:Stream", "cm:CONF_KBD_CONFIG_CAMERA17:Preset");
		}

		private void HK_2CEE22F0D8FC6FBCBDEA13A3F8B7FB6D7F78998E__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA18", "cm:CONF_KBD_CONFIG_CAMERA18:Line", "cm:CONF_KBD_CONFIG_CAMERA18:Stream", "cm:CONF_KBD_CONFIG_CAMERA18:Preset");
		}

		private void HK_6DB12CC8C46BF85BA845061BBFFA49A1B6ABE303__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA18", "cm:CONF_KBD_CONFIG_CAMERA18:Line", "cm:CONF_KBD_CONFIG_CAMERA18:Stream", "cm:CONF_KBD_CONFIG_CAMERA18:Preset");
		}

		private void HK_CCDE05E6C1AC84B54179C35524ECB43BDD74956F__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA19", "cm:CONF_KBD_CONFIG_CAMERA19:Line", "cm:CONF_KBD_CONFIG_CAMERA19:Stream", "cm:CONF_KBD_CONFIG_CAMERA19:Preset");
		}

		private void HK_A8AE55A5D5E4A8CAC7424106BE6BFC72BBBDF996__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA19", "cm:CONF_KBD_CONFIG_CAMERA19:Line", "cm:CONF_KBD_CONFIG_CAMERA19:Stream", "cm:CONF_KBD_CONFIG_CAMERA19:Preset");
		}

		/// <summary>
		/// MultipleValue is checked before Value is compared, so when it returns true for slot 20,
		/// Value is never read.
		/// </summary>
		private void HK_57546B6C79729FD2821E53C40040A443CAB7E499__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA20", "cm:CONF_KBD_CONFIG_CAMERA20:Line", "cm:CONF_KBD_CONFIG_CAMERA20:Stream", "cm:CONF_KBD_CONFIG_CAMERA20:Preset");
		}

		private void HK_BF820FC7FF9B4641123FB832226FC3C55101BDC5__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA20", "cm:CONF_KBD_CONFIG_CAMERA20:Line", "cm:CONF_KBD_CONFIG_CAMERA20:Stream", "cm:CONF_KBD_CONFIG_CAMERA20:Preset");
		}

		private void HK_C72D1ADD33A7284DFBE9E8D4560C97E94261A304__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA21", "cm:CONF_KBD_CONFIG_CAMERA21:Line", "cm:CONF_KBD_CONFIG_CAMERA21:Stream", "cm:CONF_KBD_CONFIG_CAMERA21:Preset");
		}

		private void HK_57EAF396C1CD2F05C0A3F224668A9B73A3FD3F3E__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA21", "cm:CONF_KBD_CONFIG_CAMERA21:Line", "cm:CONF_KBD_CONFIG_CAMERA21:Stream", "cm:CONF_KBD_CONFIG_CAMERA21:Preset");
		}

		private void HK_BA147A135223F557ABA597B6760DE5D5521160EF__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA22", "cm:CONF_KBD_CONFIG_CAMERA22:Line", "cm:CONF_KBD_CONFIG_CAMERA22:Stream", "cm:CONF_KBD_CONFIG_CAMERA22:Preset");
		}

		private void HK_2A888F0D640C0FD02F9BA969229837D5ECEFF385__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA22", "cm:CONF_KBD_CONFIG_CAMERA22:Line", "cm:CONF_KBD_CONFIG_CAMERA22:Stream", "cm:CONF_KBD_CONFIG_CAMERA22:Preset");
		}

		private void HK_D5A5E23E96306C3BB4C0DCD17861C29D83E026BC__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA23", "cm:CONF_KBD_CONFIG_CAMERA23:Line", "cm:CONF_KBD_CONFIG_CAMERA23:Stream", "cm:CONF_KBD_CONFIG_CAMERA23:Preset");
		}

		private void HK_D0EF8DF93F1A64B8A9154699C16509EC9832FBBD__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA23", "cm:CONF_KBD_CONFIG_CAMERA23:Line", "cm:CONF_KBD_CONFIG_CAMERA23:Stream", "cm:CONF_KBD_CONFIG_CAMERA23:Preset");
		}

		/// <summary>
		/// Slot 24 uses the same two guards. Its field ids end in 24 and match the ids the load
		/// loop builds for i = 24.
		/// </summary>
		private void HK_F0A16AAC0E648EBA6BB272072A5156A30DF0852A__OnValuesReceived ()
		{
			if (MultipleValue (CID))
				return;

			if (Value != "0.0.0.0")
					ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,	"CONF_KBD_CONFIG_CAMERA24", "cm:CONF_KBD_CONFIG_CAMERA24:Line", "cm:CONF_KBD_CONFIG_CAMERA24:Stream", "cm:CONF_KBD_CONFIG_CAMERA24:Preset");
		}

		private void HK_78E4C8F895FF4BA0250BD90DA9C741C0B9388677__OnGuiAction ()
		{
			ExecMethod ("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
				"CONF_KBD_CONFIG_CAMERA24", "cm:CONF_KBD_CONFIG_CAMERA24:Line", "cm:CONF_KBD_CONFIG_CAMERA24:Stream", "cm:CONF_KBD_CONFIG_CAMERA24:Preset");
		}

		#endregion
	}
}
