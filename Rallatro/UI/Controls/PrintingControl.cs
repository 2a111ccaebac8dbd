using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrintingLinks;
using DevExpress.XtraEditors;
using Rallatro.Utils;
namespace Rallatro.UI.Controls
{
	/// <summary>
	/// Реализует механизм работы с печатью и экспортом в файлы.
	/// </summary>
	public class PrintingControl : System.ComponentModel.Component
	{
		/// <summary> 
		/// Поддерживаемые форматы файлов для экспорта данных.
		/// </summary>
		public enum ExportFileType
		{
			/// <summary>Текстовый файл с разделителями (без форматирования)</summary> 
			EXPORT_TO_CSV,
			/// <summary>HTML-страница</summary> 
			EXPORT_TO_HTML,
			/// <summary>Веб-страница с графикой в одном файле</summary> 
			EXPORT_TO_MHT,
			/// <summary>Файл формата Adobe Portable Document (*.pdf)</summary> 
			EXPORT_TO_PDF,
			/// <summary> Текстовый файл в формате MsWord (*.rtf)</summary> 
			EXPORT_TO_RTF,
			/// <summary>Простой текстовый файл (*.txt)</summary> 
			EXPORT_TO_TEXT,
			/// <summary>Таблица Microsoft Excel (*.xls)</summary> 
			EXPORT_TO_XLS
		}

		#region События

			/// <summary>Делегат, вызываемый при возникновении ошибки при экспорте.</summary>
			public delegate void ExportErrorEventHandler(string ErrorDescription);
			/// <summary>событие, которое возникает при ошибке сохранения в файл.</summary>
			public event ExportErrorEventHandler OnExportError;

		#endregion События

		#region Поля

			/// <summary>Подсистема печати.</summary>  
			private PrintingSystem printingSystem = new PrintingSystem();
			/// <summary>Компоновка печатаемых объектов.</summary>  
			private CompositeLink compositeLink = new CompositeLink();
			/// <summary>Печатаемый объект.</summary>  
			private DevExpress.XtraPrinting.IPrintable printableControl;
			/// <summary>Заголовок документа.</summary> 
			private string strDocumentHeader = "";
			/// <summary>подвал документа.</summary> 
			private string strDocumentFooter = "";
			/// <summary>формат печатаемого документа.</summary> 
			private PaperKind enumPaperKind = PaperKind.A4;
			/// <summary>Ориентация листа: false-книжная, true-альбомная.</summary> 
			private bool fLandScape = false;
			/// <summary>Левое поле.</summary> 
			private int iMarginLeft = 5;
			/// <summary>Верхнее поле.</summary> 
			private int iMarginTop = 15;
			/// <summary>Правое поле.</summary> 
			private int iMarginRight = 5;
			/// <summary>Нижнее поле.</summary> 
			private int iMarginBotom = 5;
			/// <summary>Параметры колонтитулов.</summary> 
			private string strColontitulHeader = "";
			/// <summary>Параметры колонтитулов.</summary> 
			private string strColontitulDateTimeFormat = "{0:dd.MM.yyyy HH:mm}";
			/// <summary>Параметры колонтитулов.</summary> 
			private string strColontitulPageNumberFormat = "Стр {0} из {1}";
			/// <summary>Параметры колонтитулов.</summary> 
			private string strColontitulFooter = "";
			/// <summary>Шрифт для заголовка и колонтитулов.</summary> 
			private Font fntFont = new Font("Courier New", 10, FontStyle.Regular);
			/// <summary>Признак необходимости формирования колонтитулов.</summary> 
			private bool fColontitul = true;

			/// <summary>Родительская MDI-форма для окна предпросмотра перед печатью.</summary> 
			public static Form PreviewMdiParent = null;

			/// <summary>Контейнер компонентов.</summary>
			private System.ComponentModel.IContainer components;

		#endregion Поля

		#region Конструкторы	

			/// <summary>
			/// Конструктор.
			/// </summary>
			public PrintingControl()
			{
				this.InitializeComponent();
				this.compositeLink.PrintingSystem = this.printingSystem;

				// Регистрация событий.
				this.compositeLink.CreateReportHeaderArea += new CreateAreaEventHandler(this.link_CreateReportHeaderArea);
				this.compositeLink.CreateReportFooterArea += new CreateAreaEventHandler(this.link_CreateReportFooterArea);
				this.compositeLink.CreateMarginalHeaderArea += new CreateAreaEventHandler(this.link_CreateMarginalHeaderArea);
				this.compositeLink.CreateMarginalFooterArea += new CreateAreaEventHandler(this.link_CreateMarginalFooterArea);
			}

			#region public PrintingControl(System.ComponentModel.IContainer container)
			/// <summary>
			/// Конструктор.
			/// </summary>
			public PrintingControl(System.ComponentModel.IContainer container)
							: this()
			{
				///
				/// Required for Windows.Forms Class Composition Designer support
				///
				container.Add(this);
			}
			#endregion

			/// <summary>
			/// конструктор класса.
			/// </summary>
			/// <param name="controlForPrinting">Контрол, печатаемое содержимое которого будем печатать или визуализировать.</param>
			public PrintingControl(DevExpress.XtraPrinting.IPrintable controlForPrinting): this()
			{
				this.printableControl = controlForPrinting;

				// The control is appended to the composite link, so a document built from this
				// instance includes it.
				this.AddLink(controlForPrinting);
			}

			/// <summary>
			/// конструктор класса.
			/// </summary>
			/// <param name="controlForPrinting">Контрол, печатаемое содержимое которого будем печатать или визуализировать.</param>
			/// <param name="strControlPrintingHeader">заголовок печатаемого документа.</param>
			public PrintingControl(DevExpress.XtraPrinting.IPrintable controlForPrinting, string strControlPrintingHeader): this(controlForPrinting)
			{
				this.strDocumentHeader = strControlPrintingHeader;
			}

		#endregion Конструкторы

		#region Свойства

			/// <summary>
			/// Компоновка печатаемых объектов.
			/// </summary>
			public CompositeLink CompositeLink
			{
				get {return this.compositeLink;}
			}

			/// <summary>
			/// Контрол, содержимое которого надо напечатать.
			/// </summary>
			[Browsable(true), Description("Контрол, содержимое которого надо распечатать.")]
			public DevExpress.XtraPrinting.IPrintable Control
			{
				get { return this.printableControl; }
				set
				{
					this.printableControl = value;
					// Setting this property adds another link. It does not replace the control
					// that was linked before.
					this.AddLink(value);
				}
			}
			
			/// <summary>Заголовок печатаемого документа.</summary> 
			[Browsable(true), Description("Заголовок печатаемого документа.")]
			public string DocumentHeader
			{
				get {return this.strDocumentHeader;}
				set {this.strDocumentHeader = value;}
			}

			/// <summary>Подвал печатаемого документа.</summary> 
			[Browsable(true), Description("Подвал печатаемого документа.")]
			public string DocumentFooter
			{
				get {return this.strDocumentFooter;}
				set {this.strDocumentFooter = value;}
			}

			/// <summary>Ориентация листа: true-альбомная, false-книжная.</summary> 
			[Browsable(true), Description("Ориентация листа: true-альбомная, false-книжная")]
			public bool LandScape
			{
				get {return this.fLandScape;}
				set {this.fLandScape = value;}
			}

			/// <summary>Формат печатаемого документа.</summary> 
			[Browsable(true), Description("Тип бумаги (A4, Leter и т.д.).")]
			public PaperKind PaperKind
			{
				get {return this.enumPaperKind;}
				set {this.enumPaperKind = value;}
			}
			
			/// <summary>Левое поле.</summary> 
			[Browsable(true), Description("Левое поле, мм.")]
			public int MarginLeft
			{
				get {return this.iMarginLeft;}
				set {this.iMarginLeft = value;}
			}
			
			/// <summary>Верхнее поле.</summary> 
			[Browsable(true), Description("Верхнее поле, мм.")]
			public int MarginTop
			{
				get {return this.iMarginTop;}
				set {this.iMarginTop = value;}
			}
			
			/// <summary>Правое поле.</summary> 
			[Browsable(true), Description("Правое поле, мм.")]
			public int MarginRight
			{
				get {return this.iMarginRight;}
				set {this.iMarginRight = value;}
			}
			
			/// <summary>Нижнее поле.</summary> 
			[Browsable(true), Description("Нижнее поле, мм.")]
			public int MarginBotom
			{
				get {return this.iMarginBotom;}
				set {this.iMarginBotom = value;}
			}

			/// <summary>Текст в верхнем колонтитуле.</summary> 
			[Browsable(true), Description("Текст в центральной части верхнего колонтитула.")]
			public string ColontitulHeader
			{
				get {return this.strColontitulHeader;}
				set {this.strColontitulHeader = value;}
			}
			
			/// <summary>Формат отображения даты в верхнем колонтитуле.</summary> 
			[Browsable(true), Description("Формат для вывода даты и времени в левой части верхнего колонтитула. Если пустой, то дата/время не выводится.")]
			public string ColontitulDateTimeFormat
			{
				get {return this.strColontitulDateTimeFormat;}
				set {this.strColontitulDateTimeFormat = value;}
			}
			
			/// <summary>Формат нумерации страниц в верхнем колонтитуле.</summary> 
			[Browsable(true), Description("Формат для номеров страниц в правой части верхнего колонтитула. Если пустой, то номера страниц не выводятся.")]
			public string ColontitulPageNumberFormat
			{
				get {return this.strColontitulPageNumberFormat;}
				set {this.strColontitulPageNumberFormat = value;}
			}
			
			/// <summary>Текст в нижнем колонтитуле.</summary> 
			[Browsable(true), Description("Текст в нижнем колонтитуле.")]
			public string ColontitulFooter
			{
				get {return this.strColontitulFooter;}
				set {this.strColontitulFooter = value;}
			}

			/// <summary>Шрифт для заголовка и колонтитулов.</summary> 
			[Browsable(true), Description("Шрифт для заголовка и колонтитулов.")]
			public Font Font
			{
				get {return this.fntFont;}
				set {this.fntFont = value;}
			}
			
			/// <summary>Признак необходимости формирования колонтитулов.</summary> 
			[Browsable(true), Description("Признак необходимости формирования колонтитулов.")]
			public bool Colontitul
			{
				get {return this.fColontitul;}
				set {this.fColontitul = value;}
			}
			

		#endregion Свойства

		#region Методы

			/// <summary>
			/// Печатает документ.
			/// </summary>
			/// <returns>DialogResult - как зыкончился диалог.</returns>
			public System.Windows.Forms.DialogResult PrintDocument()
			{
				try
				{
					// создаем документ для печати.
					this.CreatingDocument();
				}
				catch (Exception exc)
				{
					// A failure to build the document is rethrown to the caller wrapped in an
					// outer exception. A failure while printing is only shown to the user, and
					// Cancel is returned.
					throw new Exception("Ошибка при создании документа для печати.", exc);
				}

				try
				{
					// печатаем.
					return this.printingSystem.PrintDlg();
				}
				catch (Exception exc)
				{
					XtraMessageBox.Show("Ошибка при печати документа. " + exc.Message, "Печать", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return DialogResult.Cancel;
				}
			}

			/// <summary>
			/// Отображает компонент для предварительного просмотра печатаемых страниц.
			/// </summary>
			public void PrintPreview()
			{
			    // This parent is static, so it applies to previews from every instance of this
			    // component.
			    if (PrintingControl.PreviewMdiParent != null)
			    {
                    this.printingSystem.PreviewFormEx.MdiParent = PrintingControl.PreviewMdiParent;
                    this.printingSystem.PreviewFormEx.WindowState = FormWindowState.Maximized;
			    }
                // The main menu and toolbar customization in the preview form are turned off for
                // every preview.
                this.printingSystem.PreviewFormEx.PrintBarManager.MainMenu.Visible = false;
                this.printingSystem.PreviewFormEx.PrintBarManager.AllowCustomization = false;
                this.printingSystem.PreviewFormEx.PrintBarManager.AllowQuickCustomization = false;
				this.CreatingDocument();
				this.compositeLink.ShowPreview();
			}

			/// <summary>
			/// Экспортирует данные в файл. 
			/// </summary>
			/// <param name="eft">тип файла экспорта.</param>
			/// <param name="strFullFileName">полное имя файла для сохранения данных.</param>
			/// <returns>true - если справились с экспортом, false - в противном случае.</returns>
			public bool Export(ExportFileType eft, string strFullFileName)
			{
				try
				{
					// создаем временный документ, чтобы экспортиовать его.
					this.CreatingDocument();
				}
				catch (Exception exc)
				{
					XtraMessageBox.Show("Ошибка при создании документа для экспорта данных в файл: " + strFullFileName + "\n" + exc.Message, "Сохранение в файл", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}

				string strOldFileName = null;
				bool fExported = false;
				try
				{

					// убеждаемся, что имя файла не содержит недопустимых символов.
					strFullFileName = Path.Combine(Path.GetDirectoryName(strFullFileName), FileUtils.RemoveInvalidFileNameCharacters(Path.GetFileName(strFullFileName)));

					// убираем файл до сохранения, если он существует.
					try
					{
						// The old file is moved aside before export starts. It is deleted once the
						// export succeeds; if the export fails or the XLS dialog is cancelled, it
						// is put back at that path.
						if (File.Exists(strFullFileName))
						{
							strOldFileName = Path.Combine(Path.GetDirectoryName(strFullFileName), Path.GetRandomFileName());
							File.Move(strFullFileName, strOldFileName);
						}
					}
					catch (Exception exc)
					{
						// When an OnExportError subscriber exists, it receives the message instead
						// of the user seeing a message box.
						if (this.OnExportError != null) this.OnExportError(exc.Message);
						else XtraMessageBox.Show("Не удалось сохранить данные в файл: " + strFullFileName + "\r\n" + exc.Message, "Сохранение в файл", MessageBoxButtons.OK, MessageBoxIcon.Error);

						return false;
					}

					// в зависимости от типа файла сохраняем данные во временный документ в файл.
					switch (eft)
					{
						// CSV.
						case ExportFileType.EXPORT_TO_CSV:
							this.printingSystem.ExportToCsv(strFullFileName);
							break;
						// HTML.
						case ExportFileType.EXPORT_TO_HTML:
							this.printingSystem.ExportToHtml(strFullFileName);
							break;
						// MHT.
						case ExportFileType.EXPORT_TO_MHT:
							this.printingSystem.ExportToMht(strFullFileName);
							break;
						// PDF.
						case ExportFileType.EXPORT_TO_PDF:
							this.printingSystem.ExportToPdf(strFullFileName);
							break;
						// RTF.
						case ExportFileType.EXPORT_TO_RTF:
							this.printingSystem.ExportToRtf(strFullFileName);
							break;
						// TXT.
						case ExportFileType.EXPORT_TO_TEXT:
							this.printingSystem.ExportToText(strFullFileName);
							break;
						// XLS.
						case ExportFileType.EXPORT_TO_XLS:
							string shtName = Path.GetFileNameWithoutExtension(strFullFileName);
							var options = this.printingSystem.ExportOptions.Xls;
							options.ShowGridLines = true;
							// The sheet name keeps only word characters, dots, '@', spaces and
							// hyphens taken from the file name. For example, "Report (1)" becomes
							// "Report 1".
							options.SheetName = Regex.Replace(shtName, @"[^\w\.@ -]", "");
							options.TextExportMode = DevExpress.XtraPrinting.TextExportMode.Text;
							// The user can edit the XLS options in a dialog. Cancelling it returns
							// false, and nothing is written.
							if (DevExpress.XtraPrinting.ExportOptionsTool.EditExportOptions(options, this.printingSystem) == DialogResult.Cancel)
							{
								return false;
							}
							this.printingSystem.ExportToXls(strFullFileName, options);
							break;

						// другие форматы не поддерживаются - будет предупреждение.
						default:
							XtraMessageBox.Show("Экспорт в " + eft.ToString() + " не поддерживается.", "Экспорт", MessageBoxButtons.OK, MessageBoxIcon.Warning);
							return false;
					}

					// Export reports failure through its return value, the event or a message box,
					// and does not throw.
					fExported = true;
					return true;
				}
				catch (Exception exc)
				{
					if (this.OnExportError != null) this.OnExportError(exc.Message);
					else XtraMessageBox.Show("Ошибка при экспорте данных в файл: " + strFullFileName + "\n" + exc.Message, "Экспорт", MessageBoxButtons.OK, MessageBoxIcon.Error);

					return false;
				}
				finally
				{
					// прежний файл удаляем после успешного экспорта, иначе возвращаем на место.
					if (strOldFileName != null && File.Exists(strOldFileName))
					{
						if (!fExported)
						{
							File.Delete(strFullFileName);
							File.Move(strOldFileName, strFullFileName);
						}
						else
							File.Delete(strOldFileName);
					}
				}
			}
			
			/// <summary>
			/// добавляес печатаемый контрол в ссылки.
			/// </summary>
			/// <param name="control">печатаемый контрол.</param>
			public void AddLink(DevExpress.XtraPrinting.IPrintable control)
			{
				// Each call appends a new link to the composite link. Links added earlier stay
				// until ClearLinks is called, so their content is printed in the order it was
				// added.
				PrintableComponentLink link = new PrintableComponentLink(printingSystem);

				link.Component = control;

				compositeLink.Links.Add(link);
			}

			/// <summary>
			/// Очищает коллекцию всех печатаемых компонентов.
			/// </summary>
			public void ClearLinks()
			{
				compositeLink.Links.Clear();
			}

		#endregion Методы
		#region Служебные методы

			#region Методы обработки событий

			private void link_CreateReportHeaderArea(object sender, CreateAreaEventArgs e)
			{
				if (string.IsNullOrEmpty(strDocumentHeader))
				{
					return;
				}
				// The report header starts at the top of the area, offset 0. The report footer
				// starts at offset 2.
				PrintingStrings(e, strDocumentHeader, 0);
			}

			private void link_CreateReportFooterArea(object sender, CreateAreaEventArgs e)
			{
				if (string.IsNullOrEmpty(strDocumentFooter))
				{
					return;
				}
				PrintingStrings(e, strDocumentFooter, 2);
			}
			
			private void link_CreateMarginalHeaderArea(object sender, CreateAreaEventArgs e)
			{
				if (!fColontitul)
				{
					return;
				}
				
				e.Graph.Font = fntFont;
				e.Graph.BackColor = Color.Transparent;
				// The height of the header band grows with the number of lines in the header text.
				// For example, two lines give 1 + 2 = 3 font heights.
				int iColontitulLines = strColontitulHeader.Split('\n').Length;
				iColontitulLines = (iColontitulLines == 0 ? 2 : 1) + iColontitulLines;

				RectangleF recT = new RectangleF(0, 0, 0, e.Graph.Font.Height * iColontitulLines);
				PageInfoBrick brk = null;

				// выводим дату в лева.
				if (strColontitulDateTimeFormat.Trim() != "")
				{
					brk = e.Graph.DrawPageInfo(PageInfo.DateTime, strColontitulDateTimeFormat, Color.Black, recT, 0);
					brk.Alignment = BrickAlignment.Near;
					brk.AutoWidth = true;
				}
				
				// выводим заголовок документа в центре.
				brk = e.Graph.DrawPageInfo(PageInfo.None, strColontitulHeader, Color.Black, recT, 0);
				brk.Alignment = BrickAlignment.Center;
				brk.AutoWidth = true;

				// выводим номера страниц в право.
				if (strColontitulPageNumberFormat.Trim() != "")
				{
					// In the page-number format, {0} is the current page and {1} is the total, for
					// example "Стр 2 из 5".
					brk = e.Graph.DrawPageInfo(PageInfo.NumberOfTotal, strColontitulPageNumberFormat, Color.Black, recT, 0);
					brk.Alignment = BrickAlignment.Far;
					brk.AutoWidth = true;
				}
			}
			
			private void link_CreateMarginalFooterArea(object sender, CreateAreaEventArgs e)
			{
				if (!fColontitul)
				{
					return;
				}
				
				e.Graph.Font = fntFont;
				e.Graph.BackColor = Color.Transparent;
				int iColontitulLines = strColontitulFooter.Split('\n').Length;
				iColontitulLines = (iColontitulLines == 0 ? 2 : 1) + iColontitulLines;

				RectangleF recT = new RectangleF(0, 0, 0, e.Graph.Font.Height * iColontitulLines);

				// выводим подвал документа.
				PageInfoBrick brk = e.Graph.DrawPageInfo(PageInfo.None, strColontitulFooter, Color.Black, recT, 0);
				brk.Alignment = BrickAlignment.Center;
				brk.AutoWidth = true;
			}

			#endregion Методы обработки событий

			/// <summary>
			/// Печатает строки.
			/// </summary>
			/// <param name="e">контекст печати.</param>
			/// <param name="strPrintingText">строки для печати.</param>
			/// <param name="sngTop">смещение печати.</param>
			private void PrintingStrings(CreateAreaEventArgs e, string strPrintingText, float sngTop)
			{
				try
				{
					e.Graph.BackColor = Color.White;

					float sngCurTop = sngTop;

					float sngLeft = 0;

					float sngDefFontSize = this.fntFont.Size;
					int iCurTagPosBeg = 0;
					int iCurTagPosEnd = 0;
					string strCurTag = "";

					string strTmpPrintingText = strPrintingText;
					// Everything from the first "~~~" onward is dropped, so text after that marker
					// is never printed.
					iCurTagPosBeg = strTmpPrintingText.IndexOf("~~~");
					if (iCurTagPosBeg > -1)
					{
						strTmpPrintingText = strTmpPrintingText.Substring(0, iCurTagPosBeg);
					}

					SizeF size;
					string[] strs = strTmpPrintingText.Split('\n');
					for(int iCnt = 0; iCnt < strs.Length; iCnt++)
					{
						// ищем тэг.
						iCurTagPosBeg = strs[iCnt].LastIndexOf("<");
						iCurTagPosEnd = strs[iCnt].LastIndexOf(">");
						if (iCurTagPosBeg > -1 && iCurTagPosEnd > iCurTagPosBeg)	
						{
							strCurTag = strs[iCnt].Substring(iCurTagPosBeg + 1, iCurTagPosEnd - iCurTagPosBeg - 1);
							strs[iCnt] = strs[iCnt].Substring(0, iCurTagPosBeg) + strs[iCnt].Substring(iCurTagPosEnd + 1);

							// меняем шрифт для печати, если требуется.
							if (strCurTag.IndexOf("B") > -1)
							{
								// Everything after the style letter is parsed as the font size.
								// For example, "B14" gives 14 pt bold. Text that does not parse
								// throws here, and the catch below shows a message, so the
								// remaining lines are not drawn.
								sngDefFontSize = Single.Parse(strCurTag.Substring(strCurTag.IndexOf("B") + 1));
								e.Graph.Font = new System.Drawing.Font(fntFont.Name, sngDefFontSize, System.Drawing.FontStyle.Bold);
							}
							else if (strCurTag.IndexOf("R") > -1)
							{
								sngDefFontSize = Single.Parse(strCurTag.Substring(strCurTag.IndexOf("R") + 1));
								e.Graph.Font = new System.Drawing.Font(fntFont.Name, sngDefFontSize, System.Drawing.FontStyle.Regular);
							}
							else if (strCurTag.IndexOf("I") > -1)
							{
								sngDefFontSize = Single.Parse(strCurTag.Substring(strCurTag.IndexOf("I") + 1));
								e.Graph.Font = new System.Drawing.Font(fntFont.Name, sngDefFontSize, System.Drawing.FontStyle.Italic);
							}
							else if (strCurTag.IndexOf("U") > -1)
							{
								sngDefFontSize = Single.Parse(strCurTag.Substring(strCurTag.IndexOf("U") + 1));
								e.Graph.Font = new System.Drawing.Font(fntFont.Name, sngDefFontSize, System.Drawing.FontStyle.Underline);
							}
							else
							{
								// A tag without a style letter falls back to the base font.
								// Without this, the font from an earlier tagged line would carry
								// over to this one.
								e.Graph.Font = fntFont;
							}

							
							strs[iCnt] = strs[iCnt].Trim();

							// Centre and right alignment are worked out from the measured width of
							// the text against the printable width. For example, with a width of
							// 700 and text 300 wide, centring gives an offset of 200.
							int iWidthPage = (int)e.Graph.ClientPageSize.Width;

							size = e.Graph.MeasureString(strs[iCnt], iWidthPage);

							if (strCurTag.IndexOf("N") > -1)
							{
								sngLeft = 0;
							}
							else if (strCurTag.IndexOf("C") > -1)
							{
								sngLeft = (iWidthPage - size.Width) / 2;
							}
							else if (strCurTag.IndexOf("F") > -1)
							{
								sngLeft = iWidthPage - size.Width;
							}
							else
							{
								string strTmpLeft = "";
								// Only the leading digits of the tag are taken as the offset. The
								// scan stops at the first character that is not a digit.
								for(int iCntTmp = 0; iCntTmp < strCurTag.Length; iCntTmp++)
								{
									if (!Char.IsNumber(strCurTag, iCntTmp)) break;

									strTmpLeft += strCurTag.Substring(iCntTmp, 1);
								}
								if (strTmpLeft != "")
								{
									sngLeft = (int)(Single.Parse(strTmpLeft) * 100 / 50.8);
								}
								else
								{
									sngLeft = 0;
								}
							}

						}
						else // если нет тэга, то выравниваем влевую сторону.
						{
							sngLeft = 0;

							// A line without a tag is reset to the base font and to the left edge,
							// whatever earlier lines set.
							e.Graph.Font = fntFont;

							int iWidthPage = (int)e.Graph.ClientPageSize.Width;

							size = e.Graph.MeasureString(strs[iCnt], iWidthPage);
						}

						// выводим строку.
						e.Graph.DrawString(strs[iCnt], System.Drawing.Color.Black, new RectangleF(new PointF(sngLeft, sngCurTop), size), 0);

						sngCurTop += size.Height;
					}
				}
				catch (Exception exc)
				{
					// Errors are shown rather than rethrown, so document creation goes on without
					// the rest of these lines.
					XtraMessageBox.Show("Ошибка отображения строк при предпросмотре перед печатью.\n" + exc.Message);
				}
			}

			/// <summary>
			/// подготавливает документ для печати, экспорта или предпросмотра.
			/// </summary>
			private void CreatingDocument()
			{
				// This must run before every print, preview or export, because the page settings
				// and header text are read only when the document is built.
				compositeLink.PaperKind = this.PaperKind;
				compositeLink.Landscape = this.fLandScape;
				// The margins are kept in millimetres and converted here to the link's hundredths
				// of an inch. For example, the default left margin of 5 mm gives 5 * 100 / 25.4 =
				// 19.68, which truncates to 19.
				compositeLink.Margins.Left = (int)(this.iMarginLeft * 100 / 25.4);
				compositeLink.Margins.Top = (int)(this.iMarginTop * 100 / 25.4);
				compositeLink.Margins.Right = (int)(this.iMarginRight * 100 / 25.4);
				compositeLink.Margins.Bottom = (int)(this.iMarginBotom * 100 / 25.4);
				
				// подготавливаем документ.
				this.compositeLink.CreateDocument();
			}

		#endregion Служебные методы

        #region Члены IDisposable

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The handlers are detached, the link and printing system disposed and the references
            // cleared after base disposal. After this, the component cannot print, preview or export.
            base.Dispose(disposing);
            this.compositeLink.CreateReportHeaderArea -= new CreateAreaEventHandler(this.link_CreateReportHeaderArea);
            this.compositeLink.CreateReportFooterArea -= new CreateAreaEventHandler(this.link_CreateReportFooterArea);
            this.compositeLink.CreateMarginalHeaderArea -= new CreateAreaEventHandler(this.link_CreateMarginalHeaderArea);
            this.compositeLink.CreateMarginalFooterArea -= new CreateAreaEventHandler(this.link_CreateMarginalFooterArea);
            if (disposing)
            {
                this.compositeLink.Dispose();
                this.printingSystem.Dispose();
            }
            this.OnExportError = null;
            this.printingSystem = null;
            this.compositeLink = null;
            this.printableControl = null;
        }
        #endregion

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
		/// Метод для инициализации компонента.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion

    }

}
