/*
 * Runs a Process and sends each non-empty line it writes to standard output or error either to
 * CmLog or to ConfigXmlLibBuilderDialog, as chosen by Output. Callers learn of the end through the
 * finished event, and of an exception during start through failed. The constructor turns on exit
 * events and, when shell execution is off, output redirection and the line handlers; Start then
 * launches the process and begins asynchronous reading. On exit, ProcessExited finishes at once or
 * after a ProcessExitedTimerInterval delay, and FinishProcessExited detaches the handlers, closes
 * the process and raises finished.
 */
using System;
using System.Diagnostics;
using System.Timers;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Logging;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Utility;
public class ProcessExecutor
{
	
	private Process m_process;

	private OutputEn m_output;

	private System.Timers.Timer m_processExitedTimer;

	/// <summary>
	/// Delay in milliseconds between the exit event and finishing. Zero or less finishes
	/// immediately, while 500 waits half a second.
	/// </summary>
	private int m_processExitedTimerInterval;

	public Process Process
	{
		get
		{
			return m_process;
		}
		set
		{
			m_process = value;
		}
	}

	public OutputEn Output
	{
		get
		{
			return m_output;
		}
		set
		{
			m_output = value;
		}
	}

	public int ProcessExitedTimerInterval
	{
		get
		{
			return m_processExitedTimerInterval;
		}
		set
		{
			m_processExitedTimerInterval = value;
		}
	}

	public event FinishedEvent finished;

	public event FailedEvent failed;

	public ProcessExecutor(Process process)
	{
		m_process = process;
		// Without EnableRaisingEvents the Exited event does not fire, so finished would never be
		// raised.
		m_process.EnableRaisingEvents = true;
		// Redirection is only possible when UseShellExecute is false, so StartInfo must be set up
		// before the executor is built. Start and FinishProcessExited check the same flag again.
		if (!m_process.StartInfo.UseShellExecute)
		{
			m_process.StartInfo.RedirectStandardOutput = true;
			m_process.StartInfo.RedirectStandardError = true;
			m_process.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(ProcessOutputDataReceived);
			m_process.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(ProcessErrorDataReceived);
		}
		m_process.Exited += new EventHandler(ProcessExited);
	}

	public void Start()
	{
		try
		{
			m_process.Start();
			if (!m_process.StartInfo.UseShellExecute)
			{
				// The asynchronous reads can only begin after Start; they drive the DataReceived
				// handlers.
				m_process.BeginOutputReadLine();
				m_process.BeginErrorReadLine();
			}
		}
		catch (Exception ex)
		{
			// Exceptions from starting or from beginning the reads are caught here and passed as a
			// message to any failed subscribers.
			if (this.failed != null)
			{
				this.failed(this, ex.Message);
			}
		}
	}

	private void FinishProcessExited()
	{
		// Handlers are removed before Close, so the process no longer refers to this executor.
		m_process.Exited -= new EventHandler(ProcessExited);
		if (!m_process.StartInfo.UseShellExecute)
		{
			m_process.OutputDataReceived -= new DataReceivedEventHandler(ProcessOutputDataReceived);
			m_process.ErrorDataReceived -= new DataReceivedEventHandler(ProcessErrorDataReceived);
		}
		m_process.Close();
		this.finished?.Invoke(this);
	}

	/// <summary>
	/// Just called when output redirection is enabled!
	/// </summary>
	private void ProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
	{
		// A null Data marks the end of the stream, and empty lines are dropped.
		if (e.Data == null || e.Data.Length <= 0)
		{
			return;
		}
		switch (m_output)
		{
			case OutputEn.CmLog:
				CmLog.Log(LoggingType.Message, e.Data);
				break;
			case OutputEn.ConfigXmlLibBuilderDialog:
				ConfigXmlLibBuilderDialog.OutputAppendTextLine(e.Data);
				break;
		}
	}

	/// <summary>
	/// Just called when output redirection is enabled!
	/// </summary>
	private void ProcessErrorDataReceived(object sender, DataReceivedEventArgs e)
	{
		if (e.Data == null || e.Data.Length <= 0)
		{
			return;
		}
		// Standard error goes to the same destination and uses the same Message level as standard
		// output.
		switch (m_output)
		{
			case OutputEn.CmLog:
				CmLog.Log(LoggingType.Message, e.Data);
				break;
			case OutputEn.ConfigXmlLibBuilderDialog:
				ConfigXmlLibBuilderDialog.OutputAppendTextLine(e.Data);
				break;
		}
	}
	
	private void ProcessExited(object sender, EventArgs e)
	{
		if (m_processExitedTimerInterval > 0)
		{
			// A new timer is created for each exit, and its interval is the stored millisecond
			// value.
			m_processExitedTimer = new System.Timers.Timer(m_processExitedTimerInterval);
			m_processExitedTimer.Elapsed += ProcessExitedTimerEvent;
			m_processExitedTimer.Start();
		}
		else
		{
			this.FinishProcessExited();
		}
	}

	private void ProcessExitedTimerEvent(object source, ElapsedEventArgs e)
	{
		// The timer is disabled in its first Elapsed callback, so FinishProcessExited runs once
		// rather than on every interval.
		m_processExitedTimer.Enabled = false;
		this.FinishProcessExited();
	}

	public enum MsgEn
	{
		StandardOutput,
		StandardError
	}

	public enum OutputEn
	{
		CmLog,
		ConfigXmlLibBuilderDialog
	}

	public delegate void FinishedEvent(ProcessExecutor pe);

	public delegate void FailedEvent(ProcessExecutor pe, string msg);

	

}
