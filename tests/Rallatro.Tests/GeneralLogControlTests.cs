/*
 * Tests GeneralLogControl hosted on a shown form over a DataTable. Records given to AddLogRecord
 * are queued, and only the control's timer moves them into the grid, so every check pumps Windows
 * messages until the row count reaches its target. LogWindow builds the three-column table, shows
 * the form and then calls Initialize. Ui supplies message pumping, a bounded wait, an automatic
 * answer to the next modal dialog and a recursive walk over child controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraBars;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Rallatro.UI.Controls;
using Xunit;

// Журнал в окне: записи, очередь таймера, прокрутка к новым записям, копирование и поиск
public class GeneralLogControlTests : IDisposable
{
	readonly LogWindow window = new LogWindow();
	readonly GeneralLogControl log;
	readonly GridView view;
	readonly DateTime start;

	public GeneralLogControlTests()
	{
		log = window.Log;
		view = window.View;
		start = window.Start;
	}

	public void Dispose()
	{
		window.Dispose();
	}

	string[] Messages() { return window.Messages(); }
	void Add(params int[] seconds) { window.Add(seconds); }

	[Fact]
	public void AddLogRecord_RowsReachGridOnTimerInTimeOrder_ViewFollowsNewestWhileFocusedOnIt()
	{
		log.AddLogRecord(2, start.AddSeconds(2), "запись 2");
		log.AddLogRecord(1, start, "запись 0");
		// Nothing reaches the grid on the calling path; rows appear only after a timer tick, so
		// this count is taken before any pumping.
		Assert.Equal(0, view.DataRowCount);
		Ui.WaitFor(() => view.DataRowCount == 2);
		// Rows come out sorted by time, not by insert order: "запись 0", added second, is shown
		// first.
		Assert.Equal(new[] { "запись 0", "запись 2" }, Messages());
		// Focus sits on the newest row, handle 1 of 2, and in the next step it moves to handle 2
		// when a newer record arrives.
		Assert.Equal(1, view.FocusedRowHandle);

		Add(3);
		Assert.Equal(new[] { "запись 0", "запись 2", "запись 3" }, Messages());
		Assert.Equal(2, view.FocusedRowHandle);

		// пользователь ушёл к старой записи: новые больше не перетягивают фокус
		view.FocusedRowHandle = 0;
		Add(4);
		Assert.Equal(0, view.FocusedRowHandle);
	}

	[Fact]
	public void AddLogRecord_FromWorkerThreadAfterTimerStopped_RowReachesGrid()
	{
		Add(0);
		// Pumping with an empty queue lets the timer stop, so the add from the worker thread must
		// restart it for the row to appear.
		Ui.Pump(1500); // таймер нашёл очередь пустой и остановился
		var worker = new System.Threading.Thread(() => log.AddLogRecord(4, start.AddSeconds(1), "из потока"));
		worker.Start();
		worker.Join();
		Ui.WaitFor(() => view.DataRowCount == 2);
		Assert.Equal(new[] { "запись 0", "из потока" }, Messages());
	}

	[Fact]
	public void ClearLog_DropsShownAndQueuedRows()
	{
		Add(0, 1);
		log.AddLogRecord(4, start.AddSeconds(2), "в очереди");
		// ClearLog empties both the table and the pending queue; the record queued just before it
		// never appears, even after a timer period.
		log.ClearLog();
		Ui.Pump(1500);
		Assert.Equal(0, window.Table.Rows.Count);
		Assert.Equal(0, view.DataRowCount);

		Add(5);
		Assert.Equal(new[] { "запись 5" }, Messages());
		// After clearing, focus follows the first new row, at handle 0.
		Assert.Equal(0, view.FocusedRowHandle);
	}

	[Fact]
	public void SetSortOrderDescending_ReversesRowsAndFollowsRowZero()
	{
		Add(0, 1, 2);
		// In descending order the newest row is at handle 0, and focus follows row 0 instead of
		// the last row.
		log.SetSortOrder(ColumnSortOrder.Descending);
		Assert.Equal(new[] { "запись 2", "запись 1", "запись 0" }, Messages());

		Add(3);
		Assert.Equal("запись 3", Messages()[0]);
		Assert.Equal(0, view.FocusedRowHandle);
	}

	[Fact]
	public void Copy_PutsFocusedCellShownTextOnClipboard()
	{
		log.AddLogRecord(2, start.AddSeconds(30), "предупреждение");
		Ui.WaitFor(() => view.DataRowCount == 1);
		// copyBarButton is private and is reached by reflection, so renaming that field breaks
		// this test.
		var copy = (BarButtonItem)typeof(GeneralLogControl).GetField("copyBarButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(log);

		view.FocusedColumn = view.Columns.Single(c => c.FieldName == "DateTime");
		copy.PerformClick();
		// Copy puts the cell's displayed text on the clipboard in the grid's date format, not the
		// raw DateTime value.
		Assert.Equal("05.03.2024 10:20:30", Clipboard.GetText());

		view.FocusedColumn = view.Columns.Single(c => c.FieldName == "Importance");
		copy.PerformClick();
		// Importance 2 is copied as its displayed name, not as the number.
		Assert.Equal("Предупреждение", Clipboard.GetText());
	}

	[Fact]
	public void Search_FindPanelFiltersRowsUntilHidden()
	{
		Add(1, 2, 12);
		log.barButtonSearch.PerformClick();
		Assert.True(view.IsFindPanelVisible);

		// The find panel's text box is the only TextBox under the grid; its text filters by
		// substring, so "запись 12" matches too.
		Ui.Descendants(window.Grid).OfType<TextBox>().Single().Text = "запись 1";
		Assert.Equal(new[] { "запись 1", "запись 12" }, Messages());

		log.barButtonSearch.PerformClick();
		Assert.False(view.IsFindPanelVisible);
		// Hiding the panel drops the filter, and all three rows return.
		Assert.Equal(3, Messages().Length);
	}
}

// Журнал над таблицей (важность, время, сообщение) в показанном окне
class LogWindow : IDisposable
{
	readonly Form form = new Form();
	public readonly GeneralLogControl Log = new GeneralLogControl { Dock = DockStyle.Fill };
	public readonly DataTable Table = new DataTable();
	public readonly DateTime Start = new DateTime(2024, 3, 5, 10, 20, 0);

	public LogWindow()
	{
		// These column names and types are the ones the log reads and copies: Importance as byte,
		// DateTime, Message.
		Table.Columns.Add("Importance", typeof(byte));
		Table.Columns.Add("DateTime", typeof(DateTime));
		Table.Columns.Add("Message", typeof(string));
		form.Controls.Add(Log);
		form.Show();
		Log.Initialize(Table);
	}

	public void Dispose()
	{
		form.Dispose();
	}

	public GridControl Grid { get { return Log.Controls.OfType<GridControl>().Single(); } }
	public GridView View { get { return (GridView)Grid.MainView; } }

	// Сообщения строк в том порядке, в каком их показывает таблица
	public string[] Messages()
	{
		// Messages reads the displayed rows, not the DataTable, so it reflects sorting and
		// filtering; cell 2 is the Message column.
		DataGridView grid = Grid.Controls.OfType<DataGridView>().Single();
		return grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[2].Value).ToArray();
	}

	// Добавляет записи (секунды от Start) и ждёт, пока таймер журнала перенесёт их в таблицу
	public void Add(params int[] seconds)
	{
		// The target is taken before adding so the wait counts rows already shown; for example,
		// two rows followed by Add(3) waits for three.
		int count = View.DataRowCount + seconds.Length;
		foreach (int s in seconds)
			Log.AddLogRecord(4, Start.AddSeconds(s), "запись " + s);
		Ui.WaitFor(() => View.DataRowCount == count);
	}
}

// Общее для тестов с окнами: прокачка сообщений (таймеры WinForms) и ответ модальному окну
static class Ui
{
	public static void Pump(int milliseconds)
	{
		// Calls DoEvents every 10 ms for the whole period, so WinForms timers fire on this thread
		// while the test waits.
		DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
		while (DateTime.Now < end)
		{
			Application.DoEvents();
			System.Threading.Thread.Sleep(10);
		}
	}

	public static void WaitFor(Func<bool> condition)
	{
		// Polls for at most 5 seconds and then asserts, so a timeout fails the test instead of
		// hanging it.
		DateTime end = DateTime.Now.AddSeconds(5);
		while (!condition() && DateTime.Now < end)
			Pump(20);
		Assert.True(condition());
	}

	// Закрывает с ответом answer первое модальное окно, которое откроется
	public static void Answer(DialogResult answer)
	{
		// The WinForms timer still ticks while a modal dialog runs its own loop. The tick finds
		// the first modal form, sets DialogResult to close it, and disposes the timer, so only one
		// dialog is answered. It must be started before the call that shows the dialog, because
		// that call blocks.
		var timer = new Timer { Interval = 100 };
		timer.Tick += (s, e) =>
		{
			Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
			if (dialog == null)
				return;
			timer.Dispose();
			dialog.DialogResult = answer;
		};
		timer.Start();
	}

	public static IEnumerable<Control> Descendants(Control control)
	{
		// Returns every control below the given one in depth-first preorder, without the control
		// itself.
		return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
	}
}
