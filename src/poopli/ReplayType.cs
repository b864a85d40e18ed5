/*
 * Fetches a recording guide from a device over HTTP and saves it to "<name>.guide". It then parses
 * that file into a list of ReplayGuideEntry objects, each with a computed Priority. The
 * constructor runs LoadGuide, so building a ReplayType does network and disk I/O. LoadGuide reads
 * the format version with CheckVersion and picks one of two fixed-size record parsers. Each parser
 * counts the records it examines and the records it adds.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Net.Sockets;

namespace Replay {
	/// <summary>
	/// One parsed guide record. Each constructor also normalises the channel number and computes
	/// Priority.
	/// </summary>
	public class ReplayGuideEntry {
		public int tmsid;
		public string showTitle;
		public int createTime;
		public int daysOfWeek;
		public int channelType;
		public int showTime;
		public int showDuration;
		public int channelTuning;
		public int channelOffset = 0;
		public int numScheduled = 0;
		public int isValid;
		public double Priority;
		public int Guaranteed;
		public ReplayGuideEntry(int tmsid, string showTitle, int createTime, int daysOfWeek, int channelType, int showTime, int showDuration, int channelTuning, int isValid, int Guaranteed) {
			this.tmsid = tmsid;
			this.showTitle = showTitle;
			this.createTime = createTime;
			this.daysOfWeek = daysOfWeek;
			this.channelType = channelType;
			this.showTime = showTime;
			this.showDuration = showDuration;
			this.channelTuning = channelTuning;
			// Tuning values from 1001 to 1999 or 2001 to 2999 are cut to the low three digits, and
			// the removed thousand is kept in channelOffset; for example, 1502 becomes 502 with
			// offset 1000. Exactly 1000 or 2000 stays unchanged.
			if(this.channelTuning > 1000 && this.channelTuning < 2000) {
				this.channelTuning = this.channelTuning - 1000;
				channelOffset = 1000;
			}
			if(this.channelTuning > 2000 && this.channelTuning < 3000) {
				this.channelTuning = this.channelTuning - 2000;
				channelOffset = 2000;
			}
			this.isValid = isValid;
			this.Guaranteed = Guaranteed;

			if(Guaranteed != 0) {
				Priority += 100;
			}

			if(channelType == 3) {
				Priority += 11;
			}
			if(channelType == 1) {
				Priority += 10;
			}
			// For example, type 1, guaranteed, createTime 50,000,000 gives 100 + 10 + 2 = 112. The
			// divisions are in double, so a createTime or tuning of 0 adds Infinity instead of
			// throwing.
			if(channelType == 1 || channelType == 3){
				Priority += 100000000.0 / createTime;
			} else {
				Priority += 1.0 / this.channelTuning;
			}

		}
		public ReplayGuideEntry(int tmsid, string showTitle, int createTime, int daysOfWeek, int channelType, int showTime, int showDuration, int channelTuning, int isValid, int Guaranteed, int Boost) {
			this.tmsid = tmsid;
			this.showTitle = showTitle;
			this.createTime = createTime;
			this.daysOfWeek = daysOfWeek;
			this.channelType = channelType;
			this.showTime = showTime;
			this.showDuration = showDuration;
			this.channelTuning = channelTuning;
			this.isValid = isValid;
			this.Guaranteed = Guaranteed;
			
			if(this.channelTuning > 1000 && this.channelTuning < 2000) {
				this.channelTuning = this.channelTuning - 1000;
				channelOffset = 1000;
			}
			if(this.channelTuning > 2000 && this.channelTuning < 3000) {
				this.channelTuning = this.channelTuning - 2000;
				channelOffset = 2000;
			}

			// Boost scales the base weight. Type 1, Boost 2, guaranteed, createTime 1,000,000,000
			// gives 300 + 1 + 0.1 = 301.1.
			if(this.channelType == 1 || this.channelType == 3) {
				Priority += 100 * (1.0 + Boost);
			} else {
				Priority += 10 * (1.0 + Boost);
			}
			if(this.Guaranteed != 0) {
				Priority += 1;
			}
			Priority += this.createTime / 10000000000.0;
		}
	}

	public class ReplayType {
		public string name;
		public string ip;
		public string input1;
		public string input2;
		public string input3;
		public int rtvtype;
		public string color;
		public ArrayList guideEntries;

		public string serial;
		public ReplayType(string name, string ip, int type, string color, string input1, string input2, string input3, string serial) {
			this.name = name;
			this.ip = ip;
			rtvtype = type;
			this.color = color;

			this.input3 = input3;
			this.input1 = input1;
			this.input2 = input2;

			this.serial = serial;
			LoadGuide();
		}

		/// <summary>
		/// A failed download is only printed. Parsing then uses whatever .guide file is on disk,
		/// which may be one saved by an earlier run. An empty download leaves the existing file
		/// untouched.
		/// </summary>
		public void LoadGuide() {
			try {
				byte[] guidefile = GetGuide(ip);
				if(guidefile.Length > 0) {
					FileStream tmp = File.Create(name + ".guide");
					tmp.Write(guidefile, 0, guidefile.Length);
					tmp.Close();
				}
			} catch(Exception e) {
				Console.WriteLine(e);
			}
			if(File.Exists(name + ".guide")) {
				int[] results;
				switch(CheckVersion(name)) {
					case 1:
					case 2:
						// results[0] is the number of records examined and results[1] the number
						// added to guideEntries.
						results = Load4000FileGuide(name);
						Console.WriteLine("Parsed " + results[1] + "/" + results[0] + " entries.");
						break;
					case 3:
						results = Load5000FileGuide(name);
						Console.WriteLine("Parsed " + results[1] + "/" + results[0] + " entries.");
						break;
					default:
						Console.WriteLine("Unsupported RecordingGuide version.");
						break;
				}
			}
		}
		/// <summary>
		/// Reads length bytes as an unsigned big-endian integer. Position x counts from the last
		/// byte, which is weighted by 256^x, so {0x00,0x00,0x04,0x0A} gives 4*256 + 10 = 1034.
		/// </summary>
		private int ReplayByteToInt(byte[] array, int offset, int length) {
			try {
				byte[] tempArray = new byte[length];
				Array.Copy(array, offset, tempArray, 0, length);
				int returnInt = 0;
				for(int x=0; x < length; x++) {
					if(x > 0 && tempArray[(length - x) - 1] > 0) {
						returnInt += (int)(Math.Pow(2, 8 * x) * tempArray[(length - x) - 1]);
					} else {
						returnInt += tempArray[(length - x) - 1];
					}
				}
				return returnInt;
			} catch(Exception e) {
				throw e;
			}
		}
		/// <summary>
		/// Returns a copy that is size bytes longer with the old contents at the start. The caller
		/// fills the new tail.
		/// </summary>
		protected byte[] GrowArray(byte[] array, int size) {
			byte[] newArray = new byte[array.Length + size];
			Array.Copy(array, newArray, array.Length);
			return newArray;
		}
		private byte[] GetGuide(string replayip) {
			TcpClient replayClient = new TcpClient(replayip, 80);
			NetworkStream replayStream = replayClient.GetStream();
			DateTime UnixOffset = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			// The guide_file_name parameter is the current time in whole seconds since 1970-01-01,
			// counted from DateTime.Now ticks.
			string httpStartGuide = string.Format("GET /http_replay_guide-get_snapshot?guide_file_name={1}&serial_no=RTV4080K0000000000 HTTP/1.1\r\nHost: {0}\r\n\r\n", replayip, ((DateTime.Now.Ticks - UnixOffset.Ticks) / TimeSpan.TicksPerSecond));
			if(replayStream.CanWrite) {
				byte[] tmpBuffer = Encoding.UTF8.GetBytes(httpStartGuide);
				replayStream.Write(tmpBuffer, 0, tmpBuffer.Length);
			}

			byte[] byteArray = new byte[0];
			if(replayStream.CanRead) {
				byte[] readjunk = new byte[replayClient.ReceiveBufferSize];
				bool parsingGuide = true;
				//skip header, there are 4 line satarters
				int headerMarker = 0;
				// Four CR or LF bytes in a row mark the blank line ending the HTTP headers. Any
				// other byte resets the count.
				while(headerMarker < 4) {
					replayStream.Read(readjunk, 0, 1);
					if(readjunk[0] == 10 || readjunk[0] == 13) {
						headerMarker++;
					} else {
						headerMarker = 0;
					}
				}
				int byteArrayMarker = 0;
				while (parsingGuide) {
					//a chunk's size line may come in pieces: read on until it is whole, or ends short
					int rb = replayStream.Read(readjunk, 0, 10);
					int more = rb;
					while(more > 0 && rb < 10 && readjunk[rb - 1] != 10) {
						more = replayStream.Read(readjunk, rb, 10 - rb);
						rb += more;
					}
					if(rb < 10) {
						parsingGuide = false;
						break;
					}
					byte[] srcBuffer = new byte[4];
					// Each pair of ASCII hex digits becomes one byte. Codes above 96 are treated
					// as 'a' to 'f' (minus 87 gives 10 to 15), and others as '0' to '9' (minus
					// 48). For example, "0000040a" gives 00 00 04 0A, which is 1034 bytes.
					srcBuffer[0] = (byte)(((readjunk[0] > 96) ? readjunk[0] - 87 : readjunk[0] - 48) * 16 + ((readjunk[1] > 96) ? readjunk[1] - 87 : readjunk[1] - 48));
					srcBuffer[1] = (byte)(((readjunk[2] > 96) ? readjunk[2] - 87 : readjunk[2] - 48) * 16 + ((readjunk[3] > 96) ? readjunk[3] - 87 : readjunk[3] - 48));
					srcBuffer[2] = (byte)(((readjunk[4] > 96) ? readjunk[4] - 87 : readjunk[4] - 48) * 16 + ((readjunk[5] > 96) ? readjunk[5] - 87 : readjunk[5] - 48));
					srcBuffer[3] = (byte)(((readjunk[6] > 96) ? readjunk[6] - 87 : readjunk[6] - 48) * 16 + ((readjunk[7] > 96) ? readjunk[7] - 87 : readjunk[7] - 48));

					byte[] buf = new byte[ReplayByteToInt(srcBuffer, 0, 4)];
					int totalBytes = 0;
					// Reading repeats until the whole chunk has arrived, because one Read may
					// return fewer bytes than asked for.
					while(totalBytes != (buf.Length)) {
						totalBytes += replayStream.Read(buf, totalBytes, (ReplayByteToInt(srcBuffer, 0, 4) - totalBytes));
					}
					byteArray = GrowArray(byteArray, buf.Length);
					Array.Copy(buf, 0, byteArray, byteArrayMarker, buf.Length);
					byteArrayMarker += buf.Length;
					// Consumes the CRLF that ends each chunk, reading a second time if only one
					// byte came back.
					if(replayStream.Read(buf, 0, 2) == 1) {
						replayStream.Read(buf, 1, 1);
					}
				}
			}

			string guideHEADER = Encoding.Default.GetString(byteArray);
			// The guide data lies between the first and last "#####" markers. It starts 29
			// characters after the first marker and ends 22 characters before the last one.
			int guideLength = (guideHEADER.LastIndexOf("#####") - 22) - (guideHEADER.IndexOf("#####") + 29);
			byte[] guideArray = new byte[guideLength];
			Array.Copy(byteArray, guideHEADER.IndexOf("#####") + 29, guideArray, 0, guideLength);
			return guideArray;
		}

		/// <summary>
		/// Reads the first four bytes of the saved file as a big-endian integer. It maps three
		/// known values to codes 1, 2 and 3, and anything else to -1.
		/// </summary>
		private int CheckVersion(string replayName) {
			FileStream guideFile = File.OpenRead(replayName + ".guide");
			byte[] byteArray = new byte[guideFile.Length];
			guideFile.Read(byteArray, 0, (int)guideFile.Length);
			guideFile.Close();

			int version = ReplayByteToInt(byteArray, 0, 4);
			switch(version) {
				case 196609:
					return 1;
				case 327681:
					return 2;
				case 2:
					return 3;
				default:
					return -1;
			}
		}

		/// <summary>
		/// The header holds the record count at offset 8 and the table start at offset 20. Records
		/// are 624 bytes each.
		/// </summary>
		private int[] Load4000FileGuide(string replayName) {
			int[] parsedGuideResults = new int[2];
			parsedGuideResults[0] = 0;
			parsedGuideResults[1] = 0;

			FileStream guideFile = File.OpenRead(replayName + ".guide");
			byte[] byteArray = new byte[guideFile.Length];
			guideFile.Read(byteArray, 0, (int)guideFile.Length);
			guideFile.Close();

			guideEntries = new ArrayList();

			for(int x = 0; x < ReplayByteToInt(byteArray, 8, 4); x++) {
				byte[] guideEntry = new byte[624];
				Array.Copy(byteArray, ReplayByteToInt(byteArray, 20, 4) + (x * 624), guideEntry, 0, 624);
				parsedGuideResults[0]++;
				try {
					int i = ReplayByteToInt(guideEntry, 236, 4);
					int j = 0;
					// Flag bits 0x40 and 0x20 shift the title start by 4 and 8 bytes; with both
					// set, the title starts at 276 instead of 264.
					if((i & 0x00000040) > 0) {
						j += 4;
					}
					if((i & 0x00000020) > 0) {
						j += 8;
					}
					if(ReplayByteToInt(guideEntry, 256, 1) > 0) {
						// The length byte at 256 includes one byte that is left out of the title.
						// A record with length 0 is counted as examined but not added.
						byte[] showTitle = new byte[ReplayByteToInt(guideEntry, 256, 1) - 1];
						Array.Copy(guideEntry, 264 + j, showTitle, 0, showTitle.Length);
						guideEntries.Add(new ReplayGuideEntry(ReplayByteToInt(guideEntry, 244, 4), Encoding.Default.GetString(showTitle), ReplayByteToInt(guideEntry, 116, 4), ReplayByteToInt(guideEntry, 24, 1), ReplayByteToInt(guideEntry, 0, 4), ReplayByteToInt(guideEntry, 240, 4), ReplayByteToInt(guideEntry, 248, 2), ReplayByteToInt(guideEntry, 232, 4), ReplayByteToInt(guideEntry, 148, 4), ReplayByteToInt(guideEntry, 232, 4)));
						parsedGuideResults[1]++;
					}
				} catch(Exception) {
				}
			}
			return parsedGuideResults;
		}

		/// <summary>
		/// Same flow as the other parser, but with the count at offset 16, the table start at 32,
		/// and 712-byte records. It uses the Boost constructor, with Boost read from offset 600.
		/// </summary>
		private int[] Load5000FileGuide(string replayName) {
			int[] parsedGuideResults = new int[2];
			parsedGuideResults[0] = 0;
			parsedGuideResults[1] = 0;

			FileStream guideFile = File.OpenRead(replayName + ".guide");
			byte[] byteArray = new byte[guideFile.Length];
			guideFile.Read(byteArray, 0, (int)guideFile.Length);
			guideFile.Close();

			guideEntries = new ArrayList();

			for(int x = 0; x < ReplayByteToInt(byteArray, 16, 4); x++) {
				byte[] guideEntry = new byte[712];
				Array.Copy(byteArray, ReplayByteToInt(byteArray, 32, 4) + (x * 712), guideEntry, 0, 712);
				parsedGuideResults[0]++;
				try {
					int recordingTuning = 0;
					int i = ReplayByteToInt(guideEntry, 120, 4);
					int j = 0;
					if((i & 0x00000040) > 0) {
						j += 4;
					}
					if((i & 0x00000020) > 0) {
						j += 8;
					}
					byte[] showTitle = null;
					// The channel type at 580 decides where the tuning and title are read from.
					// Types 1 and 3 use a length-prefixed title whose start is shifted by j.
					if(ReplayByteToInt(guideEntry, 580, 4) == 1 || ReplayByteToInt(guideEntry, 580, 4) == 3) {
						recordingTuning = ReplayByteToInt(guideEntry, 116, 4);
						showTitle = new byte[ReplayByteToInt(guideEntry, 140, 1) - 1];
						Array.Copy(guideEntry, 148 + j, showTitle, 0, showTitle.Length);
					} else if(ReplayByteToInt(guideEntry, 580, 4) == 2) {
						recordingTuning = ReplayByteToInt(guideEntry, 512, 4);
						int z = 0;
						// Type 2 titles are zero-terminated within at most 48 bytes starting at
						// 524.
						for(z = 0; z < 48; z++) {
							if(guideEntry[524 + z] == 0) {
								break;
							}
						}
						showTitle = new byte[z];
						Array.Copy(guideEntry, 524, showTitle, 0, z);
					}
					// For any other channel type showTitle stays null, so GetString throws. The
					// record is then counted but not added.
					guideEntries.Add(new ReplayGuideEntry(ReplayByteToInt(guideEntry, 128, 4), Encoding.Default.GetString(showTitle), ReplayByteToInt(guideEntry, 0, 4), ReplayByteToInt(guideEntry, 596, 1), ReplayByteToInt(guideEntry, 580, 4), ReplayByteToInt(guideEntry, 124, 4), ReplayByteToInt(guideEntry, 132, 2), recordingTuning, ReplayByteToInt(guideEntry, 32, 4), ReplayByteToInt(guideEntry, 116, 4), ReplayByteToInt(guideEntry, 600, 4)));
					parsedGuideResults[1]++;
				} catch(Exception) {
				}
			}
			return parsedGuideResults;
		}
	}
}
