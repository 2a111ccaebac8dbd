namespace Rallatro.UI {
	/// <summary>
	/// Важность записи журнала (значение хранится в журнале байтом).
	/// </summary>
	public enum Importance : byte {
		/// <summary>
		/// Ошибка
		/// </summary>
		Error = 1,
		/// <summary>
		/// Предупреждение
		/// </summary>
		Warning = 2,
		/// <summary>
		/// Информационное сообщение
		/// </summary>
		Info = 4,
		/// <summary>
		/// Отладочное сообщение
		/// </summary>
		Debug = 8,
		/// <summary>
		/// Критическая ошибка
		/// </summary>
		Critical = 16,

		/// <summary>
		/// Низкая важность (отладочное сообщение)
		/// </summary>
		Low = Debug,
		/// <summary>
		/// Средняя важность (предупреждение)
		/// </summary>
		Mid = Warning,
		/// <summary>
		/// Высокая важность (ошибка)
		/// </summary>
		High = Error,
		/// <summary>
		/// Очень высокая важность (критическая ошибка)
		/// </summary>
		VeryHigh = Critical,
		/// <summary>
		/// Обычная важность (информационное сообщение)
		/// </summary>
		Normal = Info
	}
}
