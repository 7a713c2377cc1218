using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Midaro.ServiceConnector.Windows;

namespace Midaro.ServiceConnector.Common {
	/// <summary>
	/// Options of the credentials prompt; the values are those of the Windows CREDUI_FLAGS.
	/// </summary>
	[Flags]
	public enum UserCredentialsDialogFlags {
		/// <summary>The prompt tells that the last password was refused.</summary>
		IncorrectPassword = 0x1,
		/// <summary>The prompt shows the Save box.</summary>
		ShowSaveCheckBox = 0x40,
		AlwaysShowUI = 0x80,
		/// <summary>The caller reports through ConfirmCredentials whether the credentials worked.</summary>
		ExpectConfirmation = 0x20000,
		GenericCredentials = 0x40000
	}

	/// <summary>
	/// Asks the user for the user name and password of a target application. Each prompt is a new
	/// modal window, so it can be shown from any thread.
	/// </summary>
	public class UserCredentialsDialog {

		/// <summary>
		/// Credentials kept per target after they were confirmed with Save checked.
		/// </summary>
		private Dictionary<string, NetworkCredential> savedCredentials = new Dictionary<string, NetworkCredential>();
		private string password;

		/// <summary>Gets or sets the window title.</summary>
		public string Caption { get; set; }

		/// <summary>Gets or sets the text shown above the fields.</summary>
		public string Message { get; set; }

		/// <summary>Gets or sets the application the credentials are for.</summary>
		public string Target { get; set; }

		/// <summary>Gets or sets the Save box; set before and read after the prompt.</summary>
		public bool SaveChecked { get; set; }

		public UserCredentialsDialogFlags Flags { get; set; }

		/// <summary>Gets the user name as typed.</summary>
		public string User { get; private set; }

		/// <summary>
		/// Shows the prompt, filled with the credentials kept for the target, if any.
		/// </summary>
		/// <returns>OK when the user confirmed, Cancel otherwise.</returns>
		public DialogResult ShowDialog() {
			// The window leaves its synchronization context on the calling thread, where the
			// caller's next blocking web request would wait for a message loop that no longer runs.
			SynchronizationContext callerContext = SynchronizationContext.Current;
			try {
				return ShowForm();
			} finally {
				SynchronizationContext.SetSynchronizationContext(callerContext);
			}
		}

		private DialogResult ShowForm() {
			using (UserCredentialsForm form = new UserCredentialsForm()) {
				NetworkCredential saved;
				bool isSaved = this.savedCredentials.TryGetValue(this.Target ?? string.Empty, out saved);

				form.Text = this.Caption;
				form.lblMessage.Text = this.Message;
				form.lblTarget.Text = this.Target;
				form.txtUser.Text = isSaved ? saved.UserName : this.User;
				form.txtPassword.Text = isSaved ? saved.Password : string.Empty;
				form.lblIncorrect.Visible = (this.Flags & UserCredentialsDialogFlags.IncorrectPassword) != 0;
				form.chkSave.Visible = (this.Flags & UserCredentialsDialogFlags.ShowSaveCheckBox) != 0;
				form.chkSave.Checked = this.SaveChecked;

				DialogResult result = form.ShowDialog();
				if (result == DialogResult.OK) {
					this.User = form.txtUser.Text;
					this.password = form.txtPassword.Text;
					this.SaveChecked = form.chkSave.Checked;
				}
				return result;
			}
		}

		/// <summary>
		/// Gets the user name as the server gets it: "user@domain" becomes "domain\user".
		/// </summary>
		public string GetDomainUser() {
			int at = this.User.LastIndexOf('@');
			if (at < 0 || this.User.Contains("\\"))
				return this.User;
			return this.User.Substring(at + 1) + "\\" + this.User.Substring(0, at);
		}

		/// <summary>
		/// Gets the password as typed.
		/// </summary>
		public string PasswordToString() {
			return this.password;
		}

		/// <summary>
		/// Reports whether the credentials worked: kept for the target when they did and Save is
		/// checked, forgotten when they did not.
		/// </summary>
		public void ConfirmCredentials(bool confirm) {
			if (!confirm)
				this.savedCredentials.Remove(this.Target ?? string.Empty);
			else if (this.SaveChecked)
				this.savedCredentials[this.Target ?? string.Empty] = new NetworkCredential(this.User, this.password);
		}
	}

	/// <summary>
	/// The window of the credentials prompt.
	/// </summary>
	internal class UserCredentialsForm : Form {

		internal System.Windows.Forms.Label lblMessage;
		internal System.Windows.Forms.Label lblTarget;
		private System.Windows.Forms.Label lblUser;
		internal System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.Label lblPassword;
		internal System.Windows.Forms.TextBox txtPassword;
		internal System.Windows.Forms.Label lblIncorrect;
		internal System.Windows.Forms.CheckBox chkSave;
		private Bevel bvlBottom;
		internal System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public UserCredentialsForm() {
			InitializeComponent();
		}

		#region WindowsFormsDesignerGenerated

		private void InitializeComponent() {
			this.lblMessage = new System.Windows.Forms.Label();
			this.lblTarget = new System.Windows.Forms.Label();
			this.lblUser = new System.Windows.Forms.Label();
			this.txtUser = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.lblIncorrect = new System.Windows.Forms.Label();
			this.chkSave = new System.Windows.Forms.CheckBox();
			this.bvlBottom = new Bevel();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			//lblMessage
			//
			this.lblMessage.Location = new System.Drawing.Point(12, 12);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(336, 30);
			this.lblMessage.TabIndex = 0;
			//
			//lblTarget
			//
			this.lblTarget.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblTarget.Location = new System.Drawing.Point(12, 45);
			this.lblTarget.Name = "lblTarget";
			this.lblTarget.Size = new System.Drawing.Size(336, 16);
			this.lblTarget.TabIndex = 1;
			this.lblTarget.UseMnemonic = false;
			//
			//lblUser
			//
			this.lblUser.AutoSize = true;
			this.lblUser.Location = new System.Drawing.Point(12, 78);
			this.lblUser.Name = "lblUser";
			this.lblUser.TabIndex = 2;
			this.lblUser.Text = "User name:";
			//
			//txtUser
			//
			this.txtUser.Location = new System.Drawing.Point(100, 75);
			this.txtUser.Name = "txtUser";
			this.txtUser.Size = new System.Drawing.Size(248, 21);
			this.txtUser.TabIndex = 3;
			//
			//lblPassword
			//
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(12, 105);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.TabIndex = 4;
			this.lblPassword.Text = "Password:";
			//
			//txtPassword
			//
			this.txtPassword.Location = new System.Drawing.Point(100, 102);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.Size = new System.Drawing.Size(248, 21);
			this.txtPassword.TabIndex = 5;
			this.txtPassword.UseSystemPasswordChar = true;
			//
			//lblIncorrect
			//
			this.lblIncorrect.ForeColor = System.Drawing.Color.Red;
			this.lblIncorrect.Location = new System.Drawing.Point(97, 128);
			this.lblIncorrect.Name = "lblIncorrect";
			this.lblIncorrect.Size = new System.Drawing.Size(251, 16);
			this.lblIncorrect.TabIndex = 6;
			this.lblIncorrect.Text = "The user name or password is incorrect.";
			//
			//chkSave
			//
			this.chkSave.AutoSize = true;
			this.chkSave.Location = new System.Drawing.Point(100, 150);
			this.chkSave.Name = "chkSave";
			this.chkSave.TabIndex = 7;
			this.chkSave.Text = "Remember my credentials";
			this.chkSave.UseVisualStyleBackColor = true;
			//
			//bvlBottom
			//
			this.bvlBottom.BorderSide = System.Windows.Forms.Border3DSide.Bottom;
			this.bvlBottom.Location = new System.Drawing.Point(0, 177);
			this.bvlBottom.Name = "bvlBottom";
			this.bvlBottom.Size = new System.Drawing.Size(362, 3);
			this.bvlBottom.TabIndex = 8;
			//
			//btnOK
			//
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(192, 190);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 9;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			//
			//btnCancel
			//
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(273, 190);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			//
			//UserCredentialsForm
			//
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(360, 225);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.lblTarget);
			this.Controls.Add(this.lblUser);
			this.Controls.Add(this.txtUser);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.lblIncorrect);
			this.Controls.Add(this.chkSave);
			this.Controls.Add(this.bvlBottom);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UserCredentialsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
