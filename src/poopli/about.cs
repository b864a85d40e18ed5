/*
 * An about dialog whose click handler hides the form instead of closing it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace poopli {
	public partial class about:Form {
		private PictureBox pictureBox1;
		private Label label1;
		private Label label2;
		private Label label3;
		private RichTextBox richTextBox1;
		private Button aboutbuttonclose;

		private Container components = null;

		public about() {
			InitializeComponent();
		}

		/// <summary>
		/// The components container is disposed only when it exists.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		protected void About_Click(object sender, EventArgs e) {
			Hide();
		}
	}
}
