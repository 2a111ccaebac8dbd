using System;
using System.IO;
using System.Reflection;
using Rallatro.UI;

namespace Rallatro.Plugins
{
	/// <summary>
	/// Доступ плагина к приложению. У каждого плагина свой объект: по нему узнаётся, чьи настройки хранить.
	/// </summary>
	public class PluginHost : IPluginHost
	{
		// Файл настроек плагина в данных приложения пользователя
		private readonly string settingsFile;

		public PluginHost(IMainWindow mainWindow, RallatroServer server, string pluginName)
		{
			MainWindow = mainWindow;
			Server = server;
			settingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Rallatro", "Plugins", pluginName + ".settings");
		}

		public IMainWindow MainWindow { get; private set; }

		public RallatroServer Server { get; private set; }

		public void SavePluginSettings(string settings, EventHandler handler)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
			File.WriteAllText(settingsFile, settings);
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		public void LoadPluginSettings(LoadPluginSettingsHandler handler)
		{
			// Плагин, не сохранявший настроек, получает null
			handler(this, File.Exists(settingsFile) ? File.ReadAllText(settingsFile) : null);
		}

		/// <summary>
		/// Загружает сборки из папки плагинов: каждый открытый тип IPlugin создаётся и инициализируется своим объектом доступа.
		/// </summary>
		public static void LoadPlugins(IMainWindow mainWindow, RallatroServer server, string folder)
		{
			if (!Directory.Exists(folder))
				return;

			foreach (string file in Directory.GetFiles(folder, "*.dll"))
				foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
					if (typeof(IPlugin).IsAssignableFrom(type) && !type.IsAbstract)
						((IPlugin)Activator.CreateInstance(type)).Initialize(new PluginHost(mainWindow, server, type.FullName));
		}
	}
}
