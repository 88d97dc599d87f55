/*
 * Names the event hooks a page method can handle. Invalid is zero and the rest count up from 1 in
 * declaration order, so OnLoad is 1 and OnMessageReceived is 11.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{

    public enum Methods {
        Invalid = 0,

        OnLoad,
        OnValuesReceived,
        OnValuesReceivedCtrl,
        OnReload,
        OnSave,
        OnValuesSaved,
        OnValuesSavedCtrl,
        OnGuiAction,
        OnAction,
        OnIndexChanged,
        OnMessageReceived
    }
}
