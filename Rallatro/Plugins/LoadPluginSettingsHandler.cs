namespace Rallatro.Plugins {
    /// <summary>
    /// Загружает настройки плагина.
    /// </summary>
    public delegate void LoadPluginSettingsHandler(object sender, string settings);
}
