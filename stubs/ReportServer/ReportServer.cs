// Заглушка веб-сервера приёма отчётов об ошибках (адрес отчётов BugReport.SendReport).
// Принимает POST multipart/form-data как HTTP-прокси на петлевом адресе, раскладывает каждый отчёт
// в отдельную папку (одно поле - один файл), печатает строку на отчёт и отвечает 200.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ReportServer
{
	public static class Program
	{
		// ReportServer.exe <порт> [папка отчётов]
		public static void Main(string[] args)
		{
			string folder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "RallatroReports");
			ReportListener listener = new ReportListener(int.Parse(args[0]), folder);
			listener.Start();
			Console.WriteLine("Сервер отчётов: 127.0.0.1:{0}, отчёты в {1}", listener.Port, Path.GetFullPath(folder));
			Thread.Sleep(Timeout.Infinite);
		}
	}

	/// <summary>
	/// Приём отчётов на петлевом адресе.
	/// </summary>
	public class ReportListener
	{
		// Байты тела как символы 1:1, чтобы искать разделители и вырезать двоичные части
		static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		static readonly Encoding Win1251 = Encoding.GetEncoding(1251);

		readonly TcpListener listener;
		readonly string folder;
		int count;

		public ReportListener(int port, string folder)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			this.folder = folder;
		}

		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		public void Start()
		{
			listener.Start();
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						TcpClient client = listener.AcceptTcpClient();
						ThreadPool.QueueUserWorkItem(_ => Handle(client));
					}
				}
				catch (SocketException) { } // остановлен
			}) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Stop();
		}

		void Handle(TcpClient client)
		{
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				string head = ReadHead(stream);
				string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
				string url = lines[0].Split(' ')[1];
				int length = int.Parse(Header(lines, "Content-Length") ?? "0");
				if ((Header(lines, "Expect") ?? "").Contains("100-continue"))
					stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
				byte[] body = new byte[length];
				for (int read = 0; read < length; )
					read += stream.Read(body, read, length - read);

				string status = "400 Bad Request";
				Match boundary = Regex.Match(Header(lines, "Content-Type") ?? "", "boundary=\"?([^\";]+)\"?");
				if (lines[0].StartsWith("POST ") && boundary.Success)
				{
					Save(url, Latin1.GetString(body), boundary.Groups[1].Value);
					status = "200 OK";
				}
				byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
				stream.Write(answer, 0, answer.Length);
			}
		}

		// Раскладывает части multipart/form-data по файлам папки отчёта. Строки частей кончаются "\r\n" или, если
		// отчёт собран под Mono (Environment.NewLine), "\n"
		void Save(string url, string body, string boundary)
		{
			string dir = Path.Combine(folder, string.Format("report_{0:yyyyMMdd_HHmmss}_{1}", DateTime.Now, Interlocked.Increment(ref count)));
			Directory.CreateDirectory(dir);
			string message = "";
			int fields = 0;
			foreach (string part in body.Split(new[] { "--" + boundary }, StringSplitOptions.None))
			{
				Match m = Regex.Match(part, "^\r?\n(.*?)\r?\n\r?\n(.*)$", RegexOptions.Singleline);
				if (!m.Success)
					continue;
				string headers = m.Groups[1].Value;
				string content = m.Groups[2].Value;
				content = content.Substring(0, content.Length - (content.EndsWith("\r\n") ? 2 : content.EndsWith("\n") ? 1 : 0));
				string name = Regex.Match(headers, "name=\"([^\"]*)\"").Groups[1].Value;
				Match file = Regex.Match(headers, "filename=\"([^\"]*)\"");
				if (file.Success)
					File.WriteAllBytes(Path.Combine(dir, Path.GetFileName(file.Groups[1].Value)), Latin1.GetBytes(content));
				else
				{
					string text = WebUtility.HtmlDecode(Win1251.GetString(Latin1.GetBytes(content)));
					File.WriteAllText(Path.Combine(dir, name + ".txt"), text, Encoding.UTF8);
					if (name == "message")
						message = text;
				}
				fields++;
			}
			Console.WriteLine("{0:HH:mm:ss} {1}: отчёт {2} ({3} частей): {4}", DateTime.Now, url, dir, fields, message);
		}

		static string Header(string[] lines, string name)
		{
			foreach (string line in lines)
				if (line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
					return line.Substring(name.Length + 1).Trim();
			return null;
		}

		// Заголовок запроса до пустой строки
		static string ReadHead(Stream stream)
		{
			StringBuilder b = new StringBuilder();
			while (!b.ToString().EndsWith("\r\n\r\n"))
			{
				int c = stream.ReadByte();
				if (c < 0)
					break;
				b.Append((char)c);
			}
			return b.ToString();
		}
	}
}
