using System;
using System.Windows.Forms;
using Midaro.ServiceConnector.Configuration;
using Midaro.ServiceConnector.Diagnostics;

namespace Midaro.ServiceConnector.Windows {
	/// <summary>
	/// Main window: shows the listener state, starts and stops it, opens the log and the
	/// configuration, lists the well-known services and asks the user about untrusted servers.
	/// </summary>
	public class RelayingProxy : FormBase {

		private System.Windows.Forms.Label lblAddressCaption;
		private System.Windows.Forms.Label lblAddress;
		private System.Windows.Forms.Label lblRealAddressCaption;
		private System.Windows.Forms.Label lblRealAddress;
		private System.Windows.Forms.Label lblStateCaption;
		private System.Windows.Forms.Label lblState;
		private System.Windows.Forms.Label lblBytesCaption;
		private System.Windows.Forms.Label lblBytes;
		private System.Windows.Forms.Button btnStart;
		private System.Windows.Forms.Button btnStop;
		private Bevel bvlServices;
		private System.Windows.Forms.ListView lvwServices;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colApplicationUrl;
		private Bevel bvlBottom;
		private System.Windows.Forms.Button btnLog;
		private System.Windows.Forms.Button btnConfiguration;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Initializes a new instance of this type.
		/// </summary>
		public RelayingProxy() {
			InitializeComponent();
		}

		/// <see cref="FormBase.Dispose(Boolean)" />
		protected override void Dispose(bool disposing) {
			//Unsubscribe.
			RelayProxy.RequestHandled -= new EventHandler<ProxyLogEntryEventArgs>(RelayProxy_RequestHandled);
			RelayProxy.RemoteCertificateValidation -= new EventHandler<RemoteCertificateValidationEventArgs>(RelayProxy_RemoteCertificateValidation);
			RelayProxy.UnhandledException -= new EventHandler<UnhandledExceptionEventArgs>(RelayProxy_UnhandledException);
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <see cref="FormBase.OnLoad" />.
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			// Each item's Tag holds the URL that lvwServices_ItemActivate opens.
			foreach (IWellKnownService service in RelayProxy.ConfigurationUI.KnownServices) {
				ListViewItem i = new ListViewItem(service.Name);
				i.SubItems.Add(service.ApplicationUrl);
				i.Tag = service.ApplicationUrl;
				this.lvwServices.Items.Add(i);
			}
			// Handlers are attached after the list is filled. RefreshState runs last, so the first
			// display already matches the proxy.
			RelayProxy.RequestHandled += new EventHandler<ProxyLogEntryEventArgs>(RelayProxy_RequestHandled);
			RelayProxy.RemoteCertificateValidation += new EventHandler<RemoteCertificateValidationEventArgs>(RelayProxy_RemoteCertificateValidation);
			RelayProxy.UnhandledException += new EventHandler<UnhandledExceptionEventArgs>(RelayProxy_UnhandledException);
			RefreshState();
		}

		/// <summary>
		/// Shows the addresses, whether the listener runs and the bytes received.
		/// </summary>
		private void RefreshState() {
			IListener listener = RelayProxy.Configuration.Listener;
			this.lblAddress.Text = listener.Address;
			this.lblRealAddress.Text = listener.RealAddress;
			// IsRunning is read once so that the label and both buttons show the same state, with
			// exactly one of Start and Stop enabled.
			bool isRunning = RelayProxy.IsRunning;
			this.lblState.Text = isRunning ? "Running" : "Stopped";
			// N0 groups digits with no decimals, e.g. 1234567 shows as 1,234,567 with a comma
			// separator.
			this.lblBytes.Text = RelayProxy.Statistics.BytesReceived.ToString("N0");
			this.btnStart.Enabled = !isRunning;
			this.btnStop.Enabled = isRunning;
		}

		/// <summary>
		/// Invoke blocks the raising thread until RefreshState has run on the UI thread.
		/// </summary>
		private void RelayProxy_RequestHandled(object sender, ProxyLogEntryEventArgs e) {
			//If we're not on the UI thread, then invoke there.
			if (this.InvokeRequired)
				this.Invoke(new EventHandler<ProxyLogEntryEventArgs>(RelayProxy_RequestHandled), sender, e);
			else
				RefreshState();
		}

		private void RelayProxy_RemoteCertificateValidation(object sender, RemoteCertificateValidationEventArgs e) {
			// The request thread waits for the answer, which the user gives on the UI thread.
			if (this.InvokeRequired)
				this.Invoke(new EventHandler<RemoteCertificateValidationEventArgs>(RelayProxy_RemoteCertificateValidation), sender, e);
			else {
				using (TrustCertificateDialog dialog = new TrustCertificateDialog(e)) {
					// Any way of closing other than OK counts as not trusted. The value is set
					// before Invoke returns, so the waiting request thread reads the answer.
					e.IsTrusted = dialog.ShowDialog(this) == DialogResult.OK;
				}
			}
		}

		private void RelayProxy_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
			if (this.InvokeRequired)
				this.Invoke(new EventHandler<UnhandledExceptionEventArgs>(RelayProxy_UnhandledException), sender, e);
			else {
				// ExceptionObject is cast to Exception, so the proxy must raise this event with an
				// Exception.
				MessageBox.Show(this, string.Format("{0}\n\nThe service has stopped.", ((Exception)e.ExceptionObject).Message), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				RefreshState();
			}
		}

		private void btnStart_Click(object sender, EventArgs e) {
			RelayProxy.Start();
			RefreshState();
		}

		private void btnStop_Click(object sender, EventArgs e) {
			RelayProxy.Stop();
			RefreshState();
		}

		private void btnLog_Click(object sender, EventArgs e) {
			// The log is modeless and owned by this form, so it stays above it and closes with it.
			ProxyLog log = new ProxyLog();
			log.Initialize(RelayProxy);
			log.Show(this);
		}

		private void btnConfiguration_Click(object sender, EventArgs e) {
			// The using block disposes the dialog once ShowDialog returns, whether it closed by OK
			// or Cancel.
			using (Configuration config = new Configuration()) {
				config.Initialize(RelayProxy);
				config.ShowDialog(this);
			}
		}

		private void lvwServices_ItemActivate(object sender, EventArgs e) {
			// MultiSelect is off, so an activated item is the only selected one, at index 0.
			System.Diagnostics.Process.Start((string)this.lvwServices.SelectedItems[0].Tag);
		}

		#region WindowsFormsDesignerGenerated

		private void InitializeComponent() {
			this.lblAddressCaption = new System.Windows.Forms.Label();
			this.lblAddress = new System.Windows.Forms.Label();
			this.lblRealAddressCaption = new System.Windows.Forms.Label();
			this.lblRealAddress = new System.Windows.Forms.Label();
			this.lblStateCaption = new System.Windows.Forms.Label();
			this.lblState = new System.Windows.Forms.Label();
			this.lblBytesCaption = new System.Windows.Forms.Label();
			this.lblBytes = new System.Windows.Forms.Label();
			this.btnStart = new System.Windows.Forms.Button();
			this.btnStop = new System.Windows.Forms.Button();
			this.bvlServices = new Bevel();
			this.lvwServices = new System.Windows.Forms.ListView();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colApplicationUrl = new System.Windows.Forms.ColumnHeader();
			this.bvlBottom = new Bevel();
			this.btnLog = new System.Windows.Forms.Button();
			this.btnConfiguration = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			//lblAddressCaption
			//
			this.lblAddressCaption.AutoSize = true;
			this.lblAddressCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblAddressCaption.Location = new System.Drawing.Point(12, 15);
			this.lblAddressCaption.Name = "lblAddressCaption";
			this.lblAddressCaption.TabIndex = 0;
			this.lblAddressCaption.Text = "Local address:";
			//
			//lblAddress
			//
			this.lblAddress.AutoEllipsis = true;
			this.lblAddress.Location = new System.Drawing.Point(141, 15);
			this.lblAddress.Name = "lblAddress";
			this.lblAddress.Size = new System.Drawing.Size(340, 13);
			this.lblAddress.TabIndex = 1;
			//
			//lblRealAddressCaption
			//
			this.lblRealAddressCaption.AutoSize = true;
			this.lblRealAddressCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblRealAddressCaption.Location = new System.Drawing.Point(12, 37);
			this.lblRealAddressCaption.Name = "lblRealAddressCaption";
			this.lblRealAddressCaption.TabIndex = 2;
			this.lblRealAddressCaption.Text = "Remote address:";
			//
			//lblRealAddress
			//
			this.lblRealAddress.AutoEllipsis = true;
			this.lblRealAddress.Location = new System.Drawing.Point(141, 37);
			this.lblRealAddress.Name = "lblRealAddress";
			this.lblRealAddress.Size = new System.Drawing.Size(340, 13);
			this.lblRealAddress.TabIndex = 3;
			//
			//lblStateCaption
			//
			this.lblStateCaption.AutoSize = true;
			this.lblStateCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblStateCaption.Location = new System.Drawing.Point(12, 59);
			this.lblStateCaption.Name = "lblStateCaption";
			this.lblStateCaption.TabIndex = 4;
			this.lblStateCaption.Text = "Listener:";
			//
			//lblState
			//
			this.lblState.Location = new System.Drawing.Point(141, 59);
			this.lblState.Name = "lblState";
			this.lblState.Size = new System.Drawing.Size(120, 13);
			this.lblState.TabIndex = 5;
			//
			//lblBytesCaption
			//
			this.lblBytesCaption.AutoSize = true;
			this.lblBytesCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblBytesCaption.Location = new System.Drawing.Point(12, 81);
			this.lblBytesCaption.Name = "lblBytesCaption";
			this.lblBytesCaption.TabIndex = 6;
			this.lblBytesCaption.Text = "Bytes received:";
			//
			//lblBytes
			//
			this.lblBytes.Location = new System.Drawing.Point(141, 81);
			this.lblBytes.Name = "lblBytes";
			this.lblBytes.Size = new System.Drawing.Size(120, 13);
			this.lblBytes.TabIndex = 7;
			//
			//btnStart
			//
			this.btnStart.Location = new System.Drawing.Point(141, 105);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size(75, 23);
			this.btnStart.TabIndex = 8;
			this.btnStart.Text = "Start";
			this.btnStart.UseVisualStyleBackColor = true;
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			//
			//btnStop
			//
			this.btnStop.Location = new System.Drawing.Point(222, 105);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(75, 23);
			this.btnStop.TabIndex = 9;
			this.btnStop.Text = "Stop";
			this.btnStop.UseVisualStyleBackColor = true;
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			//
			//bvlServices
			//
			this.bvlServices.Location = new System.Drawing.Point(6, 140);
			this.bvlServices.Name = "bvlServices";
			this.bvlServices.Size = new System.Drawing.Size(479, 19);
			this.bvlServices.TabIndex = 10;
			this.bvlServices.Text = "Well-known Services";
			this.bvlServices.TextVisible = true;
			//
			//lvwServices
			//
			this.lvwServices.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.lvwServices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colName,
			this.colApplicationUrl});
			this.lvwServices.FullRowSelect = true;
			this.lvwServices.Location = new System.Drawing.Point(12, 162);
			this.lvwServices.MultiSelect = false;
			this.lvwServices.Name = "lvwServices";
			this.lvwServices.Size = new System.Drawing.Size(469, 90);
			this.lvwServices.TabIndex = 11;
			this.lvwServices.UseCompatibleStateImageBehavior = false;
			this.lvwServices.View = System.Windows.Forms.View.Details;
			this.lvwServices.ItemActivate += new System.EventHandler(this.lvwServices_ItemActivate);
			//
			//colName
			//
			this.colName.Text = "Name";
			this.colName.Width = 150;
			//
			//colApplicationUrl
			//
			this.colApplicationUrl.Text = "Application URL";
			this.colApplicationUrl.Width = 300;
			//
			//bvlBottom
			//
			this.bvlBottom.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.bvlBottom.BorderSide = System.Windows.Forms.Border3DSide.Bottom;
			this.bvlBottom.Location = new System.Drawing.Point(0, 262);
			this.bvlBottom.Name = "bvlBottom";
			this.bvlBottom.Size = new System.Drawing.Size(495, 3);
			this.bvlBottom.TabIndex = 12;
			//
			//btnLog
			//
			this.btnLog.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.btnLog.Location = new System.Drawing.Point(12, 275);
			this.btnLog.Name = "btnLog";
			this.btnLog.Size = new System.Drawing.Size(75, 23);
			this.btnLog.TabIndex = 13;
			this.btnLog.Text = "Log...";
			this.btnLog.UseVisualStyleBackColor = true;
			this.btnLog.Click += new System.EventHandler(this.btnLog_Click);
			//
			//btnConfiguration
			//
			this.btnConfiguration.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.btnConfiguration.Location = new System.Drawing.Point(93, 275);
			this.btnConfiguration.Name = "btnConfiguration";
			this.btnConfiguration.Size = new System.Drawing.Size(100, 23);
			this.btnConfiguration.TabIndex = 14;
			this.btnConfiguration.Text = "Configuration...";
			this.btnConfiguration.UseVisualStyleBackColor = true;
			this.btnConfiguration.Click += new System.EventHandler(this.btnConfiguration_Click);
			//
			//RelayingProxy
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(493, 310);
			this.Controls.Add(this.lblAddressCaption);
			this.Controls.Add(this.lblAddress);
			this.Controls.Add(this.lblRealAddressCaption);
			this.Controls.Add(this.lblRealAddress);
			this.Controls.Add(this.lblStateCaption);
			this.Controls.Add(this.lblState);
			this.Controls.Add(this.lblBytesCaption);
			this.Controls.Add(this.lblBytes);
			this.Controls.Add(this.btnStart);
			this.Controls.Add(this.btnStop);
			this.Controls.Add(this.bvlServices);
			this.Controls.Add(this.lvwServices);
			this.Controls.Add(this.bvlBottom);
			this.Controls.Add(this.btnLog);
			this.Controls.Add(this.btnConfiguration);
			this.Name = "RelayingProxy";
			this.Text = "Web Services Connector";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
