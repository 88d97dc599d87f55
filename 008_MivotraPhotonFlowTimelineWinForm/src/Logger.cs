/*
 * Error log of the timeline control: one trace line per message.
 */
using System.Diagnostics;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	internal static class Logger
	{
		public static void LogMessage(string className, string methodName, string message, string details)
		{
			Trace.WriteLine(className + "." + methodName + ": " + message + " " + details);
		}
	}
}
