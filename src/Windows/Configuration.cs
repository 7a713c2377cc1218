/*
 * Two modal Windows Forms dialogs for the connector. Configuration copies the listener settings
 * from the shared RelayProxy.Configuration object into text boxes on load, and reads an autostart
 * value from the Run registry keys. On Save it validates all three fields, writes them back and
 * saves, and may add or remove the autostart value. When UAC is present and the process is not
 * elevated, it locks the autostart box and offers a button that starts an elevated copy of the
 * process, then re-reads autostart once that copy exits. TrustCertificateDialog takes the
 * arguments of a failed certificate validation, fills its address link and chain errors on load,
 * and returns OK or Cancel to its caller.
 */
namespace Midaro.ServiceConnector.Windows
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Text;
	using Microsoft.Win32;

	/// <summary>
	/// Dialog for editing the listener settings and the start-with-Windows option. When
	/// SaveSettingsDisabled is set, only the autostart option can be changed.
	/// </summary>
	public class Configuration : DialogBase
	{
		/// <summary>
		/// Subkey path opened under both LocalMachine and CurrentUser; reading checks both hives,
		/// writing touches CurrentUser and, only when disabling, LocalMachine.
		/// </summary>
		private const string RegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
		/// <summary>
		/// Name of the Run value whose presence alone means autostart is on; its data, when written
		/// here, is the executable path.
		/// </summary>
		private const string RegistryKey = "Midaro.ServiceConnector.RelayProxy";

		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private Bevel bvlBottom;
		private System.Windows.Forms.Label lblAddress;
		private System.Windows.Forms.TextBox txtAddress;
		/// <summary>
		/// Created with the components container, so Dispose(bool) releases it along with the
		/// container.
		/// </summary>
		private System.Windows.Forms.ErrorProvider erpMain;
		private System.Windows.Forms.TextBox txtConnections;
		private System.Windows.Forms.Label lblConnections;
		private System.Windows.Forms.TextBox txtRealAddress;
		private System.Windows.Forms.Label lblRealAddress;
		private System.Windows.Forms.Label lblWarningRestart;
		private System.Windows.Forms.PictureBox picWarning;
		private Bevel bvlAdvanced;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.CheckBox chkAutostart;
		private System.Windows.Forms.Button btnElevate;
		private Bevel bvl;
		private System.ComponentModel.IContainer components = null;

		public Configuration()
		{
			// This must be set before OnLoad runs, since OnLoad reads it to lock the address and
			// connection fields.
			this.SaveSettingsDisabled = false;
			this.InitializeComponent();
		}

		/// <summary>
		/// Returns the shared RelayProxy.Configuration on each access, so edits land on that object
		/// and SaveSettings persists them with its Save call.
		/// </summary>
		private Midaro.ServiceConnector.Configuration.IRelayProxyConfiguration Settings
		{
			get { return RelayProxy.Configuration; }
		}

		#region Form Events

		/// <summary>
		/// Loads all the settings on form load
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Load banner image
			this.picBanner.Image = Midaro.ServiceConnector.Resources.RelayProxy.icon_Configuration_48.ToBitmap();
			this.picWarning.Image = Midaro.ServiceConnector.Resources.RelayProxy.icon_warning_16.ToBitmap();

			this.erpMain.SetIconAlignmentToTextBoxes(this, ErrorIconAlignment.MiddleLeft);

			this.LoadSettings();

			// The restart warning is hidden after LoadSettings because filling the text boxes
			// fires TextChanged, which would otherwise show it before the user has changed
			// anything.
			this.picWarning.Visible = this.lblWarningRestart.Visible = false;

            // The autostart value is written to machine and user Run keys, so the checkbox stays
            // editable only when UAC is absent or the process is already elevated; otherwise the
            // shield button is the way to change it.
            if (Midaro.ServiceConnector.Security.UserAccountControl.IsUACAvailable &&
                !Midaro.ServiceConnector.Security.UserAccountControl.IsElevated)
            {
                this.btnElevate.Visible = true;
                Midaro.ServiceConnector.Security.UserAccountControl.AddShield(this.btnElevate);
                this.chkAutostart.Enabled = false;
            }
            else
            {
                this.btnElevate.Visible = false;
                this.chkAutostart.Enabled = true;
            }

			// The fields still show the loaded values; they are only made read-only in effect,
			// matching SaveSettings skipping the listener write.
			if (this.SaveSettingsDisabled)
			{
				this.txtConnections.Enabled = this.txtAddress.Enabled = this.txtRealAddress.Enabled = false;
			}
		}

		/// <summary>
		/// Load registered proxy settings
		/// </summary>
		private void LoadSettings()
		{
			this.txtAddress.Text = this.Settings.Listener.Address;
			this.txtRealAddress.Text = this.Settings.Listener.RealAddress;
			// MaxLength on this box is 2, so the user can type at most "99" before Validate
			// narrows it further.
			this.txtConnections.Text = this.Settings.Listener.MaxConnection.ToString();

			this.lblVersion.Text = RelayProxy.Version.ToString(4);

			this.LoadWindowsSettings();
		}

		/// <summary>
		/// Load windows-specific settings
		/// </summary>
		private void LoadWindowsSettings()
		{
			// True if either hive has the value, so a machine-level entry also shows as checked.
			this.chkAutostart.Checked = this.IsAutostartEnabled();
		}


		/// <summary>
		/// Backing field defaults to false; a caller must set the property before the dialog is
		/// shown, because OnLoad reads it once.
		/// </summary>
		private bool saveSettingsDisabled;
		/// <summary>
		/// Determines if the settings are saved during the OK event of the dialog
		/// </summary>
		public bool SaveSettingsDisabled
		{
			get { return this.saveSettingsDisabled; }
			set { this.saveSettingsDisabled = value; }
		}

		/// <summary>
		/// Save registered proxy settings
		/// </summary>
		private void SaveSettings()
		{
			// When saving is disabled the listener values are neither changed nor saved, and only
			// the autostart path below can run.
			if (!this.SaveSettingsDisabled)
			{
				this.Settings.Listener.Address = this.txtAddress.Text;
				this.Settings.Listener.RealAddress = this.txtRealAddress.Text;
				this.Settings.Listener.MaxConnection = int.Parse(this.txtConnections.Text);

				RelayProxy.Configuration.Save();
			}

            // Windows settings are written only when the elevate button is enabled but hidden,
            // which OnLoad arranges only when UAC is unavailable or the process is already
            // elevated; otherwise the autostart checkbox is disabled and its state is never saved.
            if (btnElevate.Enabled && !btnElevate.Visible)
				this.SaveWindowsSettings();
		}

		/// <summary>
		/// Save windows-only settings
		/// </summary>
		private void SaveWindowsSettings()
		{
			// Autostart
			if (chkAutostart.Checked != this.IsAutostartEnabled())
				this.SetAutostartEnabled(chkAutostart.Checked);
		}

		/// <summary>
		/// Validate user inputs
		/// </summary>
		/// <returns></returns>
		private bool Validate()
		{
			// Errors accumulate instead of returning early, so every bad field gets its error icon
			// in one pass.
			bool result = true;

			// Removes icons left from a previous failed OK click before checking again.
			this.erpMain.ClearErrors(this);

			Uri uriTemp;
            string uri = this.txtAddress.Text;
            if(uri.Contains("://+"))
                uri = uri.Replace("://+", "://localhost");
            
			if (!Uri.TryCreate(uri, UriKind.Absolute, out uriTemp))
			{
				this.erpMain.SetError(this.txtAddress, "Enter valid URL.");
				result = false;
			}

			// No wildcard substitution here, so the remote address must be a full absolute URL on
			// its own.
			if (!Uri.TryCreate(this.txtRealAddress.Text, UriKind.Absolute, out uriTemp))
			{
				this.erpMain.SetError(this.txtRealAddress, "Enter valid URL.");
				result = false;
			}

			// Examples: "0" and "21" fail the range, "" and "a" fail the parse, "5" passes.
			int numberOfConnection = 0;
			// The range 1..20 is the only bound on the connection count; SaveSettings relies on
			// this check having passed before it calls int.Parse.
			if (!int.TryParse(this.txtConnections.Text, out numberOfConnection) ||
				numberOfConnection < 1 ||
				numberOfConnection > 20)
			{
				this.erpMain.SetError(this.txtConnections, "Connections must be in range 1..20.");
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Validate before closing the form.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnOK_Click(object sender, EventArgs e)
		{
			// The button has no DialogResult of its own, since Mono closes a modal dialog once one
			// is set, even when reset to None. The dialog closes with OK only after a valid save,
			// and stays open with the error icons showing otherwise.
			if (!this.Validate())
				this.DialogResult = DialogResult.None;
			else
			{
				// SaveSettings runs only after Validate returned true, which is what makes its
				// int.Parse succeed.
				this.SaveSettings();
				this.DialogResult = DialogResult.OK;
			}
		}

		/// <summary>
		/// When changing a text in settings, a warning message appears saying that settings 
		/// will take effect after restart.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Settings_TextChanged(object sender, EventArgs e)
		{
			// Shared by all three text boxes; once shown, the warning stays visible even if the
			// text is changed back.
			this.picWarning.Visible = this.lblWarningRestart.Visible = true;
		}

		#endregion

		#region OS Element

		/// <summary>
		/// Check if the autostart registry value is set
		/// </summary>
		/// <returns></returns>
		private bool IsAutostartEnabled()
		{
			// The value counts as present if it exists under either the machine or the user Run
			// key; the value's data is not compared.
			bool result = false;

			// Check for HKeyLocalMachine
			var keyHKLM = Registry.LocalMachine.OpenSubKey(RegistryPath, false);
			try
			{
				// If the Run key cannot be opened, OpenSubKey returns null and this call throws;
				// the finally block only disposes a key that was opened.
				object value = keyHKLM.GetValue(RegistryKey, null);
				// GetValue with a null default returns null when the value is absent, so non-null
				// means present whatever its data.
				if (null != value)
					result = true;
			}
			finally
			{
				if (keyHKLM != null) keyHKLM.Dispose();
			}

			// Check for HKeyCurrentUser
			var keyHKCU = Registry.CurrentUser.OpenSubKey(RegistryPath, false);
			try
			{
				// Same check on the user hive; it can only turn result to true, never back to
				// false.
				object value = keyHKCU.GetValue(RegistryKey, null);
				if (null != value)
					result = true;
			}
			finally
			{
				if (keyHKCU != null) keyHKCU.Dispose();
			}

			return result;
		}

		/// <summary>
		/// Enable or disable autostart by setting/deleting the registry value.
		/// </summary>
		/// <param name="enabled"></param>
		private void SetAutostartEnabled(bool enabled)
		{
			// Delete from HKeyLocalMachine
			if (!enabled)
			{
				// Opening the machine key for writing is done only when disabling; enabling never
				// writes to the machine hive, so a machine value is only ever removed.
				var keyHKLM = Registry.LocalMachine.OpenSubKey(RegistryPath, true);
				try
				{
					// Passing false means a value that is already absent is not treated as an
					// error.
					keyHKLM.DeleteValue(RegistryKey, false);
				}
				finally
				{
					if (keyHKLM != null) keyHKLM.Dispose();
				}
			}
			
			var keyHKCU = Registry.CurrentUser.OpenSubKey(RegistryPath, true);
			try
			{
				// Enabling writes the current executable path, replacing any existing data under
				// that name; disabling deletes the user value as well.
				if (!enabled)
					keyHKCU.DeleteValue(RegistryKey, false);
				else
                    keyHKCU.SetValue(RegistryKey, Application.ExecutablePath);
			}
			finally
			{
				if (keyHKCU != null) keyHKCU.Dispose();
			}
		}

		#endregion

		/// <summary>
		/// The elevated process is passed the window position as "/config:loc=XxY", e.g.
		/// "/config:loc=120x80".
		/// </summary>
		private void btnElevate_Click(object sender, EventArgs e)
		{
			try
			{
				// The elevated instance receives this window's position so it can open in the same
				// place; this form is hidden until that process exits.
				var process = Midaro.ServiceConnector.Security.UserAccountControl.RestartElevated(string.Format("/config:loc={0}x{1}", this.Location.X, this.Location.Y));

				this.Hide();

				// Blocks this thread until the elevated instance ends, so the hidden form
				// processes no messages meanwhile.
				process.WaitForExit();
			}
			finally
			{
				// Autostart state is re-read after the elevated instance exits, because that
				// instance may have changed the registry; the finally block also shows the form
				// again if the restart throws.
				this.LoadWindowsSettings();
				this.Show();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: the three text boxes share Settings_TextChanged, and btnCancel carries
		/// DialogResult.Cancel and is the CancelButton, so Escape closes without saving; picBanner
		/// and lblBannerTitle come from DialogBase, so only the title text is set here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.bvlBottom = new Bevel();
			this.lblAddress = new System.Windows.Forms.Label();
			this.txtAddress = new System.Windows.Forms.TextBox();
			this.erpMain = new System.Windows.Forms.ErrorProvider(this.components);
			this.lblConnections = new System.Windows.Forms.Label();
			this.txtConnections = new System.Windows.Forms.TextBox();
			this.lblRealAddress = new System.Windows.Forms.Label();
			this.txtRealAddress = new System.Windows.Forms.TextBox();
			this.picWarning = new System.Windows.Forms.PictureBox();
			this.lblWarningRestart = new System.Windows.Forms.Label();
			this.bvlAdvanced = new Bevel();
			this.lblVersion = new System.Windows.Forms.Label();
			this.chkAutostart = new System.Windows.Forms.CheckBox();
			this.btnElevate = new System.Windows.Forms.Button();
			this.bvl = new Bevel();
			((System.ComponentModel.ISupportInitialize)(this.picBanner)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.erpMain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picWarning)).BeginInit();
			this.SuspendLayout();
			// 
			// lblBannerTitle
			// 
			this.lblBannerTitle.TabIndex = 0;
			this.lblBannerTitle.Text = "Configuration";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(406, 334);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 15;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnOK.Location = new System.Drawing.Point(325, 334);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 14;
			this.btnOK.Text = "Save";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// bvlBottom
			// 
			this.bvlBottom.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.bvlBottom.BorderSide = System.Windows.Forms.Border3DSide.Bottom;
			this.bvlBottom.Location = new System.Drawing.Point(0, 321);
			this.bvlBottom.Name = "bvlBottom";
			this.bvlBottom.Size = new System.Drawing.Size(495, 3);
			this.bvlBottom.TabIndex = 13;
			// 
			// lblAddress
			// 
			this.lblAddress.AutoSize = true;
			this.lblAddress.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblAddress.Location = new System.Drawing.Point(12, 131);
			this.lblAddress.Name = "lblAddress";
			this.lblAddress.Size = new System.Drawing.Size(123, 13);
			this.lblAddress.TabIndex = 5;
			this.lblAddress.Text = "Local address prefix:";
			// 
			// txtAddress
			// 
			this.txtAddress.Location = new System.Drawing.Point(141, 128);
			this.txtAddress.MaxLength = 256;
			this.txtAddress.Name = "txtAddress";
			this.txtAddress.ReadOnly = false;
			this.txtAddress.Size = new System.Drawing.Size(340, 21);
			this.txtAddress.TabIndex = 6;
			this.txtAddress.TextChanged += new System.EventHandler(this.Settings_TextChanged);
			// 
			// erpMain
			// 
			this.erpMain.ContainerControl = this;
			// 
			// lblConnections
			// 
			this.lblConnections.AutoSize = true;
			this.lblConnections.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblConnections.Location = new System.Drawing.Point(12, 158);
			this.lblConnections.Name = "lblConnections";
			this.lblConnections.Size = new System.Drawing.Size(79, 13);
			this.lblConnections.TabIndex = 7;
			this.lblConnections.Text = "Connections:";
			// 
			// txtConnections
			// 
			this.txtConnections.Location = new System.Drawing.Point(141, 155);
			this.txtConnections.MaxLength = 2;
			this.txtConnections.Name = "txtConnections";
			this.txtConnections.Size = new System.Drawing.Size(45, 21);
			this.txtConnections.TabIndex = 8;
			this.txtConnections.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.txtConnections.TextChanged += new System.EventHandler(this.Settings_TextChanged);
			// 
			// lblRealAddress
			// 
			this.lblRealAddress.AutoSize = true;
			this.lblRealAddress.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblRealAddress.Location = new System.Drawing.Point(12, 72);
			this.lblRealAddress.Name = "lblRealAddress";
			this.lblRealAddress.Size = new System.Drawing.Size(103, 13);
			this.lblRealAddress.TabIndex = 2;
			this.lblRealAddress.Text = "Remote address:";
			// 
			// txtRealAddress
			// 
			this.txtRealAddress.Location = new System.Drawing.Point(141, 69);
			this.txtRealAddress.MaxLength = 256;
			this.txtRealAddress.Name = "txtRealAddress";
			this.txtRealAddress.Size = new System.Drawing.Size(340, 21);
			this.txtRealAddress.TabIndex = 3;
			this.txtRealAddress.TextChanged += new System.EventHandler(this.Settings_TextChanged);
			// 
			// picWarning
			// 
			this.picWarning.Location = new System.Drawing.Point(141, 299);
			this.picWarning.Name = "picWarning";
			this.picWarning.Size = new System.Drawing.Size(16, 16);
			this.picWarning.TabIndex = 14;
			this.picWarning.TabStop = false;
			// 
			// lblWarningRestart
			// 
			this.lblWarningRestart.Location = new System.Drawing.Point(163, 299);
			this.lblWarningRestart.Name = "lblWarningRestart";
			this.lblWarningRestart.Size = new System.Drawing.Size(287, 16);
			this.lblWarningRestart.TabIndex = 12;
			this.lblWarningRestart.Tag = "";
			this.lblWarningRestart.Text = "Changes will take effect after you restart the listener";
			// 
			// bvlAdvanced
			// 
			this.bvlAdvanced.Location = new System.Drawing.Point(6, 108);
			this.bvlAdvanced.Name = "bvlAdvanced";
			this.bvlAdvanced.Size = new System.Drawing.Size(479, 19);
			this.bvlAdvanced.TabIndex = 4;
			this.bvlAdvanced.Text = "Advanced Settings";
			this.bvlAdvanced.TextVisible = true;
			// 
			// lblVersion
			// 
			this.lblVersion.AutoSize = true;
			this.lblVersion.Location = new System.Drawing.Point(12, 339);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(0, 13);
			this.lblVersion.TabIndex = 16;
			// 
			// chkAutostart
			// 
			this.chkAutostart.AutoSize = true;
			this.chkAutostart.Location = new System.Drawing.Point(141, 219);
			this.chkAutostart.Name = "chkAutostart";
			this.chkAutostart.Size = new System.Drawing.Size(277, 17);
			this.chkAutostart.TabIndex = 11;
			this.chkAutostart.Text = "Start Web Services Connector when Windows starts";
			this.chkAutostart.UseVisualStyleBackColor = true;
			// 
			// btnElevate
			// 
			this.btnElevate.Location = new System.Drawing.Point(16, 215);
			this.btnElevate.Name = "btnElevate";
			this.btnElevate.Size = new System.Drawing.Size(75, 23);
			this.btnElevate.TabIndex = 10;
			this.btnElevate.Text = "Modify";
			this.btnElevate.UseVisualStyleBackColor = true;
			this.btnElevate.Click += new System.EventHandler(this.btnElevate_Click);
			// 
			// bvl
			// 
			this.bvl.Location = new System.Drawing.Point(6, 196);
			this.bvl.Name = "bvl";
			this.bvl.Size = new System.Drawing.Size(479, 19);
			this.bvl.TabIndex = 9;
			this.bvl.Text = "Application Settings";
			this.bvl.TextVisible = true;
			// 
			// Configuration
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(493, 369);
			this.Controls.Add(this.btnElevate);
			this.Controls.Add(this.chkAutostart);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.bvl);
			this.Controls.Add(this.bvlAdvanced);
			this.Controls.Add(this.lblWarningRestart);
			this.Controls.Add(this.picWarning);
			this.Controls.Add(this.txtConnections);
			this.Controls.Add(this.txtRealAddress);
			this.Controls.Add(this.txtAddress);
			this.Controls.Add(this.lblRealAddress);
			this.Controls.Add(this.lblConnections);
			this.Controls.Add(this.lblAddress);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.bvlBottom);
			this.Name = "Configuration";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "TerrainOnDemand Web Services Connector - Configuration";
			this.Controls.SetChildIndex(this.lblBannerTitle, 0);
			this.Controls.SetChildIndex(this.picBanner, 0);
			this.Controls.SetChildIndex(this.bvlBottom, 0);
			this.Controls.SetChildIndex(this.btnOK, 0);
			this.Controls.SetChildIndex(this.btnCancel, 0);
			this.Controls.SetChildIndex(this.lblAddress, 0);
			this.Controls.SetChildIndex(this.lblConnections, 0);
			this.Controls.SetChildIndex(this.lblRealAddress, 0);
			this.Controls.SetChildIndex(this.txtAddress, 0);
			this.Controls.SetChildIndex(this.txtRealAddress, 0);
			this.Controls.SetChildIndex(this.txtConnections, 0);
			this.Controls.SetChildIndex(this.picWarning, 0);
			this.Controls.SetChildIndex(this.lblWarningRestart, 0);
			this.Controls.SetChildIndex(this.bvlAdvanced, 0);
			this.Controls.SetChildIndex(this.bvl, 0);
			this.Controls.SetChildIndex(this.lblVersion, 0);
			this.Controls.SetChildIndex(this.chkAutostart, 0);
			this.Controls.SetChildIndex(this.btnElevate, 0);
			((System.ComponentModel.ISupportInitialize)(this.picBanner)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.erpMain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picWarning)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}

	/// <summary>
	/// Modal warning shown for a server certificate that failed validation. Continue returns OK and
	/// Block returns Cancel; Block is both the accept and the cancel button, so Enter and Escape
	/// both block.
	/// </summary>
	public class TrustCertificateDialog : FormBase
	{
		private Bevel bvlTopBanner;
		protected System.Windows.Forms.PictureBox picBanner;
		protected System.Windows.Forms.Label lblBannerTitle;
		private System.Windows.Forms.PictureBox picWarning;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Label lblExplanation;
		private Bevel bvlTitle;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private Bevel bvlBottom;
		private System.Windows.Forms.Label lblCertificateErrors;
		private System.Windows.Forms.Button btnViewCertificate;
		private System.Windows.Forms.LinkLabel lnkAddress;
		/// <summary>
		/// Set by the constructor and read by OnLoad and both click handlers; nothing here
		/// reassigns it.
		/// </summary>
		private RemoteCertificateValidationEventArgs _remoteCertificateValidation = null;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// OnLoad and the handlers read args.Url, Chain and Certificate, so these must be set
		/// before the dialog loads.
		/// </summary>
		public TrustCertificateDialog(RemoteCertificateValidationEventArgs args)
		{
			this._remoteCertificateValidation = args;
			this.InitializeComponent();
		}

		/// <summary>
		/// Read when the window handle is created; the added extended style keeps the dialog above
		/// ordinary windows, even when it is shown without an owner.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				// turn on WS_EX_TOPMOST
				cp.ExStyle |= 0x00000008;
				return cp;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			this.picBanner.Image = Midaro.ServiceConnector.Resources.RelayProxy.icon_certificate_48.ToBitmap();
			this.picWarning.Image = Midaro.ServiceConnector.Resources.RelayProxy.icon_exclamation_48.ToBitmap();

			// The link text is a format string, so this may run only once per dialog instance; the
			// link shows only the scheme, host and port of the address.
			lnkAddress.Text = string.Format(lnkAddress.Text, _remoteCertificateValidation.Url.GetLeftPart(UriPartial.Authority));

			// write certificate errors
			var sb = new StringBuilder();
			// Every chain status entry is listed, each one prefixed with a bullet and with no
			// separator between entries.
			foreach (var chainStatus in _remoteCertificateValidation.Chain.ChainStatus)
			{
				sb.Append("● ");
				sb.Append(chainStatus.StatusInformation);
			}
			// Replaces the designer text; an empty ChainStatus array leaves the label blank.
			this.lblCertificateErrors.Text = sb.ToString();
		}

		private void btnViewCertificate_Click(object sender, EventArgs e)
		{
			// DisplayCertificate takes an X509Certificate2, so the received certificate is wrapped
			// in one; passing this.Handle makes the viewer a child of this dialog.
			var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(_remoteCertificateValidation.Certificate);

			System.Security.Cryptography.X509Certificates.X509Certificate2UI.DisplayCertificate(cert, this.Handle);
		}

		private void lnkAddress_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Opens the full URL, path included, with the shell's default handler, while the link
			// text shows only the authority.
			System.Diagnostics.Process.Start(_remoteCertificateValidation.Url.ToString());
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// LinkArea starts at character 18, right after "You are accessing ", so after formatting
		/// only the address part is clickable, up to 50 characters. ControlBox is off, so the
		/// dialog closes only through its buttons or Escape.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrustCertificateDialog));
			this.bvlTopBanner = new Bevel();
			this.picBanner = new System.Windows.Forms.PictureBox();
			this.lblBannerTitle = new System.Windows.Forms.Label();
			this.picWarning = new System.Windows.Forms.PictureBox();
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblExplanation = new System.Windows.Forms.Label();
			this.bvlTitle = new Bevel();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.bvlBottom = new Bevel();
			this.lblCertificateErrors = new System.Windows.Forms.Label();
			this.btnViewCertificate = new System.Windows.Forms.Button();
			this.lnkAddress = new System.Windows.Forms.LinkLabel();
			((System.ComponentModel.ISupportInitialize)(this.picBanner)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picWarning)).BeginInit();
			this.SuspendLayout();
			// 
			// bvlTopBanner
			// 
			this.bvlTopBanner.Location = new System.Drawing.Point(0, 56);
			this.bvlTopBanner.Name = "bvlTopBanner";
			this.bvlTopBanner.Size = new System.Drawing.Size(493, 3);
			this.bvlTopBanner.TabIndex = 2;
			// 
			// picBanner
			// 
			this.picBanner.BackColor = System.Drawing.Color.Transparent;
			this.picBanner.Location = new System.Drawing.Point(6, 2);
			this.picBanner.Name = "picBanner";
			this.picBanner.Size = new System.Drawing.Size(48, 48);
			this.picBanner.TabIndex = 13;
			this.picBanner.TabStop = false;
			// 
			// lblBannerTitle
			// 
			this.lblBannerTitle.BackColor = System.Drawing.Color.Transparent;
			this.lblBannerTitle.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblBannerTitle.Location = new System.Drawing.Point(61, 12);
			this.lblBannerTitle.Name = "lblBannerTitle";
			this.lblBannerTitle.Size = new System.Drawing.Size(241, 29);
			this.lblBannerTitle.TabIndex = 1;
			this.lblBannerTitle.Text = "Website Identification";
			this.lblBannerTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblBannerTitle.UseMnemonic = false;
			// 
			// picWarning
			// 
			this.picWarning.Location = new System.Drawing.Point(6, 65);
			this.picWarning.Name = "picWarning";
			this.picWarning.Size = new System.Drawing.Size(48, 48);
			this.picWarning.TabIndex = 14;
			this.picWarning.TabStop = false;
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblTitle.Location = new System.Drawing.Point(60, 81);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(357, 16);
			this.lblTitle.TabIndex = 3;
			this.lblTitle.Text = "There is a problem with website's security certificate.";
			// 
			// lblExplanation
			// 
			this.lblExplanation.Location = new System.Drawing.Point(62, 257);
			this.lblExplanation.Name = "lblExplanation";
			this.lblExplanation.Size = new System.Drawing.Size(419, 32);
			this.lblExplanation.TabIndex = 7;
			this.lblExplanation.Text = "Security certificate problems may indicate an attempt to fool you or intercept any data you send to the server.";
			// 
			// bvlTitle
			// 
			this.bvlTitle.Location = new System.Drawing.Point(65, 117);
			this.bvlTitle.Name = "bvlTitle";
			this.bvlTitle.Size = new System.Drawing.Size(419, 10);
			this.bvlTitle.TabIndex = 4;
			this.bvlTitle.Text = "bevel1";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(409, 334);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "Block";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(328, 334);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 10;
			this.btnOK.Text = "Continue";
			this.btnOK.UseVisualStyleBackColor = true;
			// 
			// bvlBottom
			// 
			this.bvlBottom.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.bvlBottom.BorderSide = System.Windows.Forms.Border3DSide.Bottom;
			this.bvlBottom.Location = new System.Drawing.Point(3, 321);
			this.bvlBottom.Name = "bvlBottom";
			this.bvlBottom.Size = new System.Drawing.Size(495, 3);
			this.bvlBottom.TabIndex = 9;
			// 
			// lblCertificateErrors
			// 
			this.lblCertificateErrors.Location = new System.Drawing.Point(62, 130);
			this.lblCertificateErrors.Name = "lblCertificateErrors";
			this.lblCertificateErrors.Size = new System.Drawing.Size(419, 104);
			this.lblCertificateErrors.TabIndex = 5;
			this.lblCertificateErrors.Text = "<DATA>";
			// 
			// btnViewCertificate
			// 
			this.btnViewCertificate.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.btnViewCertificate.Location = new System.Drawing.Point(373, 292);
			this.btnViewCertificate.Name = "btnViewCertificate";
			this.btnViewCertificate.Size = new System.Drawing.Size(111, 23);
			this.btnViewCertificate.TabIndex = 8;
			this.btnViewCertificate.Text = "View Certificate";
			this.btnViewCertificate.UseVisualStyleBackColor = true;
			this.btnViewCertificate.Click += new System.EventHandler(this.btnViewCertificate_Click);
			// 
			// lnkAddress
			// 
			this.lnkAddress.AutoEllipsis = true;
			this.lnkAddress.LinkArea = new System.Windows.Forms.LinkArea(18, 50);
			this.lnkAddress.Location = new System.Drawing.Point(63, 234);
			this.lnkAddress.Name = "lnkAddress";
			this.lnkAddress.Size = new System.Drawing.Size(421, 17);
			this.lnkAddress.TabIndex = 6;
			this.lnkAddress.TabStop = true;
			this.lnkAddress.Text = "You are accessing {0}";
			this.lnkAddress.UseCompatibleTextRendering = true;
			this.lnkAddress.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkAddress_LinkClicked);
			// 
			// TrustCertificateDialog
			// 
			this.AcceptButton = this.btnCancel;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = (System.Drawing.Image)resources.GetObject("$this.BackgroundImage");
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(493, 369);
			this.ControlBox = false;
			this.Controls.Add(this.lnkAddress);
			this.Controls.Add(this.lblCertificateErrors);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnViewCertificate);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.bvlBottom);
			this.Controls.Add(this.bvlTitle);
			this.Controls.Add(this.lblExplanation);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.picWarning);
			this.Controls.Add(this.picBanner);
			this.Controls.Add(this.lblBannerTitle);
			this.Controls.Add(this.bvlTopBanner);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "TrustCertificateDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "TerrainOnDemand Web Services Connector - Server Identification";
			((System.ComponentModel.ISupportInitialize)(this.picBanner)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picWarning)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
