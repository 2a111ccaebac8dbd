// Заглушка MAPI: вместо почтового клиента системы письмо сохраняется файлом .eml в папку исходящих.
// Папка задаётся переменной окружения RALLATRO_MAIL_OUTBOX (по умолчанию - временная папка).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Rallatro.Common
{
	/// <summary>
	/// Почтовое сообщение, передаваемое почтовому клиенту системы.
	/// </summary>
	public class MapiMailMessage
	{
		private readonly string subject;
		private readonly string body;

		/// <summary>
		/// Адреса получателей.
		/// </summary>
		public List<string> Recipients { get; private set; }

		/// <summary>
		/// Прикладываемые файлы.
		/// </summary>
		public List<string> Files { get; private set; }

		public MapiMailMessage(string subject, string body)
		{
			this.subject = subject;
			this.body = body;
			Recipients = new List<string>();
			Files = new List<string>();
		}

		/// <summary>
		/// Сохраняет письмо в папку исходящих и сообщает, где оно.
		/// </summary>
		public void ShowDialog()
		{
			string outbox = Environment.GetEnvironmentVariable("RALLATRO_MAIL_OUTBOX");
			if (string.IsNullOrEmpty(outbox))
				outbox = Path.GetTempPath();
			Directory.CreateDirectory(outbox);
			string fileName = Path.Combine(outbox, string.Format("mail_{0:yyyyMMdd_HHmmss_fff}.eml", DateTime.Now));

			string boundary = "----=_RALLATRO_" + Guid.NewGuid().ToString("N");
			StringBuilder b = new StringBuilder();
			b.Append("To: " + string.Join(", ", Recipients) + "\r\n");
			b.Append("Subject: =?utf-8?B?" + Base64(Encoding.UTF8.GetBytes(subject), false) + "?=\r\n");
			b.Append("Date: " + DateTime.Now.ToString("ddd, dd MMM yyyy HH:mm:ss zz00", System.Globalization.CultureInfo.InvariantCulture) + "\r\n");
			b.Append("MIME-Version: 1.0\r\n");
			b.Append("Content-Type: multipart/mixed; boundary=\"" + boundary + "\"\r\n\r\n");
			b.Append("--" + boundary + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\n");
			b.Append(Base64(Encoding.UTF8.GetBytes(body ?? ""), true) + "\r\n");
			foreach (string file in Files)
			{
				string name = Path.GetFileName(file);
				b.Append("--" + boundary + "\r\nContent-Type: application/octet-stream; name=\"" + name + "\"\r\n");
				b.Append("Content-Disposition: attachment; filename=\"" + name + "\"\r\nContent-Transfer-Encoding: base64\r\n\r\n");
				b.Append(Base64(File.ReadAllBytes(file), true) + "\r\n");
			}
			b.Append("--" + boundary + "--\r\n");
			File.WriteAllText(fileName, b.ToString(), Encoding.ASCII);

			MessageBox.Show(string.Format("Письмо для {0} сохранено в файл:\r\n{1}", string.Join(", ", Recipients), fileName),
				"Почта", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private static string Base64(byte[] data, bool lines)
		{
			return Convert.ToBase64String(data, lines ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None);
		}
	}
}
