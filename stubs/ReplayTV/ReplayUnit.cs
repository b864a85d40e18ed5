// A plain stand-in for a ReplayTV unit, a device, to run and test poopli: it lays a schedule out as
// the unit's recording guide and serves it on port 80 as the guide snapshot that ReplayType.GetGuide reads.
// Schedule: one recording a line, TYPE;CHANNEL;SHOWTIME;MINUTES;TITLE (TYPE 1 recurring, 2 theme, 3 single).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ReplayTV {
	public class ReplayUnit {
		// offsets in an entry of type, create time, channel, show time, tmsid, minutes, valid, title length, title
		private static readonly int[] at4000 = {0, 116, 232, 240, 244, 248, 148, 256, 264};
		private static readonly int[] at5000 = {580, 0, 116, 124, 128, 132, 32, 140, 148};
		private const int headerSize = 64;
		public byte[] guide;
		// milliseconds between the pieces of each chunk, as a slow network delivers them; 0 sends each chunk whole
		public int pause;
		private TcpListener listener;

		public ReplayUnit(int model, string schedule) {
			string[] lines = File.ReadAllLines(schedule);
			int createTime = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
			int entrySize = (model == 4000) ? 624 : 712;
			int[] at = (model == 4000) ? at4000 : at5000;
			guide = new byte[headerSize + lines.Length * entrySize];
			Put(guide, 0, (model == 4000) ? 0x00030001 : 2, 4);
			Put(guide, (model == 4000) ? 8 : 16, lines.Length, 4);
			Put(guide, (model == 4000) ? 20 : 32, headerSize, 4);
			for(int x = 0; x < lines.Length; x++) {
				string[] fields = lines[x].Split(new char[] {';'}, 5);
				int type = int.Parse(fields[0]);
				int entry = headerSize + x * entrySize;
				byte[] title = Encoding.Default.GetBytes(fields[4]);
				Put(guide, entry + at[0], type, 4);
				Put(guide, entry + at[1], createTime, 4);
				Put(guide, entry + at[3], int.Parse(fields[2]), 4);
				Put(guide, entry + at[4], x + 1, 4);
				Put(guide, entry + at[5], int.Parse(fields[3]), 2);
				Put(guide, entry + at[6], 1, 4);
				if(model == 5000 && type == 2) {
					Put(guide, entry + 512, int.Parse(fields[1]), 4);
					Array.Copy(title, 0, guide, entry + 524, Math.Min(title.Length, 47));
				} else {
					Put(guide, entry + at[2], int.Parse(fields[1]), 4);
					guide[entry + at[7]] = (byte)(title.Length + 1);
					Array.Copy(title, 0, guide, entry + at[8], title.Length);
				}
			}
		}

		private static void Put(byte[] array, int offset, int value, int length) {
			for(int x = length - 1; x >= 0; x--) {
				array[offset + x] = (byte)value;
				value >>= 8;
			}
		}

		public void Start(string address) {
			listener = new TcpListener(IPAddress.Parse(address), 80);
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Stop() {
			listener.Stop();
		}

		private void Serve() {
			while(true) {
				TcpClient client;
				try {
					client = listener.AcceptTcpClient();
				} catch(SocketException) {
					return;
				}
				client.NoDelay = true;
				using(client) {
					Answer(client.GetStream());
				}
			}
		}

		private void Answer(NetworkStream stream) {
			StreamReader reader = new StreamReader(stream, Encoding.ASCII);
			string request = reader.ReadLine();
			while(!string.IsNullOrEmpty(reader.ReadLine())) {
			}
			if(request == null || !request.StartsWith("GET /http_replay_guide-get_snapshot?")) {
				Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n"));
				return;
			}
			Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n"));
			MemoryStream snapshot = new MemoryStream();
			Write(snapshot, Encoding.ASCII.GetBytes("#####ATTACHED_FILE_START#####"));
			Write(snapshot, guide);
			Write(snapshot, Encoding.ASCII.GetBytes("#####ATTACHED_FILE_END#####"));
			byte[] data = snapshot.ToArray();
			for(int offset = 0; offset < data.Length; offset += 1024) {
				int length = Math.Min(1024, data.Length - offset);
				MemoryStream chunk = new MemoryStream();
				Write(chunk, Encoding.ASCII.GetBytes(length.ToString("x8") + "\r\n"));
				chunk.Write(data, offset, length);
				Write(chunk, Encoding.ASCII.GetBytes("\r\n"));
				byte[] bytes = chunk.ToArray();
				int[] cuts = (pause > 0) ? new[] {0, 4, bytes.Length - 1, bytes.Length} : new[] {0, bytes.Length};
				for(int x = 1; x < cuts.Length; x++) {
					stream.Write(bytes, cuts[x - 1], cuts[x] - cuts[x - 1]);
					Thread.Sleep(pause);
				}
			}
			Write(stream, Encoding.ASCII.GetBytes("0\r\n\r\n"));
		}

		private static void Write(Stream stream, byte[] bytes) {
			stream.Write(bytes, 0, bytes.Length);
		}

		static void Main(string[] args) {
			ReplayUnit unit = new ReplayUnit(int.Parse(args[0]), args[1]);
			unit.Start((args.Length > 2) ? args[2] : "127.0.0.1");
			Console.WriteLine("ReplayTV stand-in: serving a " + args[0] + " guide of " + unit.guide.Length + " bytes.");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
