/*
 * Takes the arguments as name and address pairs, loads each unit's guide through ReplayType, logs
 * every entry to FileLogger, then shows the about dialog.
 */
using System;
using Logger;
using Replay;

namespace poopli {
	static class Program {
		[STAThread]
		static void Main(string[] args) {
			FileLogger log = new FileLogger();
			// An odd trailing argument has no partner and is skipped.
			for(int x = 0; x + 1 < args.Length; x += 2) {
				ReplayType replay = new ReplayType(args[x], args[x + 1], 0, null, null, null, null, null);
				if(replay.guideEntries == null) {
					continue;
				}
				foreach(ReplayGuideEntry entry in replay.guideEntries) {
					log.Log(replay.name + ": " + entry.showTitle + ", channel " + entry.channelTuning + ", priority " + entry.Priority);
				}
			}
			log.Close();
			new about().ShowDialog();
		}
	}
}
