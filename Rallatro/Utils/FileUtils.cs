using System.IO;
using System.Linq;

namespace Rallatro.Utils
{
	/// <summary>
	/// Вспомогательные методы для работы с файлами.
	/// </summary>
	public static class FileUtils
	{
		/// <summary>
		/// Удаляет из имени файла символы, недопустимые в именах файлов.
		/// </summary>
		public static string RemoveInvalidFileNameCharacters(string fileName)
		{
			char[] invalid = Path.GetInvalidFileNameChars();
			return new string(fileName.Where(c => !invalid.Contains(c)).ToArray());
		}
	}
}
