/*
 * Declares a configuration view built around a dynamic tab control. It exposes the selected page,
 * takes info messages and web app attributes, reloads, clears and shuts down, and can navigate to
 * a page by an absolute id string. SendPageValuesSaved takes the same page, flag and message as
 * pageValuesSaved, whose handlers also receive the view.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public interface IConfigView
    {
        event Action<IConfigView, LogicDynTabPage, bool, string> pageValuesSaved;

        IDynTabControl DynTabControl { get; }
        bool ActiveView { get; set; }
        DevSysMonitorControl DevSysMonitorControl { get; }
        LogicDynTabPage SelectedPage { get; }
        void SendPageValuesSaved(LogicDynTabPage page, bool success, string message);
        void SaveButtonEnabled(bool enabled);
        void Shutdown();
        void Clear();
        bool CheckChangedValues();
        void SetInfoMessage(InfoMessageItem im);
        void SetWebApp(IDictionary<string, string> attributes);
        void InitDynLayout();
        bool TryNavigateToPage(string absoluteCID);
        void ReloadValues();
        void OnFreeze(bool on);
    }
}
