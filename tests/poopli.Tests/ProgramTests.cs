/*
 * Checks that FileLogger appends timestamped lines to poopli.log by default, that its console-only
 * mode leaves its file empty, and that the about dialog's close button hides it. Tests in the
 * assembly run one at a time, each in a fresh temporary directory.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Logger;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace poopli.Tests {
	public class ProgramTests {
		public ProgramTests() {
			Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);
		}

		[Fact]
		public void DefaultLoggerAppendsTimestampedLinesToPoopliLog() {
			File.WriteAllText("poopli.log", "earlier\n");
			FileLogger log = new FileLogger();
			log.Log("guide loaded");
			log.Close();
			string[] lines = File.ReadAllLines("poopli.log");
			Assert.Equal(2, lines.Length);
			Assert.Equal("earlier", lines[0]);
			Assert.Matches(@"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\] guide loaded$", lines[1]);
		}

		[Fact]
		public void ConsoleOnlyLoggerWritesNothingToTheFile() {
			TextWriter console = Console.Out;
			StringWriter captured = new StringWriter();
			Console.SetOut(captured);
			try {
				// With these arguments the file is still created but stays empty, while the line
				// goes to the console.
				FileLogger log = new FileLogger("console.log", true, false);
				log.Log("to the console");
				log.Close();
			} finally {
				// Restores the real console even if logging throws.
				Console.SetOut(console);
			}
			Assert.Matches(@"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\] to the console\r?\n$", captured.ToString());
			Assert.Equal("", File.ReadAllText("console.log"));
		}

		[Fact]
		public void AboutCloseButtonHidesTheDialog() {
			about dialog = new about();
			// The click fires once the dialog is shown, so ShowDialog returns without a user.
			dialog.Shown += delegate {
				((Button)dialog.Controls["aboutbuttonclose"]).PerformClick();
			};
			dialog.ShowDialog();
			Assert.False(dialog.Visible);
			Assert.Equal("About poopli", dialog.Text);
		}
	}
}
