using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class MsgDialogManager : UserControl
    {
        #region Class Data

        static MsgDialogManager m_instance = null;

        static Hashtable m_dialog = new Hashtable();

        public class DialogEvent
        {
            public DialogEventType DialogEventType = DialogEventType.None;
            public string ID = "";
            public string DlgID = "";
            public string Caption = "";
            public string Message = "";
            public MessageBoxButtons Mbb;
            public string ButtonCaption = "";

            public DialogEvent(DialogEventType dlgEvent, string id)
            {
                this.DialogEventType = dlgEvent;
                this.ID = id;
            }

            public DialogEvent(DialogEventType dlgEvent, string id, string dlgId, string caption, string msg, MessageBoxButtons mbb, string buttonCaption)
            {
                this.DialogEventType = dlgEvent;
                this.ID = id;
                this.DlgID = dlgId;
                this.Caption = caption;
                this.Message = msg;
                this.Mbb = mbb;
                this.ButtonCaption = buttonCaption;
            }
        };

        public enum DialogEventType
        {
            Add,
            Remove,
            Show,
            Hide,
            None
        }

        static System.Windows.Forms.Timer m_eventTimer = new System.Windows.Forms.Timer();
        static Queue m_eventQueue = new Queue();

        #endregion

        public static event DialogClosedEvent dialogClosed;
        public delegate void DialogClosedEvent(string id, DialogResult dlgRes);

        #region Main Methods

        public MsgDialogManager()
        {
        }

        public static void Init()
        {
            m_instance = new MsgDialogManager();
# if (!IMAGE)
            GlobalState.Instance.MainWindow.Controls.Add(m_instance);
# endif // (!IMAGE)
            m_eventTimer.Interval = 10;
            m_eventTimer.Tick += new EventHandler(RequestTimerEventProcessor);
        }

        public static void Add(string id, string dlgId, string caption, string msg, MessageBoxButtons mbb, string buttonCaption)
        {
            if (m_instance == null)
                Init();
            m_instance.AddItemToQueue(DialogEventType.Add, id, dlgId, caption, msg, mbb, buttonCaption);
        }
        static System.Threading.Mutex m_mutexAddItemToQueue = new System.Threading.Mutex();

        delegate void AddItemToQueueDelegate(
            DialogEventType dlgEvent,
            string id,
            string dlgId,
            string caption,
            string msg,
            MessageBoxButtons mbb,
            string buttonCaption);

        private void AddItemToQueue(DialogEventType dlgEvent, string id, string dlgId, string caption, string msg, MessageBoxButtons mbb, string buttonCaption)
        {
            if (this.InvokeRequired)
            {
                AddItemToQueueDelegate d = new AddItemToQueueDelegate(AddItemToQueueGuiThread);
                this.BeginInvoke(d, dlgEvent, id, dlgId, caption, msg, mbb, buttonCaption);
            }
            else
            {
                AddItemToQueueGuiThread(dlgEvent, id, dlgId, caption, msg, mbb, buttonCaption);
            }
        }

        static void AddItemToQueueGuiThread(DialogEventType dlgEvent, string id, string dlgId, string caption, string msg, MessageBoxButtons mbb, string buttonCaption)
        {
            m_mutexAddItemToQueue.WaitOne();
            Monitor.Enter(m_eventTimer);
            m_eventTimer.Stop();
            lock (m_eventQueue)
            {
                DialogEvent de = new DialogEvent(dlgEvent, id, dlgId, caption, msg, mbb, buttonCaption);
                m_eventQueue.Enqueue(de);
            }
            m_eventTimer.Start();
            Monitor.Exit(m_eventTimer);
            m_mutexAddItemToQueue.ReleaseMutex();
        }

        static void Add(DialogEvent de)
        {
            if (m_instance == null)
                Init();
            if (de == null)
                return;
            MsgDialog msgDlg = null;
            if (m_dialog.ContainsKey(de.ID))
            {
                msgDlg = (MsgDialog)m_dialog[de.ID];
                msgDlg.ID = de.DlgID;
                msgDlg.Text = de.Caption;
                msgDlg.Message = de.Message;
                msgDlg.AlignDialog();
            }
            else
            {
                msgDlg = new MsgDialog(de.Message, de.Caption, de.Mbb, de.ButtonCaption);
                if (msgDlg != null)
                {
                    msgDlg.Tag = de.ID;
                    msgDlg.ID = de.DlgID;
                    msgDlg.Closed += new EventHandler(msgDlg_Closed);
                    m_dialog.Add(de.ID, msgDlg);
                }
            }
            if (msgDlg != null)
            {
                msgDlg.Show();
                msgDlg.Refresh();
            }
        }

        public static void Remove(string id)
        {
            if (m_instance == null)
                Init();
            m_instance.AddItemToQueue(DialogEventType.Remove, id, "",  "", "", MessageBoxButtons.OK, "");
        }

        static void Remove(DialogEvent de)
        {
            if (de == null)
                return;
            if (m_dialog.ContainsKey(de.ID))
            {
                MsgDialog msg = (MsgDialog)m_dialog[de.ID];
                m_dialog.Remove(de.ID);
                if (msg != null)
                {
                    msg.Close();
                    msg.Dispose();
                }
            }
        }

        public static void Show(string id)
        {
            m_instance.AddItemToQueue(DialogEventType.Show, id, "", "", "", MessageBoxButtons.OK, "");
        }

        static void Show(DialogEvent de)
        {
            if (de == null)
                return;
            if (m_dialog.ContainsKey(de.ID))
            {
                MsgDialog msgDlg = (MsgDialog)m_dialog[de.ID];
                if (msgDlg != null)
                {
                    msgDlg.Show();
                }
            }
        }

        public static void Hide(string id)
        {
            m_instance.AddItemToQueue(DialogEventType.Hide, id, "", "", "", MessageBoxButtons.OK, "");
        }

        static void Hide(DialogEvent de)
        {
            if (de == null)
                return;
            if (m_dialog.ContainsKey(de.ID))
            {
                MsgDialog msgDlg = (MsgDialog)m_dialog[de.ID];
                if (msgDlg != null)
                {
                    msgDlg.Hide();
                }
            }
        }


        public static bool Contains(string id)
        {
            return m_dialog.ContainsKey(id);
        }

        public static MsgDialog GetDialog(string id)
        {
            MsgDialog msgDlg = null;
            if (m_dialog.ContainsKey(id))
            {
                msgDlg = (MsgDialog)m_dialog[id];
            }
            return msgDlg;
        }
        #endregion

        #region Callback Methods

        private static void RequestTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            Monitor.Enter(m_eventTimer);
            m_eventTimer.Stop();

            DialogEvent de = null;
            lock (m_eventQueue)
            {
                de = (DialogEvent)m_eventQueue.Dequeue();
            }
            if (de != null)
            {
                switch (de.DialogEventType)
                {
                    case DialogEventType.Add:
                        MsgDialogManager.Add(de);
                        break;
                    case DialogEventType.Remove:
                        MsgDialogManager.Remove(de);
                        break;
                    case DialogEventType.Show:
                        MsgDialogManager.Show(de);
                        break;
                    case DialogEventType.Hide:
                        MsgDialogManager.Hide(de);
                        break;
                }
            }

            lock (m_eventQueue)
            {
                if (m_eventQueue.Count > 0)
                    m_eventTimer.Start();
            }
            Monitor.Exit(m_eventTimer);
        }
        private static void msgDlg_Closed(object sender, EventArgs e)
        {
            MsgDialog dlg = (MsgDialog)sender;
            if ((dlg != null) && (dlg.Tag != null))
            {
                string tag = dlg.Tag.ToString();
                string id = dlg.ID;
                DialogResult dlgRes = dlg.DialogResult;
                MsgDialogManager.Remove(tag);
                if (dialogClosed != null)
                    dialogClosed(tag + " " + id, dlgRes);
            }
        }

        #endregion
    }
}
