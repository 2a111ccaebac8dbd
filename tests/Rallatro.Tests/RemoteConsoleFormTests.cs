/*
 * Tests RemoteConsoleForm against the stub server. Start builds form parameters from a measure
 * point's device and appends the chosen connection if the device lacks it. It then selects the
 * connection and poll port, creates a DialogDriver with the dialog callback, and clicks start.
 * Ready and Started are read from the enabled state of buttons and combo boxes, and Log reads
 * messages from the grid's DataTable. InUi installs a window synchronization context for the test
 * body, and WaitFor pumps messages for up to 20 seconds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using Rallatro;
using Rallatro.Core;
using Rallatro.Poll;
using Rallatro.UI;
using Rallatro.UI.Controls;
using Rallatro.UI.Tabs;
using Xunit;

// Удалённая консоль (через BasePollForm) над заглушкой сервера: запуск и останов сеанса, ответы службы опроса
public class RemoteConsoleFormTests : IDisposable
{
	readonly RallatroServer server = new RallatroServer();
	readonly RemoteConsoleForm form = new RemoteConsoleForm();
	/// <summary>
	/// Assigned only by Start, so Dispose disposes it only when a test started a session.
	/// </summary>
	DialogDriver driver;

	public RemoteConsoleFormTests()
	{
		server.Connect();
	}

	public void Dispose()
	{
		form.Dispose();
		if (driver != null)
			driver.Dispose();
	}

	T Ctl<T>(string name) where T : Control
	{
		return Ctl<T>(name, form);
	}

	static T Ctl<T>(string name, Form f) where T : Control
	{
		return (T)f.Controls.Find(name, true)[0];
	}

	/// <summary>
	/// A running session is recognised by the enabled stop button.
	/// </summary>
	bool Started { get { return Ctl<Button>("stopButton").Enabled; } }

	bool Ready
	{
		// Ready needs the start button and connection choice enabled and the stop button disabled.
		get { return Ctl<Button>("startButton").Enabled && Ctl<ComboBox>("connectionComboBox").Enabled && !Started; }
	}

	string[] Log()
	{
		// Reads the grid's DataSource table directly, so it counts rows whatever the grid view
		// shows.
		DataTable table = (DataTable)Ctl<GridControl>("gridLog").DataSource;
		return table.Rows.Cast<DataRow>().Select(r => (string)r["Message"]).ToArray();
	}

	// Открывает консоль устройства точки учёта, выбирает подключение и порт (0 - любой), нажимает "Начать опрос"
	void Start(int pointId, PollConnection connection, int portId, Action<Form> dialogs)
	{
		MeasurePoint point = server.MeasurePoints.First(m => m.Id == pointId);
		RemoteConsoleFormParams p = new RemoteConsoleFormParams { Device = point.Device, Connections = point.Device.PollSettings.Connections };
		// A connection the device does not list, such as the deleted one with id 99, is appended
		// so it can still be chosen.
		if (!p.Connections.Contains(connection))
			p.Connections = p.Connections.Concat(new[] { connection }).ToArray();
		form.Initialize(p, server);
		form.Show();
		Ctl<ComboBox>("connectionComboBox").SelectedItem = connection;
		// Port id 0, or an id the server lacks, selects the "<любой>" string item instead of a
		// port.
		Ctl<ComboBox>("pollPortComboBox").SelectedItem = server.PollPorts.FirstOrDefault(x => x.Id == portId) ?? (object)"<любой>";
		Assert.True(Ready);
		// The driver exists before the click, because starting may open dialogs at once.
		driver = new DialogDriver(dialogs, form);
		Ctl<Button>("startButton").PerformClick();
	}

	PollConnection Connection(int pointId, int id)
	{
		return server.MeasurePoints.First(m => m.Id == pointId).Device.PollSettings.Connections.First(c => c.Id == id);
	}

	// Обратные вызовы сервера приходят в контекст синхронизации окна, как в запущенном клиенте; прежний
	// контекст (xunit) возвращается до конца теста, иначе xunit ждал бы своего продолжения в контексте окна
	static void InUi(Action test)
	{
		SynchronizationContext previous = SynchronizationContext.Current;
		SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
		try { test(); }
		finally { SynchronizationContext.SetSynchronizationContext(previous); }
	}

	static void WaitFor(Func<bool> condition)
	{
		Stopwatch watch = Stopwatch.StartNew();
		// The limit is 20 seconds, longer than Ui.WaitFor, and the condition is asserted once more
		// at the end.
		while (!condition() && watch.Elapsed.TotalSeconds < 20)
		{
			Application.DoEvents();
			Thread.Sleep(20);
		}
		Assert.True(condition());
	}

	[Fact]
	public void Success_LogsOwnSessionOnly_StopReturnsToReady()
	{
		InUi(() =>
		{
			List<KeyValuePair<int, string>> all = new List<KeyValuePair<int, string>>();
			// Collects every server message with its session id under a lock, since callbacks may
			// run on other threads.
			server.AddNotification(20298, 6, -1, true, (bag, state) => { lock (all) all.Add(new KeyValuePair<int, string>((int)bag["PollSessionId"], (string)bag["Message"])); }, null);

			Start(1, Connection(1, 1), 0, null);
			// другой сеанс (другое устройство через порт GPRS) идёт одновременно
			RemoteConsole other = new RemoteConsole(server, server.MeasurePoints.First(m => m.Id == 3).Device);
			other.ConnectAsync(new RemoteConsoleConnectParams { Connection = Connection(3, 7) }, null, null);
			WaitFor(() => Started && other.IsConnected);
			// While a session runs, the poll port cannot be changed.
			Assert.False(Ctl<ComboBox>("pollPortComboBox").Enabled);

			Ctl<Button>("stopButton").PerformClick();
			WaitFor(() => Ready);
			Func<int, string[]> session = id => { lock (all) return all.Where(m => m.Key == id).Select(m => m.Value).ToArray(); };
			// Waits until the log holds as many rows as the server sent for this session, then
			// requires the exact same sequence.
			WaitFor(() => Log().Length == session(form.RemoteConsole.PollSessionId).Length);
			Assert.Equal(session(form.RemoteConsole.PollSessionId), Log());
			Assert.Contains("Соединение разорвано", Log());
			Assert.NotEmpty(session(other.PollSessionId));
			Assert.False(form.RemoteConsole.IsConnected);
			other.Disconnect();
			driver.Check();
			Assert.Empty(driver.Messages);
		});
	}

	[Fact]
	public void PortBusy_IgnoreConnects()
	{
		InUi(() =>
		{
			List<string> asked = new List<string>();
			// Port 2 is busy; the callback answers the one dialog that appears with Ignore, and
			// the session starts anyway.
			Start(1, Connection(1, 1), 2, f =>
			{
				asked.Add(f.GetType().Name);
				Ctl<Button>("ignoreButton", f).PerformClick();
			});
			WaitFor(() => Started && Log().Contains("Порт опроса занят другим опросом, сеанс начат без ожидания"));

			Assert.Equal(new[] { "PollPortBusyForm" }, asked);
			Assert.True(form.RemoteConsole.IsConnected);
			form.RemoteConsole.Disconnect();
		});
	}

	[Theory]
	[InlineData(1, 99, 0, "Выбранное подключение было удалено.\r\nЗакройте окно опроса и откройте его заново.")]
	[InlineData(1, 3, 4, "Опрос невозможен, т.к. выбранный порт опроса не активирован службой опроса.\r\nПроверьте, что служба опроса запущена.")]
	[InlineData(3, 9, 0, "Опрос невозможен, т.к. отсутствуют активные порты опроса с подходящим подключением.\r\nПроверьте, что в системе создан порт опроса с требуемым подключением и он активирован службой опроса.")]
	[InlineData(4, 10, 0, "Не удалось начать опрос.\r\nНет ответа от +79990000000")]
	public void StartFailure_ShowsMessageAndStaysReady(int pointId, int connectionId, int portId, string expected)
	{
		InUi(() =>
		{
			// Id 99 builds a connection the server does not know, which start reports as deleted.
			PollConnection connection = connectionId == 99
				? new PollConnection { Id = 99, Title = "Удалённое подключение", CommLinkType = CommunicationLink.Server, DialNumber = "+79161234567" }
				: Connection(pointId, connectionId);
			Start(pointId, connection, portId, null);
			// Each failure shows exactly one message, and the form returns to Ready without a
			// connection.
			WaitFor(() => driver.Messages.Count > 0);

			Assert.Equal(new[] { expected }, driver.Messages);
			WaitFor(() => Ready);
			Assert.False(form.RemoteConsole.IsConnected);
		});
	}
}

// Изображения объектов и уровней журнала по их значениям
public class ImageCollectionsContainerTests
{
	[Fact]
	public void Lookups_GiveImageForEachValue()
	{
		Importance[] levels = { Importance.Info, Importance.Debug, Importance.Warning, Importance.Error, Importance.Critical };
		Assert.Equal(new[] { 0, 1, 2, 3, 4 }, levels.Select(ImageCollectionsContainer.GetImageIndexForImportance));
		// An Importance value outside the listed levels has no image and gives -1.
		Assert.Equal(-1, ImageCollectionsContainer.GetImageIndexForImportance((Importance)0));
		Assert.Equal(5, ImageCollectionsContainer.ImportanceImages.Images.Count);
		Assert.Null(ImageCollectionsContainer.GetImageForSystemType(SystemType.None));
		Assert.NotNull(ImageCollectionsContainer.GetImageForSystemType(SystemType.Comfort));
		// A SystemType value with no image entry throws, while None gives a null image.
		Assert.Throws<Exception>(() => ImageCollectionsContainer.GetImageIndexForSystemType((SystemType)99));
		// The five link types map to images 0 to 4 in order; Server has none and gives -1.
		Assert.Equal(new[] { 0, 1, 2, 3, 4, -1 }, new[] { CommunicationLink.Ethernet, CommunicationLink.Modem, CommunicationLink.Local,
			CommunicationLink.GSM, CommunicationLink.GPRS, CommunicationLink.Server }.Select(ImageCollectionsContainer.GetImageIndexForCommLinkType));
		Assert.Equal(3, ImageCollectionsContainer.GetImageIndexForState(MeasurePointState.DataIsNotInDatabase));
		Assert.Equal(1, ImageCollectionsContainer.GetImageIndexForNodeType(NodeType.PoolInitiator));
	}
}
