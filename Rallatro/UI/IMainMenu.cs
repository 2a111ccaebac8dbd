namespace Rallatro.UI {
    /// <summary>
    /// Представляет главное меню.
    /// </summary>
    public interface IMainMenu {
        /// <summary>
        /// Добавляет подменю в главное меню.
        /// </summary>
        ISubMenuItem AddSubMenu(string caption);
        /// <summary>
        /// Возвращает пункты главного меню.
        /// </summary>
        ISubMenuItem[]Items { get; }
    }
}
