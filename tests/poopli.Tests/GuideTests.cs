using System.Collections;
using System.IO;
using System.Linq;
using Replay;
using ReplayTV;
using Xunit;

namespace poopli.Tests {
	// One class, so that no two tests bind port 80 at once.
	public class GuideTests {
		public GuideTests() {
			Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);
		}

		private static ReplayUnit Unit(int model, params string[] schedule) {
			File.WriteAllLines("schedule.txt", schedule);
			return new ReplayUnit(model, "schedule.txt");
		}

		private static ReplayGuideEntry[] Load(string name) {
			ArrayList entries = new ReplayType(name, "127.0.0.1", 0, null, null, null, null, null).guideEntries;
			return (entries == null) ? null : entries.Cast<ReplayGuideEntry>().ToArray();
		}

		/// <summary>
		/// Stopping in finally frees port 80 even when loading throws, so the next test can bind
		/// it.
		/// </summary>
		private static ReplayGuideEntry[] Served(ReplayUnit unit, string name) {
			unit.Start("127.0.0.1");
			try {
				return Load(name);
			} finally {
				unit.Stop();
			}
		}

		[Fact]
		public void Unit4000GuideIsSavedAndParsed() {
			ReplayUnit unit = Unit(4000, "1;1007;1800000000;30;News", "2;12;1800003600;60;Cooking", "3;5;1800007200;90;Movie");
			ReplayGuideEntry[] entries = Served(unit, "den");
			Assert.Equal(new[] {"News", "Cooking", "Movie"}, entries.Select(e => e.showTitle));
			// The schedule channel 1007 comes back as tuning 7 plus offset 1000.
			Assert.Equal(7, entries[0].channelTuning);
			Assert.Equal(1000, entries[0].channelOffset);
			Assert.Equal(unit.guide, File.ReadAllBytes("den.guide"));
			// Asserted order: single (type 3) above recurring (type 1) above theme (type 2).
			Assert.True(entries[2].Priority > entries[0].Priority);
			Assert.True(entries[0].Priority > entries[1].Priority);
			// A 20 ms pause sends each chunk in pieces, cutting its hex size line after four
			// bytes.
			unit.pause = 20;
			Assert.Equal(3, Served(unit, "slow").Length);
			Assert.Equal(unit.guide, File.ReadAllBytes("slow.guide"));
		}

		[Fact]
		public void Unit5000GuideParsesBothTitleFields() {
			ReplayGuideEntry[] entries = Served(Unit(5000, "2;1012;1800003600;60;Cooking", "3;7;1800007200;90;Movie"), "den");
			Assert.Equal(new[] {"Cooking", "Movie"}, entries.Select(e => e.showTitle));
			Assert.Equal(12, entries[0].channelTuning);
			Assert.True(entries[1].Priority > entries[0].Priority);
		}

		[Fact]
		public void UnreachableUnitFallsBackToTheSavedGuide() {
			// No unit is started here, so the entries must come from den.guide on disk.
			File.WriteAllBytes("den.guide", Unit(4000, "1;7;1800000000;30;News").guide);
			Assert.Equal("News", Load("den").Single().showTitle);
			File.WriteAllBytes("den.guide", new byte[] {0, 0, 0, 9});
			Assert.Null(Load("den"));
		}
	}
}
