/*
 * Holds every ProcessExecutor it is given in a static list and subscribes to its finished and
 * failed events. Either event unsubscribes both handlers and removes the executor from the list. A
 * failure also writes its message to the OutputDialog output. All list access and event wiring
 * lock the list object itself.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.Utility;
public class ProcessExecutorCollection
{
	private static List<ProcessExecutor> m_processExecutor = new List<ProcessExecutor>();

	public static ProcessExecutor Add(ProcessExecutor processExecutor)
	{
		lock (m_processExecutor)
		{
			processExecutor.finished += ProcessExecutorFinished;
			processExecutor.failed += ProcessExecutorFailed;
			m_processExecutor.Add(processExecutor);
		}
		return processExecutor;
	}

	/// <summary>
	/// Creating the executor here sets up the process's redirection and exit handling. The caller
	/// still has to call Start on the returned executor.
	/// </summary>
	public static ProcessExecutor Add(Process process)
	{
		ProcessExecutor processExecutor = null;
		lock (m_processExecutor)
		{
			processExecutor = new ProcessExecutor(process);
			processExecutor.finished += ProcessExecutorFinished;
			processExecutor.failed += ProcessExecutorFailed;
			m_processExecutor.Add(processExecutor);
		}
		return processExecutor;
	}

	private static void DisconnectProcessExecutorEvents(ProcessExecutor pe)
	{
		pe.finished -= ProcessExecutorFinished;
		pe.failed -= ProcessExecutorFailed;
	}

	private static void ProcessExecutorFinished(ProcessExecutor pe)
	{
		lock (m_processExecutor)
		{
			DisconnectProcessExecutorEvents(pe);
			// An executor that is not in the list is skipped, so a repeated event for the same
			// executor changes nothing more.
			if (m_processExecutor.Contains(pe))
			{
				m_processExecutor.Remove(pe);
			}
		}
	}

	private static void ProcessExecutorFailed(ProcessExecutor pe, string msg)
	{
		lock (m_processExecutor)
		{
			// The message is prefixed with the handler's name so the source of the failure is
			// visible in the output dialog.
			OutputDialog.AppendText("ProcessExecutorCollection.ProcessExecutorFailed: " + msg, OutputDialog.DestinationEn.Output);
			DisconnectProcessExecutorEvents(pe);
			if (m_processExecutor.Contains(pe))
			{
				m_processExecutor.Remove(pe);
			}
		}
	}
}
