using System;
using System.Windows.Forms;
using System.Drawing;

namespace Rallatro.UI {
    /// <summary>
    /// Представляет пункт главного меню.
    /// </summary>
    public interface ISubMenuItem : IMenuItem {
        /// <summary>
        /// Возвращает дочерние пункты меню.
        /// </summary>
        IMenuItem[] Items { get; }
        
        /// <summary>
        /// Добавляет пункт меню к текущему меню.
        /// </summary>
        IMenuItem AddItem(string caption, Image glyph, bool beginGroup, EventHandler clickHandler);
    }
}
