using System;
using Rallatro.UI;

namespace Rallatro.Plugins {
    /// <summary>
    /// Взаимодействует с плагином.
    /// </summary>
    public interface IPlugin {
        /// <summary>
        /// Инициализирует плагин.
        /// </summary>
        void Initialize(IPluginHost pluginHost);
    }

    /// <summary>
    /// Предоставляет плагину доступ к приложению.
    /// </summary>
    public interface IPluginHost {
        /// <summary>
        /// Возвращает главное окно приложения.
        /// </summary>
        IMainWindow MainWindow { get; }

        /// <summary>
        /// Возвращает сервер.
        /// </summary>
        RallatroServer Server { get; }

        /// <summary>
        /// Сохраняет настройки плагина.
        /// </summary>
        void SavePluginSettings(string settings, EventHandler handler);

        /// <summary>
        /// Загружает настройки плагина.
        /// </summary>
        void LoadPluginSettings(LoadPluginSettingsHandler handler);
    }
}
