/*
 * Raises mouseDown on each left-button press anywhere in the application, by adding itself as an
 * application-wide message filter while a handler is attached. Adding a handler drops all earlier
 * ones, so at most one is kept. Removing a handler, or calling Dispose, unregisters the filter.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager {
    public class MessageFilter: IMessageFilter, IDisposable {

        private event Action mouseDownPriv;

        public event Action mouseDown { 
            add {
                Delegate[] dd = null;

                if (mouseDownPriv != null) {
                    dd = mouseDownPriv.GetInvocationList();

                    if (dd.Count() > 0) {
                        if (dd.Count() == 1 && dd[0] == value) {
                            return;
                        }

                        foreach (Action d in dd.Cast<Action>()) {
                            mouseDownPriv -= d;
                        }
                    }
                }
                
                mouseDownPriv += value;
                // Removing before adding keeps the filter from being registered twice when one
                // handler replaces another.
                Application.RemoveMessageFilter(this);
                Application.AddMessageFilter(this);
            } 
            remove {
                if (mouseDownPriv != null) {  
                    mouseDownPriv -= value;
                }
                Application.RemoveMessageFilter(this);
            } 
        }

        public bool PreFilterMessage(ref Message m) {

            // 0x201 is WM_LBUTTONDOWN.
            if (m.Msg == 0x201) {
                if (mouseDownPriv != null) {
                    mouseDownPriv();
                }
            }

            // Returning false lets the message go on to its target control.
            return false;
        }

        public void Dispose() {
            Application.RemoveMessageFilter(this);
        }
    }
}
