/*
 * Saves a printable control's content to a file the user chooses, or hands the work to the control
 * when it has nothing printable. The filter list of a SaveFileDialog is built from a static table
 * of formats. The chosen filter position selects the export type for PrintingControl, and on
 * success the user is offered to open the saved file.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraPrinting;

using Rallatro.UI.Controls;
using Rallatro.Utils;

namespace Rallatro.UI.Utils
{
	public class Exporter
	{
		/// <summary>
		/// ToString returns the filter text, so joining the table with "|" produces the dialog's
		/// Filter string.
		/// </summary>
		private class ExportFormat
		{
			public string Filter { get; private set; }
			public PrintingControl.ExportFileType FileType { get; private set; }
			public ExportFormat(string filter, PrintingControl.ExportFileType fileType)
			{
				Filter = filter;
				FileType = fileType;
			}
			public override string ToString()
			{
				return Filter;
			}
		}
		/// <summary>
		/// The order of this table sets the order of the dialog's filter list and is used to find
		/// the chosen type by index.
		/// </summary>
		private static ExportFormat[] exportFormats = new ExportFormat[]
		{
			new ExportFormat("Лист Microsoft Excel (*.xls)|*.xls", PrintingControl.ExportFileType.EXPORT_TO_XLS),
			new ExportFormat("Portable Document Format (*.pdf)|*.pdf", PrintingControl.ExportFileType.EXPORT_TO_PDF),
			new ExportFormat("Веб архив (*.mht)|*.mht", PrintingControl.ExportFileType.EXPORT_TO_MHT),
			new ExportFormat("Страница HTML (*.html)|*.html", PrintingControl.ExportFileType.EXPORT_TO_HTML),
			new ExportFormat("Документ RTF (*.rtf)|*.rtf", PrintingControl.ExportFileType.EXPORT_TO_RTF),
			new ExportFormat("Текст (*.txt)|*.txt", PrintingControl.ExportFileType.EXPORT_TO_TEXT),
			new ExportFormat("Comma Separated Values (*.csv)|*.csv", PrintingControl.ExportFileType.EXPORT_TO_CSV),
		};

		// Сохранить в файл
		public static void Export(IPrintableControl control, Control owner)
		{
			// Called with an empty name, so the dialog starts with a blank file name.
			Export(control, owner, string.Empty);
		}

		// Сохранить в файл
		public static void Export(IPrintableControl control, Control owner, string fileName)
		{
			IPrintable src = control.ExportControl;

			// Every dot is removed after invalid characters are stripped; for example "Report 1.2"
			// becomes "Report 12", provided none of its characters is invalid.
			fileName = FileUtils.RemoveInvalidFileNameCharacters(fileName).Replace(".", "");

			if (src != null)
			{
				using (SaveFileDialog dlg = new SaveFileDialog())
				{
					dlg.Filter = exportFormats.JoinToString("|");
					dlg.FileName = Path.GetFileNameWithoutExtension(fileName);
					if (dlg.ShowDialog(owner) == DialogResult.OK)
					{
						// FilterIndex is one-based, so the second filter (PDF) maps to
						// exportFormats[1].
						PrintingControl.ExportFileType fileType = exportFormats[dlg.FilterIndex - 1].FileType;
						bool success = false;
						using (PrintingControl c = new PrintingControl(src))
						{
							c.Colontitul = true;
							// The finally block restores the cursor even when Export throws.
							owner.Cursor = Cursors.WaitCursor;
							try
							{
								success = c.Export(fileType, dlg.FileName);
							}
							finally
							{
								owner.Cursor = Cursors.Default;
							}
						}
						if (success && XtraMessageBox.Show(owner, "Сохранение успешно завершено.\n\nХотите открыть сохраненный файл?", "Сохранение в файл", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
						{
							try
							{
								Process.Start(dlg.FileName);
							}
							catch (Exception ex)
							{
								string errorMessage = string.Format("Ошибка при открытии файла {0}.\r\n{1}", dlg.FileName, ex.Message);
								// For native error code 1156 the message gains hints about DDE,
								// plus an Excel setting hint for XLS files only.
								if (ex is Win32Exception && ((Win32Exception) ex).NativeErrorCode == 1156)
								{
									if (fileType == PrintingControl.ExportFileType.EXPORT_TO_XLS)
										errorMessage += "\r\n\r\nУбедитесь, что в параметрах Excel снята галочка \"Игнорировать DDE-запросы от других приложений\".";
									errorMessage += "\r\n\r\nДанная ошибка может быть связана с проблемами в работе системного компонента DDE.";
									errorMessage += "\r\nПопробуйте перезагрузить компьютер.";
								}
								XtraMessageBox.Show(owner, errorMessage, "Сохранение", MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
						}
					}
				}
			}
			else
			{
				// With no IPrintable available, no dialog is shown and the control performs its
				// own export.
				control.CustomExport();
			}
		}
	}
}
