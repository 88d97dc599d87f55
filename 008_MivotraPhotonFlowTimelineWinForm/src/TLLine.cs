/*
 * Ties a named device line to its track collection and its mark collection, and keeps a separate
 * collection of selected slices. Each constructor subscribes to the mark collection's batched
 * DataChanged event and relays it through the static MarkDataChanged event, so one handler hears
 * changes from every line at once. Dispose removes that subscription and disposes every track the
 * line holds, so a line must not be disposed while its tracks are still used elsewhere.
 */
using System;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
    /// <summary>
    /// TL用のラインクラス
    /// </summary>
    public class TLLine : ILine, IDisposable
    {

        /// <summary>
        /// マークの情報変更時通知イベントのデリゲート
        /// </summary>
        public delegate void MarkDataChangedEvent();

        /// <summary>
        /// マークの情報変更時に通知されるイベント
        /// </summary>
        public static event MarkDataChangedEvent MarkDataChanged;

        #region ILine メンバ

        #region TLLine のインスタンスが使うクラス変数
        private string name;
        private ITLTrackCollection tracks;
        private IMarkCollection marks;
        /// <summary>
        /// Starts as an empty collection of its own; the SelectedSlices setter can put another
        /// instance in its place.
        /// </summary>
        private IMarkCollection selectedSlices;
        private readonly object selectedSlicesLock = new object();
        #endregion

        /// <summary>
        /// 指定したデバイス名でTLLine を初期化
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="tracks"></param>
        /// <param name="marks"></param>
        public TLLine(string deviceName, ITLTrackCollection tracks, IMarkCollection marks)
        {
            name = deviceName;
            this.tracks = tracks;
            this.marks = marks;
            // The marks argument must be a TLMarkCollection, because the subscription below goes
            // through an as-cast that yields null for any other type and then throws
            // NullReferenceException.
            selectedSlices = new TLMarkCollection();
            (marks as TLMarkCollection).DataChanged += new TLMarkCollection.DataChangedEvent(TLMarks_DataChanged);
        }

        /// <summary>
        ///　指定したデバイス名でTLLine を初期化
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="tracks"></param>
        public TLLine(string deviceName, ITLTrackCollection tracks)
        {
            name = deviceName;
            this.tracks = tracks;
            // With no mark collection given, the line makes its own empty one, so Marks is never
            // null after this constructor.
            marks = new TLMarkCollection();
            selectedSlices = new TLMarkCollection();
            (marks as TLMarkCollection).DataChanged += new TLMarkCollection.DataChangedEvent(TLMarks_DataChanged);
        }

        #region IDisposable メンバ

        /// <summary>
        /// オブジェクトの破棄
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// オブジェクトの破棄
        /// </summary>
        /// <param name="disposing"></param>
        public void Dispose(bool disposing)
        {
            if (!m_isDisposed)
            {
                // Only an explicit Dispose call releases the subscription and the tracks;
                // otherwise just the flag is set, and repeated calls do nothing.
                if (disposing)
                {
                    (marks as TLMarkCollection).DataChanged -= TLMarks_DataChanged;
                    // The loop casts every element to TLTrack, so the track collection may hold
                    // only TLTrack objects when the line is disposed.
                    foreach (TLTrack track in tracks)
                    {
                        track.Dispose();
                    }
                }
                m_isDisposed = true;
            }
        }

        private bool m_isDisposed = false;

        #endregion

        /// <summary>
        /// TLTrackCollection を取得
        /// </summary>
        /// <value>ITLTrackCollection.</value>
        public ITLTrackCollection Tracks
        {
            get { return tracks; }
        }

        /// <summary>
        /// タイムラインの名前を取得・設定
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// マークコレクションを取得
        /// </summary>
        /// <value>IMarkCollection</value>
        public IMarkCollection Marks
        {
            get
            {
                return marks;
            }
        }

        /// <value>The selected slices.</value>
        public IMarkCollection SelectedSlices
        {
            get
            {
                lock (selectedSlicesLock)
                    return selectedSlices;
            }
            set
            {
                lock (selectedSlicesLock)
                    selectedSlices = value;
            }
        }

        /// <summary>
        /// Markの変更通知イベントハンドラー
        /// </summary>
        private void TLMarks_DataChanged()
        {
            // The null check skips the call when nobody has subscribed; because the event is
            // static, the notice does not say which line changed.
            if (MarkDataChanged != null)
                MarkDataChanged();
        }
        #endregion
    }
}
