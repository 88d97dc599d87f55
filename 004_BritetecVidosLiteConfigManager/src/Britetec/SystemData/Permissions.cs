/*
 * Turns a 32-bit permission mask into named yes/no rights for one of two groups, chosen by server
 * type. UpdatePermissions first sets the rights to true, then the branch for the current type
 * clears each right whose bit is absent. The other group's rights stay true. The constructor and
 * the ServerType setter both run this, so changing the type recomputes the rights from the same
 * stored mask.
 */
namespace Britetec.SystemData
{
	public class Permissions
	{
		/// <summary>
		/// Set only by the constructor; every recomputation reads this same mask.
		/// </summary>
		private uint m_permissions;
		public SystemDataServerClient.ServerTypes ServerType
		{
			get { return this.m_serverType; }
			// Assigning any type, even the current one, reruns UpdatePermissions against the
			// stored mask.
			set 
			{
				this.m_serverType = value;
				UpdatePermissions();
			}
		}

		private SystemDataServerClient.ServerTypes m_serverType;

		public bool VidosUseVIDOSpermissions
		{
			get { return m_vidosUseVIDOSpermissions; }
		}
		public bool VidosCloseApplication
		{
			get { return m_vidosCloseApplication; }
		}
		public bool VidosCloseFullScreen
		{
			get { return m_vidosCloseFullScreen; }
		}
		public bool VidosConfiguration
		{
			get { return m_vidosConfiguration; }
		}
		public bool VidosModifyPreset
		{
			get { return m_vidosModifyPreset; }
		}
		public bool VidosRecordingMenu
		{
			get { return m_vidosRecordingMenu; }
		}
		public bool VidosConnectMenu
		{
			get { return m_vidosConnectMenu; }
		}
		public bool VidosSecurityLogon
		{
			get { return m_vidosSecurityLogon; }
		}
		public bool VidosMakeScreenshot
		{
			get { return m_vidosMakeScreenshot; }
		}

        public bool VRMViewLiveVideo
        {
            get { return m_smViewLiveVideo; }
        }

        public bool VRMPlaybackRecordings
        {
            get { return m_smPlaybackRecordings; }
        }

        public bool VRMDeleteRecordings
        {
            get { return m_smDeleteRecordings; }
        }

        public bool VRMProtectRecordings
        {
            get { return m_smProtectRecordings; }
        }

        public bool VRMUnprotectRecordings
        {
            get { return m_smUnprotectRecordings; }
        }

        public bool VRMExportRecordings
        {
            get { return m_smExportRecordings; }
        }

        public bool VRMStartBackup
        {
            get { return m_smStartBackup; }
        }

        public bool VRMDeleteBackup
        {
            get { return m_smDeleteBackup; }
        }

        public bool VRMSecurityLogon
        {
            get { return m_smSecurityLogon; }
        }

        public bool VRMMakeScreenshot
        {
            get { return m_smMakeScreenshot; }
        }


		/// <summary>
		/// Starting values only; the constructor's call to UpdatePermissions decides the final
		/// ones.
		/// </summary>
		private bool m_vidosUseVIDOSpermissions = true;
		private bool m_vidosCloseApplication = true;
		private bool m_vidosCloseFullScreen = true;
		private bool m_vidosConfiguration = true;
		private bool m_vidosModifyPreset = true;
		private bool m_vidosRecordingMenu = true;
		private bool m_vidosConnectMenu = true;
		private bool m_vidosSecurityLogon = true;
		private bool m_vidosMakeScreenshot = true;


        // SYSTEM MANAGER Credentials
        // VIEW
        private bool m_smViewLiveVideo = true;
        private bool m_smPlaybackRecordings = true;
        private bool m_smDeleteRecordings = true;
        private bool m_smProtectRecordings = true;
        private bool m_smUnprotectRecordings = true;
        private bool m_smExportRecordings = true;
        private bool m_smStartBackup = true;
        private bool m_smDeleteBackup = true;
        private bool m_smSecurityLogon = true;
        private bool m_smMakeScreenshot = true;

		/// <summary>
		/// The mask must be stored before UpdatePermissions runs, because that method reads it. The
		/// backing field is assigned directly, so the setter's recomputation does not run as well.
		/// </summary>
		public Permissions(uint permissions, SystemDataServerClient.ServerTypes serverType)
		{
			this.m_permissions = permissions;
			this.m_serverType = serverType;
			this.UpdatePermissions();
		}

		private void UpdatePermissions()
		{
            // SYSTEM MANAGER Credentials
            // VIEW
            this.m_smViewLiveVideo = true;
            this.m_smPlaybackRecordings = true;
            this.m_smDeleteRecordings = true;
            this.m_smProtectRecordings = true;
            this.m_smUnprotectRecordings = true;
            this.m_smExportRecordings = true;
            this.m_smStartBackup = true;
            this.m_smDeleteBackup = true;
            this.m_smSecurityLogon = true;
            this.m_smMakeScreenshot = true;

			// VIDOS
			this.m_vidosUseVIDOSpermissions = true;
			this.m_vidosCloseApplication = true;
			this.m_vidosCloseFullScreen = true;
			this.m_vidosConfiguration = true;
			this.m_vidosModifyPreset = true;
			this.m_vidosRecordingMenu = true;
			this.m_vidosConnectMenu = true;
            this.m_vidosSecurityLogon = true;
			this.m_vidosMakeScreenshot = true;

			// unknown is handled like VidosServer; any other type runs neither branch, so this
			// call clears no right.
			switch(this.m_serverType)
			{
				case SystemDataServerClient.ServerTypes.unknown :
				case SystemDataServerClient.ServerTypes.VidosServer:
					this.UpdateVidosPermissions();
					break;
				case SystemDataServerClient.ServerTypes.VRM :
					this.UpdateVrmPermissions();					
					break;
			}
		}

        /// <summary>
        /// A right survives only when its whole bit is set in the mask. For example, 0x00030000
        /// keeps live video and playback, and clears delete, protect, unprotect, export, start
        /// backup, delete backup, security logon and screenshot.
        /// </summary>
        private void UpdateVrmPermissions()
        {
            // SYSTEM MANAGER Credentials
            // VIEW
            if ((this.m_permissions & 0x00010000u) != 0x00010000u)
                this.m_smViewLiveVideo = false;

            if ((this.m_permissions & 0x00020000u) != 0x00020000u)
                this.m_smPlaybackRecordings = false;

            if ((this.m_permissions & 0x00040000u) != 0x00040000u)
                this.m_smDeleteRecordings = false;

            if ((this.m_permissions & 0x00080000u) != 0x00080000u)
                this.m_smProtectRecordings = false;

            if ((this.m_permissions & 0x00100000u) != 0x00100000u)
                this.m_smUnprotectRecordings = false;

            if ((this.m_permissions & 0x00200000u) != 0x00200000u)
                this.m_smExportRecordings = false;

            if ((this.m_permissions & 0x00800000u) != 0x00800000u)
                this.m_smStartBackup = false;

            if ((this.m_permissions & 0x01000000u) != 0x01000000u)
                this.m_smDeleteBackup = false;

            // Bit 0x00400000 lies between the export and start-backup bits, and
            // UpdateVidosPermissions also uses it for security logon.
            if ((this.m_permissions & 0x00400000u) != 0x00400000u)
                this.m_smSecurityLogon = false;

            if ((this.m_permissions & 0x00008000u) != 0x00008000u)
                this.m_smMakeScreenshot = false;

        }

		/// <summary>
		/// Uses the low seven bits plus 0x00008000 and 0x00400000. For example, 0x00000009 keeps
		/// the use-permissions and configuration rights and clears the other seven; a zero mask
		/// clears all nine.
		/// </summary>
		private void UpdateVidosPermissions()
		{
			// VIDOS

			if((this.m_permissions & 0x00000001u) != 0x00000001u)			
				this.m_vidosUseVIDOSpermissions = false;

			if((this.m_permissions & 0x00000002u) != 0x00000002u)			
				this.m_vidosCloseApplication= false;

			if((this.m_permissions & 0x00000004u) != 0x00000004u)			
				this.m_vidosCloseFullScreen = false;

			if((this.m_permissions & 0x00000008u) != 0x00000008u)			
				this.m_vidosConfiguration = false;

			if((this.m_permissions & 0x00000010u) != 0x00000010u)			
				this.m_vidosModifyPreset = false;

			if((this.m_permissions & 0x00000020u) != 0x00000020u)			
				this.m_vidosRecordingMenu = false;

			if((this.m_permissions & 0x00000040u) != 0x00000040u)			
				this.m_vidosConnectMenu = false;

            if((this.m_permissions & 0x00400000u) != 0x00400000u)			
                this.m_vidosSecurityLogon = false;

			// 0x00008000 is the same screenshot bit that UpdateVrmPermissions reads.
			if((this.m_permissions & 0x00008000u) != 0x00008000u)			
				this.m_vidosMakeScreenshot = false;

		}


	}
}
