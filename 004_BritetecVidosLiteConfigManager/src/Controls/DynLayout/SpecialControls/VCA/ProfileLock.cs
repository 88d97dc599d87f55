/*
 * Tracks which video-analytics profile this client holds locked on one camera, and runs the lock
 * commands over RCP. Lock records a target profile, stops any profile already held, then starts
 * the target. Continue renews a held lock and Unlock stops it. Device replies come back through
 * onLock, which moves onto the DeviceManager synchronizing object and updates CurrentProfile, and
 * each change is raised through LockManager. Owners holds the objects that share the lock, and the
 * last Release unlocks. All state changes happen under lock(this).
 */
using System;
using System.Collections.Generic;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
	public class ProfileLock
	{
		/// <summary>
		/// Marks that no profile is known or wanted. UpdateLock treats any negative index as
		/// holding nothing.
		/// </summary>
		private const int UnknownState = -1;
		/// <summary>
		/// Stored when the device answers VCA_Start with anything but a Response. State reports
		/// this as LockedByOther.
		/// </summary>
		public const int LockByOtherState = -2;
		static void Log(string msg)
		{
			CmLog.Log(LoggingCategory.VCA, msg);
		}

		/// <summary>
		/// Set while a Lock command chain is in flight. It is cleared when the VCA_Start answer
		/// arrives, or when the stop continuation finds the profile already held.
		/// </summary>
		public bool Pending => m_locking;

		/// <summary>
		/// Stamped each time UpdateLock actually sends a request. The LockManager timer uses it to
		/// decide when to renew.
		/// </summary>
		public DateTime TimeOfLastCommand => timeOfLastCommand;

		public int TargetProfile => m_targetProfile;

		/// <summary>
		/// The camera ID narrowed to 16 bits, sent as the line of every request.
		/// </summary>
		public ushort Line => (ushort) m_camera.ID;
		public Camera Camera => m_camera;
		/// <summary>
		/// Unknown while a lock is in flight or nothing is known. Otherwise -2 gives LockedByOther
		/// and any other index gives LockedByMe.
		/// </summary>
		public LockState State
		{
			get
			{
				if (m_locking || m_profileIndex == UnknownState)
				{
					return LockState.Unknown;
				}
				return m_profileIndex == LockByOtherState ? LockState.LockedByOther : LockState.LockedByMe;
			}
		}
		public int CurrentProfile
		{
			get => m_profileIndex;

			// Raises the change event only when the value differs, so repeated answers for the
			// same profile stay silent.
			private set
			{
				var changed = m_profileIndex != value;
				m_profileIndex = value;
				if (changed)
				{
					LockManager.SendProfileLockChanged(this, State);
				}
			}
		}

		/// <summary>
		/// LockManager adds owners here. The last removal in Release triggers the unlock.
		/// </summary>
		public HashSet<object> Owners = new HashSet<object>();
		private Camera m_camera;
        private DateTime timeOfLastCommand;
        /// <summary>
        /// LockManager reads this through Pending while holding the camera's monitor, not this
        /// object's.
        /// </summary>
        private volatile bool m_locking;
        /// <summary>
        /// Only these opcodes are named in log lines; others log nothing.
        /// </summary>
        private static readonly Dictionary<OpCode, string> Commands = new Dictionary<OpCode, string>()
		{
			{ OpCode.VCA_Stop, "Stop" },
			{ OpCode.VCA_Continue, "Continue" },
			{ OpCode.VCA_Start, "Start" }
		};

		private int m_profileIndex = UnknownState;
		/// <summary>
		/// The profile Lock was last asked for. The timer and onLockInternal keep working toward
		/// it, and Unlock clears it.
		/// </summary>
		private int m_targetProfile = UnknownState;

		internal ProfileLock(Camera cam)
		{
			this.m_camera = cam;
		}

		/// <summary>
		/// Returns true only when owner was registered and was the last owner. In that case the
		/// camera's analytics config, name map and algorithm are cleared before the stop is sent.
		/// An unknown owner changes nothing.
		/// </summary>
		internal bool Release(object owner)
		{
			lock (this)
			{
				if (Owners.Contains(owner))
				{
					Owners.Remove(owner);
					if (Owners.Count == 0)
					{
						m_camera.VcaConfigReset();
						m_camera.VcaProfileNameMap = "";
						m_camera.VCAAlgorithm = "";
						Unlock();
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 0xF0 means nothing usable was read. Only a successful read of one of the two recognised
		/// tags replaces it, and only then is work queued.
		/// </summary>
		internal void onProfile(string id, object val, ValueOptions vo)
		{
			byte profile = 0xF0;
			var error = vo.Error;

			if (!vo.Error)
			{
				try
				{
					// Unboxing needs a boxed ulong, and the cast keeps the low byte; 0x103 gives
					// 3.
					if (RcppUtil.IsEqualTag(id, OpCode.COMMON_ACU_TO_CPUProfile))
					{
						// 03-159323 These numbers are used when the value was read by an OP code. 
						// The range of the “Profile Index” here. i.e. CPUProfile, will be only 0-15, this is exactly the index of profiles in profiles templates.xml (0 = Indoor, 15 = ITS)
						var profileValue = (ulong) val;
						profile = (byte) profileValue;
					    if (profile == 170)
					    {
					        profile = 1;
					    }
					}
					else if (RcppUtil.IsEqualTag(id, OpCode.COMMON_ACU_TO_VcaMode))
					{
						// These numbers are used when the value was sent by an event from ACU. 
						// The range of the “Profile Index” here. i.e. CPUProfile, will be 0-15, and 0xFD , and 0xFE; whereby,  0-15 is exactly the index of profiles in profiles templates.xml (0 = Indoor, 15 = ITS);  0xFD = index of “Merge All Profile” profile;  0xFE = index for “Inactive EDM”.
						profile = (byte) val;
					}
				}
				catch
				{
					error = true;
				}
			}
			// Lock or Unlock always runs on the synchronizing object, never on the reply thread.
			if (profile != 0xF0)
			{
				DeviceManager.SynchronizingObject.BeginInvoke(() => { onProfileSync(error, profile); });
			}
		}

		private void onProfileSync(bool error, byte val)
		{
			// could have been called directly or through BeginInvoke
			if (error)
			{    
				Unlock();
			}
			else Lock(val);
		}

		/// <summary>
		/// Applies one device answer. For VCA_Start, m_locking is cleared first so the event raised
		/// by CurrentProfile already sees the final State. VCA_Stop clears to unknown whatever the
		/// action. Other opcodes change state only on an Error action.
		/// </summary>
		private void onLockInternal(OpCode opCode, MessageAction action, int targetIndex)
		{
			string opName; // only used by logging, to reduce log spam
			var oldProfile = m_profileIndex;
			if (opCode == OpCode.VCA_Start)
			{
				m_locking = false;
				if (action == MessageAction.Response) 
				{
					// The device's answer to OpCode.VCA_Start is confirming the same profile that was started
					CurrentProfile = targetIndex;
				}
				else
				{
					CurrentProfile = LockByOtherState;
				}
				// if the target profile has changed to another index after the lock to m_profileIndex was initiated, lock to that new index.
				var curTargetProfileIndex = m_targetProfile;
				{
					// Example: Lock(5) arrives while the start for 3 is in flight. It records
					// target 5 and returns because m_locking is set. When the answer for 3 lands
					// here, 5 differs, so Lock(5) stops 3 and starts 5.
					if (targetIndex != curTargetProfileIndex)
					{
						// The target is -1 when Unlock ran while the start was in flight. The
						// profile just acquired is then released again.
						if (curTargetProfileIndex == UnknownState) 
						{
							Unlock(); // This should not happen, but if target is unknown a Unlock should be OK
						}
						else
						{
							Lock(curTargetProfileIndex);
						}
					}
				}
			}
			else if (opCode == OpCode.VCA_Stop)
			{
				CurrentProfile = UnknownState;
			}
			else if (action == MessageAction.Error) // timeout or other error on VCA_Continue
			{
				CurrentProfile = UnknownState;
			}
			if(Commands.TryGetValue(opCode, out opName))
				CmLog.Log(LoggingCategory.VCA, $"1VCA LockManager.onLock {opName}: old profile {oldProfile} new profile: {m_profileIndex} State: {State}");
		}

		/// <summary>
		/// The reply is converted to the target index, which UpdateLock passes as the request's
		/// last argument. Replies off the UI thread are re-posted, and nothing runs once the
		/// application is shutting down.
		/// </summary>
		private void onLock(object obj, IRcpHeader hdr, RcpInputStream payload)
		{
            if (GlobalState.Instance.IsShutdown)
            {
                return;
            }
			if (DeviceManager.SynchronizingObject.InvokeRequired)
			{
				DeviceManager.SynchronizingObject.BeginInvoke(() => { onLock(obj, hdr, payload); });
			}
			else lock (this)
			{
			    payload.available();
			    var targetIndex = Convert.ToInt32(obj);
			    onLockInternal(hdr.opCode, (MessageAction) hdr.action, targetIndex);
            }
        }

        /// <summary>
        /// The target is cleared before the state check. A start still in flight is therefore
        /// released when its answer arrives.
        /// </summary>
        internal void Unlock()
		{
			lock (this)
			{
				//here starts critical area
				m_targetProfile = UnknownState;
			    if (State != LockState.LockedByMe)
			    {
			        return;
			    }
				UpdateLock(OpCode.VCA_Stop, m_profileIndex); // only unlock target that has been locked before
			}
		}

        /// <summary>
        /// Renews only while the held profile equals the target. While a switch is pending, or
        /// another client holds the lock, it does nothing.
        /// </summary>
        internal void Continue()
        {
            lock (this)
            {
                //here starts critical area
                var currentTarget = m_targetProfile;
                if (State != LockState.LockedByMe || currentTarget != m_profileIndex)
                {
                    return; // dont unlock yet
                }
                if (currentTarget == UnknownState)
                {
                    Unlock();
                    return;
                }
                UpdateLock(OpCode.VCA_Continue, currentTarget);
            }
        }
        /// <summary>
		/// sends an unlock command, acquires the unlock and locks 
		/// </summary>
		/// <param name="profile">the desired profile to lock</param>
		/// <returns>true if the camera is considered to be unlocked, i.e. the lock command has been issued.</returns>
		internal bool Lock(int profile)
		{
			// A repeat request for a target already held or in flight is ignored. Otherwise the
			// target is recorded before the later early returns, so onLockInternal and the timer
			// can still act on it. A held profile is stopped first, and the start follows in the
			// continuation.
			lock (this)
			{
				if (profile < 0) return false;
				if (TargetProfile == profile)
				{
					if (m_locking || (CurrentProfile == profile)) return false;
				}
				m_camera.VcaConfigReset();
				m_targetProfile = profile;

				if (Object.Equals(this.m_profileIndex, profile))
					return false;
				if (m_locking)
				{
					return false;
				}
				m_locking = true;
				if (m_profileIndex >= 0)
				{
					UpdateLock(OpCode.VCA_Stop, m_profileIndex, () =>
					{
						if (m_profileIndex == profile)
						{
							m_locking = false;
						}
						else
						{										
							UpdateLock(OpCode.VCA_Start, profile); 
						}
					});
					return true;
				}
				UpdateLock(OpCode.VCA_Start, profile);
				return true;
			}
		}

		/// <summary>
		/// Sends one command unless a guard below handles it locally. In that case continueWith
		/// runs at once; otherwise it runs after the reply. Without a device client, nothing is
		/// sent and continueWith is not called.
		/// </summary>
		internal void UpdateLock(OpCode opcode, int profileindex, Action continueWith = null)
		{
			if (profileindex < 0)
			{
				return;
			}
			lock (this) // protect resources accessing r/w _sets field.
			{
				var index = (uint)profileindex; 
				// disable lock if profile is 253
				if (index == 253)
				{
					// Index 253 never reaches the device: a synthetic Response moves the state as
					// if it had answered.
					onLockInternal(opcode, MessageAction.Response, profileindex ); 
					if (continueWith != null)
					{
						continueWith();
					}
					return;
				}
				// Hack: no no unlock if profileIndex is already unlocked
				// Before sending a unlock it should be check that it is in the locked state
				// Have ported this hack from an older version.
				if (opcode == OpCode.VCA_Stop && this.m_profileIndex < 0)
				{
					if (continueWith != null)
					{
						continueWith();
					}
					return;
				}
				// A renewal is skipped when nothing is held.
				if (opcode == OpCode.VCA_Continue && this.m_profileIndex < 0)
				{
					if (continueWith != null)
					{
						continueWith();
					}
					return;
				}
				// and for good measure, don't lock an already locked profile
				if (opcode == OpCode.VCA_Start && this.m_profileIndex >= 0)
				{
					if (continueWith != null)
					{
						continueWith();
					}
					return;
				}

				// show update lock on PTZ camera and the next PTZ command has to be delayed by 20 or 30 s until the lock is processed
				int timeout = 0;
				// PTZ cameras pass 30000 ms; all others pass 0.
				if (m_camera.Device != null && m_camera.Device.IsPTZCamera)
				{
					timeout = 30000;
				}

				var device = m_camera.Device;
				if (device != null && device.RcppDeviceClass != null && device.RcppDeviceClass.Client != null)
				{
					var data = new RcpOutputStream();
					data.writeULong(index);

					if (Commands.TryGetValue(opcode, out var opName))
						Log($"1VCA LockManager.UpdateLock {opName}: {index} State: {State}");
					timeOfLastCommand = DateTime.Now;
					RcpCallback do_lock;
					if (continueWith != null)
					{
						// Both the reply handling and the continuation are posted in this order,
						// so the continuation sees the updated CurrentProfile.
						do_lock = (o, r, s) => { onLock(o, r, s); DeviceManager.SynchronizingObject.BeginInvoke(continueWith); };
					}
					else do_lock = onLock;
					device.RcppDeviceClass.Client.sendRequest(timeout, opcode, 0, Line, 
						data, do_lock, profileindex);
				}
			}
		}
	}
}
