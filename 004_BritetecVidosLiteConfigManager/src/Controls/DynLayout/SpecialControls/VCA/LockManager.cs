/*
 * Keeps the application-wide set of profile locks in use and a shared 5-second timer that keeps
 * them alive. Callers register as owners of cameras' locks. They then either read the current
 * profile or VCA mode and lock from the answer, or lock a given profile directly. UnLock releases
 * per owner or per camera. Each ProfileLock is touched under its camera's monitor. lockChanged
 * re-raises the changes that ProfileLock reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public class LockManager
	{
		/// <summary>
		/// Locks with at least one owner; entries leave only through the UnLock methods.
		/// </summary>
		private static HashSet<ProfileLock> ActiveLocks = new HashSet<ProfileLock>();
		public static event ProfileLockChanged lockChanged;
		private static Timer timer;
		private const double TimerRefreshInterval = 5000;

		/// <summary>
		/// Every element must be a Camera, or the foreach cast throws. Cameras with a pending lock
		/// are skipped. Otherwise onProfile locks whatever profile the device reports.
		/// </summary>
		public static void LockCurrent(object owner, IEnumerable<ISubDevice> cameras)
		{
			AssociateLocks(owner, cameras);
			foreach (Camera cam in cameras)
			{
				lock (cam)
				{
					if (!cam.Lock.Pending)
					{
						var rcppDevice = cam.Device.RcppDeviceClass;
						if (rcppDevice != null)
						{
							rcppDevice.ReadDeviceValue(OpCode.COMMON_ACU_TO_CPUProfile, cam.Lock.Line, new ValueOptions(cam.Lock.onProfile, cam.Lock));
						}
					}
				}
			}
		}

		/// <summary>
		/// Like LockCurrent, but reads the VCA mode and continues in OnVcaModeResponse, with the
		/// camera as tag.
		/// </summary>
		public static void LockBasedOnVcaMode(object owner, IEnumerable<ISubDevice> cameras)
		{
			AssociateLocks(owner, cameras);
			foreach (Camera cam in cameras)
			{
				lock (cam)
				{
					if (!cam.Lock.Pending)
					{
						var rcppDevice = cam.Device.RcppDeviceClass;
						if (rcppDevice != null)
						{
							rcppDevice.ReadDeviceValue(OpCode.COMMON_ACU_TO_VcaMode, (ushort)cam.ID, new ValueOptions(OnVcaModeResponse, cam));
						}
					}
				}
			}
		}

		/// <summary>
		/// Off and Single fall back to reading the CPU profile. Any other mode value is locked as
		/// the profile index. If no lock is then pending, the VCA mode is read again with this
		/// method as callback.
		/// </summary>
		public static void OnVcaModeResponse(string id, object val, ValueOptions vo)
		{
			var cam = vo.Tag as Camera;
			if (cam == null || vo.Error)
			{
				CmLog.Log(LoggingCategory.VCA, "Failed to load vca mode for LockCurrentBasedOnVCAmode");
				return;
			}
			lock (cam)
			{
				if (cam.Lock.Pending)
				{
					return;
				}
				if (val == null)
				{
					return;
				}
				var vca = (TabPageVideo.VcaMode)val;
				if (vca == TabPageVideo.VcaMode.Off || vca == TabPageVideo.VcaMode.Single) 
				{
					// this call updates algorithm if device is licensed for one profile and has been configured offline
					cam.Device.RcppDeviceClass?.ReadDeviceValue(OpCode.COMMON_ACU_TO_CPUProfile, cam.Lock.Line, new ValueOptions(cam.Lock.onProfile, cam.Lock));
				}
				else
				{
					cam.Lock.Lock((byte)vca);
				}
				if (!cam.Lock.Pending)
				{
					var rcppDevice = cam.Device.RcppDeviceClass;
					if (rcppDevice != null)
					{
						rcppDevice.ReadDeviceValue(OpCode.COMMON_ACU_TO_VcaMode, (ushort)cam.ID, new ValueOptions(OnVcaModeResponse, cam));
					}
				}
			}
		}

		/// <summary>
		/// Creates the timer on first use, with ticks raised on the synchronizing object. The sets
		/// make repeated registration of the same owner or lock harmless.
		/// </summary>
		private static void AssociateLocks(object owner, IEnumerable<ISubDevice> cameras)
		{
			if (timer == null)
			{
				timer = new Timer(TimerRefreshInterval);
				timer.Elapsed += timer_Elapsed;
				timer.SynchronizingObject = DeviceManager.SynchronizingObject;
				timer.Start();
            }

            foreach (Camera cam in cameras)
			{
				lock (cam)
				{
					ProfileLock plock = cam.Lock;

					if (!plock.Owners.Contains(owner))
					{
						plock.Owners.Add(owner);
					}

					if (!ActiveLocks.Contains(plock))
					{
						ActiveLocks.Add(plock);
					}
				}
			}
		}

		public static void UnLock(object owner)
		{
			// Iterates a copy because locks are removed from ActiveLocks inside the loop.
			foreach (ProfileLock lk in new List<ProfileLock>(ActiveLocks))
			{
				lock (lk.Camera)
				{
					if (lk.Release(owner))
					{
						ActiveLocks.Remove(lk);
					}
				}
			}
		}

		/// <summary>
		/// unlock the cameras, retaining all the original profiles, e.g. for d&p
		/// </summary>
		/// <param name="cameras"></param>
		public static void UnLock(List<Camera> cameras)
		{
			// Drops each listed camera's lock from ActiveLocks after releasing all its owners.
			var allActiveLocks = new List<ProfileLock>(ActiveLocks);
			foreach (ProfileLock lk in allActiveLocks)
			{
				if (cameras.Any(c => c.Lock == lk))
				{
					lock (lk.Camera)
					{
						var owners = new List<object>(lk.Owners);
						foreach (var owner in owners)
						{
							lk.Release(owner);
						}
						ActiveLocks.Remove(lk);
					}
				}
			}
		}

		/// <summary>
		/// tries to lock a profile for the cameras.
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="cameras"></param>
		/// <param name="profile"></param>
		/// <returns>true, if the profile will be locked as soon as the profilelock is released</returns>
		public static bool Lock(IDynControl owner, IEnumerable<ISubDevice> cameras, int profile)
		{
			// True if any camera's Lock issued a command.
			AssociateLocks(owner, cameras);
			var anyMonitored = false;
			foreach (Camera cam in cameras)
			{
				lock (cam)
				{
					anyMonitored |= cam.Lock.Lock(profile);
				}
			}
			return anyMonitored;
		}

		internal static void SendProfileLockChanged(ProfileLock plock, LockState state)
		{
			lockChanged?.Invoke(plock, state);
		}

		/// <summary>
		/// A lock held by this client and idle for more than 10 s is renewed. Any other lock with a
		/// recorded target is retried. Example: a camera answered LockedByOther for target 4, so
		/// Lock(4) sends VCA_Start again every 5 s.
		/// </summary>
		private static void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			foreach (ProfileLock l in ActiveLocks)
			{
				lock (l.Camera)
				{
                    if (l.State == LockState.LockedByMe)
                    {
						if ((DateTime.Now - l.TimeOfLastCommand).TotalSeconds > 10)
						{
							l.Continue();
						    continue;
						}
                    }
                    if (l.State != LockState.LockedByMe && l.TargetProfile != -1)
					{
						l.Lock(l.TargetProfile);
					}
				}
			}
		}
	}
}
