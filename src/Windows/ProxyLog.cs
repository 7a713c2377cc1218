/*
 * Shows a live log in which each request the relay proxy reports becomes one list row. The form
 * subscribes to RelayProxy.RequestHandled when it loads and removes that handler in Dispose. Each
 * event is moved onto the list view's thread, then turned into a row of time, content type,
 * status, size, two durations, both URLs and handler, which is then focused and scrolled into
 * view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Midaro.ServiceConnector.Windows {
	/// <summary>
	/// Displays requests and responses
	/// </summary>
	public class ProxyLog : FormBase {
		
		private System.Windows.Forms.Button btnClose;
		private Bevel bvlBottom;
		private System.Windows.Forms.ListView lvwLog;
		private System.Windows.Forms.ColumnHeader colTime;
		private System.Windows.Forms.ColumnHeader colContentType;
		private System.Windows.Forms.ColumnHeader colSize;
		private System.Windows.Forms.ColumnHeader colProxyDuration;
		private System.Windows.Forms.ColumnHeader colRealDuration;
		private System.Windows.Forms.ColumnHeader colSource;
		private System.Windows.Forms.ColumnHeader colTarget;
		private System.Windows.Forms.ColumnHeader colStatusCode;
		private System.Windows.Forms.ColumnHeader colHandler;
		private System.Windows.Forms.Button btnClearLog;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Initializes a new instance of this type.
		/// </summary>
		public ProxyLog() {
			InitializeComponent();
		}

		/// <see cref="FormBase.Dispose(Boolean)" />
		protected override void Dispose(bool disposing) {
			//Unsubscribe.
			RelayProxy.RequestHandled -= new EventHandler<Diagnostics.ProxyLogEntryEventArgs>(RelayProxy_RequestHandled);
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <see cref="FormBase.OnLoad" />.
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			RelayProxy.RequestHandled += new EventHandler<Diagnostics.ProxyLogEntryEventArgs>(RelayProxy_RequestHandled);
		}

		/// <summary>
		/// Invoke calls this same method again with the same arguments on the list view's thread,
		/// where InvokeRequired is false and the else branch builds the row.
		/// </summary>
		private void RelayProxy_RequestHandled(object sender, Midaro.ServiceConnector.Diagnostics.ProxyLogEntryEventArgs e) {
			//If we're not on the UI thread, then invoke there.
			if (this.lvwLog.InvokeRequired)
				this.lvwLog.Invoke(new EventHandler<Diagnostics.ProxyLogEntryEventArgs>(RelayProxy_RequestHandled), sender, e);
			else {
				//Add a log entry, and focus it.
				ListViewItem i = new ListViewItem();
				i.Text = e.Entry.Timer.Method.Started.ToString("HH:mm:ss.ff");
				// Subitems must follow the column order given to AddRange: time, content type,
				// status code, size, proxy duration, real duration, source, target, handler.
				i.SubItems.Add(e.Entry.ContentType);
				// Shows the numeric status first, then its default string form, separated by " -
				// ".
				i.SubItems.Add(string.Format("{0} - {1}", (int)e.Entry.StatusCode, e.Entry.StatusCode));
				i.SubItems.Add(e.Entry.Size.ToString("N0"));
				i.SubItems.Add(FormatString(e.Entry.Timer.Method.Duration));
				i.SubItems.Add(FormatString(e.Entry.Timer.RealRequest.Duration));
				i.SubItems.Add(e.Entry.SourceUrl.ToString());
				i.SubItems.Add(e.Entry.TargetUrl.ToString());
				i.SubItems.Add(e.Entry.Handler);
				this.lvwLog.Items.Add(i);
				lvwLog.FocusedItem = i;
				lvwLog.EnsureVisible(i.Index);
			}
		}

		private void btnClearLog_Click(object sender, EventArgs e) {
			try {
				lvwLog.BeginUpdate();
				lvwLog.Items.Clear();
			} finally {
				// In a finally block so the list is redrawn again even if clearing throws.
				lvwLog.EndUpdate();
			}
		}

		private void btnClose_Click(object sender, EventArgs e) {
			this.Close();
		}

		private string FormatString(TimeSpan span) {
			// Whole seconds, then the millisecond part padded to three digits: 75.042 seconds
			// reads "75.042" and 1.5 seconds reads "1.500".
			return string.Format("{0}.{1:000}", (int)span.TotalSeconds, span.Milliseconds);
		}

		#region WindowsFormsDesignerGenerated

		private void InitializeComponent() {
			this.btnClose = new System.Windows.Forms.Button();
			this.bvlBottom = new Bevel();
			this.lvwLog = new System.Windows.Forms.ListView();
			this.colTime = new System.Windows.Forms.ColumnHeader();
			this.colContentType = new System.Windows.Forms.ColumnHeader();
			this.colStatusCode = new System.Windows.Forms.ColumnHeader();
			this.colSize = new System.Windows.Forms.ColumnHeader();
			this.colProxyDuration = new System.Windows.Forms.ColumnHeader();
			this.colRealDuration = new System.Windows.Forms.ColumnHeader();
			this.colSource = new System.Windows.Forms.ColumnHeader();
			this.colTarget = new System.Windows.Forms.ColumnHeader();
			this.colHandler = new System.Windows.Forms.ColumnHeader();
			this.btnClearLog = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			//btnClose
			//
			this.btnClose.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(705, 323);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 5;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			//
			//bvlBottom
			//
			this.bvlBottom.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.bvlBottom.BorderSide = System.Windows.Forms.Border3DSide.Bottom;
			this.bvlBottom.Location = new System.Drawing.Point(0, 310);
			this.bvlBottom.Name = "bvlBottom";
			this.bvlBottom.Size = new System.Drawing.Size(794, 3);
			this.bvlBottom.TabIndex = 3;
			//
			//lvwLog
			//
			this.lvwLog.AllowColumnReorder = true;
			this.lvwLog.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.lvwLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colTime,
			this.colContentType,
			this.colStatusCode,
			this.colSize,
			this.colProxyDuration,
			this.colRealDuration,
			this.colSource,
			this.colTarget,
			this.colHandler});
			this.lvwLog.FullRowSelect = true;
			this.lvwLog.Location = new System.Drawing.Point(12, 12);
			this.lvwLog.Name = "lvwLog";
			this.lvwLog.Size = new System.Drawing.Size(768, 292);
			this.lvwLog.TabIndex = 2;
			this.lvwLog.UseCompatibleStateImageBehavior = false;
			this.lvwLog.View = System.Windows.Forms.View.Details;
			//
			//colTime
			//
			this.colTime.Text = "Time";
			this.colTime.Width = 70;
			//
			//colContentType
			//
			this.colContentType.Text = "Content Type";
			this.colContentType.Width = 100;
			//
			//colStatusCode
			//
			this.colStatusCode.Text = "Status Code";
			//
			//colSize
			//
			this.colSize.Text = "Size";
			this.colSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			//
			//colProxyDuration
			//
			this.colProxyDuration.Text = "Duration (Proxy)";
			this.colProxyDuration.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			//
			//colRealDuration
			//
			this.colRealDuration.Text = "Duration";
			this.colRealDuration.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			//
			//colSource
			//
			this.colSource.Text = "Source";
			//
			//colTarget
			//
			this.colTarget.Text = "Target";
			//
			//colHandler
			//
			this.colHandler.Text = "Handler";
			//
			//btnClearLog
			//
			this.btnClearLog.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.btnClearLog.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClearLog.Location = new System.Drawing.Point(12, 323);
			this.btnClearLog.Name = "btnClearLog";
			this.btnClearLog.Size = new System.Drawing.Size(75, 23);
			this.btnClearLog.TabIndex = 4;
			this.btnClearLog.Text = "Clear";
			this.btnClearLog.UseVisualStyleBackColor = true;
			this.btnClearLog.Click += new System.EventHandler(this.btnClearLog_Click);
			//
			//ProxyLog
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(792, 358);
			this.Controls.Add(this.lvwLog);
			this.Controls.Add(this.btnClearLog);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.bvlBottom);
			this.Name = "ProxyLog";
			this.Text = "TerrainOnDemand Web Services Connector - Log";
			this.ResumeLayout(false);

		}

		#endregion
	}
}
