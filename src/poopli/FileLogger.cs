/*
 * Writes timestamped log lines to a file, to the console, or to both. The file is opened once at
 * construction, appended to if it already exists, and stays open until Close is called.
 */
using System;
using System.IO;

namespace Logger {
	public class FileLogger {
		private bool consoleLogger = false;
		private bool fileLogger = true;
		private StreamWriter logWriter;
		public FileLogger() {
			string logFile = "poopli.log";
			if(!File.Exists(logFile)) {
				logWriter = new StreamWriter(File.Create(logFile));
			} else {
				logWriter = File.AppendText(logFile);
			}
		}
		/// <summary>
		/// The file is opened if either flag is set, even when only console output is on.
		/// </summary>
		public FileLogger(string fileName, bool consoleLogger, bool fileLogger) {
			this.fileLogger = fileLogger;
			this.consoleLogger = consoleLogger;
			if(fileLogger || consoleLogger) {
				if(!File.Exists(fileName)) {
					logWriter = new StreamWriter(File.Create(fileName));
				} else {
					logWriter = File.AppendText(fileName);
				}
			}
		}

		public void Log(string entry) {
			if(fileLogger) {
				logWriter.WriteLine("[{0:yyyy-MM-dd} {1:HH:mm:ss}] {2}", DateTime.Now, DateTime.Now, entry);
				// Flushing after every entry puts each line on disk at once.
				logWriter.Flush();
			}
			if(consoleLogger) {
				Console.WriteLine("[{0:yyyy-MM-dd} {1:HH:mm:ss}] {2}", DateTime.Now, DateTime.Now, entry);
			}
		}

		public void Close() {
		    	logWriter.Close();
		}

	}
}
