using System;
using System.Drawing;
using System.Windows.Forms;

namespace poopli {
	public partial class about {
		private void InitializeComponent() {
			pictureBox1 = new PictureBox();
			label1 = new Label();
			label2 = new Label();
			label3 = new Label();
			richTextBox1 = new RichTextBox();
			aboutbuttonclose = new Button();
			SuspendLayout();
			pictureBox1.Name = "pictureBox1";
			pictureBox1.Location = new Point(12, 12);
			pictureBox1.Size = new Size(64, 64);
			label1.Name = "label1";
			label1.Location = new Point(88, 12);
			label1.Size = new Size(280, 20);
			label1.Text = "poopli";
			label2.Name = "label2";
			label2.Location = new Point(88, 36);
			label2.Size = new Size(280, 20);
			label2.Text = "Reads the recording guides of ReplayTV units.";
			label3.Name = "label3";
			label3.Location = new Point(88, 60);
			label3.Size = new Size(280, 20);
			label3.Text = "Version 1.0";
			richTextBox1.Name = "richTextBox1";
			richTextBox1.Location = new Point(12, 88);
			richTextBox1.Size = new Size(356, 96);
			richTextBox1.ReadOnly = true;
			richTextBox1.Text = "poopli fetches the recording guide of each ReplayTV unit on the home network, saves it as NAME.guide, "
				+ "reads 4000/4500 and 5000 series guides, and logs each recording with its channel and priority to poopli.log.";
			aboutbuttonclose.Name = "aboutbuttonclose";
			aboutbuttonclose.Location = new Point(293, 196);
			aboutbuttonclose.Size = new Size(75, 23);
			aboutbuttonclose.Text = "Close";
			aboutbuttonclose.Click += new EventHandler(About_Click);
			ClientSize = new Size(380, 231);
			Controls.AddRange(new Control[] {pictureBox1, label1, label2, label3, richTextBox1, aboutbuttonclose});
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "about";
			Text = "About poopli";
			ResumeLayout(false);
		}
	}
}
