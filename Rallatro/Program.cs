using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Rallatro.Common;
using Rallatro.Plugins;
using Rallatro.UI;

namespace Rallatro
{
	/// <summary>
	/// Запуск клиента RALLATRO.
	/// </summary>
	public static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			ReadSettings();

			// Необработанная ошибка в потоке окон показывается в окне отчёта об ошибке
			Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e)
			{
				BugReportForm.Show(e.Exception.Message, e.Exception);
			};

			RallatroServer server = new RallatroServer();
			server.Connect();
			Application.Run(Start(server));
		}

		/// <summary>
		/// Создаёт главное окно над сервером и загружает плагины из папки Plugins рядом с Rallatro.exe.
		/// </summary>
		public static MainForm Start(RallatroServer server)
		{
			MainForm mainForm = new MainForm(server);
			BugReportForm.DefaultOwner = mainForm;
			PluginHost.LoadPlugins(mainForm, server, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins"));
			return mainForm;
		}

		// Настройки клиента из Rallatro.exe.config; отсутствующий ключ оставляет значение по умолчанию
		static void ReadSettings()
		{
			NameValueCollection settings = ConfigurationManager.AppSettings;
			BugReport.ProxyUseDefault = bool.Parse(settings["BugReport.ProxyUseDefault"] ?? BugReport.ProxyUseDefault.ToString());
			BugReport.ProxyBypassOnLocal = bool.Parse(settings["BugReport.ProxyBypassOnLocal"] ?? BugReport.ProxyBypassOnLocal.ToString());
			BugReport.ProxyAddress = settings["BugReport.ProxyAddress"] ?? BugReport.ProxyAddress;
			BugReport.ProxyCredentials = settings["BugReport.ProxyCredentials"] ?? BugReport.ProxyCredentials;
		}
	}
}
