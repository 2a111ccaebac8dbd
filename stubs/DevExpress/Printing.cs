// Заглушка DevExpress (DevExpress.XtraPrinting, DevExpress.XtraPrintingLinks): простой движок печати. Ссылка раскладывает
// страницы по формату бумаги, ориентации и полям; BrickGraphics её областей записывает нарисованный текст, а система печати
// печатает, показывает и экспортирует страницы.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraPrinting.Preview;

namespace DevExpress.XtraPrinting
{
    /// <summary>A component whose content a PrintableComponentLink prints in its detail area.</summary>
    public interface IPrintable
    {
        void CreateDetailArea(BrickGraphics graph);
    }

    public enum PageInfo { None, DateTime, NumberOfTotal }
    public enum BrickAlignment { None, Near, Center, Far }
    /// <summary>
    /// This stub defines only None and All, while DevExpress's BorderSide also has Left, Top, Right
    /// and Bottom, which combine into All, so a brick here can be framed on all sides or on none.
    /// </summary>
    public enum BorderSide { None = 0, All = 15 }
    public enum TextExportMode { Value, Text }

    /// <summary>Text drawn in a rectangle (pixels, 1/96 inch) with the font and colors current when it was drawn.</summary>
    public class TextBrick
    {
        public string Text;
        public RectangleF Rect;
        public Font Font;
        public Color ForeColor, BackColor;
        public BorderSide Sides;
        public Image Image;
        /// <summary>Near, Center or Far place the brick at the left, middle or right of the page width.</summary>
        public BrickAlignment Alignment;
        /// <summary>The brick takes the width of its text.</summary>
        public bool AutoWidth;

        protected virtual string GetText(int page, int pageCount)
        {
            return Text;
        }

        internal TextBrick Place(float left, float top, float pageWidth, int page, int pageCount)
        {
            TextBrick placed = (TextBrick)MemberwiseClone();
            placed.Text = GetText(page, pageCount);
            RectangleF r = Rect;
            if (AutoWidth || r.Width <= 0) r.Width = BrickGraphics.Measure(placed.Text, Font, 0).Width;
            if (Alignment == BrickAlignment.Near) r.X = 0;
            else if (Alignment == BrickAlignment.Center) r.X = (pageWidth - r.Width) / 2;
            else if (Alignment == BrickAlignment.Far) r.X = pageWidth - r.Width;
            r.Offset(left, top);
            placed.Rect = r;
            return placed;
        }
    }

    /// <summary>Text that depends on the page: the date/time, "page of pages" ({0} and {1}) or a plain text.</summary>
    public class PageInfoBrick : TextBrick
    {
        public PageInfo PageInfo;

        protected override string GetText(int page, int pageCount)
        {
            if (PageInfo == PageInfo.DateTime)
                return Text.Contains("{0") ? string.Format(Text, DateTime.Now) : DateTime.Now.ToString(Text);
            return PageInfo == PageInfo.NumberOfTotal ? string.Format(Text, page, pageCount) : Text;
        }
    }

    public class BrickGraphics
    {
        static readonly Graphics measurer = Graphics.FromImage(new Bitmap(1, 1));
        internal readonly List<TextBrick> Bricks = new List<TextBrick>();
        public Font Font = Control.DefaultFont;
        public Color BackColor = Color.Transparent;
        public readonly SizeF ClientPageSize;

        internal BrickGraphics(SizeF clientPageSize)
        {
            ClientPageSize = clientPageSize;
        }

        public TextBrick DrawString(string text, Color foreColor, RectangleF rect, BorderSide sides)
        {
            return Add(new TextBrick(), text, foreColor, rect, sides);
        }

        public PageInfoBrick DrawPageInfo(PageInfo pageInfo, string format, Color foreColor, RectangleF rect, BorderSide sides)
        {
            return Add(new PageInfoBrick { PageInfo = pageInfo }, format, foreColor, rect, sides);
        }

        T Add<T>(T brick, string text, Color foreColor, RectangleF rect, BorderSide sides) where T : TextBrick
        {
            brick.Text = text;
            brick.ForeColor = foreColor;
            brick.Rect = rect;
            brick.Sides = sides;
            brick.Font = Font;
            brick.BackColor = BackColor;
            Bricks.Add(brick);
            return brick;
        }

        public SizeF MeasureString(string text, int width)
        {
            return Measure(text, Font, width);
        }

        internal static SizeF Measure(string text, Font font, int width)
        {
            lock (measurer) return width > 0 ? measurer.MeasureString(text, font, width) : measurer.MeasureString(text, font);
        }

        internal float Bottom
        {
            get { return Bricks.Count == 0 ? 0 : Bricks.Max(b => b.Rect.Bottom); }
        }
    }

    public class CreateAreaEventArgs : EventArgs
    {
        public readonly BrickGraphics Graph;
        public CreateAreaEventArgs(BrickGraphics graph) { Graph = graph; }
    }

    public delegate void CreateAreaEventHandler(object sender, CreateAreaEventArgs e);

    public class Page
    {
        public readonly List<TextBrick> Bricks = new List<TextBrick>();
        public SizeF Size;
    }

    public class Document
    {
        public readonly List<Page> Pages = new List<Page>();
        /// <summary>The bricks of the report header, the content and the report footer, row by row, as the exports write them.</summary>
        internal readonly List<List<TextBrick>> Rows = new List<List<TextBrick>>();
        internal Size PaperSize;
        internal bool Landscape;
        internal float Left;
    }

    public class Link : Component
    {
        public PrintingSystem PrintingSystem;
        public PaperKind PaperKind = PaperKind.A4;
        public bool Landscape;
        /// <summary>In hundredths of an inch.</summary>
        public Margins Margins = new Margins(100, 100, 100, 100);
        public event CreateAreaEventHandler CreateReportHeaderArea, CreateReportFooterArea, CreateMarginalHeaderArea, CreateMarginalFooterArea;

        internal virtual IEnumerable<IPrintable> Printables
        {
            get { yield break; }
        }

        /// <summary>
        /// Lays out the document: the marginal header and footer on every page (the page body starts below the top
        /// margin or the header, whichever is lower), then the report header, each printable's content and the report
        /// footer, row after row, a row that does not fit going to the next page.
        /// </summary>
        public void CreateDocument()
        {
            var doc = new Document { Landscape = Landscape };
            switch (PaperKind)
            {
                case PaperKind.A3: doc.PaperSize = new Size(1169, 1654); break;
                case PaperKind.A5: doc.PaperSize = new Size(583, 827); break;
                case PaperKind.Letter: doc.PaperSize = new Size(850, 1100); break;
                case PaperKind.Legal: doc.PaperSize = new Size(850, 1400); break;
                default: doc.PaperSize = new Size(827, 1169); break;
            }
            const float k = 0.96f;
            var size = new SizeF((Landscape ? doc.PaperSize.Height : doc.PaperSize.Width) * k, (Landscape ? doc.PaperSize.Width : doc.PaperSize.Height) * k);
            doc.Left = Margins.Left * k;
            var client = new SizeF(size.Width - doc.Left - Margins.Right * k, size.Height - (Margins.Top + Margins.Bottom) * k);
            BrickGraphics header = Area(CreateMarginalHeaderArea, client), footer = Area(CreateMarginalFooterArea, client);
            float top = Math.Max(Margins.Top * k, header.Bottom), bottom = size.Height - Math.Max(Margins.Bottom * k, footer.Bottom);
            var areas = new List<BrickGraphics> { Area(CreateReportHeaderArea, client) };
            foreach (IPrintable printable in Printables)
            {
                var graph = new BrickGraphics(client);
                printable.CreateDetailArea(graph);
                areas.Add(graph);
            }
            areas.Add(Area(CreateReportFooterArea, client));

            Page page = null;
            float y = top;
            foreach (BrickGraphics area in areas)
            {
                float areaTop = y, shift = 0;
                foreach (var row in area.Bricks.GroupBy(b => b.Rect.Top).OrderBy(r => r.Key))
                {
                    float height = row.Max(b => b.Rect.Bottom) - row.Key, rowTop = areaTop + row.Key - shift;
                    if (page == null || rowTop + height > bottom && rowTop > top)
                    {
                        doc.Pages.Add(page = new Page { Size = size });
                        if (rowTop + height > bottom) { areaTop = rowTop = top; shift = row.Key; }
                    }
                    List<TextBrick> placed = row.Select(b => b.Place(doc.Left, rowTop - row.Key, client.Width, 0, 0)).ToList();
                    page.Bricks.AddRange(placed);
                    doc.Rows.Add(placed);
                    y = rowTop + height;
                }
            }
            if (page == null) doc.Pages.Add(new Page { Size = size });
            for (int i = 0; i < doc.Pages.Count; i++)
            {
                doc.Pages[i].Bricks.AddRange(header.Bricks.Select(b => b.Place(doc.Left, top - header.Bottom, client.Width, i + 1, doc.Pages.Count)));
                doc.Pages[i].Bricks.AddRange(footer.Bricks.Select(b => b.Place(doc.Left, bottom, client.Width, i + 1, doc.Pages.Count)));
            }
            PrintingSystem.Document = doc;
        }

        BrickGraphics Area(CreateAreaEventHandler handler, SizeF client)
        {
            var graph = new BrickGraphics(client);
            if (handler != null) handler(this, new CreateAreaEventArgs(graph));
            return graph;
        }

        public void ShowPreview()
        {
            PrintingSystem.ShowPreview();
        }
    }

    public class PrintableComponentLink : Link
    {
        public IPrintable Component;

        public PrintableComponentLink() { }

        public PrintableComponentLink(PrintingSystem printingSystem)
        {
            PrintingSystem = printingSystem;
        }

        public PrintingSystem PrintingSystemBase
        {
            get { return PrintingSystem; }
            set { PrintingSystem = value; }
        }

        internal override IEnumerable<IPrintable> Printables
        {
            get { return Component == null ? new IPrintable[0] : new[] { Component }; }
        }
    }

    public class XlsExportOptions
    {
        public string SheetName = "";
        public bool ShowGridLines;
        public TextExportMode TextExportMode;
    }

    public class ExportOptions
    {
        public readonly XlsExportOptions Xls = new XlsExportOptions();
    }

    public static class ExportOptionsTool
    {
        /// <summary>A dialog for the sheet name and grid lines; OK stores them in the options.</summary>
        public static DialogResult EditExportOptions(XlsExportOptions options, PrintingSystem printingSystem)
        {
            using (var form = new Form { Text = "Параметры экспорта в XLS", FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false,
                MaximizeBox = false, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(300, 105) })
            {
                var name = new TextBox { Text = options.SheetName, Bounds = new Rectangle(100, 12, 188, 20) };
                var lines = new CheckBox { Text = "Линии сетки", Checked = options.ShowGridLines, Bounds = new Rectangle(12, 40, 276, 20) };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(132, 72, 75, 23) };
                var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(213, 72, 75, 23) };
                form.Controls.AddRange(new Control[] { new Label { Text = "Имя листа:", Bounds = new Rectangle(12, 15, 85, 20) }, name, lines, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    options.SheetName = name.Text;
                    options.ShowGridLines = lines.Checked;
                }
                return result;
            }
        }
    }

    public class PrintingSystem : Component, ISupportInitialize
    {
        public readonly List<object> Links = new List<object>();
        public readonly ExportOptions ExportOptions = new ExportOptions();
        public Document Document = new Document();
        PrintPreviewFormEx previewForm;

        public PrintingSystem() { }

        public PrintingSystem(IContainer container)
        {
            container.Add(this);
        }

        public PrintPreviewFormEx PreviewFormEx
        {
            get { return previewForm == null || previewForm.IsDisposed ? previewForm = new PrintPreviewFormEx(this) : previewForm; }
        }

        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>A PrintDocument that draws the document's pages, at their sizes, one per printed page.</summary>
        internal PrintDocument CreatePrintDocument()
        {
            var print = new PrintDocument { DocumentName = "Document" };
            print.DefaultPageSettings.PaperSize = new PaperSize("Custom", Document.PaperSize.Width, Document.PaperSize.Height);
            print.DefaultPageSettings.Landscape = Document.Landscape;
            int index = 0;
            print.BeginPrint += (s, e) => index = 0;
            print.PrintPage += (s, e) =>
            {
                // pixels (1/96 inch) as points scaled by 3/4: Mono prints text in points whatever PageUnit and PageScale say
                e.Graphics.PageUnit = GraphicsUnit.Point;
                e.Graphics.ScaleTransform(0.75f, 0.75f);
                if (index < Document.Pages.Count) DocumentWriter.Draw(e.Graphics, Document.Pages[index++]);
                e.HasMorePages = index < Document.Pages.Count;
            };
            return print;
        }

        /// <summary>Shows a PrintDialog and prints the pages when it is confirmed.</summary>
        public DialogResult PrintDlg()
        {
            using (var dialog = new PrintDialog { Document = CreatePrintDocument(), UseEXDialog = true })
            {
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK) dialog.Document.Print();
                return result;
            }
        }

        internal void ShowPreview()
        {
            PrintPreviewFormEx form = PreviewFormEx;
            form.ShowPages(Document.Pages);
            form.Show();
        }

        public void ExportToCsv(string filePath)
        {
            File.WriteAllText(filePath, DocumentWriter.Text(Document, ",", true), Encoding.UTF8);
        }

        public void ExportToText(string filePath)
        {
            File.WriteAllText(filePath, DocumentWriter.Text(Document, "\t", false), Encoding.UTF8);
        }

        public void ExportToHtml(string filePath)
        {
            File.WriteAllText(filePath, DocumentWriter.Html(Document, Path.GetFileNameWithoutExtension(filePath)), new UTF8Encoding(false));
        }

        public void ExportToMht(string filePath)
        {
            File.WriteAllText(filePath, DocumentWriter.Mht(Document, Path.GetFileNameWithoutExtension(filePath)), new UTF8Encoding(false));
        }

        public void ExportToRtf(string filePath)
        {
            File.WriteAllText(filePath, DocumentWriter.Rtf(Document), Encoding.ASCII);
        }

        public void ExportToPdf(string filePath)
        {
            DocumentWriter.Pdf(Document, filePath);
        }

        public void ExportToXls(string filePath, XlsExportOptions options)
        {
            DocumentWriter.Xls(Document, filePath, options);
        }
    }
}

namespace DevExpress.XtraPrinting.Preview
{
    /// <summary>
    /// The preview window: the pages drawn one under another on a scrolling panel, a toolbar with the print
    /// command, and the main menu bar (File: print, close) above it.
    /// </summary>
    public class PrintPreviewFormEx : Form
    {
        public readonly PrintBarManager PrintBarManager = new PrintBarManager();
        readonly Panel view = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.DarkGray };
        List<Page> pages = new List<Page>();

        public PrintPreviewFormEx(PrintingSystem printingSystem)
        {
            Text = "Предварительный просмотр";
            Size = new Size(900, 700);
            var toolBar = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            toolBar.Items.Add("Печать...", null, (s, e) => printingSystem.PrintDlg());
            var file = new ToolStripDropDownButton("Файл") { ShowDropDownArrow = false };
            file.DropDownItems.Add("Печать...", null, (s, e) => printingSystem.PrintDlg());
            file.DropDownItems.Add("Закрыть", null, (s, e) => Close());
            PrintBarManager.MainMenu.Strip.Items.Add(file);
            view.Paint += View_Paint;
            view.Scroll += (s, e) => view.Invalidate();
            Controls.Add(view);
            Controls.Add(toolBar);
            Controls.Add(PrintBarManager.MainMenu.Strip);
        }

        internal void ShowPages(List<Page> pages)
        {
            this.pages = pages;
            SizeF size = pages.Count == 0 ? SizeF.Empty : pages[0].Size;
            view.AutoScrollMinSize = new Size((int)size.Width + 20, pages.Count * ((int)size.Height + 10) + 10);
            view.Invalidate();
        }

        void View_Paint(object sender, PaintEventArgs e)
        {
            float y = 10 + view.AutoScrollPosition.Y;
            foreach (Page page in pages)
            {
                if (y < view.ClientSize.Height && y + page.Size.Height > 0)
                {
                    e.Graphics.TranslateTransform(10 + view.AutoScrollPosition.X, y);
                    e.Graphics.FillRectangle(Brushes.White, 0, 0, page.Size.Width, page.Size.Height);
                    DocumentWriter.Draw(e.Graphics, page);
                    e.Graphics.ResetTransform();
                }
                y += page.Size.Height + 10;
            }
        }
    }

    public class PrintBarManager
    {
        public readonly XtraBars.Bar MainMenu = new XtraBars.Bar();
        /// <summary>
        /// Neither flag is read anywhere in this stub, so setting it changes nothing, unlike
        /// DevExpress, where these flags decide whether the user may customize the bars.
        /// </summary>
        public bool AllowCustomization = true, AllowQuickCustomization = true;
    }
}

namespace DevExpress.XtraPrintingLinks
{
    using DevExpress.XtraPrinting;

    /// <summary>Prints the content of each of its links, in order, under its own headers and footers.</summary>
    public class CompositeLink : Link
    {
        public readonly List<Link> Links = new List<Link>();

        /// <summary>
        /// Only the printables of the child links are taken here, so their own report header and
        /// footer events, margins, paper kind and orientation are never used and the whole output
        /// follows this link's settings, unlike DevExpress, where each child link's document, with
        /// its own areas, goes into the composite document.
        /// </summary>
        internal override IEnumerable<IPrintable> Printables
        {
            get { return Links.SelectMany(l => l.Printables); }
        }
    }
}
