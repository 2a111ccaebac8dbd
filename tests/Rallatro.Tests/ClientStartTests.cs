/*
 * Runs the client's main window end to end over a stub server with the GSM plugin loaded. Each
 * test gets a freshly connected RallatroServer, the form returned by Program.Start, and its own
 * config folder, which is set before start. Helpers find the object list and the page tabs by
 * control name, select list items by their Tag objects, and briefly open context menus to read or
 * click their items. The tests check what the plugin registered, how main-menu ids and captions
 * reach the menu strip, how object actions follow the selection type, how pages drive ActiveForm,
 * and how plugin settings round-trip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rallatro;
using Rallatro.Core;
using Rallatro.Plugins;
using Rallatro.UI;
using Rallatro.UI.Tabs;
using Xunit;

// Запуск клиента: главное окно над заглушкой сервера с плагином GSM из папки Plugins
public class ClientStartTests : IDisposable
{
	/// <summary>
	/// The Guid suffix gives every test instance its own folder, so runs never share saved plugin
	/// settings; Dispose deletes it only if something created it.
	/// </summary>
	readonly string configHome = Path.Combine(Path.GetTempPath(), "rallatro-tests-" + Guid.NewGuid().ToString("N"));
	readonly RallatroServer server = new RallatroServer();
	readonly MainForm form;
	readonly IMainWindow window;

	public ClientStartTests()
	{
		// настройки плагинов пишутся во временную папку, а не в папку пользователя
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
		// The server is connected before Program.Start receives it; the first test expects the
		// object list to already hold every node and point right after start.
		server.Connect();
		form = Program.Start(server);
		// The same object is seen through IMainWindow, because the plugin host is compared against
		// it by reference with Assert.Same.
		window = form;
		// The form is shown so that context menus can open over it and tab rectangles map to
		// screen coordinates.
		form.Show();
	}

	public void Dispose()
	{
		form.Dispose();
		if (Directory.Exists(configHome))
			Directory.Delete(configHome, true);
	}

	/// <summary>
	/// Controls.Find with searchAllChildren true walks nested containers; indexing [0] throws when
	/// the name is missing, which fails the test.
	/// </summary>
	ListView ObjectList { get { return (ListView)form.Controls.Find("objectList", true)[0]; } }
	TabControl PageTabs { get { return (TabControl)form.Controls.Find("pageTabs", true)[0]; } }

	// Выбирает объекты в списке и открывает его контекстное меню; возвращает пункты меню
	ToolStripItem[] OpenObjectMenu(params object[] targets)
	{
		// Every item is set, not only the targets, so items selected earlier are deselected;
		// matching goes through Contains on each item's Tag.
		foreach (ListViewItem item in ObjectList.Items)
			item.Selected = targets.Contains(item.Tag);
		ContextMenuStrip menu = ObjectList.ContextMenuStrip;
		// Items are read after Show, so any items the menu builds when it opens are included; the
		// returned ToolStripItem objects stay clickable after Close.
		menu.Show(ObjectList, Point.Empty);
		ToolStripItem[] items = menu.Items.Cast<ToolStripItem>().ToArray();
		menu.Close();
		return items;
	}

	// Открывается ли меню вкладок по правой кнопке в точке pageTabs
	bool TabMenuOpens(Point point)
	{
		// The cursor is put on the same point before Show, so a menu that looks at the cursor
		// position sees the location under test.
		Cursor.Position = PageTabs.PointToScreen(point);
		PageTabs.ContextMenuStrip.Show(PageTabs, point);
		// Visible after Show tells whether the opening was cancelled for this point.
		bool opened = PageTabs.ContextMenuStrip.Visible;
		PageTabs.ContextMenuStrip.Close();
		return opened;
	}

	static string[] Texts(ToolStripItemCollection items)
	{
		// Separators become "-" so expected arrays show where they sit, for example {"Первый",
		// "-", "Второй"}.
		return items.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? "-" : i.Text).ToArray();
	}

	[Fact]
	public void Start_ShowsServerObjectsAndPluginItems()
	{
		// The expected order is each node followed by its own measure points, which the list must
		// reproduce item for item.
		object[] objects = server.Nodes.SelectMany(n => new object[] { n }.Concat(n.MeasurePoints)).ToArray();
		Assert.NotEmpty(server.MeasurePoints);
		Assert.Equal(objects, ObjectList.Items.Cast<ListViewItem>().Select(i => i.Tag));
		Assert.Same(form, Rallatro.Common.BugReportForm.DefaultOwner);

		Assert.Same(window, RallatroGsmConfigurator.Plugin.Host.MainWindow);
		Assert.Same(server, RallatroGsmConfigurator.Plugin.Host.Server);
		// With one measure point selected, the object menu holds exactly the built-in console
		// action and the plugin's action, in that order.
		Assert.Equal(new[] { "Удалённая консоль", "Настройка GSM-контроллера" }, OpenObjectMenu(server.MeasurePoints[0]).Select(i => i.Text));
		Assert.Equal(new[] { "Настройка GSM-контроллера через COM-порт", "Настройка GSM-контроллера через удалённый модем" },
			window.MainMenu.Items[0].Items.Select(i => i.Caption));
		Assert.Equal(new[] { "Сервис", "Справка" }, Texts(form.MainMenuStrip.Items));
	}

	[Fact]
	public void MainMenu_IdsSeparatorsCaptionAndGlyph()
	{
		IMainMenu menu = window.MainMenu;
		// Service keeps its fixed system id; only the items after it are checked for sequential
		// ids further on.
		Assert.Equal((int)SystemMenuId.Service, menu.Items[0].ID);
		Assert.Equal("Сервис", menu.Items[0].Caption);

		EventHandler none = delegate { };
		ISubMenuItem sub = menu.AddSubMenu("Тест");
		IMenuItem first = sub.AddItem("Первый", null, false, none);
		// The third argument true puts a separator before this item in the strip, as the Texts
		// check below expects.
		IMenuItem second = sub.AddItem("Второй", null, true, none);
		Assert.Equal(new[] { first, second }, sub.Items);
		Assert.Contains(sub, menu.Items);
		Assert.Equal("Справка", menu.Items.Last().Caption);

		// все пункты, кроме «Сервис», нумеруются подряд от UserItemIdStart
		int[] ids = menu.Items.SelectMany(s => new[] { s.ID }.Concat(s.Items.Select(i => i.ID))).Skip(1).OrderBy(i => i).ToArray();
		Assert.Equal(Enumerable.Range((int)SystemMenuId.UserItemIdStart, ids.Length), ids);

		ToolStripMenuItem strip = form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(i => i.Text == "Тест");
		Assert.Equal(new[] { "Первый", "-", "Второй" }, Texts(strip.DropDownItems));

		Bitmap glyph = new Bitmap(16, 16);
		// Caption and Glyph set on the IMenuItem must update the strip item that already exists,
		// since the same strip object is read again.
		second.Caption = "Другой";
		second.Glyph = glyph;
		Assert.Equal(new[] { "Первый", "-", "Другой" }, Texts(strip.DropDownItems));
		Assert.Same(glyph, ((ToolStripMenuItem)strip.DropDownItems[2]).Image);
	}

	[Fact]
	public void MenuItem_ClickReachesItsHandler()
	{
		List<object> senders = new List<object>();
		IMenuItem item = window.MainMenu.Items[0].AddItem("Пункт", null, true, delegate(object sender, EventArgs e) { senders.Add(sender); });
		// The new item is the last entry of the first strip menu; its handler must receive the
		// IMenuItem as sender, not the ToolStripItem.
		form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().First().DropDownItems.Cast<ToolStripItem>().Last().PerformClick();
		Assert.Equal(new object[] { item }, senders);
	}

	[Fact]
	public void ObjectActions_ReachHandlersWithChosenObjectsOfTheirType()
	{
		List<string> calls = new List<string>();
		// Each registration returns an id that is passed back to the handler as its first
		// argument; the three ids must all differ.
		int single = window.RegisterObjectAction(ObjectType.MeasurePoint, "Одна точка", null,
			delegate(int id, object target) { calls.Add(id + ":" + target); });
		int multiple = window.RegisterMultipleObjectAction(ObjectType.MeasurePoint, "Точки", null,
			delegate(int id, object[] targets) { calls.Add(id + ":" + string.Join(",", targets)); });
		int node = window.RegisterObjectAction(ObjectType.Node, "Узел", null,
			delegate(int id, object target) { calls.Add(id + ":" + target); });
		Assert.Equal(3, new[] { single, multiple, node }.Distinct().Count());

		MeasurePoint a = server.MeasurePoints[0], b = server.MeasurePoints[1];
		// One point selected: both point actions are offered and the node action is not, and each
		// click logs "id:point".
		ToolStripItem[] menu = OpenObjectMenu(a);
		Assert.DoesNotContain("Узел", menu.Select(i => i.Text));
		menu.Single(i => i.Text == "Одна точка").PerformClick();
		menu.Single(i => i.Text == "Точки").PerformClick();

		// Two points selected: the single-object action disappears, and the multiple action
		// receives both points joined by a comma.
		menu = OpenObjectMenu(a, b);
		Assert.DoesNotContain("Одна точка", menu.Select(i => i.Text));
		menu.Single(i => i.Text == "Точки").PerformClick();

		// A node selected: only the node action remains among the three registered ones.
		menu = OpenObjectMenu(server.Nodes[0]);
		Assert.Equal(new[] { "Узел" }, menu.Select(i => i.Text).Where(t => t == "Узел" || t == "Точки" || t == "Одна точка"));
		menu.Single(i => i.Text == "Узел").PerformClick();

		Assert.Equal(new[] { single + ":" + a, multiple + ":" + a, multiple + ":" + a + "," + b, node + ":" + server.Nodes[0] }, calls);
		// узел вместе с точкой — разные типы, действий нет
		Assert.Empty(OpenObjectMenu(server.Nodes[0], a));
	}

	[Fact]
	public void RemoteConsoleAction_OpensConsolePageForPointDevice()
	{
		MeasurePoint point = server.MeasurePoints[0];
		OpenObjectMenu(point).Single(i => i.Text == "Удалённая консоль").PerformClick();
		// The console page becomes ActiveForm, and its parameters carry the point's device and
		// that device's poll connections.
		RemoteConsoleForm console = Assert.IsType<RemoteConsoleForm>(window.ActiveForm);
		Assert.Same(point.Device, console.Parameters.Device);
		Assert.Equal(point.Device.PollSettings.Connections, console.Parameters.Connections);
	}

	[Fact]
	public void Pages_ActiveFormFollowsSelectedTabAndClosingTabClosesForm()
	{
		// Before any page is added there is no active form.
		Assert.Null(window.ActiveForm);
		Form first = new Form { Text = "Первая" }, second = new Form { Text = "Вторая" };
		window.AddPage(first);
		window.AddPage(second);
		// Adding a page selects it, so the last one added becomes active.
		Assert.Same(second, window.ActiveForm);
		Assert.Equal(new[] { "Первая", "Вторая" }, PageTabs.TabPages.Cast<TabPage>().Select(t => t.Text));

		// «Закрыть» открывается над заголовком вкладки, но не внутри страницы
		Assert.True(TabMenuOpens(PageTabs.GetTabRect(0).Location + new Size(2, 2)));
		// A point inside the second page's client area, mapped into pageTabs coordinates, must not
		// open the tab menu.
		Assert.False(TabMenuOpens(PageTabs.PointToClient(second.PointToScreen(new Point(10, 10)))));

		PageTabs.SelectedIndex = 0;
		Assert.Same(first, window.ActiveForm);
		// "Закрыть" acts on the selected tab, which is index 0 here, disposes that form, and
		// leaves the other page shown.
		PageTabs.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Закрыть").PerformClick();
		Assert.True(first.IsDisposed);
		Assert.Same(second, window.ActiveForm);
		Assert.True(second.Visible);

		// закрыта последняя выбранная вкладка - показана предыдущая
		Form third = new Form { Text = "Третья" };
		window.AddPage(third);
		// Closing the form itself, not through the menu, also removes its tab and shows the
		// previously selected page again.
		third.Close();
		Assert.Same(second, window.ActiveForm);
		Assert.True(second.Visible);

		second.Close();
		Assert.Equal(0, PageTabs.TabCount);
		Assert.Null(window.ActiveForm);
	}

	[Fact]
	public void PluginSettings_ComeBackAfterSave_NoneForPluginThatSavedNone()
	{
		IPluginHost host = RallatroGsmConfigurator.Plugin.Host;
		string loaded = "?";
		bool saved = false;
		// Both callbacks have run by the time the asserts run, with no message pumping in between.
		host.SavePluginSettings("порт=COM3", delegate { saved = true; });
		host.LoadPluginSettings(delegate(object sender, string settings) { loaded = settings; });
		Assert.True(saved);
		Assert.Equal("порт=COM3", loaded);

		// A host created under another name finds nothing saved and passes null, which replaces
		// the value loaded before.
		new PluginHost(window, server, "Другой").LoadPluginSettings(delegate(object sender, string settings) { loaded = settings; });
		Assert.Null(loaded);
	}
}
