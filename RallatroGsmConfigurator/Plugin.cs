using Rallatro.Core;
using Rallatro.Plugins;
using Rallatro.UI;

namespace RallatroGsmConfigurator
{
    /// <summary>
    /// Плагин настройки GSM-контроллеров
    /// </summary>
    public class Plugin : IPlugin
    {
        /// <summary>
        /// Доступ к приложению (через него сервер для туннельного режима)
        /// </summary>
        public static IPluginHost Host { get; set; }

        /// <summary>
        /// Регистрирует действие над точкой учёта и пункты меню «Сервис»
        /// </summary>
        /// <param name="pluginHost"></param>
        public void Initialize(IPluginHost pluginHost)
        {
            Host = pluginHost;
            pluginHost.MainWindow.RegisterObjectAction(ObjectType.MeasurePoint, "Настройка GSM-контроллера", null,
                delegate(int actionId, object target) { ShowPage(pluginHost, Connections.enConnectionMode_t.enConnectionModeTunnel, (MeasurePoint)target); });

            foreach (ISubMenuItem menu in pluginHost.MainWindow.MainMenu.Items)
            {
                if (menu.ID == (int)SystemMenuId.Service)
                {
                    menu.AddItem("Настройка GSM-контроллера через COM-порт", null, true,
                        delegate { ShowPage(pluginHost, Connections.enConnectionMode_t.enConnectionModeDirect, null); });
                    menu.AddItem("Настройка GSM-контроллера через удалённый модем", null, false,
                        delegate { ShowPage(pluginHost, Connections.enConnectionMode_t.enConnectionModeModem, null); });
                }
            }
        }

        /// <summary>
        /// Открывает страницу настройки в заданном режиме в окне, где зарегистрированы действие и пункты меню
        /// </summary>
        static void ShowPage(IPluginHost pluginHost, Connections.enConnectionMode_t enConnectionMode, MeasurePoint measurePoint)
        {
            pluginHost.MainWindow.AddPage(new GsmConfiguratorForm(enConnectionMode, measurePoint));
        }
    }
}
