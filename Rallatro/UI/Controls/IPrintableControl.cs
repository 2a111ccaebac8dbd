using DevExpress.Utils;
using DevExpress.XtraPrinting;

using Rallatro.UI.Utils;
using Rallatro.Utils;

namespace Rallatro.UI.Controls
{
	/// <summary>
	/// Контрол имеет поддержку печати и экспорта в различные файлы (интерфейс для общей обработки)
	/// </summary>
	public interface IPrintableControl
	{
		/// <summary>
		/// Контрол, готовый для печати и экспорта в различные файлы.
		/// </summary>
		IPrintable ExportControl { get; }

		/// <summary>
		/// Собственная реализация процедуры экспорта
		/// </summary>
		void CustomExport();

		/// <summary>
		/// Предварительный просмотр печати
		/// </summary>
		void PrintPreview();
	}
}
