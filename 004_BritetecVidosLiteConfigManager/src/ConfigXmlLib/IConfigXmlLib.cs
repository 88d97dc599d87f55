/*
 * Event kinds that a configuration script reacts to, and the interface that runs those scripts for
 * a tab page. Each Methods value names the moment of a call, from page load and value receipt
 * through reload, save, GUI actions, index changes and messages. Both execution calls take the
 * page, a method name, an argument array and ExecParams, and return an
 * ExecuteGeneratedMethodResult; Shutdown ends use of the library.
 */
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
   /// <summary>
   /// Indicates whether the result of executing one of the methods below has to be completed or maybe done later-one
   /// </summary>
   public enum Methods
   {
     /// <summary>
     /// Invalid is 0, so a default Methods value matches no event.
     /// </summary>
     Invalid = 0,

     /// <summary>
     /// DynLayout implies LoadDp but typical features are missing.
     /// Used for example by ARDP charts 
     /// </summary>
     OnLoad,

     /// <summary>
     /// ValuesReceived implies ValuesReceivedCtrl
     /// </summary>
     OnValuesReceived,

     /// <summary>
     /// Control-level counterpart of OnValuesReceived.
     /// </summary>
     OnValuesReceivedCtrl,

     /// <summary>
     /// ReloadValues implies SaveValuesCtrl, LoadDp
     /// </summary>
     OnReload,

      /// <summary>
      /// SaveValues implies ValuesSave && ValuesSave.Ctrl
      /// </summary>
      OnSave,

     /// <summary>
     /// Follows OnSave in declaration order; the Ctrl form below is its control-level pair.
     /// </summary>
     OnValuesSaved,

      OnValuesSavedCtrl,

     /// <summary>
     /// GuiAction implies ExecuteAction
     /// </summary>
     OnGuiAction,

      /// <summary>
      /// Counterpart reached through OnGuiAction.
      /// </summary>
      OnAction,
      
      /// <summary>
      /// OnIndexChanged implies execute if parent is a list control
      /// </summary>
      OnIndexChanged,

      /// <summary>
      /// parent may be null
      /// </summary>
      OnMessageReceived

   };

   public interface IConfigXmlLib : IReflectionAware
   {
      /// <summary>
      /// Returns some information about our routines. 
      /// <b>Prototype:</b> <c>FieldID.ror</c>
      /// </summary>
      string Signature
      {
         get;
      }

      // only exists in xml
      #region extern methods executed on events like value changed etc. Can be several scripts
      /// <summary>
      /// Executes the user-defined functions based on the parent tab page and type of method that should be executed.
      /// ATTENTION: Be aware that executing GeneratedMethods needs another parameter list! 
      /// </summary>
      ExecuteGeneratedMethodResult ExecuteGeneratedMethod(LogicDynTabPage parent, string name, object[] _params, ExecParams execParams);
      #endregion

      #region extern methods executed on specific tab page - must be only one
      ExecuteGeneratedMethodResult ExecuteMethod(LogicDynTabPage parent, string name, object[] _params, ExecParams execParams);

      void Shutdown();
      #endregion
   }
}
