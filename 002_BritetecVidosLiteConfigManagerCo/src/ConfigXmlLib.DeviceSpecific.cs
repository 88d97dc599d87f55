using Britetec.VidosLite.ConfigManager.ConfigXmlLib;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
	public partial class ConfigXmlLib : ConfigXmlLibBase
	{
		/// <summary>
		/// ConfigXmlLib for Device 'VID-144'
		/// </summary>
		/// <auto>false</auto>
		// [ ReceiveMethod ] ShutterTime , OnValuesReceived
		private void HK_89319E8C6172038E7B1FEFD3901F4A32AA5428B8__OnValuesReceived() {
			// ShutterTime change shutter time control value
			if( this.MultipleValue( "CONF_VID_IN_SAMPLING_MODE" ) ) {
				SetMultipleValue( new[] { "MainFrequency" } );
			} else {
				// ExposureMode set from VID_IN_SAMPLING_MODE.SM ( 0 = Normal, 1 = Electronic Shutter )
				if( ConvertToInt32( Get( "CONF_VID_IN_SAMPLING_MODE", "SM" ) ) == 0 ) {
					Set( 0, new[] { "ExposureMode" } );
				} else {
					Set( 1, new[] { "ExposureMode" } );
				}
				// MainFrequency set from VID_IN_SAMPLING_MODE.SR
				Set( Get( "CONF_VID_IN_SAMPLING_MODE", "SR" ), new[] { "MainFrequency" } );
				// Set Operation ( 0 = Normal, 1 = High Speed )
				if( ConvertToInt32( Get( "CONF_VID_IN_SAMPLING_MODE", "BF" ) ) == 0 ) {
					Set( 0, new[] { "Operation" } );
				} else {
					Set( 1, new[] { "Operation" } );
				}
				ExecMethod( "OnSamplingModeChanged" );
				ExecMethod( "SetShutterTimeCtrlValue" );
				ExecMethod( "SetMainFrequencyInfo" );
			}
			SetAttribute( GetTooltipStringRestoreSettings(), "tooltiptext", new[] { "RestoreSettings" } );
			SetAttribute( GetTooltipStringFactoryDefault(), "tooltiptext", new[] { "FactoryDefault" } );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-144'
		/// </summary>
		/// <auto>false</auto>
		// [ ReceiveMethod ] MainFrequency , OnValuesReceived
		private void HK_0D940A230E8438C85CA8EB8A5E0C590D3BE8AEA9__SetMainFrequencyInfo() {
			// MainFrequency change frame rate info message and base fps control value
			if( MultipleValue( "MainFrequency" ) ) {
				SetAttribute( tr( "(Base ips = multiple)" ), "msg", new[] { "BaseFramerate" } );
			} else {
				if( ConvertToInt32( Get( "MainFrequency" ) ) == 25000 ) {
					SetAttribute( tr( "(Base ips = 25)" ), "msg", new[] { "BaseFramerate" } );
				} else {
					SetAttribute( tr( "(Base ips = 30)" ), "msg", new[] { "BaseFramerate" } );
				}
			}
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-144'
		/// </summary>
		/// <auto>false</auto>
		// [ ReceiveMethod ] ExposureMode , OnValuesReceived
		private void HK_AE9A510DBC2C9EFA9D518601360522C96C39485B__OnSamplingModeChanged() {
			// SamplingMode change visibility of control elements
			switch( ConvertToInt32( Get( "ExposureMode" ) ) ) {
				case 0:
					Enable( true, new[] { "BaseFramerate" } );
					Enable( false, new[] { "ShutterTime" } );
					break;
				case 1:
					Enable( false, new[] { "BaseFramerate" } );
					Enable( true, new[] { "ShutterTime" } );
					break;
			}
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-144'
		/// </summary>
		/// <auto>false</auto>
		// [ ReceiveMethod ] Operation , OnValuesReceived
		private void HK_96B37EE057E14FC22ABC3E97C9FAF2F7809302EF__SetShutterTimeCtrlValue() {
			// SetShutterTimeCtrlValue Refresh shutter time control values
			if( MultipleValue( "Operation" ) || MultipleValue( "MainFrequency" ) ) {
				SetMultipleValue( new[] { "ShutterTime" } );
			} else {
				// Change the values sand replace current shutter time value if needed
				if( ConvertToInt32( Get( "Operation" ) ) == 1 ) {
					if( ConvertToInt32( Get( "MainFrequency" ) ) == 25000 ) {
						SetValueMap( "10000=1/100|20000=1/50|30000=1/33|40000=1/25", new[] { "ShutterTime" } );
					} else {
						SetValueMap( "8333=1/120|16667=1/60|25000=1/40|33333=1/30", new[] { "ShutterTime" } );
					}
				} else {
					if( ConvertToInt32( Get( "MainFrequency" ) ) == 25000 ) {
						SetValueMap( "67=1/15000|133=1/7500|200=1/5000|400=1/2500|1000=1/1000|2000=1/500|4000=1/250|8333=1/120|10000=1/100|16667=1/60|20000=1/50|33333=1/30|40000=1/25", new[] { "ShutterTime" } );
					} else {
						SetValueMap( "67=1/15000|133=1/7500|200=1/5000|400=1/2500|1000=1/1000|2000=1/500|4000=1/250|8333=1/120|10000=1/100|16667=1/60|20000=1/50|33333=1/30", new[] { "ShutterTime" } );
					}
				}
				Set( Get( "CONF_VID_IN_SAMPLING_MODE", "ET" ), new[] { "ShutterTime" } );
			}
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-144'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] SaveSamplingRate , OnGuiAction
		private void HK_FD760EDFB281A1DF4DF6ACE8DCE70C9B1CF834D9__SaveSamplingRate() {
			// Writes the current control values into VID_IN_SAMPLING_MODE
			SetByKey( Get( "ExposureMode" ), "SM", new[] { "CONF_VID_IN_SAMPLING_MODE" } );
			SetByKey( Get( "MainFrequency" ), "SR", new[] { "CONF_VID_IN_SAMPLING_MODE" } );
			SetByKey( Get( "ShutterTime" ), "ET", new[] { "CONF_VID_IN_SAMPLING_MODE" } );
			if( ConvertToInt32( Get( "Operation" ) ) == 1 ) {
				switch( ConvertToInt32( Get( "MainFrequency" ) ) ) {
					case 25000: SetByKey( 50000, "BF", new[] { "CONF_VID_IN_SAMPLING_MODE" } ); break;
					case 30000: SetByKey( 60000, "BF", new[] { "CONF_VID_IN_SAMPLING_MODE" } ); break;
				}
			} else {
				SetByKey( 0, "BF", new[] { "CONF_VID_IN_SAMPLING_MODE" } );
			}
			Save( new[] { "CONF_VID_IN_SAMPLING_MODE" } );
		}
		
		/// <summary>
		/// ConfigXmlLib for Device 'VID-144'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] RestoreSettings , OnValuesSaved
		private void HK_064E780E28D547D4F4B3982A993469B1E3CD4057__OnValuesSaved() {
			// RestoreSettings Reloads startup settings
			Reload( new[] { "../Initialization" } );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-144'
		/// OnGuiAction of control 'FactoryDefault'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] FactoryDefault , OnGuiAction
		private void HK_F80FCE970D3C4D5F7E2D90753EC627BA7737FFBF__OnGuiAction() {
			// Sets factory defaults for shutter time control only
			if( ConvertToInt32( Get( "Operation" ) ) == 1 ) {
				if( ConvertToInt32( Get( "MainFrequency" ) ) == 25000 ) {
					SetByKey( 10000, "ET", new[] { "CONF_VID_IN_SAMPLING_MODE" } );
				} else {
					SetByKey( 8333, "ET", new[] { "CONF_VID_IN_SAMPLING_MODE" } );
				}
			}
			ExecMethod( "../Initialization", "SetShutterTimeCtrlValue" );
			ExecMethod( "../Initialization", "SaveSamplingRate" );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-144'
		/// OnGuiAction of control 'MainFrequency'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] MainFrequency , OnGuiAction
		private void HK_8213073AEDC02B9D684516E1FF5C7ACF0122272F__OnGuiAction() {
			// Update shutter time control
			ExecMethod( "../Initialization", "SetShutterTimeCtrlValue" );
			// Update sampling mode
			ExecMethod( "../Initialization", "SaveSamplingRate" );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-144'
		/// OnGuiAction of control 'ExposureMode'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] ExposureMode , OnGuiAction
		private void HK_F1F7A9C6A4F9C95DCFA6FFA34412D95BABC67180__OnGuiAction() {
			// OnSamplingModeChanged Hide or unhide base fps or shutter time control
			ExecMethod( "../Initialization", "OnSamplingModeChanged" );
			// Update sampling mode
			ExecMethod( "../Initialization", "SaveSamplingRate" );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-144'
		/// OnGuiAction of control 'buttonSave2'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] buttonSave2 , OnGuiAction
		private void HK_6ACBCFE93E6497AD1709058B15534457AF8C3E9A__OnGuiAction() {
			// Saves the base framerate ( MainFrequency ) and reloads the page
			Enable( false, new[] { "$buttonset" } );
			Save( new[] { "BaseFramerate" } );
			Reload( new[] { "../Initialization" } );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-208'
		/// OnGuiAction of control 'BaseFramerate'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] BaseFramerate , OnGuiAction
		private void HK_40A2688F6638610EF5E81B73426EB4EEFEBDF7BB__OnGuiAction() {
			// Executes SaveSamplingRate method
			ExecMethod( "../Initialization", "SaveSamplingRate" );
		}
		
		/// <summary>
		/// ConfigXmlLib for Device 'VID-50xxxxx_IQeyeK75T'
		/// OnGuiAction of control 'Mode'
		/// </summary>
		/// <auto>false</auto>
		// [ ReceiveMethod ] VID_WB_MODE , OnValuesReceived
		private void HK_8FA7FAAA90D5874B527EAC428E3D8971C12D33D6__OnValuesReceived() {
			// Method:	Disable controls R Gain, G Gain and B Gain if Mode is 0 or multiple
			bool isManual = GetInt( "WhiteBalance/Mode" ) != 0;
			bool isMultiple = MultipleValue( "WhiteBalance/Mode" );
			if( isMultiple ) {
				SetMultipleValue( new string[] { "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain" } );
			}
			Enable( isManual && !isMultiple, new string[] { "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain" } );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-50xxxxx_IQeyeK75T'
		/// OnGuiAction of control 'CtrlOWB'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] VID_WB_MODE , OnGuiAction
		private void HK_2D05D49CA4C7601954CB369E2A8CE75345A6FDA5__OnGuiAction() {
			// Method:	Saves Mode two times to initiate an OWB event. Then set back to ATW.
			Set( 2, new string[] { "WhiteBalance/Mode" } );
			Save( new string[] { "WhiteBalance/Mode" } );
			Set( 1, new string[] { "WhiteBalance/Mode" } );
			Save( new string[] { "WhiteBalance/Mode" } );
			Reload( new string[] { "" } );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-50xxxxx_IQeyeK75T'
		/// OnGuiAction of control 'CtrlFactory'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] Contrast , OnGuiAction
		private void HK_F0745450CD173323861177F4401F7DAB1CE8F1DE__OnGuiAction() {
			// Method:	Restores factory setting and reloads current page
			Set( 0x7f, new string[] { "Contrast", "Saturation", "Brightness" } );
			Set( 0, new string[] { "WhiteBalance/Mode" } );
			SendVal( "7f7f7f", "rcpp:0AA90C30n1", false );
			Save( new string[] { "Contrast", "Saturation", "Brightness" } );
			Reload( new string[] { "" } );
		}
		
		/// <summary>
		/// ConfigXmlLib for Device 'VID-52xxxxx_BottLite'
		/// </summary>
		/// <auto>false</auto>
		// [ ReceiveMethod ] Input , OnValuesReceived
		private void HK_9787999110244FFBD4AD7531ACA35742A3BD9BED__OnValuesReceived() {
			// Method:	Updates controls anytime an input setting is read from the unit. Removes Microphone
			//			sensitivity setting if unit doesnt contain a microphone.
			if( ContainsDeviceTypeID( new ushort[] { 0x90 } ) ) {
				SetValueMap( tr( "2=Off|0=Line In" ), new[] { "Input" } );
			} else {
				SetValueMap( tr( "2=Off|0=Line In|1=Microphone" ), new[] { "Input" } );
			}
			if( MultipleValue( "CONF_AUDIO_OUTPUT_LEVEL" ) ) {
				SetMultipleValue( new[] { "OutputLevel" } );
			} else {
				if( ConvertToInt32( Get( "CONF_AUDIO_OUTPUT_LEVEL" ) ) == 0 ) {
					Set( 0, new[] { "OutputLevel" } );
				} else {
					Set( 1, new[] { "OutputLevel" } );
				}
			}
			if( MultipleValue( "CONF_AUDIO_INPUT_LEVEL" )
				|| MultipleValue( "CONF_AUDIO_MIC_LEVEL" )
				|| MultipleValue( "CONF_AUDIO_INPUT" ) ) {
				SetMultipleValue( new[] { "Input", "InputLevel" } );
				Enable( false, new[] { "InputLevel" } );
			} else {
				if( ConvertToInt32( Get( "CONF_AUDIO_INPUT_LEVEL" ) ) > 0 ) {
					if( ConvertToInt32( Get( "CONF_AUDIO_INPUT" ) ) == 0 ) {
						SetMax( Get( "CONF_AUDIO_INPUT_MAX" ), new[] { "InputLevel" } );
						Set( Get( "CONF_AUDIO_INPUT_LEVEL" ), new[] { "InputLevel" } );
						Set( 0, new[] { "Input" } );
						Enable( true, new[] { "InputLevel" } );
						return;
					}
				}
				if( ConvertToInt32( Get( "CONF_AUDIO_MIC_LEVEL" ) ) > 0 ) {
					if( ConvertToInt32( Get( "CONF_AUDIO_INPUT" ) ) == 1 ) {
						SetMax( Get( "CONF_AUDIO_MIC_MAX" ), new[] { "InputLevel" } );
						Set( Get( "CONF_AUDIO_MIC_LEVEL" ), new[] { "InputLevel" } );
						Set( 1, new[] { "Input" } );
						Enable( true, new[] { "InputLevel" } );
						return;
					}
				}
				Set( 2, new[] { "Input" } );
				Set( 0, new[] { "InputLevel" } );
				Enable( false, new[] { "InputLevel" } );
			}
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-52xxxxx_BottLite'
		/// </summary>
		/// <auto>false</auto>
		// [ ReceiveMethod ] InputLevel , OnSave
		private void HK_525D8BDBB6A2D697B80424642B8AB620B6ACBF5D__OnSave() {
			// Method:	Prepares variables for the CONF_FILE_CHECK event
			if( ConvertToInt32( Get( "InputLevel" ) ) == 0 ) {
				Set( 0, new[] { "CONF_AUDIO_INPUT_LEVEL" } );
				Set( 0, new[] { "CONF_AUDIO_INPUT" } );
				SetChanged( true, new[] { "CONF_AUDIO_INPUT_LEVEL", "CONF_AUDIO_INPUT" } );
			} else {
				switch( ConvertToInt32( Get( "Input" ) ) ) {
					case 2:
						Set( 0, new[] { "CONF_AUDIO_INPUT_LEVEL" } );
						Set( 0, new[] { "CONF_AUDIO_INPUT" } );
						SetChanged( true, new[] { "CONF_AUDIO_INPUT_LEVEL", "CONF_AUDIO_INPUT" } );
						break;
					case 0:
						Set( Get( "InputLevel" ), new[] { "CONF_AUDIO_INPUT_LEVEL" } );
						Set( 0, new[] { "CONF_AUDIO_INPUT" } );
						SetChanged( true, new[] { "CONF_AUDIO_INPUT_LEVEL", "CONF_AUDIO_INPUT" } );
						break;
					case 1:
						Set( 0, new[] { "CONF_AUDIO_INPUT_LEVEL" } );
						Set( Get( "InputLevel" ), new[] { "CONF_AUDIO_MIC_LEVEL" } );
						Set( 1, new[] { "CONF_AUDIO_INPUT" } );
						SetChanged( true, new[] { "CONF_AUDIO_INPUT_LEVEL", "CONF_AUDIO_MIC_LEVEL", "CONF_AUDIO_INPUT" } );
						break;
				}
			}
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-52xxxxx_BottLite'
		/// </summary>
		/// <auto>false</auto>
		// [ ReceiveMethod ] Input , OnGuiAction
		private void HK_3218299861E2117FF7768EBF58E6F220BF4A0453__OnGuiAction() {
			bool multi;
			switch( ConvertToInt32( Get( "Input" ) ) ) {
				case 0:
					SetMax( Get( "CONF_AUDIO_INPUT_MAX" ), new[] { "InputLevel" } );
					multi = MultipleValue( "CONF_AUDIO_INPUT_LEVEL" );
					if( !multi ) {
						Set( Get( "CONF_AUDIO_INPUT_LEVEL" ), new[] { "InputLevel" } );
					}
					SetChanged( true, new[] { "CONF_AUDIO_INPUT_LEVEL", "CONF_AUDIO_INPUT" } );
					Enable( true, new[] { "$buttonset" } );
					Enable( true, new[] { "InputLevel" } );
					break;
				case 1:
					SetMax( Get( "CONF_AUDIO_MIC_MAX" ), new[] { "InputLevel" } );
					multi = MultipleValue( "CONF_AUDIO_MIC_LEVEL" );
					if( !multi ) {
						Set( Get( "CONF_AUDIO_MIC_LEVEL" ), new[] { "InputLevel" } );
					}
					SetChanged( true, new[] { "CONF_AUDIO_INPUT_LEVEL", "CONF_AUDIO_INPUT" } );
					Enable( true, new[] { "$buttonset" } );
					Enable( true, new[] { "InputLevel" } );
					break;
				case 2:
					Set( 0, new[] { "InputLevel" } );
					SetChanged( true, new[] { "CONF_AUDIO_INPUT_LEVEL", "CONF_AUDIO_INPUT" } );
					Enable( true, new[] { "$buttonset" } );
					Enable( false, new[] { "InputLevel" } );
					break;
			}
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-52xxxxx_BottLite'
		/// </summary>
		/// <auto>false</auto>
		// [ ReceiveMethod ] OutputLevel , OnGuiAction
		private void HK_1DDE0A39F76D3C6ED604ABA5C2C526DF79AE13F6__OnGuiAction() {
			Set( Value, new[] { "CONF_AUDIO_OUTPUT_LEVEL" } );
			SetChanged( true, new[] { "CONF_AUDIO_OUTPUT_LEVEL" } );
			Enable( true, new[] { "$buttonset" } );
		}
		
		/// <summary>
		/// ConfigXmlLib for Device 'VID-55xxxxx_IQeyeXD_AR0132'
		/// </summary>
		/// <auto>false</auto>
		// [ ReadMethod ] ExposureMode , OnValuesReceived
		private void HK_0DD9F4657E00F3560BCB04B2BD1C96A64D12DFB0__OnExposureChanged() {
			// Set visibility of shutter time and min fps
			if( ConvertToInt32( Get( ".CTRL_VID_IN_SAMPLING_MODE_SM" ) ) == 0 ) {
				Enable( false, new string[] { ".CTRL_LOW_LIGHT_MIN_FPS" } );
				Enable( true, new string[] { ".CTRL_VID_IN_SAMPLING_MODE_ET" } );
			} else {
				Enable( true, new string[] { ".CTRL_LOW_LIGHT_MIN_FPS" } );
				Enable( false, new string[] { ".CTRL_VID_IN_SAMPLING_MODE_ET" } );
			}
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-55xxxxx_IQeyeXD_AR0132'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] .CTRL_VID_IN_SAMPLING_MODE_ET.OnGuiAction
		private void HK_DF50844710DFBA04642763C7BA88169C1A2F7CE7__UpdateShutterTime() {
			// Method:	Adjust values of shutter time to fit main frequency and sampling rate
			bool m60Hz = false;
			// 60Hz
			if( ConvertToInt32( Get( "MainFrequency" ) ) == 0 ) {
				m60Hz = true;
			}
			if( ConvertToInt32( Get( ".CTRL_OPERATION" ) ) == 1 ) {
				SetValueMap( "15000=1/15000|7500=1/7500|5000=1/5000|2500=1/2500|1000=1/1000|500=1/500|250=1/250|120=1/120|100=1/100|60=1/60|50=1/50|30=1/30", new string[] { ".CTRL_VID_IN_SAMPLING_MODE_ET" } );
			} else {
				if( m60Hz ) {
					SetValueMap( "100=1/100|50=1/50|33=1/33|25=1/25", new string[] { ".CTRL_VID_IN_SAMPLING_MODE_ET" } );
				} else {
					SetValueMap( "120=1/120|60=1/60|40=1/40|30=1/30", new string[] { ".CTRL_VID_IN_SAMPLING_MODE_ET" } );
				}
			}
			Set( Get( "VID_IN_SAMPLING_MODE_ET" ), new string[] { ".CTRL_VID_IN_SAMPLING_MODE_ET" } );
			// Min Fps control
			if( MultipleValue( "MainFrequency" ) ) {
				SetValueMap( "2500=25 ips|1500=15 ips|1200=12 ips|800=8 ips|600=6 ips|400=4 ips", new string[] { ".CTRL_LOW_LIGHT_MIN_FPS" } );
			} else {
				switch( ConvertToInt32( Get( "MainFrequency" ) ) ) {
					case 0:
						SetValueMap( "2500=25 ips|1500=15 ips|1200=12 ips|800=8 ips|600=6 ips|400=4 ips", new string[] { ".CTRL_LOW_LIGHT_MIN_FPS" } );
						break;
					case 1:
						SetValueMap( "3000=30 ips|2500=25 ips|1500=15 ips|1200=12 ips|800=8 ips|600=6 ips|400=4 ips", new string[] { ".CTRL_LOW_LIGHT_MIN_FPS" } );
						break;
				}
			}
			Set( Get( "CONF_LOW_LIGHT_MIN_FPS" ), new string[] { ".CTRL_LOW_LIGHT_MIN_FPS" } );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-55xxxxx_IQeyeXD_AR0132'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] SaveSamplingRate , OnGuiAction
		private void HK_854B5AB1A00ADB5E0CF01D834C8E101DD55B8EC0__OnGuiAction() {
			Enable( false, new string[] { "$buttonset" } );
			Save( new string[] { CID } );
			Reload( new string[] { "../Initialization" } );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-55xxxxx_IQeyeXD_AR0132'
		/// </summary>
		/// <auto>false</auto>
		// [ ReceiveMethod ] MainFrequency , OnValuesReceived
		private void HK_B24C2C9B85AEABF866A73322204A6708D65A5D47__OnValuesReceived() {
			ExecMethod( "../Initialization", "UpdateShutterTime" );
			ExecMethod( "../Initialization", "OnExposureChanged" );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-55xxxxx_IQeyeXD_AR0132'
		/// </summary>
		/// <auto>false</auto>
		// [ ReceiveMethod ] BaseFramerate , OnValuesReceived
		private void HK_E896944BDABB77FF2EE74215939176C19394688A__OnValuesReceived() {
			// Base fps message
			SetAttribute( tr( "(Base ips = 30)" ), "msg", new string[] { "BaseFramerate" } );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-55xxxxx_IQeyeXD_AR0132'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] MinFrameRate , OnGuiAction
		private void HK_1A09C5B0F1DDB8BCB9003B314078C18701C2A5CE__OnGuiAction() {
			Enable( false, new string[] { "$buttonset" } );
			Set( Value, new string[] { "CONF_LOW_LIGHT_MIN_FPS" } );
			Save( new string[] { "CONF_LOW_LIGHT_MIN_FPS" } );
			Reload( new string[] { "../Initialization" } );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-55xxxxx_IQeyeXD_AR0132'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] Operation , OnGuiAction
		private void HK_5B247553AB0C836022E770FBF795C9A186B2F04A__OnGuiAction() {
			ExecMethod( "../Initialization", "UpdateShutterTime" );
			ExecMethod( "../Initialization", "OnExposureChanged" );
			Enable( false, new string[] { "$buttonset" } );
			Save( new string[] { CID } );
			Reload( new string[] { CID } );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-55xxxxx_IQeyeXD_AR0132'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] MainFrequency , OnGuiAction
		private void HK_8A8FD6A0EB6B13DA59604312306E78D07907ACEB__OnGuiAction() {
			ExecMethod( "../Initialization", "UpdateShutterTime" );
			ExecMethod( "../Initialization", "OnExposureChanged" );
			Enable( false, new string[] { "$buttonset" } );
			Save( new string[] { CID } );
			Reload( new string[] { CID } );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-55xxxxx_IQeyeXD_AR0132'
		/// </summary>
		/// <auto>false</auto>
		// [ ReceiveMethod ] ExposureMode , OnValuesReceived
		private void HK_6C4F20A494161F0340F0FD4D7854E1E759551AC3__OnValuesReceived() {
			ExecMethod( "../Initialization", "UpdateShutterTime" );
			ExecMethod( "../Initialization", "OnExposureChanged" );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-55xxxxx_IQeyeXD_AR0132'
		/// </summary>
		/// <auto>false</auto>
		// [ ReceiveMethod ] VID_IN_SAMPLING_MODE_SR , OnValuesReceived
		private void HK_1D5EDAD4C12C299EAE457EC52B5C8AD06307DD8C__OnValuesReceived() {
			ExecMethod( "../Initialization", "UpdateShutterTime" );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-55xxxxx_IQeyeXD_AR0132'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] ShutterTime , OnGuiAction
		private void HK_72CC969C6F0E7D2D3AB1D315D2A61308F6B49F14__OnGuiAction() {
			Set( Value, new string[] { "VID_IN_SAMPLING_MODE_ET" } );
			Enable( false, new string[] { "$buttonset" } );
			Save( new string[] { "VID_IN_SAMPLING_MODE_ET" } );
			Reload( new string[] { "../Initialization" } );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-55xxxxx_IQeyeXD_AR0132'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] ExposureMode , OnGuiAction
		private void HK_83C70F196C7FEDA2A2195376451A4CAEE0F0F4E0__OnExposureChanged() {
			// Set visibility of shutter time and min fps
			if( ConvertToInt32( Get( "ExposureMode" ) ) == 0 ) {
				Enable( false, new string[] { "MinFrameRate" } );
				Enable( true, new string[] { "ShutterTime" } );
			} else {
				Enable( true, new string[] { "MinFrameRate" } );
				Enable( false, new string[] { "ShutterTime" } );
			}
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-55xxxxx_IQeyeXD_MT9P031'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] ShutterTime , UpdateShutterTime
		private void HK_E19FBAB2702D505450FCE0095953974D61F757E6__UpdateShutterTime() {
			// Method:	Adjust values of shutter time to fit main frequency 
			bool m60Hz = false;
			if( ConvertToInt32( Get( "MainFrequency" ) ) == 0 ) {
				m60Hz = true;
			}
			if( ConvertToInt32( Get( "CTRL_OPERATION" ) ) == 1 ) {
				SetValueMap( "15000=1/15000|7500=1/7500|5000=1/5000|2500=1/2500|1000=1/1000|500=1/500|250=1/250|120=1/120|100=1/100|60=1/60|50=1/50|30=1/30", new string[] { "ShutterTime" } );
			} else {
				if( m60Hz ) {
					SetValueMap( "100=1/100|50=1/50|33=1/33|25=1/25", new string[] { "ShutterTime" } );
				} else {
					SetValueMap( "120=1/120|60=1/60|40=1/40|30=1/30", new string[] { "ShutterTime" } );
				}
			}
			Set( Get( "ShutterTime" ), new string[] { "ShutterTime" } );
			// MinFrameRate
			if( AllDeviceTypeIDsMatch( new ushort[] { 0x8d } ) ) {
				SetValueMap( "1200=12 ips|600=6 ips|300=3 ips|150=1.5 ips", new string[] { "MinFrameRate" } );
			} else {
				SetValueMap( "3000=30 ips|1500=15 ips|750=7.5 ips|380=3.75 ips|190=1.875 ips", new string[] { "MinFrameRate" } );
			}
			Set( Get( "MinFrameRate" ), new string[] { "MinFrameRate" } );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-55xxxxx_IQeyeXD_MT9P031'
		/// </summary>
		/// <auto>false</auto>
		// [ ReceiveMethod ] MinFrameRate , OnValuesReceived
		private void HK_D500ADA14E65E0265A8BA073B0DAA45C740440C4__OnValuesReceived() {
			ExecMethod( "../Initialization", "UpdateShutterTime" );
			ExecMethod( "../Initialization", "OnExposureChanged" );
		}
		/// <summary>
		/// ConfigXmlLib for Device 'VID-55xxxxx_IQeyeXD_MT9P031'
		/// </summary>
		/// <auto>false</auto>
		// [ SendMethod ] MinFrameRate , OnGuiAction
		private void HK_1B32A993B54DE33902D6032BAE0C67E193BD221E__OnGuiAction() {
			ExecMethod( "../Initialization", "UpdateShutterTime" );
			ExecMethod( "../Initialization", "OnExposureChanged" );
			Enable( false, new string[] { "$buttonset" } );
			Save( new string[] { CID } );
			Reload( new string[] { CID } );
		}
	}
}
