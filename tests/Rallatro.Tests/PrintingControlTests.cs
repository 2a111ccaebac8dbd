/*
 * Checks PrintingControl over a log filled with two records. Exporting to every ExportFileType
 * must produce a file whose text holds the header and the rows. XLS export names its sheet after
 * the file and respects a cancelled options dialog, a failed export is reported through
 * OnExportError, and header tags set font, alignment and indent. ReadText turns each format back
 * into plain text for these checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraPrinting;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Rallatro.UI.Controls;
using Xunit;
using FileType = Rallatro.UI.Controls.PrintingControl.ExportFileType;

// Печать журнала: заголовок документа и экспорт во все форматы
public class PrintingControlTests : IDisposable
{
	readonly LogWindow window = new LogWindow();
	readonly GeneralLogControl log;
	readonly string folder = Path.Combine(Path.GetTempPath(), "rallatro-print-" + Guid.NewGuid().ToString("N"));

	public PrintingControlTests()
	{
		Directory.CreateDirectory(folder);
		log = window.Log;
		log.AddLogRecord(1, window.Start, "Связь потеряна");
		log.AddLogRecord(4, window.Start.AddSeconds(5), "Опрос завершён");
		// Both records are awaited before any test runs, so every exported document contains both
		// rows.
		Ui.WaitFor(() => window.View.DataRowCount == 2);
	}

	public void Dispose()
	{
		window.Dispose();
		Directory.Delete(folder, true);
	}

	[Fact]
	public void Export_WritesEachFormatWithRowsAndHeaderText()
	{
		var extensions = new Dictionary<FileType, string> { { FileType.EXPORT_TO_CSV, "csv" }, { FileType.EXPORT_TO_HTML, "html" },
			{ FileType.EXPORT_TO_MHT, "mht" }, { FileType.EXPORT_TO_PDF, "pdf" }, { FileType.EXPORT_TO_RTF, "rtf" },
			{ FileType.EXPORT_TO_TEXT, "txt" }, { FileType.EXPORT_TO_XLS, "xls" } };
		// The header passes the "<B14>" tag; only the text after the tag is expected in the
		// output.
		using (var printing = new PrintingControl(log.ExportControl, "<B14>Журнал опроса"))
			foreach (var format in extensions)
			{
				string file = Path.Combine(folder, "Журнал (1)." + format.Value);
				if (format.Key == FileType.EXPORT_TO_XLS)
					Ui.Answer(DialogResult.OK);
				Assert.True(printing.Export(format.Key, file));
				// Spaces are removed from both the file text and the expected strings, so formats
				// that pad or split text with spaces still match.
				string text = ReadText(file).Replace(" ", "");
				foreach (string expected in new[] { "Журнал опроса", "Связь потеряна", "Опрос завершён", "05.03.2024 10:20:05" })
					Assert.Contains(expected.Replace(" ", ""), text);
			}
	}

	[Fact]
	public void Export_Xls_NamesSheetAfterFileWithGridLines_CancelledOptionsKeepOldFile()
	{
		string file = Path.Combine(folder, "Журнал (1).xls");
		using (var printing = new PrintingControl(log.ExportControl))
		{
			Ui.Answer(DialogResult.OK);
			Assert.True(printing.Export(FileType.EXPORT_TO_XLS, file));
			using (FileStream stream = File.OpenRead(file))
			{
				ISheet sheet = new HSSFWorkbook(stream).GetSheetAt(0);
				// The sheet name comes from the file name without its parentheses: "Журнал
				// (1).xls" gives "Журнал 1".
				Assert.Equal("Журнал 1", sheet.SheetName);
				Assert.True(sheet.DisplayGridlines);
			}

			byte[] old = File.ReadAllBytes(file);
			Ui.Answer(DialogResult.Cancel);
			// After Cancel, Export returns false, the earlier file keeps its exact bytes, and no
			// other file is left in the folder.
			Assert.False(printing.Export(FileType.EXPORT_TO_XLS, file));
			Assert.Equal(old, File.ReadAllBytes(file));
			Assert.Equal(new[] { file }, Directory.GetFiles(folder));
		}
	}

	[Fact]
	public void Export_FileThatCannotBeDeleted_ReportedThroughOnExportError()
	{
		var errors = new List<string>();
		using (var printing = new PrintingControl(log.ExportControl))
		{
			printing.OnExportError += errors.Add;
			// The target is a system file this process cannot replace; Export returns false, one
			// error is reported, and the file still exists.
			Assert.False(printing.Export(FileType.EXPORT_TO_CSV, "/proc/version"));
		}
		Assert.Single(errors);
		Assert.True(File.Exists("/proc/version"));
	}

	[Fact]
	public void DocumentHeader_TagsPlaceAndStyleLines_MarginsFromMillimetres()
	{
		using (var printing = new PrintingControl(log.ExportControl, "<B14>Заголовок\n<C>По центру\n<F>Справа\n<20>Отступ\nБез тега\n~~~Не печатается"))
		{
			Assert.True(printing.Export(FileType.EXPORT_TO_TEXT, Path.Combine(folder, "log.txt")));
			// поля по умолчанию по 5 мм: 5 * 100 / 25.4 = 19 сотых дюйма, нижнее как левое
			Assert.Equal(new[] { 19, 19 }, new[] { printing.CompositeLink.Margins.Left, printing.CompositeLink.Margins.Bottom });
			Page page = printing.CompositeLink.PrintingSystem.Document.Pages[0];
			Func<string, TextBrick> line = text => page.Bricks.Single(b => b.Text == text);
			// The left margin is taken from the header brick's X, and the printable width is the
			// page width minus two equal margins; the centre and right checks measure within that
			// width.
			float left = line("Заголовок").Rect.X, width = page.Size.Width - 2 * left;

			Assert.True(line("Заголовок").Font.Bold);
			Assert.Equal(14, line("Заголовок").Font.SizeInPoints);
			// A centred line's left gap must equal half of the free width, within one unit either
			// way.
			Assert.InRange(line("По центру").Rect.X - left - (width - line("По центру").Rect.Width) / 2, -1, 1);
			Assert.InRange(line("Справа").Rect.Right - left - width, -1, 1);
			// смещение <20> в сотых долях дюйма: 20 * 100 / 50.8 = 39
			Assert.Equal(left + 39, line("Отступ").Rect.X);
			Assert.Equal(left, line("Без тега").Rect.X);
			// Lines without a font tag use the control's own font size.
			foreach (string text in new[] { "По центру", "Справа", "Отступ", "Без тега" })
				Assert.Equal(printing.Font.SizeInPoints, line(text).Font.SizeInPoints);
			Assert.False(line("По центру").Font.Bold);
			Assert.True(line("По центру").Rect.Top >= line("Заголовок").Rect.Bottom);
			// Lines starting with "~~~" are left out of the document.
			Assert.DoesNotContain(page.Bricks, b => b.Text.Contains("Не печатается"));
		}
	}

	// Текст файла экспорта: XLS по ячейкам, RTF с разобранными \uN?, PDF по таблицам ToUnicode его шрифтов
	static string ReadText(string file)
	{
		switch (Path.GetExtension(file))
		{
			case ".xls":
				using (FileStream stream = File.OpenRead(file))
				{
					ISheet sheet = new HSSFWorkbook(stream).GetSheetAt(0);
					// Rows that are missing for a row index come back as null and are skipped;
					// every cell is read through StringCellValue.
					return string.Join("\n", Enumerable.Range(0, sheet.LastRowNum + 1).Select(sheet.GetRow)
						.Where(r => r != null).SelectMany(r => r.Cells).Select(c => c.StringCellValue));
				}
			case ".rtf":
				return Regex.Replace(File.ReadAllText(file), @"\\u(-?\d+)\?", m => ((char)int.Parse(m.Groups[1].Value)).ToString());
			case ".pdf":
				return PdfText(file);
			default:
				return File.ReadAllText(file);
		}
	}

	static string PdfText(string file)
	{
		var text = new StringBuilder();
		foreach (PdfPage page in PdfReader.Open(file, PdfDocumentOpenMode.Import).Pages)
		{
			PdfDictionary fonts = page.Resources.Elements.GetDictionary("/Font");
			var maps = new Dictionary<string, Dictionary<string, char>>();
			foreach (string name in fonts.Elements.Keys)
			{
				// Fonts without a ToUnicode stream get no map. Each "<src><src><dst>" entry with 4
				// hex digits maps only the start code of the range to its target character.
				PdfDictionary cmap = fonts.Elements.GetDictionary(name).Elements.GetDictionary("/ToUnicode");
				if (cmap != null)
					maps[name] = Regex.Matches(Latin1(cmap.Stream.UnfilteredValue), @"<(\w{4})><\w{4}><(\w{4})>").Cast<Match>()
						.ToDictionary(m => m.Groups[1].Value, m => (char)Convert.ToInt32(m.Groups[2].Value, 16));
			}
			string font = null;
			// Tf sets the current font; a hex Tj string is decoded 4 hex digits per glyph through
			// that font's map, and a literal (…) Tj is appended as is. A hex string under a font
			// without a map throws KeyNotFoundException.
			foreach (Match m in Regex.Matches(Latin1(page.Contents.CreateSingleContent().Stream.UnfilteredValue), @"(/F\d+) [\d.]+ Tf|<(\w+)> Tj|\((.*)\) Tj"))
				if (m.Groups[1].Success)
					font = m.Groups[1].Value;
				else if (m.Groups[2].Success)
					for (int i = 0; i < m.Groups[2].Length; i += 4)
						text.Append(maps[font][m.Groups[2].Value.Substring(i, 4)]);
				else
					text.Append(m.Groups[3].Value);
		}
		return text.ToString();
	}

	static string Latin1(byte[] bytes)
	{
		// Latin-1 turns each byte into exactly one char, so the regexes can run over raw stream
		// bytes.
		return Encoding.GetEncoding("iso-8859-1").GetString(bytes);
	}
}
