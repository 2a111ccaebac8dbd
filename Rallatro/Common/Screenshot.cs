using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Rallatro.Common
{
	/// <summary>
	/// Снимок экрана.
	/// </summary>
	public static class Screenshot
	{
		/// <summary>
		/// Снимает весь экран (все мониторы) и кодирует изображение кодеком заданного типа с заданным качеством.
		/// </summary>
		/// <param name="mimeType">Тип изображения, например "image/jpeg".</param>
		/// <param name="quality">Качество (0-100).</param>
		/// <returns>Закодированное изображение.</returns>
		public static byte[] Take(string mimeType, long quality)
		{
			Rectangle bounds = SystemInformation.VirtualScreen;
			ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.MimeType == mimeType);
			using (Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height))
			using (MemoryStream stream = new MemoryStream())
			using (EncoderParameters parameters = new EncoderParameters(1))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
					g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
				parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
				bitmap.Save(stream, codec, parameters);
				return stream.ToArray();
			}
		}
	}
}
