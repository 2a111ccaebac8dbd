/*
 * Supplies the UI-specific sections of a bug report by overriding three text hooks of BugReport:
 * the open application forms, the connected screens and the installed printers. Each hook walks a
 * live Windows Forms or printing collection at call time and formats it as one text block.
 */
using System.Drawing.Printing;
using System.Text;
using System.Windows.Forms;

namespace Rallatro.Common
{
	/// <summary>
	/// Отчет об ошибке со сведениями пользовательского интерфейса: открытые формы, экраны, принтеры.
	/// </summary>
	public class BugReportUI : BugReport
	{
		public BugReportUI(string message, string details, byte[] screenshot)
			: base(message, details, screenshot)
		{
		}

		// Список открытых форм: тип, заголовок, видимость
		protected override string GetOpenedFormsInfo()
		{
			StringBuilder b = new StringBuilder();
			foreach (Form form in Application.OpenForms)
			{
				// A line break goes before every entry except the first, so the result has no
				// trailing break; two forms give "A, \"x\"" and "B, \"y\", скрыта" on separate
				// lines.
				if (b.Length != 0)
					b.AppendLine();
				b.AppendFormat("{0}, \"{1}\"{2}", form.GetType().FullName, form.Text, form.Visible ? "" : ", скрыта");
			}
			return b.ToString();
		}

		// Разрешение экранов
		protected override string GetDisplayInfo()
		{
			StringBuilder b = new StringBuilder();
			foreach (Screen screen in Screen.AllScreens)
				b.AppendLine(string.Format("Экран {0}: {1}x{2}, {3} бит{4}", screen.DeviceName, screen.Bounds.Width, screen.Bounds.Height,
					screen.BitsPerPixel, screen.Primary ? " (основной)" : ""));
			return b.ToString();
		}

		// Установленные принтеры
		protected override string GetPrintersInfo()
		{
			StringBuilder b = new StringBuilder("Принтеры:");
			// A new PrinterSettings holds the default printer's name, which is used to mark that
			// entry.
			string defaultPrinter = new PrinterSettings().PrinterName;
			foreach (string printer in PrinterSettings.InstalledPrinters)
				b.Append(" " + printer + (printer == defaultPrinter ? " (по умолчанию);" : ";"));
			return b.AppendLine().ToString();
		}
	}
}
