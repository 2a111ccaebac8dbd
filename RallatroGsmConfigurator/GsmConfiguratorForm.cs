/*
 * Implements a page for configuring a GSM controller through one Connections object, in direct
 * COM-port, remote modem or tunnel mode. The constructor builds three rows of controls for the
 * chosen mode, a parameter grid, a base-station text box, a log and a status bar, and it
 * subscribes to the Connections events that report log lines, status and results. Each button runs
 * its operation through Run, which sets m_bBusy and refreshes the control states before and after.
 * During an operation the connection pumps messages through Application.DoEvents, so the events
 * update the page while the call is still running. Results arrive in Connections_formEventsEvent,
 * which fills the labels and the grid, and closing the page stops the connection unless an
 * operation is in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using Rallatro.Core;
using static RallatroGsmConfigurator.Connections;

namespace RallatroGsmConfigurator
{
    /// <summary>
    /// Страница настройки GSM-контроллера: одно подключение (Connections) выбранного режима
    /// </summary>
    public class GsmConfiguratorForm : Form
    {
        /// <summary>
        /// Created for each page in the constructor, with its events bound to this page's handlers.
        /// </summary>
        readonly Connections m_connections;
        readonly enConnectionMode_t m_enConnectionMode;
        /// <summary>
        /// Точка учёта (только для туннельного режима)
        /// </summary>
        readonly MeasurePoint m_measurePoint;
        /// <summary>
        /// Идёт операция с контроллером: кнопки заблокированы, закрыть страницу нельзя
        /// </summary>
        bool m_bBusy = false;

        // Параметры подключения
        ComboBox portCombo, speedCombo, dataBitsCombo, parityCombo, stopBitsCombo;
        /// <summary>
        /// Controls of the other modes are never created and stay null: serial settings exist only
        /// outside tunnel mode, phoneText only in modem mode and the channel radios only in tunnel
        /// mode, so code that reads them checks for null.
        /// </summary>
        CheckBox autoCheck, rtsCheck;
        TextBox phoneText;
        RadioButton mainChannelRadio, backupChannelRadio;
        TextBox passwordText;
        Button connectButton, disconnectButton;
        Label modelLabel, versionLabel, serialLabel;

        // Работа с подключенным контроллером
        Button readButton, writeButton, portsButton, changeSpeedButton, stationsButton;
        Label port1Label, port2Label;
        ComboBox portNumberCombo, newSpeedCombo;
        CheckBox dtrCheck;
        DataGridView parametersGrid;
        TextBox stationsText, logText;
        ToolStripStatusLabel statusLabel;

        /// <summary>
        /// Used both for the connection speed and for the new speed of a controller port; the items
        /// are boxed ints, which Connect and ChangeSpeed cast back to int.
        /// </summary>
        static readonly int[] Speeds = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };

        /// <summary>
        /// Конструктор страницы
        /// </summary>
        /// <param name="enConnectionMode">Режим подключения</param>
        /// <param name="measurePoint">Точка учёта для туннельного режима, иначе null</param>
        public GsmConfiguratorForm(enConnectionMode_t enConnectionMode, MeasurePoint measurePoint)
        {
            m_enConnectionMode = enConnectionMode;
            m_measurePoint = measurePoint;
            // Connections is built with the mode, so the mode chosen here is fixed for the page's
            // lifetime.
            m_connections = new Connections(enConnectionMode);
            m_connections.messageEvent += Connections_messageEvent;
            m_connections.statusEvent += Connections_statusEvent;
            // Each doEvent raised by Connections pumps the message queue, which lets the page
            // repaint and handle input while a call into Connections has not returned; m_bBusy,
            // set by Run, keeps that input from starting a second operation.
            m_connections.doEvent += delegate { Application.DoEvents(); };
            m_connections.formEventsEvent += Connections_formEventsEvent;

            switch (enConnectionMode)
            {
                case enConnectionMode_t.enConnectionModeDirect:
                    Text = "GSM-контроллер: COM-порт";
                    break;
                case enConnectionMode_t.enConnectionModeModem:
                    Text = "GSM-контроллер: удалённый модем";
                    break;
                default:
                    // Any other mode is treated as tunnel, and in that case measurePoint must be
                    // non-null.
                    Text = "GSM-контроллер: " + measurePoint.Title;
                    break;
            }
            Size = new Size(950, 700);

            // Строка 1: подключение
            FlowLayoutPanel connectionRow = Row();
            if (enConnectionMode != enConnectionMode_t.enConnectionModeTunnel)
            {
                string[] ports = Connections.serialEnumeratePorts();
                portCombo = Add(connectionRow, "Порт:", new ComboBox { Width = 90 });
                portCombo.Items.AddRange(ports);
                // The first port found is preselected; with no ports the box stays empty and
                // Connect passes an empty port name.
                if (ports.Length > 0) portCombo.Text = ports[0];
                autoCheck = Add(connectionRow, null, new CheckBox { Text = "Автоматически", AutoSize = true, Checked = true });
                // Toggling automatic settings enables or disables the four serial parameter boxes.
                autoCheck.CheckedChanged += delegate { UpdateControls(); };
                speedCombo = Combo(connectionRow, "Скорость:", Speeds, 9600, 75);
                dataBitsCombo = Combo(connectionRow, "Биты:", new int[] { 7, 8 }, 8, 45);
                // Offers every Parity value, with Parity.None preselected.
                parityCombo = Combo(connectionRow, "Чётность:", Enum.GetValues(typeof(Parity)), Parity.None, 70);
                stopBitsCombo = Combo(connectionRow, "Стоп-биты:", new StopBits[] { StopBits.One, StopBits.Two }, StopBits.One, 55);
                rtsCheck = Add(connectionRow, null, new CheckBox { Text = "RTS", AutoSize = true });
                if (enConnectionMode == enConnectionMode_t.enConnectionModeModem)
                {
                    phoneText = Add(connectionRow, "Телефон:", new TextBox { Width = 110 });
                }
            }
            else
            {
                mainChannelRadio = Add(connectionRow, null, new RadioButton { Text = "Основной канал", AutoSize = true, Checked = true });
                backupChannelRadio = Add(connectionRow, null, new RadioButton { Text = "Резервный канал", AutoSize = true });
            }
            // The password box is created in every mode, and its text is sent with each read and
            // write request.
            passwordText = Add(connectionRow, "Пароль:", new TextBox { Width = 80, Text = "1234" });
            // Buttons start operations only through Run, so each one locks the controls while it
            // executes.
            connectButton = AddButton(connectionRow, "Подключить", delegate { Run(Connect); });
            disconnectButton = AddButton(connectionRow, "Отключить", delegate { Run(delegate { m_connections.ConnectionStop(); }); });

            // Строка 2: сведения о контроллере, параметры, настройки портов
            FlowLayoutPanel infoRow = Row();
            modelLabel = Add(infoRow, "Модель:", new Label { AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
            versionLabel = Add(infoRow, "Версия ПО:", new Label { AutoSize = true, Font = modelLabel.Font });
            serialLabel = Add(infoRow, "Серийный номер:", new Label { AutoSize = true, Font = modelLabel.Font });
            readButton = AddButton(infoRow, "Считать", delegate { Run(ReadParameters); });
            writeButton = AddButton(infoRow, "Записать", delegate { Run(WriteParameters); });
            portsButton = AddButton(infoRow, "Настройки портов", delegate { Run(ReadPorts); });
            port1Label = Add(infoRow, null, new Label { AutoSize = true, Text = "COM1: -" });
            port2Label = Add(infoRow, null, new Label { AutoSize = true, Text = "COM2: -" });

            // Строка 3: смена скорости порта, базовые станции
            FlowLayoutPanel portRow = Row();
            portNumberCombo = Combo(portRow, "Порт контроллера:", new string[] { "COM1", "COM2" }, "COM1", 65);
            newSpeedCombo = Combo(portRow, "Новая скорость:", Speeds, 9600, 75);
            dtrCheck = Add(portRow, null, new CheckBox { Text = "DTR", AutoSize = true });
            changeSpeedButton = AddButton(portRow, "Изменить скорость", delegate { Run(ChangeSpeed); });
            stationsButton = AddButton(portRow, "Базовые станции GSM", delegate { Run(ReadStations); });

            // Таблица параметров: имя, значение
            parametersGrid = new DataGridView { Dock = DockStyle.Fill, RowHeadersWidth = 30 };
            parametersGrid.Columns.Add("name", "Параметр");
            parametersGrid.Columns.Add("value", "Значение");
            parametersGrid.Columns[0].Width = 200;
            parametersGrid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            stationsText = new TextBox { Dock = DockStyle.Right, Width = 320, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            logText = new TextBox { Dock = DockStyle.Bottom, Height = 200, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9) };

            StatusStrip statusStrip = new StatusStrip();
            statusLabel = new ToolStripStatusLabel("Нет подключения") { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
            statusStrip.Items.Add(statusLabel);

            // Порядок добавления задаёт порядок прикрепления (последний прикрепляется первым)
            Controls.AddRange(new Control[] { parametersGrid, stationsText, portRow, infoRow, connectionRow, logText, statusStrip });
            // Sets the initial enabled states: before connecting, only the connection settings and
            // Connect are usable.
            UpdateControls();
        }

        #region Построение страницы
        static FlowLayoutPanel Row()
        {
            // AutoSize with wrapping lets a row grow taller when the page is narrow, instead of
            // hiding controls.
            return new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = true, Padding = new Padding(3) };
        }

        /// <summary>
        /// Добавляет в строку подпись (если задана) и элемент
        /// </summary>
        static T Add<T>(Control row, string caption, T control) where T : Control
        {
            if (caption != null)
            {
                // A top margin of 7 lowers captions to line up with the text of neighbouring
                // boxes, which get a top margin of 3.
                row.Controls.Add(new Label { Text = caption, AutoSize = true, Margin = new Padding(6, 7, 0, 0) });
            }
            // Labels used as value displays get the same lowered top margin as captions.
            control.Margin = new Padding(3, control is Label ? 7 : 3, 3, 3);
            row.Controls.Add(control);
            return control;
        }

        static ComboBox Combo(Control row, string caption, IEnumerable items, object selected, int width)
        {
            ComboBox combo = Add(row, caption, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = width });
            foreach (object item in items) combo.Items.Add(item);
            // Boxed values compare by Equals, so passing 9600 selects the 9600 entry.
            combo.SelectedItem = selected;
            return combo;
        }

        static Button AddButton(Control row, string text, EventHandler click)
        {
            Button button = Add(row, null, new Button { Text = text, AutoSize = true });
            button.Click += click;
            return button;
        }
        #endregion

        #region Операции
        /// <summary>
        /// Выполняет операцию с контроллером, блокируя кнопки на время её выполнения
        /// </summary>
        void Run(Action action)
        {
            // The flag is set before UpdateControls, so the controls are disabled before the
            // action starts pumping messages.
            m_bBusy = true;
            UpdateControls();
            try
            {
                action();
            }
            finally
            {
                // The finally block clears the flag even when the action throws, so a failed
                // operation never leaves the page locked; the exception itself still propagates.
                m_bBusy = false;
                UpdateControls();
            }
        }

        /// <summary>
        /// Кнопки и поля доступны по состоянию подключения
        /// </summary>
        void UpdateControls()
        {
            // IsConnected is read anew on every refresh, so calling this after an operation or an
            // event shows the connection as it is now.
            bool bConnected = m_connections.IsConnected;
            bool bSettings = !m_bBusy && !bConnected;
            foreach (Control control in new Control[] { portCombo, autoCheck, rtsCheck, phoneText, mainChannelRadio, backupChannelRadio, connectButton })
            {
                // Connection settings are editable only when the page is idle and not connected.
                if (control != null) control.Enabled = bSettings;
            }
            foreach (Control control in new Control[] { speedCombo, dataBitsCombo, parityCombo, stopBitsCombo })
            {
                // Manual serial parameters are editable only when automatic detection is off; in
                // tunnel mode all four controls are null, so autoCheck, which is also null there,
                // is never read.
                if (control != null) control.Enabled = bSettings && !autoCheck.Checked;
            }
            foreach (Control control in new Control[] { disconnectButton, readButton, writeButton, portsButton, changeSpeedButton, stationsButton })
            {
                // These buttons exist in every mode, so no null check is needed.
                control.Enabled = !m_bBusy && bConnected;
            }
            // The password stays editable while connected, because every later request reads it
            // again.
            passwordText.Enabled = !m_bBusy;
            UseWaitCursor = m_bBusy;
        }

        void Connect()
        {
            if (m_enConnectionMode != enConnectionMode_t.enConnectionModeTunnel)
            {
                // Serial settings are copied from the controls only outside tunnel mode, where
                // those controls exist.
                m_connections.serialPortName = portCombo.Text;
                m_connections.serialPortSettingsAuto = autoCheck.Checked;
                // The casts rely on each box holding a selection, which Combo sets from its
                // default value.
                m_connections.serialBoudRate = (int)speedCombo.SelectedItem;
                m_connections.serialDataBits = (int)dataBitsCombo.SelectedItem;
                m_connections.serialParity = (Parity)parityCombo.SelectedItem;
                m_connections.serialStopBits = (StopBits)stopBitsCombo.SelectedItem;
                m_connections.serialRtsEnable = rtsCheck.Checked;
                if (phoneText != null) m_connections.remotePhoneNumber = phoneText.Text;
            }
            // The second argument selects the main channel; outside tunnel mode the radio is null,
            // so the argument is always true.
            if (!m_connections.ConnectionStart(m_measurePoint, mainChannelRadio == null || mainChannelRadio.Checked))
            {
                // Закрываем канал, оставшийся открытым после неудачного подключения
                m_connections.ConnectionStop();
                ShowError("Подключение не установлено");
            }
        }

        void ReadParameters()
        {
            // Reading sends parameter names only, while writing also sends each row's value as
            // text.
            m_connections.GetParameters(GridParameters(false), passwordText.Text);
        }

        void WriteParameters()
        {
            m_connections.SetParameters(GridParameters(true), passwordText.Text);
        }

        /// <summary>
        /// Параметры из таблицы (строки с именем); отметки об ошибках снимаются
        /// </summary>
        List<ControllerParameter> GridParameters(bool bWithValues)
        {
            List<ControllerParameter> parametersList = new List<ControllerParameter>();
            foreach (DataGridViewRow row in parametersGrid.Rows)
            {
                // Convert.ToString turns an empty cell into an empty string, so rows with a blank
                // name are skipped instead of throwing.
                string strName = Convert.ToString(row.Cells[0].Value).Trim();
                if (row.IsNewRow || strName.Length == 0) continue;
                // Error marks left by the previous request are cleared on every row that is about
                // to be sent.
                MarkRow(row, false);
                parametersList.Add(bWithValues ? new ControllerParameter(strName, Convert.ToString(row.Cells[1].Value)) : new ControllerParameter(strName));
            }
            return parametersList;
        }

        void ReadPorts()
        {
            m_connections.GetParameters(new List<ControllerParameter> {
                new ControllerParameter(ControllerParameter.enActionCode_t.GetPort1Speed),
                new ControllerParameter(ControllerParameter.enActionCode_t.GetPort2Speed) }, passwordText.Text);
        }

        void ChangeSpeed()
        {
            // The selected value is a boxed int from Speeds; in the settings below, StopBits.One
            // maps to 1 and any other choice maps to 2.
            int iSpeed = (int)newSpeedCombo.SelectedItem;
            // Остальные настройки порта берутся из полей подключения (в туннельном режиме их нет: 8-N-1)
            DirectModemConnection.LocalPortSettings settings = new DirectModemConnection.LocalPortSettings(iSpeed,
                dataBitsCombo == null ? 8 : (int)dataBitsCombo.SelectedItem,
                parityCombo == null ? Parity.None : (Parity)parityCombo.SelectedItem,
                stopBitsCombo == null || (StopBits)stopBitsCombo.SelectedItem == StopBits.One ? 1 : 2,
                dtrCheck.Checked, rtsCheck != null && rtsCheck.Checked, Handshake.None, 3000);
            // Index 0 is "COM1" in portNumberCombo, so COM1 maps to ChangePort1Speed and COM2 to
            // ChangePort2Speed.
            ControllerParameter.enActionCode_t enActionCode = portNumberCombo.SelectedIndex == 0 ?
                ControllerParameter.enActionCode_t.ChangePort1Speed : ControllerParameter.enActionCode_t.ChangePort2Speed;
            m_connections.SetParameters(new List<ControllerParameter> { new ControllerParameter(enActionCode, iSpeed, settings) }, passwordText.Text);
        }

        void ReadStations()
        {
            // The box is cleared first so an earlier list is not shown while waiting;
            // ShowParameter fills it when the reply arrives.
            stationsText.Text = "";
            m_connections.GetParameters(new List<ControllerParameter> {
                new ControllerParameter(ControllerParameter.enActionCode_t.GetGsmBaseStationList) }, passwordText.Text);
        }
        #endregion

        #region События подключения
        void Connections_messageEvent(string strName, string strMessage, bool bPrintTime, enDirectionType_t enDirectionType)
        {
            // In gives "<< ", Out gives ">> " and any other direction gives three spaces, so
            // messages stay aligned.
            string strDirection = enDirectionType == enDirectionType_t.enDirectionTypeIn ? "<< " : enDirectionType == enDirectionType_t.enDirectionTypeOut ? ">> " : "   ";
            // With bPrintTime the line starts with the time as HH:mm:ss.fff followed by a space;
            // ESC characters are removed from the message.
            logText.AppendText((bPrintTime ? DateTime.Now.ToString("HH:mm:ss.fff ") : "") + strName + " " + strDirection
                + strMessage.Replace("\x1B", "") + Environment.NewLine);
        }

        void Connections_statusEvent(string strStatus, bool bIsBusy, bool bChangeTextOnly)
        {
            // Any status update resets the colour and so clears the red left by ShowError; bIsBusy
            // and bChangeTextOnly are not used here.
            statusLabel.Text = strStatus;
            statusLabel.ForeColor = SystemColors.ControlText;
        }

        void Connections_formEventsEvent(enFormEvent_t enFormEvent, List<ControllerParameter> parametersList)
        {
            switch (enFormEvent)
            {
                case enFormEvent_t.ConnectionStart:
                    // A new connection clears the device labels until DeviceInfo fills them.
                    modelLabel.Text = versionLabel.Text = serialLabel.Text = "";
                    break;
                case enFormEvent_t.DeviceInfo:
                    foreach (ControllerParameter parameter in parametersList)
                    {
                        // Device info parameters with other names are ignored.
                        if (parameter.Name == "MODEL") modelLabel.Text = parameter.ParameterAsString;
                        else if (parameter.Name == "SOFTVERSION") versionLabel.Text = parameter.ParameterAsString;
                        else if (parameter.Name == "SERIALNUMBER") serialLabel.Text = parameter.ParameterAsString;
                    }
                    break;
                case enFormEvent_t.ParametersRecieved:
                case enFormEvent_t.ParametersSended:
                    // При записи приходят подтверждённые значения или только параметры с ошибками
                    foreach (ControllerParameter parameter in parametersList)
                    {
                        ShowParameter(parameter);
                    }
                    break;
                case enFormEvent_t.ErrorParametersRecieve:
                    ShowError("Сбой получения параметров");
                    break;
                case enFormEvent_t.ErrorParametersSend:
                    ShowError("Сбой записи параметров");
                    break;
            }
            // Control states are refreshed after every event, because the connection may have
            // opened or closed.
            UpdateControls();
        }

        /// <summary>
        /// Показывает значение или ошибку пришедшего параметра
        /// </summary>
        void ShowParameter(ControllerParameter parameter)
        {
            // On error the value text becomes "ошибка" in the port and station displays.
            string strValue = parameter.ErrorWhileProcess ? "ошибка" : parameter.ParameterAsString;
            switch (parameter.enActionCode)
            {
                case ControllerParameter.enActionCode_t.GetPort1Speed:
                    port1Label.Text = "COM1: " + strValue;
                    break;
                case ControllerParameter.enActionCode_t.GetPort2Speed:
                    port2Label.Text = "COM2: " + strValue;
                    break;
                case ControllerParameter.enActionCode_t.GetGsmBaseStationList:
                    stationsText.Text = strValue;
                    break;
                case ControllerParameter.enActionCode_t.None:
                    foreach (DataGridViewRow row in parametersGrid.Rows)
                    {
                        // The grid name is trimmed and upper-cased before the comparison, so a row
                        // "model" matches a reply named "MODEL"; every matching row is updated.
                        if (row.IsNewRow || Convert.ToString(row.Cells[0].Value).Trim().ToUpper() != parameter.Name) continue;
                        // On error, or when the value is null, the old cell value stays and only
                        // the error mark changes.
                        if (!parameter.ErrorWhileProcess && parameter.ParameterAsString != null) row.Cells[1].Value = parameter.ParameterAsString;
                        MarkRow(row, parameter.ErrorWhileProcess);
                    }
                    break;
            }
        }

        static void MarkRow(DataGridViewRow row, bool bError)
        {
            row.ErrorText = bError ? "Ошибка" : "";
            // Color.Empty returns the row to the grid's default back colour.
            row.DefaultCellStyle.BackColor = bError ? Color.MistyRose : Color.Empty;
        }

        void ShowError(string strError)
        {
            statusLabel.Text = strError;
            statusLabel.ForeColor = Color.Red;
        }
        #endregion

        /// <summary>
        /// Закрытие страницы завершает соединение; во время операции страница не закрывается
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Base handlers run first and may already have cancelled the close.
            base.OnFormClosing(e);
            if (m_bBusy)
            {
                // A close request can arrive through the messages pumped during an operation; it
                // is refused until Run finishes.
                e.Cancel = true;
                return;
            }
            // Stopping goes through Run, so m_bBusy is set and the controls are locked while the
            // connection is closed.
            if (!e.Cancel) Run(delegate { m_connections.ConnectionStop(); });
        }
    }
}
