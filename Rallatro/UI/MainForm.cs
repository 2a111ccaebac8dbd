/*
 * Hosts the client's main window: a list of the server's nodes and measure points on the left,
 * tabs holding embedded forms on the right, and a main menu that other code extends through
 * IMainMenu. Actions on list objects are kept in one list and turned into a context menu each time
 * it opens, filtered by the type and count of the selected objects. Menu items at every level take
 * their ids from one counter, nextMenuId, and each ToolStripMenuItem carries its wrapper in Tag so
 * the menu can be read back as IMenuItem objects. AddPage embeds a form as a tab page and removes
 * the page when the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rallatro.Common;
using Rallatro.Core;
using Rallatro.UI.Tabs;

namespace Rallatro.UI
{
	/// <summary>
	/// Главное окно клиента: главное меню, список объектов сервера с действиями над ними и вкладки с окнами.
	/// </summary>
	public class MainForm : Form, IMainWindow, IMainMenu
	{
		// Зарегистрированное действие над объектами
		class ObjectAction
		{
			/// <summary>
			/// Equals the action's index in actions and is passed back to the handler, so one
			/// handler can serve several actions.
			/// </summary>
			public int Id;
			public ObjectType ObjectType;
			public string Caption;
			public Image Glyph;
			/// <summary>
			/// Exactly one of Handler and MultipleHandler is set; a set Handler marks an action
			/// that works on one object only.
			/// </summary>
			public ActionHandler Handler;
			public MultipleObjectActionHandler MultipleHandler;
		}

		// Пункт главного меню над пунктом ToolStrip
		class MenuItem : ISubMenuItem
		{
			public readonly ToolStripMenuItem Item;
			private readonly MainForm owner;

			public MenuItem(MainForm owner, int id, string caption, Image glyph)
			{
				this.owner = owner;
				ID = id;
				Item = new ToolStripMenuItem(caption, glyph);
				// Tag links back to this wrapper; Items and IMainMenu.Items rely on every added
				// item having it.
				Item.Tag = this;
			}

			public int ID { get; private set; }

			public string Caption
			{
				get { return Item.Text; }
				set { Item.Text = value; }
			}

			public Image Glyph
			{
				get { return Item.Image; }
				set { Item.Image = value; }
			}

			public IMenuItem[] Items
			{
				get { return Item.DropDownItems.OfType<ToolStripMenuItem>().Select(i => (IMenuItem)i.Tag).ToArray(); }
			}

			public IMenuItem AddItem(string caption, Image glyph, bool beginGroup, EventHandler clickHandler)
			{
				// Ids come from the form-wide counter, so they stay unique across all submenus and
				// not only within this one.
				MenuItem item = new MenuItem(owner, owner.nextMenuId++, caption, glyph);
				// разделитель перед первым пунктом не нужен
				if (beginGroup && Item.DropDownItems.Count > 0)
					Item.DropDownItems.Add(new ToolStripSeparator());
				Item.DropDownItems.Add(item.Item);
				// The handler receives the wrapper, not the ToolStripMenuItem, as sender.
				item.Item.Click += delegate(object sender, EventArgs e) { clickHandler(item, e); };
				return item;
			}
		}

		private readonly RallatroServer server;
		private readonly List<ObjectAction> actions = new List<ObjectAction>();
		private readonly MenuStrip menuStrip = new MenuStrip();
		private readonly ListView objectList = new ListView();
		private readonly ContextMenuStrip objectMenu = new ContextMenuStrip();
		private readonly TabControl pageTabs = new TabControl();
		// Меню «Справка» остаётся последним
		private readonly MenuItem helpMenu;
		/// <summary>
		/// Ids below UserItemIdStart are left for system items such as the "Сервис" menu.
		/// </summary>
		private int nextMenuId = (int)SystemMenuId.UserItemIdStart;

		public MainForm(RallatroServer server)
		{
			this.server = server;
			Text = "RALLATRO";
			Size = new Size(1200, 800);

			// Список узлов и точек учёта сервера
			objectList.Name = "objectList";
			objectList.Dock = DockStyle.Fill;
			objectList.View = View.Details;
			objectList.FullRowSelect = true;
			objectList.HideSelection = false;
			objectList.Columns.Add("Объект", 200);
			objectList.Columns.Add("Тип", 100);
			objectList.ContextMenuStrip = objectMenu;
			objectMenu.Opening += objectMenu_Opening;
			// Each node is followed by its measure points, indented one level, so the flat list
			// reads as a tree; Tag holds the model object that the context menu works with.
			foreach (Node node in server.Nodes)
			{
				objectList.Items.Add(new ListViewItem(new string[] { node.Title, "Узел" }) { Tag = node });
				foreach (MeasurePoint point in node.MeasurePoints)
					objectList.Items.Add(new ListViewItem(new string[] { point.Title, "Точка учёта" }) { Tag = point, IndentCount = 1 });
			}

			// Вкладки; правая кнопка на заголовке выбирает вкладку для меню «Закрыть»
			pageTabs.Name = "pageTabs";
			pageTabs.Dock = DockStyle.Fill;
			pageTabs.ContextMenuStrip = new ContextMenuStrip();
			// This closes the right tab because the MouseDown handler below has already selected
			// the tab under the right click.
			pageTabs.ContextMenuStrip.Items.Add("Закрыть", null, delegate { ((IMainWindow)this).ActiveForm.Close(); });
			// меню открывается только над заголовком вкладки: внутри страницы — её собственное меню
			pageTabs.ContextMenuStrip.Opening += delegate(object sender, CancelEventArgs e)
			{
				Point cursor = pageTabs.PointToClient(Cursor.Position);
				// The menu is cancelled unless the cursor is over some tab header, so
				// right-clicking inside a page's body opens nothing here.
				e.Cancel = !Enumerable.Range(0, pageTabs.TabCount).Any(i => pageTabs.GetTabRect(i).Contains(cursor));
			};
			pageTabs.MouseDown += delegate(object sender, MouseEventArgs e)
			{
				for (int i = 0; i < pageTabs.TabCount; i++)
					if (pageTabs.GetTabRect(i).Contains(e.Location))
						pageTabs.SelectedIndex = i;
			};

			SplitContainer split = new SplitContainer();
			split.Dock = DockStyle.Fill;
			split.Panel1.Controls.Add(objectList);
			split.Panel2.Controls.Add(pageTabs);
			Controls.Add(split);
			// ширина списка задаётся, когда окно уже получило свой размер
			Load += delegate { split.SplitterDistance = 320; };

			// Главное меню: системное «Сервис» и «Справка»
			Controls.Add(menuStrip);
			MainMenuStrip = menuStrip;
			menuStrip.Items.Add(new MenuItem(this, (int)SystemMenuId.Service, "Сервис", null).Item);
			// helpMenu is still null during this call, so AddSubMenu appends "Справка" at the end;
			// later submenus are inserted before it.
			helpMenu = (MenuItem)((IMainMenu)this).AddSubMenu("Справка");
			helpMenu.AddItem("Связь с разработчиками", null, false, delegate
			{
				using (BugReportForm form = new BugReportForm())
					form.ShowForm(this);
			});

			// This is registered as action 0 and is shown only when exactly one measure point is
			// selected.
			RegisterObjectAction(ObjectType.MeasurePoint, "Удалённая консоль", null, OpenRemoteConsole);
		}

		IMainMenu IMainWindow.MainMenu
		{
			get { return this; }
		}

		ISubMenuItem[] IMainMenu.Items
		{
			// Every top-level item is created through MenuItem, so each Tag holds a wrapper.
			get { return menuStrip.Items.Cast<ToolStripItem>().Select(i => (ISubMenuItem)i.Tag).ToArray(); }
		}

		ISubMenuItem IMainMenu.AddSubMenu(string caption)
		{
			MenuItem item = new MenuItem(this, nextMenuId++, caption, null);
			// Inserting at helpMenu's index keeps "Справка" last; for example, with "Сервис" and
			// "Справка" already present, a new menu goes to index 1.
			menuStrip.Items.Insert(helpMenu == null ? menuStrip.Items.Count : menuStrip.Items.IndexOf(helpMenu.Item), item.Item);
			return item;
		}

		// Форма выбранной вкладки
		Form IMainWindow.ActiveForm
		{
			// AddPage puts only the form into each tab page, so Controls[0] is that form.
			get { return pageTabs.SelectedTab == null ? null : (Form)pageTabs.SelectedTab.Controls[0]; }
		}

		public int RegisterObjectAction(ObjectType objectType, string actionCaption, Image glyph, ActionHandler handler)
		{
			actions.Add(new ObjectAction { Id = actions.Count, ObjectType = objectType, Caption = actionCaption, Glyph = glyph, Handler = handler });
			// Returns the new action's index, which equals its Id.
			return actions.Count - 1;
		}

		public int RegisterMultipleObjectAction(ObjectType objectType, string actionCaption, Image glyph, MultipleObjectActionHandler handler)
		{
			actions.Add(new ObjectAction { Id = actions.Count, ObjectType = objectType, Caption = actionCaption, Glyph = glyph, MultipleHandler = handler });
			return actions.Count - 1;
		}

		/// <summary>
		/// Показывает форму вкладкой; закрытие формы убирает вкладку.
		/// </summary>
		public void AddPage(Form page)
		{
			TabPage tab = new TabPage(page.Text);
			// A form has to stop being top-level before it can become a child control of the tab
			// page.
			page.TopLevel = false;
			page.FormBorderStyle = FormBorderStyle.None;
			page.Dock = DockStyle.Fill;
			// фокус уходит со вкладки до её удаления, иначе TabControl обращается к удалённой вкладке;
			// выбранной закрытая вкладка перестаёт быть заранее, иначе Mono не показывает соседнюю
			page.FormClosed += delegate
			{
				pageTabs.Focus();
				// Example: with three tabs, closing the selected last tab (index 2) selects index
				// 1, and closing the selected index 0 selects index 1.
				if (pageTabs.SelectedTab == tab && pageTabs.TabCount > 1)
					pageTabs.SelectedIndex = pageTabs.SelectedIndex == pageTabs.TabCount - 1 ? pageTabs.SelectedIndex - 1 : pageTabs.SelectedIndex + 1;
				// Disposing the tab page also removes it from pageTabs.
				tab.Dispose();
			};
			tab.Controls.Add(page);
			pageTabs.TabPages.Add(tab);
			pageTabs.SelectedTab = tab;
			page.Show();
		}

		// Меню выбранных объектов одного типа: действия над одним объектом — только при одном выбранном
		private void objectMenu_Opening(object sender, CancelEventArgs e)
		{
			objectMenu.Items.Clear();
			// Tags are read once per opening, so the click delegates act on the selection as it
			// was when the menu opened.
			object[] targets = objectList.SelectedItems.Cast<ListViewItem>().Select(i => i.Tag).ToArray();
			// A mixed selection gives two types and an empty one gives none; in both cases no
			// actions are added and the menu is cancelled.
			ObjectType[] types = targets.Select(t => t is Node ? ObjectType.Node : ObjectType.MeasurePoint).Distinct().ToArray();
			if (types.Length == 1)
			{
				foreach (ObjectAction action in actions)
				{
					// Single-object actions are skipped when more than one object is selected;
					// multi-object actions are offered for one object or many.
					if (action.ObjectType != types[0] || (action.Handler != null && targets.Length > 1))
						continue;
					objectMenu.Items.Add(action.Caption, action.Glyph, delegate
					{
						if (action.Handler != null)
							action.Handler(action.Id, targets[0]);
						else
							action.MultipleHandler(action.Id, targets);
					});
				}
			}
			// An empty menu is cancelled rather than shown blank.
			e.Cancel = objectMenu.Items.Count == 0;
		}

		// Удалённая консоль устройства точки учёта
		private void OpenRemoteConsole(int actionId, object target)
		{
			// The cast holds because the action is registered for ObjectType.MeasurePoint, and the
			// type filter only offers it for measure points.
			MeasurePoint point = (MeasurePoint)target;
			RemoteConsoleFormParams parameters = new RemoteConsoleFormParams();
			parameters.Device = point.Device;
			parameters.Connections = point.Device.PollSettings.Connections;
			RemoteConsoleForm form = new RemoteConsoleForm();
			form.Text = "Удалённая консоль: " + point.Title;
			// Initialize receives the device's poll connections, taken from its poll settings,
			// together with the server before the form is shown as a tab.
			form.Initialize(parameters, server);
			AddPage(form);
		}
	}
}
