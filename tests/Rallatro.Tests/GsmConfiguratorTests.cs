/*
 * Exercises the GSM configurator plugin's Connections object as its page drives it, using
 * controllers and values from the stub server's data file, and checks the plugin's pages in the
 * main window. Session connects a server, builds a PluginHost and subscribes to the Connections
 * events, collecting status texts, form events, device info by parameter name and the last sent
 * list. Its Start assigns the static Plugin.Host just before ConnectionStart. Dispose stops the
 * connection and puts back the synchronization context that the constructor cleared.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Rallatro;
using Rallatro.Core;
using Rallatro.Plugins;
using Rallatro.Poll;
using Rallatro.UI;
using RallatroGsmConfigurator;
using Xunit;
using static RallatroGsmConfigurator.Connections;
using ActionCode = RallatroGsmConfigurator.Connections.ControllerParameter.enActionCode_t;

// Плагин настройки GSM-контроллеров: его страницы и подключение (Connections) так, как его ведёт страница.
// Контроллеры и их значения - из файла данных заглушки сервера. Plugin.Host общий: меняющие его тесты - в одной коллекции.
[Collection("Plugin.Host")]
public class GsmConfiguratorTests
{
	// Подключение, как его ведёт страница (doEvent - Application.DoEvents). Ответы сервера приходят без контекста
	// синхронизации - в его рабочем потоке: контекст окон Mono один на процесс и привязан к потоку первого окна.
	class Session : IDisposable
	{
		public readonly RallatroServer Server = new RallatroServer();
		public readonly Connections Connections;
		readonly PluginHost host;
		public readonly List<string> Status = new List<string>();
		public readonly List<enFormEvent_t> Events = new List<enFormEvent_t>();
		public readonly Dictionary<string, string> Info = new Dictionary<string, string>();
		public List<ControllerParameter> Sent;
		/// <summary>
		/// Captured before the constructor clears it, so Dispose can restore the test runner's
		/// context afterwards.
		/// </summary>
		readonly SynchronizationContext context = SynchronizationContext.Current;

		public Session()
		{
			// Cleared before Connect and before the event subscriptions, so server callbacks
			// arrive on the server's worker thread.
			SynchronizationContext.SetSynchronizationContext(null);
			Server.Connect();
			host = new PluginHost(null, Server, typeof(Plugin).FullName);
			Connections = new Connections(enConnectionMode_t.enConnectionModeTunnel);
			Connections.statusEvent += (status, busy, textOnly) => Status.Add(status);
			// Lets Connections pump window messages while it waits for replies, as it does on its
			// page.
			Connections.doEvent += Application.DoEvents;
			Connections.formEventsEvent += (e, list) =>
			{
				Events.Add(e);
				if (e == enFormEvent_t.DeviceInfo)
					foreach (ControllerParameter p in list) Info[p.Name] = p.ParameterAsString;
				// Sent holds the list from the latest ParametersSended event and stays null until
				// one arrives.
				if (e == enFormEvent_t.ParametersSended) Sent = list;
			};
		}

		// Подключение к точке этого сервера (Plugin.Host задаётся перед самым подключением)
		public bool Start(string title, bool bMainChannel)
		{
			// Set on every Start, because other tests can leave another host in this static field.
			Plugin.Host = host;
			return Connections.ConnectionStart(Point(title), bMainChannel);
		}

		public MeasurePoint Point(string title)
		{
			return Server.MeasurePoints.Single(p => p.Title == title);
		}

		public void Dispose()
		{
			// Stop runs before the context is restored; tests that already stopped the connection
			// also reach this point.
			Connections.ConnectionStop();
			SynchronizationContext.SetSynchronizationContext(context);
		}
	}

	static List<ControllerParameter> List(params ControllerParameter[] parameters)
	{
		return parameters.ToList();
	}

	[Fact]
	public void TunnelSession_IdentifiesReadsWritesPortsStationsAndDisconnects()
	{
		using (Session s = new Session())
		{
			// true selects the point's main channel; the identification values then come from the
			// device info event.
			Assert.True(s.Start("Теплосчётчик ВКТ-7", true));
			Assert.True(s.Connections.IsConnected);
			Assert.Equal("RGSM-3", s.Info["MODEL"]);
			Assert.Equal("1.12", s.Info["SOFTVERSION"]);
			Assert.Equal("001234", s.Info["SERIALNUMBER"]);

			// правила проверяются и при подключении: пустой список, пароль длиннее 15 знаков
			Assert.False(s.Connections.GetParameters(List()));
			// A 16-character password is rejected with a status message; 15 characters pass the
			// check, as the rules test shows.
			Assert.False(s.Connections.SetParameters(List(new ControllerParameter("APN", "x")), new string('1', 16)));
			Assert.Equal("Недействительный пароль доступа", s.Status.Last());

			// запись, затем чтение: записанное значение, значение из файла, неизвестный параметр с отметкой
			Assert.True(s.Connections.SetParameters(List(new ControllerParameter("apn", "internet.test"))));
			List<ControllerParameter> read = List(new ControllerParameter("apn"), new ControllerParameter("MODE"), new ControllerParameter("NOSUCH"));
			// The value just written is read back, MODE comes from the data file, and NOSUCH is
			// flagged with ErrorWhileProcess; the status then reports that not all parameters were
			// read.
			Assert.True(s.Connections.GetParameters(read));
			Assert.Equal(new[] { "internet.test", "1", null }, read.Select(p => p.ErrorWhileProcess ? null : p.ParameterAsString));
			Assert.Equal("Параметры считаны не все параметры", s.Status.Last());

			// скорость порта 1, затем настройки обоих портов
			DirectModemConnection.LocalPortSettings settings = new DirectModemConnection.LocalPortSettings(19200, 8, Parity.None, 1, true, false, Handshake.None, 3000);
			// Changing port 1's speed takes the new speed together with the full local port
			// settings; the read below shows port 1 with the new speed and port 2 unchanged from
			// the file.
			Assert.True(s.Connections.SetParameters(List(new ControllerParameter(ActionCode.ChangePort1Speed, 19200, settings))));
			List<ControllerParameter> ports = List(new ControllerParameter(ActionCode.GetPort1Speed), new ControllerParameter(ActionCode.GetPort2Speed));
			Assert.True(s.Connections.GetParameters(ports));
			Assert.Equal(new[] { "1,1,19200,8,N,1,0,1", "2,0,2400,8,E,1,0,0" }, ports.Select(p => p.ErrorWhileProcess ? null : p.ParameterAsString));

			List<ControllerParameter> stations = List(new ControllerParameter(ActionCode.GetGsmBaseStationList));
			Assert.True(s.Connections.GetParameters(stations));
			Assert.StartsWith("БАЗОВЫЕ СТАНЦИИ GSM\r\n1: MCC 250 MNC 01 LAC 1A2B CID 3C4D -63 dBm", stations[0].ParameterAsString);
			Assert.EndsWith("CID 0F12 -91 dBm\r\nОЦЕНКА", stations[0].ParameterAsString);

			s.Connections.ConnectionStop();
			Assert.False(s.Connections.IsConnected);
			// Stopping raises Disconnected and then Closed as the last two events, and reading
			// afterwards fails.
			Assert.Equal(new[] { enFormEvent_t.ConnectionDisconnected, enFormEvent_t.ConnectionClosed }, s.Events.Skip(s.Events.Count - 2).ToArray());
			Assert.False(s.Connections.GetParameters(read));
		}
	}

	[Fact]
	public void TunnelBackupChannel_GoesOverServer2Connection()
	{
		using (Session s = new Session())
		{
			List<string> notes = new List<string>();
			s.Server.AddNotification(20298, 6, -1, true, (bag, state) => notes.Add((string)bag["Message"]), null);
			MeasurePoint point = s.Point("Теплосчётчик ВКТ-7");
			// The backup channel is the point's Server2 connection; starting with bMainChannel
			// false must reach the controller with that connection's serial number.
			PollConnection backup = point.Device.PollSettings.Connections.Single(c => c.CommLinkType == CommunicationLink.Server2);

			Assert.True(s.Start(point.Title, false));
			Assert.Equal(backup.ControllerSerialNumber, s.Info["SERIALNUMBER"]);
			// The server reports the session as using the backup connection, named with its title
			// and "(Server2)".
			Assert.Contains(notes, n => n.Contains("«" + backup.Title + "» (Server2)"));
			s.Connections.ConnectionStop();

			// у точки нет резервного канала - подключения нет
			Assert.False(s.Start("Газовый корректор", false));
			Assert.False(s.Connections.IsConnected);
		}
	}

	[Fact]
	public void TunnelQuickAndSilentController_ConnectsAndReportsUnansweredWrite()
	{
		using (Session s = new Session())
		{
			// ответ на включение монитора приходит ещё во время паузы после отправки
			s.Server.Latency = 100;
			Assert.True(s.Start("Водосчётчик ХВС", true));
			Assert.Equal("RGSM-2", s.Info["MODEL"]);

			// контроллер не ответил на запись: параметр - в списке ошибок
			s.Server.Silent = true;
			// With Silent on, the write still returns true; the missing answer shows only as
			// ErrorWhileProcess on that parameter in the sent list.
			Assert.True(s.Connections.SetParameters(List(new ControllerParameter("APN", "x")), "5555"));
			Assert.Equal(enFormEvent_t.ParametersSended, s.Events.Last());
			Assert.True(s.Sent.Single(p => p.Name == "APN").ErrorWhileProcess);
		}
	}

	[Fact]
	public void Rules_NoConnectionSmsModePortNameInTunnelAndAbsentPort()
	{
		using (Session s = new Session())
		{
			// пароль в 15 знаков проходит проверку, но без подключения - false без сообщения
			Assert.False(s.Connections.GetParameters(List(new ControllerParameter("APN")), new string('1', 15)));
			Assert.Empty(s.Status);
			// An empty password fails the check and produces the only status message of this
			// session.
			Assert.False(s.Connections.SetParameters(List(new ControllerParameter("APN", "x")), ""));
			Assert.Equal(new[] { "Недействительный пароль доступа" }, s.Status);
			// сбой чтения у самого подключения доходит до страницы
			RallatroModemConnection tunnel = (RallatroModemConnection)typeof(Connections).GetField("m_rallatroModemConnection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s.Connections);
			Assert.False(tunnel.GetParameters(List(new ControllerParameter("APN")), "1234"));
			Assert.Equal(enFormEvent_t.ErrorParametersRecieve, s.Events.Single());
			// In tunnel mode, setting the port name throws; the SMS mode fails already in the
			// constructor.
			Assert.Throws<Exception>(() => { s.Connections.serialPortName = "COM1"; });
		}
		Assert.Throws<Exception>(() => new Connections(enConnectionMode_t.enConnectionModeSms));

		// COM-режимы: настройки порта сохраняются; порт, которого нет в системе, не открывается
		foreach (enConnectionMode_t mode in new[] { enConnectionMode_t.enConnectionModeDirect, enConnectionMode_t.enConnectionModeModem })
		{
			// COM99 does not exist, so ConnectionStart fails with fixed settings and with
			// automatic settings; the baud rate property still returns the value set.
			Connections c = new Connections(mode) { serialPortName = "COM99", remotePhoneNumber = "+79161234567", serialBoudRate = 19200 };
			Assert.Equal(19200, c.serialBoudRate);
			Assert.False(c.ConnectionStart());
			c.serialPortSettingsAuto = true;
			Assert.False(c.ConnectionStart());
			Assert.False(c.IsConnected);
		}
	}

	[Fact]
	public void Plugin_ActionAndServiceItemsOpenConfiguratorPages()
	{
		RallatroServer server = new RallatroServer();
		server.Connect();
		using (MainForm form = Rallatro.Program.Start(server))
		{
			IMainWindow window = form;
			form.Show();
			MeasurePoint point = server.MeasurePoints[0];
			ListView objects = (ListView)form.Controls.Find("objectList", true)[0];
			// Only the first measure point is selected before its context menu is opened.
			foreach (ListViewItem item in objects.Items) item.Selected = item.Tag == point;
			objects.ContextMenuStrip.Show(objects, System.Drawing.Point.Empty);
			objects.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Настройка GSM-контроллера").PerformClick();
			objects.ContextMenuStrip.Close();
			Assert.IsType<GsmConfiguratorForm>(window.ActiveForm);
			Assert.Equal("GSM-контроллер: " + point.Title, window.ActiveForm.Text);

			// Clicks every item in the first main-menu drop-down, opening the COM-port page and
			// the remote-modem page after the object page.
			foreach (ToolStripItem item in ((ToolStripMenuItem)form.MainMenuStrip.Items[0]).DropDownItems.OfType<ToolStripMenuItem>())
				item.PerformClick();
			TabControl tabs = (TabControl)form.Controls.Find("pageTabs", true)[0];
			Assert.Equal(new[] { "GSM-контроллер: " + point.Title, "GSM-контроллер: COM-порт", "GSM-контроллер: удалённый модем" },
				tabs.TabPages.Cast<TabPage>().Select(t => t.Text));

			// закрытие страницы завершает её подключение и убирает вкладку
			for (int i = 0; i < 3; i++)
			{
				// Index 0 is selected and its form closed three times; each close ends that page's
				// connection and removes its tab, leaving none.
				tabs.SelectedIndex = 0;
				window.ActiveForm.Close();
			}
			Assert.Equal(0, tabs.TabCount);
		}
	}
}
