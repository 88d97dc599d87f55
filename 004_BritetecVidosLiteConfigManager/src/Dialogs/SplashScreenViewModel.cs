/*
 * Holds the splash screen's bindable state. Progress and status text change through UpdateProgress
 * and raise PropertyChanged only when their value actually differs. Version text and the
 * build-type flag are fixed values that the view reads when it binds.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public sealed class SplashScreenViewModel : INotifyPropertyChanged
    {
        private int m_progress;
        private string m_statusMessage = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Progress
        {
            get
            {
                return m_progress;
            }
            private set
            {
                // Equal values return early, so bindings get no redundant change events.
                if (m_progress == value)
                {
                    return;
                }

                m_progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }

        public string StatusMessage
        {
            get
            {
                return m_statusMessage;
            }
            private set
            {
                if (m_statusMessage == value)
                {
                    return;
                }

                m_statusMessage = value;
                OnPropertyChanged(nameof(StatusMessage));
            }
        }

        /// <summary>
        /// Computed on each read and never announced through PropertyChanged, so the view shows the
        /// value read when the binding was made.
        /// </summary>
        public string VersionText => "Version " + VersionInfo.ProductVersion;
        public bool ShowNonProductionWarning => !CommonDefs.ProductionRelease;

        public void UpdateProgress(int progress, string message)
        {
            // Clamped to the progress bar's 0..100 range, so 150 becomes 100 and -5 becomes 0; a
            // null message is stored as an empty string.
            Progress = Math.Max(0, Math.Min(100, progress));
            StatusMessage = message ?? string.Empty;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
