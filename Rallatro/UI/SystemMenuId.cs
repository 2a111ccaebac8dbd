namespace Rallatro.UI {
    /// <summary>
    /// Представляет перечисление системного меню.
    /// </summary>
	public enum SystemMenuId {
		/// <summary>
        /// Идентификатор меню «Сервис».
		/// </summary>
		Service,
		/// <summary>
		/// Идентификатор первого пункта меню.
		/// </summary>
        UserItemIdStart
    }
}
