/*
 * Broadcasts progress values and status text through the static progressChanged event. StartApp
 * has extra bookkeeping: a shared counter that either advances by a fixed step or is set directly,
 * and a remembered last message that fills in when a caller passes none. Other event types are
 * passed on with progress 0 or with the given value, and no state is stored for them.
 */
namespace Britetec.VidosLite.ConfigManager.Utility;
public class ProgressManager
{
	private static int m_startAppProgress = 0;

	/// <summary>
	/// With a step of 5 starting from 0, twenty stepped calls reach 100. Nothing clamps the
	/// counter, so a twenty-first call reports 105.
	/// </summary>
	private static int m_startAppProgressStep = 5;

	private static string m_lastMessage;

	public delegate void ProgressChangedEvent(ProgressManagerEventType type, int progress, string message);

	public static event ProgressChangedEvent progressChanged;

	public static void SendProgressEvent(ProgressManagerEventType type, string message)
	{
		int progress = 0;
		if (type == ProgressManagerEventType.StartApp)
		{
			// Each StartApp call advances the counter first. For example, from 10 the next call
			// reports 15.
			m_startAppProgress = m_startAppProgress + m_startAppProgressStep;
			progress = m_startAppProgress;
			if (message == null)
			{
				message = m_lastMessage;
			}
			else
			{
				m_lastMessage = message;
			}
		}
		
		if (progressChanged != null)
		{
			progressChanged(type, progress, message);
		}
	}

	public static void SendProgressEvent(ProgressManagerEventType type, int progress, string message)
	{
		int num = progress;
		if (type == ProgressManagerEventType.StartApp)
		{
			// Setting StartApp directly sets the base for later stepped calls: setting it to 50
			// and then stepping once reports 55. The remembered message is not updated here.
			m_startAppProgress = progress;
			num = m_startAppProgress;
		}
		if (progressChanged != null)
		{
			progressChanged(type, num, message);
		}
	}

	/// <summary>
	/// Reports a status text without moving the progress: StartApp keeps its current value and
	/// remembers the text for later events without one.
	/// </summary>
	public static void SendStatusMessage(ProgressManagerEventType type, string message)
	{
		int progress = 0;
		// Non-StartApp types always report progress 0 through this method.
		if (type == ProgressManagerEventType.StartApp)
		{
			progress = m_startAppProgress;
			m_lastMessage = message;
		}
		if (progressChanged != null)
		{
			progressChanged(type, progress, message);
		}
	}
}
