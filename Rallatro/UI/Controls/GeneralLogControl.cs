/*
 * Shows log records in a DevExpress grid bound to a caller-supplied DataTable, with toolbar and
 * context-menu commands for print, export, search, refresh, clear and copy. Initialize must bind a
 * table first, or AddLogRecord does nothing. Callers on any thread build rows of that table in
 * AddLogRecord and queue them in pendingRows. A one-second Windows Forms timer then moves them
 * into the table on the control's thread and stops once the queue is empty. Around each batch,
 * NeedMoveToLastRecord decides whether the user was at the newest end of the time sort, and
 * MoveToLastRecord then refocuses the newest row and clears that decision.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using Rallatro.UI.Controls;
using Rallatro.UI.Indicators;
using Rallatro.UI.Utils;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraBars;
using DevExpress.XtraPrinting;
using System.Windows.Forms;
using DevExpress.Utils;

namespace Rallatro.UI.Controls
{
	/// <summary>
	/// Implements IPrintableControl through ExportControl and the empty CustomExport; the grid
	/// itself is what gets printed and exported.
	/// </summary>
	public class GeneralLogControl : XtraUserControl, IPrintableControl
	{
		/// <summary>
		/// Created in the constructor with this control as its owner, and disposed in Dispose.
		/// </summary>
		private Rallatro.UI.Indicators.BusyIndicatorControl busyIndicator;
		/// <summary>
		/// Raised by the refresh button or F5 with this control as sender; when no handler is set,
		/// refresh does nothing. Dispose sets it to null.
		/// </summary>
		public EventHandler RefreshAction;
		private System.ComponentModel.IContainer components;
		private DevExpress.XtraGrid.Views.Grid.GridView gridViewLog;
		private DevExpress.XtraGrid.Columns.GridColumn gridColImportance;
		private DevExpress.XtraGrid.Columns.GridColumn gridColTime;
		private DevExpress.XtraGrid.Columns.GridColumn gridColDesc;
		private DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit repositoryItemMemoEdit1;
		private BarManager barManager;
		private BarDockControl barDockControlTop;
		private BarDockControl barDockControlBottom;
		private BarDockControl barDockControlLeft;
		private BarDockControl barDockControlRight;
		private BarButtonItem barButtonItemRefresh;
		private DevExpress.XtraGrid.GridControl gridLog;
		private Bar toolBar;
		private PopupMenu contextMenu;
		private BarButtonItem copyBarButton;
		private BarButtonItem barButtonItemPrint;
		private DevExpress.XtraPrinting.PrintingSystem printingSystem;
		private PrintableComponentLink printableComponentLink;
		private BarButtonItem barButtonItemExport;
		public BarButtonItem barButtonItemClear;
		public BarButtonItem barButtonSearch;
		/// <summary>
		/// Ticks every 1000 ms while enabled; AddLogRecord starts it and logTimer_Tick stops it,
		/// and both lock on it around that enabled check.
		/// </summary>
		private Timer logTimer;
			
        #region Свойства
        /// <summary>
        /// Получает или задает форматную строку для вывода даты/времени
        /// </summary>
        public string DateTimeFormatString
        {
            // The designer sets "dd.MM.yyyy HH:mm:ss" with FormatType DateTime, so the string must
            // be a DateTime format pattern.
            get { return gridColTime.DisplayFormat.FormatString; }
            set { gridColTime.DisplayFormat.FormatString = value; }
        }
        /// <summary>
        /// Получает или задает признак отображения панели инструментов
        /// </summary>
        public bool ShowToolBar
        {
            get { return toolBar.Visible; }
            set { toolBar.Visible = value; } 
        }
        /// <summary>
        /// Получает или задает признак отображения панели быстрого авто-фильтра
        /// </summary>
        public bool ShowAutoFilterRow
        {
            get { return gridViewLog.OptionsView.ShowAutoFilterRow; }
            set { gridViewLog.OptionsView.ShowAutoFilterRow = value; } 
        }
        /// <summary>
        /// Получает или задает значение поля важности записи в источнике данных
        /// </summary>
        [Browsable(false)]
        public string ColumnImportanceFieldName
        {
            // Defaults to "Importance". AddLogRecord uses this and the two following names as
            // column names of the bound DataTable, so the table must have those columns or the row
            // indexer throws.
            get { return gridColImportance.FieldName; }
            set { gridColImportance.FieldName = value; }
        }
        /// <summary>
        /// Получает или задает значение поля времени записи в источнике данных
        /// </summary>
        [Browsable(false)]
        public string ColumnTimeFieldName
        {
            get { return gridColTime.FieldName; }
            set { gridColTime.FieldName = value; }
        }
        /// <summary>
        /// Получает или задает значение поля описания (сообщения) записи в источнике данных
        /// </summary>
        [Browsable(false)]
        public string ColumnMessageFieldName
        {
            get { return gridColDesc.FieldName; }
            set { gridColDesc.FieldName = value; }
        }
        #endregion

        /// <summary>
        /// InitializeComponent must run first, because it creates the grid columns and the bar
        /// manager that the remaining lines use.
        /// </summary>
        public GeneralLogControl()
        {
            InitializeComponent();
            busyIndicator = new BusyIndicatorControl(this);

            // The editor maps the stored importance value to a caption and an icon. Item values
            // are cast to byte, the same type AddLogRecord writes, so cell values match the items.
            RepositoryItemImageComboBox importanceEdit = new RepositoryItemImageComboBox();
            importanceEdit.SmallImages = ImageCollectionsContainer.ImportanceImages;
            importanceEdit.Items.Add(new ImageComboBoxItem("Ошибка", (byte)Importance.Error, ImageCollectionsContainer.GetImageIndexForImportance(Importance.Error)));
            importanceEdit.Items.Add(new ImageComboBoxItem("Предупреждение", (byte)Importance.Warning, ImageCollectionsContainer.GetImageIndexForImportance(Importance.Warning)));
            importanceEdit.Items.Add(new ImageComboBoxItem("Информационное сообщение", (byte)Importance.Info, ImageCollectionsContainer.GetImageIndexForImportance(Importance.Info)));
            importanceEdit.Items.Add(new ImageComboBoxItem("Отладочное сообщение", (byte)Importance.Debug, ImageCollectionsContainer.GetImageIndexForImportance(Importance.Debug)));
            importanceEdit.Items.Add(new ImageComboBoxItem("Критическая ошибка", (byte)Importance.Critical, ImageCollectionsContainer.GetImageIndexForImportance(Importance.Critical)));
            gridColImportance.ColumnEdit = importanceEdit;

            // Builds the bar item links from the designer's LinksPersistInfo now. Toolbar and menu
            // links then exist before hosts add their own items.
            barManager.ForceLinkCreate();
        }

        /// <summary>
        /// Добавление инструментов в панель инструментов
        /// </summary>
        /// <param name="item">Инструмент</param>
        /// <returns></returns>
        public BarItemLink AddToolBarItem(BarItem item, bool beginGroup)
        {
            // An item has to belong to this bar manager before the toolbar or menu can link it.
            item.Manager = this.barManager;
            BarItemLink link = this.toolBar.AddItem(item);
            // BeginGroup draws a separator before the new link.
            link.BeginGroup = beginGroup;
            return link;
        }
        /// <summary>
        /// Добавление инструментов во всплывающее меню
        /// </summary>
        /// <param name="item">Инструмент</param>
        /// <returns></returns>
        public BarItemLink AddContextMenuItem(BarItem item, bool beginGroup) 
        {
            item.Manager = this.barManager;
            return this.contextMenu.ItemLinks.Add(item, beginGroup);
        }
        /// <summary>
        /// Очищает содержимое журнала (таблицу)
        /// </summary>
        public void ClearLog()
        {
            // With no data source bound, there is nothing to clear and the pending queue is left
            // alone.
            if (gridLog.DataSource != null)
            {
                // Records whether the view was following the newest record while the old rows
                // still exist, so the next batch can decide whether to jump to the end.
                NeedMoveToLastRecord();
                if (gridLog.DataSource is DataTable)
                    (gridLog.DataSource as DataTable).Clear();
                // Queued rows are dropped too, so records added just before the clear don't
                // reappear on the next tick.
                lock (this.pendingRows)
                    this.pendingRows.Clear();
            }
        }
        /// <summary>
        /// Применение таблицы в качестве источника данных в журнале
        /// Все записи после применения таблицы как источника данных 
        /// должны добавляться в эту таблицу и автоматически отображаться 
        /// в журнале.
        /// Сделано для оптимизации загрузки и обработки больших объемов записей.
        /// </summary>
        /// <param name="dataTable">Таблица</param>
        public void Initialize(DataTable dataTable)
        {
            // Rows queued for a previous table are later skipped by the Table check in
            // logTimer_Tick.
            gridLog.DataSource = dataTable;
            // The jump to the newest record is forced. If the control is hidden, OnVisibleChanged
            // performs it when the control is shown.
            this.moveToLastRecord = true;
            if (this.Visible)
                MoveToLastRecord();
        }
        #region Private methods

        /// <summary>
        /// Starts true so the first display lands on the newest record. Initialize and
        /// NeedMoveToLastRecord set it, and MoveToLastRecord uses it and always resets it.
        /// </summary>
        private bool moveToLastRecord = true;
        /// <summary>
        /// Ascending with 10 rows: a focused handle of 9 sets true, while handle 5 sets false so
        /// the user keeps their place. Descending: handle 0, or a negative handle when no row is
        /// focused, sets true.
        /// </summary>
        private void NeedMoveToLastRecord()
        {
            //если есть сортировка по времени по возрастанию - перемещаемся на конец таблицы,
            //только если текущая запись - последняя.
            //при сортировке по убыванию - только если текущая запись первая.
            //если сортировки нет - не перемещаемся.
            if (gridColTime.SortIndex > -1)
            {
                //если записей нет - перемещаться нужно
                if (gridViewLog.DataRowCount == 0)
                {
                    moveToLastRecord = true;
                }                
                else if (gridColTime.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending
                    && gridViewLog.FocusedRowHandle == gridViewLog.DataRowCount - 1)
                {
                    moveToLastRecord = true;
                }
                //сортировка по убыванию
                else if(gridColTime.SortOrder == DevExpress.Data.ColumnSortOrder.Descending 
                    && gridViewLog.FocusedRowHandle <= 0
                    )
                {
                    moveToLastRecord = true;
                }
                else moveToLastRecord = false;
            }
            else moveToLastRecord = false;
        }

        /// <summary>
        /// Shared by AddLogRecord callers on other threads and the timer tick; code that changes it
        /// locks on the list itself.
        /// </summary>
        List<DataRow> pendingRows = new List<DataRow>();

        /// <summary>
        /// Applies a jump that was postponed while the control was hidden.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
 	        base.OnVisibleChanged(e);
            if (this.Visible && moveToLastRecord)
                MoveToLastRecord();
        }

        /// <summary>
        /// Ascending order focuses the last data row, so with 10 rows the handle becomes 9;
        /// descending order focuses row 0.
        /// </summary>
        private void MoveToLastRecord()
        {
            if (moveToLastRecord && gridColTime.SortIndex > -1)
            {
                if (gridColTime.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending)
                {
                    gridViewLog.FocusedRowHandle = gridViewLog.DataRowCount - 1;                    
                }
                else
                {
                    //если записей нет - перемещаться некуда
                    if (gridViewLog.DataRowCount > 0)
                        gridViewLog.FocusedRowHandle = 0;
                }
                // Scrolls the grid so the newly focused row is on screen.
                gridViewLog.MakeRowVisible(gridViewLog.FocusedRowHandle, true);
            }
            // Cleared in every case, so each later jump needs a fresh decision from Initialize or
            // NeedMoveToLastRecord.
            moveToLastRecord = false;
        }
        #endregion
        #region Индикатор ожидания

        /// <summary>
        /// Показать индикатор ожидания выполняемой операции и текст сообщения
        /// </summary>
        /// <param name="messageText"></param>
        public void ShowWaitingMessage(string messageText)
        {
            // ShowWaitingMessage also changes the cursor, while ShowMessage below shows the same
            // indicator and leaves the cursor as it is.
            busyIndicator.ChangeCursor = true;
            busyIndicator.Show(messageText);
        }

        /// <summary>
        /// Показать индикатор с текстом сообщения без смены курсора
        /// </summary>
        /// <param name="messageText"></param>
        public void ShowMessage(string messageText)
        {
            busyIndicator.ChangeCursor = false;
            busyIndicator.Show(messageText);
        }

        /// <summary>
        /// Скрыть индикатор выполнения операции
        /// </summary>
        public void HideWaitingMessage()
        {
            busyIndicator.Hide();
        }
        #endregion
        #region Записи журнала

        /// <summary>
        /// Добавить запись в журнал
        /// </summary>
        /// <param name="importance">Важность записи</param>
        /// <param name="dateTime">Дата/время записи</param>
        /// <param name="text">Текст сообщения записи</param>
        public void AddLogRecord(byte importance, DateTime dateTime, string text)
        { 
            // When the grid is not bound to a DataTable, the record is silently dropped. NewRow
            // gives a detached row with the table's schema, and it only joins Rows in
            // logTimer_Tick.
            if (gridLog.DataSource is DataTable)
            {
                DataTable table = gridLog.DataSource as DataTable;
                DataRow row = table.NewRow();
                row[this.ColumnImportanceFieldName] = importance;
                row[this.ColumnTimeFieldName] = dateTime;
                row[this.ColumnMessageFieldName] = text;
                lock (this.pendingRows)
                    pendingRows.Add(row);
                // The timer is started here and stops itself once the queue is empty, so a burst of
                // calls costs nothing after the first. A Windows Forms timer ticks only on the thread
                // that started it, so a call from another thread starts it on the control's thread.
                lock (this.logTimer)
                    if (!logTimer.Enabled)
                    {
                        if (InvokeRequired)
                            BeginInvoke(new MethodInvoker(logTimer.Start));
                        else
                            logTimer.Enabled = true;
                    }
            }
        }
        #endregion

        /// <summary>
        /// The timer switches itself off on the first tick that finds the queue empty. Records
        /// queued at t are added at the tick near t+1s, and the tick near t+2s stops the timer if
        /// nothing new arrived.
        /// </summary>
        private void logTimer_Tick(object sender, EventArgs e)
        {
            lock (logTimer)
                if (this.pendingRows.Count == 0)
                    logTimer.Enabled = false;

            if (this.pendingRows.Count != 0)
            {
                // Runs before the rows are added, so the focused handle is compared with the old
                // row count. The jump below then follows only a user who was already at the end.
                NeedMoveToLastRecord();
                var dataTable = gridLog.DataSource as DataTable;
                lock (this.pendingRows)
                {
                    // Rows built for a table other than the one now bound are discarded, because
                    // DataRowCollection.Add rejects a row that belongs to another table.
                    foreach (var row in pendingRows)
                        if (row.Table == dataTable)
                            dataTable.Rows.Add(row);
                    pendingRows.Clear();
                }
                MoveToLastRecord();
            }
        }

        /// <summary>
        /// Изменяет порядок сортировки по умолчанию для журнала
        /// </summary>
        /// <param name="sortOrder">Значение порядка сортировки</param>
        public void SetSortOrder(ColumnSortOrder sortOrder)
        {
            // Clearing first leaves the time column as the only sort. The auto-follow logic in
            // NeedMoveToLastRecord and MoveToLastRecord depends on that sort existing.
            gridViewLog.SortInfo.Clear();
            gridViewLog.SortInfo.Add(this.gridColTime, sortOrder);
        }

        private void barButtonItemRefresh_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (RefreshAction != null)
                RefreshAction(this, EventArgs.Empty);
        }

        private void gridLog_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // The menu opens only over a column header or a data cell; right-clicks elsewhere
                // show nothing.
                GridHitInfo info = gridViewLog.CalcHitInfo(e.Location);
                if (info.HitTest == GridHitTest.Column || info.HitTest == GridHitTest.RowCell)
                    contextMenu.ShowPopup(gridLog.PointToScreen(e.Location));
            }
        }

        private void copyBarButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // A data row must be focused (non-negative handle) with a focused column; group or
            // filter rows, which have negative handles, copy nothing.
            if (gridViewLog.FocusedRowHandle >= 0 && gridViewLog.FocusedColumn != null)
            {
                string text = gridViewLog.GetFocusedDisplayText();
                if (text != null)
                {
                    try
                    {
                        // The text stays on the clipboard after the application exits, and the
                        // call retries up to 10 times, 50 ms apart, while the clipboard is busy.
                        Clipboard.SetDataObject(text, true, 10, 50);
                    }
                    catch (Exception ex)
                    {
                        // A copy failure is reported to the user and not rethrown.
                        XtraMessageBox.Show(this, 
                            "Не удалось скопировать строку в буфер обмена. " + ex.Message, 
                            "Журнал",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }
            }
        }

        #region IPrintableControl
        /// <summary>
        /// Компонент для печати и экспорта
        /// </summary>
        public IPrintable ExportControl
        {
            // Returns the grid, the component that printableComponentLink was given in
            // InitializeComponent.
            get { return this.printableComponentLink.Component; }
        }

		public void CustomExport()
        { }
        #endregion

        private void barButtonItemPrint_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Before the preview opens, its main menu is hidden and a Load handler is attached
            // that places the preview form inside the MDI container.
            printingSystem.PreviewFormEx.Load += new EventHandler(PreviewFormEx_Load);
            printingSystem.PreviewFormEx.PrintBarManager.MainMenu.Visible = false;
            printableComponentLink.CreateDocument();
            printableComponentLink.ShowPreview();            
        }

        private void PreviewFormEx_Load(object sender, EventArgs e)
        {
            // The first open form that is an MDI container becomes the preview's parent. When none
            // is open, the preview stays a standalone window.
            foreach (Form f in Application.OpenForms)
            {
                if (f.IsMdiContainer)
                {
                    (sender as Form).MdiParent = f;
                    break;
                }
            }
        }

        private void barButtonItemClear_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.ClearLog();
        }

        private void barButtonItemExport_ItemClick(object sender, ItemClickEventArgs e)
        {
            var name = string.Empty;
            // EntityName chooses the title passed to the exporter; any other value leaves the
            // title as string.Empty.
            if (EntityName == "SystemLogForm")
                name = "Системный журнал";
            if (EntityName == "PollSessionLogControl")
                name = "Журнал опроса";
            Exporter.Export(this, this, name);
        }
        public string EntityName = string.Empty;

        /// <summary>Предварительный просмотр и печать журнала</summary>
        public void PrintPreview()
        {
            // Goes through the print button's handler, so this method and the toolbar button
            // behave the same way.
            barButtonItemPrint.PerformClick();
        }

        private void barButtonSearch_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (gridViewLog == null)
                return;
            // Toggles the find panel, which is also bound to Ctrl+F.
            if (gridViewLog.IsFindPanelVisible)
                gridViewLog.HideFindPanel();
            else
                gridViewLog.ShowFindPanel();
        }

        /// <summary>
        /// Besides the designer components, this also disposes the busy indicator and the bound
        /// DataTable. A table passed to Initialize therefore belongs to this control and must not
        /// be used after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
            if (!disposing)
                return;
            this.busyIndicator.Dispose();
            this.RefreshAction = null;
            if (gridLog.DataSource is DataTable)
                (gridLog.DataSource as DataTable).Dispose();
            gridLog.DataSource = null;
        }

        /// <summary>
        /// Sets up the designer layout. The grid is read-only and sorted ascending by time from the
        /// start, so auto-follow works without SetSortOrder. The importance column is fixed at 24
        /// pixels, and the memo editor with RowAutoHeight shows multi-line messages. The clear
        /// button is hidden but public, so a host can make it visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralLogControl));
            this.gridLog = new DevExpress.XtraGrid.GridControl();
            this.gridViewLog = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColImportance = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColTime = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColDesc = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemMemoEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit();
            this.barManager = new DevExpress.XtraBars.BarManager(this.components);
            this.toolBar = new DevExpress.XtraBars.Bar();
            this.barButtonItemPrint = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItemExport = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonSearch = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItemRefresh = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItemClear = new DevExpress.XtraBars.BarButtonItem();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.copyBarButton = new DevExpress.XtraBars.BarButtonItem();
            this.contextMenu = new DevExpress.XtraBars.PopupMenu(this.components);
            this.printingSystem = new DevExpress.XtraPrinting.PrintingSystem(this.components);
            this.printableComponentLink = new DevExpress.XtraPrinting.PrintableComponentLink();
            this.logTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.gridLog)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewLog)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemMemoEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.contextMenu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.printingSystem)).BeginInit();
            this.SuspendLayout();
            // 
            // gridLog
            // 
            this.gridLog.Cursor = System.Windows.Forms.Cursors.Default;
            this.gridLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridLog.Location = new System.Drawing.Point(0, 28);
            this.gridLog.MainView = this.gridViewLog;
            this.gridLog.Name = "gridLog";
            this.gridLog.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemMemoEdit1});
            this.gridLog.Size = new System.Drawing.Size(476, 276);
            this.gridLog.TabIndex = 1;
            this.gridLog.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewLog});
            this.gridLog.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridLog_MouseDown);
            // 
            // gridViewLog
            // 
            this.gridViewLog.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColImportance,
            this.gridColTime,
            this.gridColDesc});
            this.gridViewLog.FixedLineWidth = 1;
            this.gridViewLog.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.gridViewLog.GridControl = this.gridLog;
            this.gridViewLog.Name = "gridViewLog";
            this.gridViewLog.OptionsBehavior.Editable = false;
            this.gridViewLog.OptionsBehavior.FocusLeaveOnTab = true;
            this.gridViewLog.OptionsCustomization.AllowGroup = false;
            this.gridViewLog.OptionsLayout.Columns.AddNewColumns = false;
            this.gridViewLog.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridViewLog.OptionsView.BestFitMaxRowCount = 1000;
            this.gridViewLog.OptionsView.RowAutoHeight = true;
            this.gridViewLog.OptionsView.ShowGroupPanel = false;
            this.gridViewLog.PaintStyleName = "Skin";
            this.gridViewLog.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gridColTime, DevExpress.Data.ColumnSortOrder.Ascending)});
            // 
            // gridColImportance
            // 
            this.gridColImportance.FieldName = "Importance";
            this.gridColImportance.MaxWidth = 24;
            this.gridColImportance.MinWidth = 24;
            this.gridColImportance.Name = "gridColImportance";
            this.gridColImportance.OptionsColumn.AllowEdit = false;
            this.gridColImportance.OptionsColumn.FixedWidth = true;
            this.gridColImportance.OptionsColumn.ReadOnly = true;
            this.gridColImportance.OptionsColumn.ShowCaption = false;
            this.gridColImportance.OptionsFilter.AutoFilterCondition = DevExpress.XtraGrid.Columns.AutoFilterCondition.Equals;
            this.gridColImportance.OptionsFilter.FilterPopupMode = DevExpress.XtraGrid.Columns.FilterPopupMode.CheckedList;
            this.gridColImportance.ToolTip = "Важность";
            this.gridColImportance.Visible = true;
            this.gridColImportance.VisibleIndex = 0;
            this.gridColImportance.Width = 24;
            // 
            // gridColTime
            // 
            this.gridColTime.Caption = "Время";
            this.gridColTime.DisplayFormat.FormatString = "dd.MM.yyyy HH:mm:ss";
            this.gridColTime.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.gridColTime.FieldName = "DateTime";
            this.gridColTime.MaxWidth = 200;
            this.gridColTime.MinWidth = 140;
            this.gridColTime.Name = "gridColTime";
            this.gridColTime.OptionsColumn.AllowEdit = false;
            this.gridColTime.OptionsColumn.FixedWidth = true;
            this.gridColTime.OptionsColumn.ReadOnly = true;
            this.gridColTime.OptionsFilter.AutoFilterCondition = DevExpress.XtraGrid.Columns.AutoFilterCondition.Like;
            this.gridColTime.Visible = true;
            this.gridColTime.VisibleIndex = 1;
            this.gridColTime.Width = 140;
            // 
            // gridColDesc
            // 
            this.gridColDesc.Caption = "Описание";
            this.gridColDesc.ColumnEdit = this.repositoryItemMemoEdit1;
            this.gridColDesc.FieldName = "Message";
            this.gridColDesc.MinWidth = 100;
            this.gridColDesc.Name = "gridColDesc";
            this.gridColDesc.OptionsColumn.AllowEdit = false;
            this.gridColDesc.OptionsColumn.ReadOnly = true;
            this.gridColDesc.OptionsFilter.AutoFilterCondition = DevExpress.XtraGrid.Columns.AutoFilterCondition.Contains;
            this.gridColDesc.Visible = true;
            this.gridColDesc.VisibleIndex = 2;
            this.gridColDesc.Width = 304;
            // 
            // repositoryItemMemoEdit1
            // 
            this.repositoryItemMemoEdit1.Name = "repositoryItemMemoEdit1";
            // 
            // barManager
            // 
            this.barManager.AllowCustomization = false;
            this.barManager.AllowQuickCustomization = false;
            this.barManager.AllowShowToolbarsPopup = false;
            this.barManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.toolBar});
            this.barManager.DockControls.Add(this.barDockControlTop);
            this.barManager.DockControls.Add(this.barDockControlBottom);
            this.barManager.DockControls.Add(this.barDockControlLeft);
            this.barManager.DockControls.Add(this.barDockControlRight);
            this.barManager.Form = this;
            this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.barButtonItemRefresh,
            this.copyBarButton,
            this.barButtonItemPrint,
            this.barButtonSearch,
            this.barButtonItemClear,
            this.barButtonItemExport});
            this.barManager.MaxItemId = 30;
            // 
            // toolBar
            // 
            this.toolBar.BarName = "Tools";
            this.toolBar.DockCol = 0;
            this.toolBar.DockRow = 0;
            this.toolBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.toolBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemPrint),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemExport),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonSearch, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemRefresh, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemClear, true)});
            this.toolBar.OptionsBar.AllowQuickCustomization = false;
            this.toolBar.OptionsBar.DisableCustomization = true;
            this.toolBar.OptionsBar.DrawDragBorder = false;
            this.toolBar.OptionsBar.UseWholeRow = true;
            this.toolBar.Text = "Tools";
            // 
            // barButtonItemPrint
            // 
            this.barButtonItemPrint.Caption = "Печать";
            this.barButtonItemPrint.Glyph = ((System.Drawing.Image)(resources.GetObject("barButtonItemPrint.Glyph")));
            this.barButtonItemPrint.Hint = "Предварительный просмотр и печать";
            this.barButtonItemPrint.Id = 25;
            this.barButtonItemPrint.Name = "barButtonItemPrint";
            this.barButtonItemPrint.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemPrint_ItemClick);
            // 
            // barButtonItemExport
            // 
            this.barButtonItemExport.Caption = "Сохранить журнал...";
            this.barButtonItemExport.Glyph = ((System.Drawing.Image)(resources.GetObject("barButtonItemExport.Glyph")));
            this.barButtonItemExport.Hint = "Сохранение журнала в файл.";
            this.barButtonItemExport.Id = 27;
            this.barButtonItemExport.Name = "barButtonItemExport";
            this.barButtonItemExport.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemExport_ItemClick);
            // 
            // barButtonSearch
            // 
            this.barButtonSearch.Caption = "Поиск";
            this.barButtonSearch.Description = "Поиск текста в журнале";
            this.barButtonSearch.Glyph = global::Rallatro.UI.Properties.Resources.find;
            this.barButtonSearch.Id = 29;
            this.barButtonSearch.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F));
            this.barButtonSearch.Name = "barButtonSearch";
            this.barButtonSearch.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.barButtonSearch.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonSearch_ItemClick);
            // 
            // barButtonItemRefresh
            // 
            this.barButtonItemRefresh.Caption = "Обновить";
            this.barButtonItemRefresh.Glyph = ((System.Drawing.Image)(resources.GetObject("barButtonItemRefresh.Glyph")));
            this.barButtonItemRefresh.Hint = "Обновление журнала";
            this.barButtonItemRefresh.Id = 5;
            this.barButtonItemRefresh.ItemShortcut = new DevExpress.XtraBars.BarShortcut(System.Windows.Forms.Keys.F5);
            this.barButtonItemRefresh.Name = "barButtonItemRefresh";
            this.barButtonItemRefresh.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemRefresh.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemRefresh_ItemClick);
            // 
            // barButtonItemClear
            // 
            this.barButtonItemClear.Caption = "Очистить";
            this.barButtonItemClear.Glyph = ((System.Drawing.Image)(resources.GetObject("barButtonItemClear.Glyph")));
            this.barButtonItemClear.Hint = "Очистка журнала";
            this.barButtonItemClear.Id = 26;
            this.barButtonItemClear.Name = "barButtonItemClear";
            this.barButtonItemClear.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.barButtonItemClear.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemClear_ItemClick);
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Size = new System.Drawing.Size(476, 28);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 304);
            this.barDockControlBottom.Size = new System.Drawing.Size(476, 0);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 28);
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 276);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(476, 28);
            this.barDockControlRight.Size = new System.Drawing.Size(0, 276);
            // 
            // copyBarButton
            // 
            this.copyBarButton.Caption = "Копировать текст";
            this.copyBarButton.Glyph = ((System.Drawing.Image)(resources.GetObject("copyBarButton.Glyph")));
            this.copyBarButton.Id = 24;
            this.copyBarButton.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C));
            this.copyBarButton.Name = "copyBarButton";
            this.copyBarButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.copyBarButton_ItemClick);
            // 
            // contextMenu
            // 
            this.contextMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.copyBarButton),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonSearch, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemRefresh),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemClear, true)});
            this.contextMenu.Manager = this.barManager;
            this.contextMenu.Name = "contextMenu";
            // 
            // printingSystem
            // 
            this.printingSystem.Links.AddRange(new object[] {
            this.printableComponentLink});
            // 
            // printableComponentLink
            // 
            this.printableComponentLink.Component = this.gridLog;
            this.printableComponentLink.PrintingSystemBase = this.printingSystem;
            // 
            // logTimer
            // 
            this.logTimer.Interval = 1000;
            this.logTimer.Tick += new System.EventHandler(this.logTimer_Tick);
            // 
            // GeneralLogControl
            // 
            this.Controls.Add(this.gridLog);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "GeneralLogControl";
            this.Size = new System.Drawing.Size(476, 304);
            ((System.ComponentModel.ISupportInitialize)(this.gridLog)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewLog)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemMemoEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.contextMenu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.printingSystem)).EndInit();
            this.ResumeLayout(false);

        }
	}
}
