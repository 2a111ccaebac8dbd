/*
 * Provides a base form for device polling: the user picks one of the device's connections and a
 * poll port, or any port, then starts or stops polling while a session log shows timestamped
 * records. Derived forms react through the virtual OnSelectedConnectionChanged,
 * OnStartButtonClicked and OnStopButtonClicked hooks. They drive the UI with SetFormState and
 * AddLogRecord, which may be called from any thread. Combo box selections are written straight
 * back into the shared BasePollFormParameters object, so Initialize must run before the user
 * touches the lists.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Rallatro.Poll;
using Rallatro.UI.Controls;

namespace Rallatro.UI.Tabs
{
	/// <summary>
	/// Базовая форма опроса: выбор подключения и порта опроса, кнопки запуска и останова, журнал сеанса опроса.
	/// </summary>
	public class BasePollForm : Form
	{
		/// <summary>
		/// Состояние формы
		/// </summary>
		public enum FormState
		{
			/// <summary>
			/// Опрос не запущен
			/// </summary>
			Ready,
			/// <summary>
			/// Опрос запущен
			/// </summary>
			PollStarted
		}

		// Пункт списка портов "любой порт" (порт не задан)
		private const string AnyPortText = "<любой>";

		private ComboBox connectionComboBox;
		private ComboBox pollPortComboBox;
		private Button startButton;
		private Button stopButton;
		private GeneralLogControl logControl;

		public BasePollFormParameters Parameters { get; private set; }

		public RallatroServer Server { get; private set; }

		public BasePollForm()
		{
			InitializeComponent();

			DataTable log = new DataTable();
			// Column names come from the log control itself, so the table matches what it expects;
			// importance is stored as a byte to match the cast in AddLogRecord.
			log.Columns.Add(logControl.ColumnImportanceFieldName, typeof(byte));
			log.Columns.Add(logControl.ColumnTimeFieldName, typeof(DateTime));
			log.Columns.Add(logControl.ColumnMessageFieldName, typeof(string));
			logControl.Initialize(log);
		}

		/// <summary>
		/// Заполняет списки подключений и портов опроса.
		/// </summary>
		public void Initialize(BasePollFormParameters parameters, RallatroServer server)
		{
			Parameters = parameters;
			Server = server;

			// The port is saved before clearing because Items.Clear can fire SelectedIndexChanged,
			// whose handler writes null into Parameters.PollPort.
			PollPort port = parameters.PollPort;
			pollPortComboBox.Items.Clear();
			pollPortComboBox.Items.Add(AnyPortText);
			if (server != null)
				pollPortComboBox.Items.AddRange(server.PollPorts);
			// Choosing AnyPortText stores null in Parameters.PollPort, because the handler's
			// as-cast of the string yields null.
			pollPortComboBox.SelectedItem = port != null ? (object)port : AnyPortText;

			// Saved before clearing for the same reason as the port: clearing can overwrite
			// Parameters.SelectedConnection with null.
			PollConnection connection = parameters.SelectedConnection;
			connectionComboBox.Items.Clear();
			if (parameters.Connections != null)
				connectionComboBox.Items.AddRange(parameters.Connections);
			// With no saved connection the first one is selected, so a device that has connections
			// always starts with one chosen and the start button enabled.
			if (connection != null)
				connectionComboBox.SelectedItem = connection;
			else if (connectionComboBox.Items.Count > 0)
				connectionComboBox.SelectedIndex = 0;

			SetFormState(FormState.Ready);
		}

		/// <summary>
		/// Изменение выбранного подключения
		/// </summary>
		protected virtual void OnSelectedConnectionChanged(Rallatro.Interop.PollConnectionParameters connection)
		{
		}

		/// <summary>
		/// Нажата кнопка начала опроса
		/// </summary>
		protected virtual void OnStartButtonClicked()
		{
		}

		/// <summary>
		/// Нажата кнопка останова опроса
		/// </summary>
		protected virtual void OnStopButtonClicked()
		{
		}

		/// <summary>
		/// Переводит форму в состояние: при запущенном опросе доступна только кнопка останова.
		/// </summary>
		public void SetFormState(FormState state)
		{
			if (InvokeRequired)
			{
				// When called from another thread, the call is queued to the form's thread and
				// returns at once without waiting.
				BeginInvoke(new Action<FormState>(SetFormState), state);
				return;
			}
			bool ready = state == FormState.Ready;
			connectionComboBox.Enabled = ready;
			pollPortComboBox.Enabled = ready;
			// Start also needs a selected connection; with none, the start button stays disabled
			// even in the ready state.
			startButton.Enabled = ready && Parameters != null && Parameters.SelectedConnection != null;
			stopButton.Enabled = !ready;
		}

		/// <summary>
		/// Добавляет запись в журнал сеанса опроса.
		/// </summary>
		public void AddLogRecord(Importance importance, DateTime time, string text)
		{
			// Записи журнала добавляются в потоке формы (таймер журнала работает только в нём)
			if (InvokeRequired)
			{
				BeginInvoke(new Action<Importance, DateTime, string>(AddLogRecord), importance, time, text);
				return;
			}
			logControl.AddLogRecord((byte)importance, time, text);
		}

		private void connectionComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Parameters must already be set when this runs, which Initialize ensures by assigning
			// it first.
			Parameters.SelectedConnection = connectionComboBox.SelectedItem as PollConnection;
			OnSelectedConnectionChanged(Parameters.SelectedConnection);
		}

		private void pollPortComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			Parameters.PollPort = pollPortComboBox.SelectedItem as PollPort;
		}

		private void startButton_Click(object sender, EventArgs e)
		{
			OnStartButtonClicked();
		}

		private void stopButton_Click(object sender, EventArgs e)
		{
			OnStopButtonClicked();
		}

		private void InitializeComponent()
		{
			Label connectionLabel = new Label();
			Label pollPortLabel = new Label();
			Panel topPanel = new Panel();
			connectionComboBox = new ComboBox();
			pollPortComboBox = new ComboBox();
			startButton = new Button();
			stopButton = new Button();
			logControl = new GeneralLogControl();
			topPanel.SuspendLayout();
			SuspendLayout();

			connectionLabel.AutoSize = true;
			connectionLabel.Location = new Point(8, 12);
			connectionLabel.Text = "Подключение:";
			connectionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			connectionComboBox.Location = new Point(100, 8);
			connectionComboBox.Name = "connectionComboBox";
			connectionComboBox.Size = new Size(240, 21);
			connectionComboBox.SelectedIndexChanged += new EventHandler(connectionComboBox_SelectedIndexChanged);

			pollPortLabel.AutoSize = true;
			pollPortLabel.Location = new Point(352, 12);
			pollPortLabel.Text = "Порт опроса:";
			pollPortComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			pollPortComboBox.Location = new Point(440, 8);
			pollPortComboBox.Name = "pollPortComboBox";
			pollPortComboBox.Size = new Size(160, 21);
			pollPortComboBox.SelectedIndexChanged += new EventHandler(pollPortComboBox_SelectedIndexChanged);

			startButton.Location = new Point(612, 7);
			startButton.Name = "startButton";
			startButton.Size = new Size(90, 23);
			startButton.Text = "Начать опрос";
			startButton.Click += new EventHandler(startButton_Click);

			stopButton.Location = new Point(708, 7);
			stopButton.Name = "stopButton";
			stopButton.Size = new Size(90, 23);
			stopButton.Text = "Остановить";
			stopButton.Enabled = false;
			stopButton.Click += new EventHandler(stopButton_Click);

			topPanel.Controls.AddRange(new Control[] { connectionLabel, connectionComboBox, pollPortLabel, pollPortComboBox, startButton, stopButton });
			topPanel.Dock = DockStyle.Top;
			topPanel.Height = 38;

			logControl.Dock = DockStyle.Fill;
			logControl.EntityName = "PollSessionLogControl";
			logControl.Name = "logControl";

			Controls.Add(logControl);
			Controls.Add(topPanel);
			ClientSize = new Size(815, 508);
			Text = "Опрос устройства";
			topPanel.ResumeLayout(false);
			topPanel.PerformLayout();
			ResumeLayout(false);
		}
	}

	/// <summary>
	/// Параметры формы опроса
	/// </summary>
	public class BasePollFormParameters
	{
		// Подключения устройства
		public PollConnection[] Connections;
		// Выбранное подключение
		public PollConnection SelectedConnection;
		// Порт опроса (null - любой)
		public PollPort PollPort;
	}
}
