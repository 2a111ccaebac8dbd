using System.Windows.Forms;
using System.Drawing;

namespace Rallatro.UI {
    /// <summary>
    /// Представляет главное окно приложения.
    /// </summary>
    public interface IMainWindow {
        /// <summary>
        /// Возвращает активную форму.
        /// </summary>
        Form ActiveForm { get; }

        /// <summary>
        /// Main menu of the window; plugins add their own submenus to it through AddSubMenu, and
        /// Items returns the top-level entries, each of which can hold child menu items.
        /// </summary>
        IMainMenu MainMenu { get; }

        /// <summary>
        /// Регистрирует действие над отдельным объектом.
        /// </summary>
        int RegisterObjectAction(ObjectType objectType, string actionCaption, Image glyph,
            ActionHandler handler);

        /// <summary>
        /// Регистрирует действие над несколькими объектами.
        /// </summary>
        int RegisterMultipleObjectAction(ObjectType objectType, string actionCaption, Image glyph,
            MultipleObjectActionHandler handler);

        /// <summary>
        /// Регестрирует окно.
        /// </summary>
        void AddPage(Form page);
    }
}
