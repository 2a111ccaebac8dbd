using System;
using System.Collections.Generic;
using System.Text;

namespace Rallatro.Utils
{
	/// <summary>
	/// Методы расширения.
	/// </summary>
	public static class Extensions
	{
		/// <summary>
		/// Соединяет строковые представления элементов через разделитель.
		/// </summary>
		public static string JoinToString<T>(this IEnumerable<T> items, string separator)
		{
			return string.Join(separator, items);
		}

		/// <summary>
		/// Текст исключения: тип, сообщение и стек вызовов, затем то же для каждого вложенного исключения.
		/// </summary>
		public static string Dump(this Exception exception)
		{
			StringBuilder b = new StringBuilder();
			for (Exception e = exception; e != null; e = e.InnerException)
			{
				if (b.Length > 0)
					b.AppendLine("---------------------- Вложенное исключение ----------------------");
				b.AppendLine(e.GetType().FullName + ": " + e.Message);
				if (e.StackTrace != null)
					b.AppendLine(e.StackTrace);
			}
			return b.ToString();
		}
	}
}
