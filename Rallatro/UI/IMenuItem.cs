using System.Drawing;

namespace Rallatro.UI {
    /// <summary>
    /// Представляет пункт меню.
    /// </summary>
    public interface IMenuItem {
        /// <summary>
        /// Возвращает иднтификатор пункта меню.
        /// </summary>
        int ID { get; }
        
        /// <summary>
        /// Возвращает или задает текст в элементе.
        /// </summary>
        string Caption { get; set; }
        
        /// <summary>
        /// Возвращает или задает изображение для элемента.
        /// </summary>
        Image Glyph { get; set; }
    }
}
