namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    using System.Windows.Forms;

    #region DesignerImports

    #endregion  // DesignerImports

    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        #region DesignerVariables

        #endregion // DesignerVariables

        private void HK_298F4F6852E7C80D14D4C125947CEEDC2AADD0A2__OnValuesReceivedDone()
        {
			//=== Input Hotkey ===
			//HK name=OnValuesReceivedDone id=298F4F6852E7C80D14D4C125947CEEDC2AADD0A2
			//-- Start hotkey --
        //Regel 1:
        if (ConvertToInt32(Get("REC_PREF_MODE")) == 0) {
        //Regel 2:
        Enable("VRM_ACTION",0);
        }  else {
        //Regel 2A:
        Enable("VRM_ACTION",1);
        }
			//--- End hotkey ---
        } // HK_298F4F6852E7C80D14D4C125947CEEDC2AADD0A2__OnValuesReceivedDone

        private void HK_A44057990C13690BC6A09E86BA3715CABC2FAD4F__OnSave()
        {
			//=== Input Hotkey ===
			//HK name=OnSave id=A44057990C13690BC6A09E86BA3715CABC2FAD4F
			//-- Start hotkey --
        //Regel 1:
        if (Get("POOL_NAME").Length == 0) {
        //Regel 3:
        ShowDialog("MessageBox",tr("Pool name is missing."),tr("Warning"),"OK","Warning");
        //Regel 4:
        Abort("SAVE");
        }
			//--- End hotkey ---
        } // HK_A44057990C13690BC6A09E86BA3715CABC2FAD4F__OnSave

        private void HK_1E017E96402A5099EE8C3CA4ED92120F281788B9__OnGuiAction()
        {
			//=== Input Hotkey ===
			//HK name=OnGuiAction id=1E017E96402A5099EE8C3CA4ED92120F281788B9
			//-- Start hotkey --
            SendVal(1, "rcpp:D01E0431n" + GetSysVal("$pool_id"), GetSysVal("$curr_system_config_id"));

			//--- End hotkey ---
        } // HK_1E017E96402A5099EE8C3CA4ED92120F281788B9__OnGuiAction

    }
}
