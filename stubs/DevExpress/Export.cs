// Заглушка DevExpress (экспорт и отрисовка XtraPrinting): пишет разложенный документ в CSV, текст, HTML, MHT и RTF сама,
// в XLS через NPOI (HSSF), в PDF через PDFsharp со шрифтами DejaVu.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace DevExpress.XtraPrinting
{
    /// <summary>
    /// Brick images reach only the PDF and the printed page; the HTML, MHT and RTF written here
    /// leave them out, unlike DevExpress, whose exports to these formats keep the images.
    /// </summary>
    internal static class DocumentWriter
    {
        static bool IsCell(List<TextBrick> row)
        {
            return row[0].Sides != BorderSide.None;
        }

        /// <summary>One line per row, its bricks joined by the separator; CSV quotes a text holding the separator, a quote or a line break.</summary>
        internal static string Text(Document doc, string separator, bool quote)
        {
            var s = new StringBuilder();
            foreach (List<TextBrick> row in doc.Rows)
                s.Append(string.Join(separator, row.Select(b => !quote || b.Text.IndexOfAny((separator + "\"\r\n").ToCharArray()) < 0
                    ? b.Text : "\"" + b.Text.Replace("\"", "\"\"") + "\""))).Append("\r\n");
            return s.ToString();
        }

        /// <summary>Rows of cells become table rows; other rows become blocks indented as on the page, in their fonts.</summary>
        internal static string Html(Document doc, string title)
        {
            var s = new StringBuilder("<html>\r\n<head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"><title>")
                .Append(Encode(title)).Append("</title></head>\r\n<body>\r\n");
            bool inTable = false;
            foreach (List<TextBrick> row in doc.Rows)
            {
                if (IsCell(row) != inTable)
                    s.Append((inTable = !inTable) ? "<table border=\"1\" cellspacing=\"0\" cellpadding=\"2\" style=\"border-collapse:collapse\">\r\n" : "</table>\r\n");
                if (inTable)
                    s.Append("<tr>").Append(string.Concat(row.Select(b => string.Format(CultureInfo.InvariantCulture,
                        "<td style=\"width:{0}px;{1}\">{2}</td>", (int)b.Rect.Width, Style(b), Encode(b.Text))))).Append("</tr>\r\n");
                else
                    foreach (TextBrick b in row)
                        s.AppendFormat(CultureInfo.InvariantCulture, "<div style=\"margin-left:{0}px;{1}\">{2}</div>\r\n", (int)(b.Rect.X - doc.Left), Style(b), Encode(b.Text));
            }
            if (inTable) s.Append("</table>\r\n");
            return s.Append("</body>\r\n</html>\r\n").ToString();
        }

        static string Style(TextBrick b)
        {
            return string.Format(CultureInfo.InvariantCulture, "font-family:'{0}';font-size:{1}pt;{2}{3}{4}", b.Font.Name, b.Font.SizeInPoints,
                b.Font.Bold ? "font-weight:bold;" : "", b.Font.Italic ? "font-style:italic;" : "", b.Font.Underline ? "text-decoration:underline;" : "");
        }

        static string Encode(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("\r", "").Replace("\n", "<br>");
        }

        /// <summary>The HTML page as the one part of a MIME archive (multipart/related).</summary>
        internal static string Mht(Document doc, string title)
        {
            const string boundary = "----=_NextPart_000_0000";
            return "MIME-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"" + boundary + "\"; type=\"text/html\"\r\n\r\n--" + boundary
                + "\r\nContent-Type: text/html; charset=\"utf-8\"\r\nContent-Transfer-Encoding: 8bit\r\nContent-Location: file:///"
                + Uri.EscapeDataString(title) + ".htm\r\n\r\n" + Html(doc, title) + "\r\n--" + boundary + "--\r\n";
        }

        /// <summary>Rows of cells become table rows with borders; other rows become paragraphs indented as on the page.</summary>
        internal static string Rtf(Document doc)
        {
            List<string> fonts = doc.Rows.SelectMany(r => r).Select(b => b.Font.Name).Distinct().ToList();
            var s = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl");
            for (int i = 0; i < fonts.Count; i++) s.Append(@"{\f" + i + " " + fonts[i] + ";}");
            s.Append("}\r\n");
            foreach (List<TextBrick> row in doc.Rows)
            {
                bool cells = IsCell(row);
                if (cells)
                    s.Append(@"\trowd\trgaph60").Append(string.Concat(row.Select(b => @"\clbrdrt\brdrs\clbrdrl\brdrs\clbrdrb\brdrs\clbrdrr\brdrs\cellx"
                        + Twips(b.Rect.Right - doc.Left)))).Append("\r\n");
                foreach (TextBrick b in row)
                    s.Append(cells ? @"\pard\intbl" : @"\pard\li" + Twips(b.Rect.X - doc.Left)).Append(@"\plain\f").Append(fonts.IndexOf(b.Font.Name))
                        .Append(@"\fs").Append((int)(b.Font.SizeInPoints * 2)).Append(b.Font.Bold ? @"\b" : "").Append(b.Font.Italic ? @"\i" : "")
                        .Append(b.Font.Underline ? @"\ul" : "").Append(' ').Append(RtfText(b.Text)).Append(cells ? @"\cell" : @"\par").Append("\r\n");
                if (cells) s.Append(@"\row").Append("\r\n");
            }
            return s.Append("}").ToString();
        }

        static int Twips(float pixels)
        {
            return (int)(pixels * 15);
        }

        static string RtfText(string text)
        {
            var s = new StringBuilder();
            foreach (char c in text.Replace("\r", ""))
                if (c == '\\' || c == '{' || c == '}') s.Append('\\').Append(c);
                else if (c == '\n') s.Append(@"\line ");
                else if (c > 127) s.Append(@"\u").Append((int)(short)c).Append('?');
                else s.Append(c);
            return s.ToString();
        }

        /// <summary>One sheet row per document row, every brick a text cell, bold where the brick is bold.</summary>
        internal static void Xls(Document doc, string filePath, XlsExportOptions options)
        {
            var book = new HSSFWorkbook();
            string name = string.IsNullOrEmpty(options.SheetName) ? "Sheet1" : options.SheetName;
            ISheet sheet = book.CreateSheet(name.Length > 31 ? name.Substring(0, 31) : name);
            sheet.DisplayGridlines = options.ShowGridLines;
            ICellStyle bold = book.CreateCellStyle();
            IFont boldFont = book.CreateFont();
            boldFont.IsBold = true;
            bold.SetFont(boldFont);
            for (int i = 0; i < doc.Rows.Count; i++)
            {
                IRow row = sheet.CreateRow(i);
                for (int j = 0; j < doc.Rows[i].Count; j++)
                {
                    TextBrick b = doc.Rows[i][j];
                    ICell cell = row.CreateCell(j);
                    cell.SetCellValue(b.Text);
                    if (b.Font.Bold) cell.CellStyle = bold;
                    if (b.Sides != BorderSide.None) sheet.SetColumnWidth(j, Math.Min(255 * 256, (int)(b.Rect.Width * 256 / 7)));
                }
            }
            using (FileStream file = File.Create(filePath)) book.Write(file);
        }

        /// <summary>Each page drawn with PDFsharp, in points (3/4 of a pixel), in the DejaVu fonts.</summary>
        internal static void Pdf(Document doc, string filePath)
        {
            // Every brick is drawn in a DejaVu face whatever family its font names, unlike
            // DevExpress, which embeds the fonts the document uses; a face missing from the DejaVu
            // folder makes File.ReadAllBytes throw and the export fail.
            lock (typeof(DejaVuFontResolver))
                if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            var images = new Dictionary<Image, XImage>();
            using (var pdf = new PdfDocument())
            {
                foreach (Page page in doc.Pages)
                {
                    PdfPage pdfPage = pdf.AddPage();
                    pdfPage.Width = XUnit.FromPoint(page.Size.Width * 0.75);
                    pdfPage.Height = XUnit.FromPoint(page.Size.Height * 0.75);
                    using (XGraphics g = XGraphics.FromPdfPage(pdfPage))
                    {
                        g.ScaleTransform(0.75);
                        foreach (TextBrick b in page.Bricks)
                        {
                            var r = new XRect(b.Rect.X, b.Rect.Y, b.Rect.Width, b.Rect.Height);
                            if (b.BackColor.A > 0) g.DrawRectangle(new XSolidBrush(XColor.FromArgb(b.BackColor.ToArgb())), r);
                            if (b.Sides != BorderSide.None) g.DrawRectangle(new XPen(XColors.Black, 0.7), r);
                            var style = (b.Font.Bold ? XFontStyleEx.Bold : 0) | (b.Font.Italic ? XFontStyleEx.Italic : 0) | (b.Font.Underline ? XFontStyleEx.Underline : 0);
                            var font = new XFont(b.Font.Name, b.Font.SizeInPoints / 0.75, style);
                            // DejaVu may be wider than the font GDI+ measured the page in: the text is narrowed to that width, so it wraps as measured
                            double wider = g.MeasureString(b.Text, font).Width / BrickGraphics.Measure(b.Text, b.Font, 0).Width;
                            if (wider > 1) font = new XFont(b.Font.Name, b.Font.SizeInPoints / 0.75 / wider, style);
                            var brush = new XSolidBrush(XColor.FromArgb(b.ForeColor.ToArgb()));
                            if (b.Image == null)
                                new XTextFormatter(g).DrawString(b.Text, font, brush, new XRect(r.X + 1, r.Y + 1, r.Width, r.Height * 2), XStringFormats.TopLeft);
                            else
                            {
                                g.Save();
                                g.IntersectClip(r);
                                XImage image;
                                if (!images.TryGetValue(b.Image, out image))
                                {
                                    var png = new MemoryStream();
                                    b.Image.Save(png, ImageFormat.Png);
                                    png.Position = 0;
                                    images[b.Image] = image = XImage.FromStream(png);
                                }
                                g.DrawImage(image, r.X + 2, r.Y + 1, 16, 16);
                                g.DrawString(b.Text, font, brush, new XRect(r.X + 20, r.Y + 1, r.Width, r.Height), XStringFormats.TopLeft);
                                g.Restore();
                            }
                        }
                    }
                }
                pdf.Save(filePath);
            }
        }

        /// <summary>Draws a page's bricks on a GDI+ surface whose unit is the pixel (1/96 inch): print and preview.</summary>
        internal static void Draw(Graphics g, Page page)
        {
            foreach (TextBrick b in page.Bricks)
            {
                RectangleF r = b.Rect;
                if (b.BackColor.A > 0) using (var back = new SolidBrush(b.BackColor)) g.FillRectangle(back, r);
                if (b.Sides != BorderSide.None) g.DrawRectangle(Pens.Black, r.X, r.Y, r.Width, r.Height);
                using (var brush = new SolidBrush(b.ForeColor))
                // no clipping: under Mono a clipped DrawString blanks the whole printed page
                using (var format = new StringFormat((b.Image == null ? 0 : StringFormatFlags.NoWrap) | StringFormatFlags.NoClip))
                {
                    if (b.Image != null)
                    {
                        g.DrawImage(b.Image, r.X + 2, r.Y + 1, 16, 16);
                        r = new RectangleF(r.X + 20, r.Y, Math.Max(0, r.Width - 20), r.Height);
                    }
                    g.DrawString(b.Text, b.Font, brush, r, format);
                }
            }
        }
    }

    /// <summary>Gives PDFsharp Debian's DejaVu fonts: Sans Mono for Courier and monospaced families, Sans for the rest.</summary>
    internal class DejaVuFontResolver : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            bool mono = familyName.IndexOf("Mono", StringComparison.OrdinalIgnoreCase) >= 0 || familyName.IndexOf("Courier", StringComparison.OrdinalIgnoreCase) >= 0;
            return new FontResolverInfo((mono ? "DejaVuSansMono" : "DejaVuSans") + (isBold ? isItalic ? "-BoldOblique" : "-Bold" : isItalic ? "-Oblique" : ""));
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
        }
    }
}
