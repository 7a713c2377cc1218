using System.Windows.Forms;

namespace Midaro.ServiceConnector.Windows {
	/// <summary>
	/// Base of the dialogs with a banner: a 48×48 picture, a title and a line below them.
	/// </summary>
	public class DialogBase : FormBase {

		/// <summary>
		/// The picture spans y 2 to 50 (48 high from 2), so the bevel line at y 56 sits just below
		/// the banner.
		/// </summary>
		private Bevel bvlTopBanner;
		protected System.Windows.Forms.PictureBox picBanner;
		protected System.Windows.Forms.Label lblBannerTitle;

		/// <summary>
		/// Initializes a new instance of this type.
		/// </summary>
		public DialogBase() {
			InitializeComponent();
		}

		#region WindowsFormsDesignerGenerated

		private void InitializeComponent() {
			this.bvlTopBanner = new Bevel();
			this.picBanner = new System.Windows.Forms.PictureBox();
			this.lblBannerTitle = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.picBanner)).BeginInit();
			this.SuspendLayout();
			//
			//bvlTopBanner
			//
			this.bvlTopBanner.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.bvlTopBanner.Location = new System.Drawing.Point(0, 56);
			this.bvlTopBanner.Name = "bvlTopBanner";
			this.bvlTopBanner.Size = new System.Drawing.Size(493, 3);
			this.bvlTopBanner.TabIndex = 2;
			//
			//picBanner
			//
			this.picBanner.BackColor = System.Drawing.Color.Transparent;
			this.picBanner.Location = new System.Drawing.Point(6, 2);
			this.picBanner.Name = "picBanner";
			this.picBanner.Size = new System.Drawing.Size(48, 48);
			this.picBanner.TabIndex = 13;
			this.picBanner.TabStop = false;
			//
			//lblBannerTitle
			//
			this.lblBannerTitle.BackColor = System.Drawing.Color.Transparent;
			this.lblBannerTitle.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblBannerTitle.Location = new System.Drawing.Point(61, 12);
			this.lblBannerTitle.Name = "lblBannerTitle";
			this.lblBannerTitle.Size = new System.Drawing.Size(241, 29);
			this.lblBannerTitle.TabIndex = 1;
			this.lblBannerTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblBannerTitle.UseMnemonic = false;
			//
			//DialogBase
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(493, 369);
			this.Controls.Add(this.picBanner);
			this.Controls.Add(this.lblBannerTitle);
			this.Controls.Add(this.bvlTopBanner);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DialogBase";
			((System.ComponentModel.ISupportInitialize)(this.picBanner)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
