/*
 * Wraps one device connection object, chosen by the mode passed to the constructor, behind a
 * single API for opening and closing the session, reading its name and state, and reading or
 * writing controller parameters. The three connection kinds are a direct serial link, a remote
 * modem that is given a phone number, and a tunnel that opens from a measure point. The
 * constructor subscribes to the chosen object's message, status, Do and connection-state events
 * and re-raises them through this class's public events, translating connection states into form
 * events. Serial settings are only buffered in fields until ConnectionStart hands them to the
 * connection object, so they must be set before the session is opened. Most mode-dependent members
 * switch on the stored mode and throw in their default branch.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace RallatroGsmConfigurator
{
    /// <summary>
    /// Класс подключения к устройству
    /// </summary>
    public class Connections
    {
        /// <summary>
        /// Режим соединений
        /// </summary>
        public enum enConnectionMode_t
        {
            /// <summary>
            /// Прямое подключение
            /// </summary>
            enConnectionModeDirect = 0,

            /// <summary>
            /// Через короткие сообщения
            /// </summary>
            enConnectionModeSms = 1,

            /// <summary>
            /// Через модем(локальный)
            /// </summary>
            enConnectionModeTunnel = 2,

            /// <summary>
            /// Удаленное модемное соединение
            /// </summary>
            enConnectionModeModem = 3
        };

        /// <summary>
        /// Направление сообщения
        /// </summary>
        public enum enDirectionType_t
        {
            /// <summary>
            /// Implicit values: None is 0, In is 1, Out is 2. MessageEvent passes the value to
            /// messageEvent subscribers unchanged.
            /// </summary>
            enDirectionTypeNone,
            enDirectionTypeIn,
            enDirectionTypeOut
        };


        /// <summary>
        /// Set once in the constructor and never changed afterwards. It decides which of the three
        /// connection fields below is non-null, and most members switch on it before touching one
        /// of them.
        /// </summary>
        enConnectionMode_t m_enConnectionMode;
        /// <summary>
        /// Only the field that matches m_enConnectionMode is created. The other two stay null for
        /// the lifetime of the instance.
        /// </summary>
        DirectModemConnection m_directModemConnection = null;
        RemoteModemConnection m_remoteModemConnection = null;
        RallatroModemConnection m_rallatroModemConnection = null;

        //Параметры подключения
        /// <summary>
        /// Параметры последовательного порта
        /// </summary>
        string m_serialPortName;
        /// <summary>
        /// None of these is set by the constructor, so until a setter succeeds they hold the type
        /// defaults: 0, 0, Parity.None and StopBits.None. They are read only by the manual branches
        /// of ConnectionStart.
        /// </summary>
        int m_serialBoudRate;
        int m_serialDataBits;
        Parity m_serialParity;
        StopBits m_serialStopBits;
        /// <summary>
        /// Телефонный номер устройства
        /// </summary>
        public string remotePhoneNumber = null;
        /// <summary>
        /// When true, ConnectionStart calls OpenAuto with just the port name, plus the phone number
        /// in modem mode. The baud rate, data bits, parity, stop bits and RTS fields are then not
        /// passed.
        /// </summary>
        bool m_serialPortSettingsAuto = false;
        /// <summary>
        /// Passed as the last argument of serialOpenManual. It has no effect when
        /// m_serialPortSettingsAuto is true.
        /// </summary>
        bool m_serialRtsEnable = false;


        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="enConnectionMode"></param>
        public Connections(enConnectionMode_t enConnectionMode)
        {
            m_enConnectionMode = enConnectionMode;
            // enConnectionModeSms has no case here and falls to default, so constructing with it
            // throws. No instance can exist in that mode.
            switch (enConnectionMode)
            {
                case enConnectionMode_t.enConnectionModeDirect:
                    m_directModemConnection = new DirectModemConnection();
                    // Each subscription routes the connection object's event to a private method
                    // here that re-raises it on this class's public event of the same kind.
                    // Without these lines the form would receive none of the connection's messages
                    // or status changes.
                    m_directModemConnection.messageEvent += new DirectModemConnection.MessageEventHandler(MessageEvent);
                    m_directModemConnection.statusEvent += new DirectModemConnection.StatusEventHandler(StatusEvent);
                    m_directModemConnection.doEvent += new DirectModemConnection.DoEventHandler(DoEvent);
                    // Connection-state changes go to ConnectionEvent, which converts them into
                    // formEventsEvent calls.
                    m_directModemConnection.connectionEventsEvent += new ConnectionEvents.ConnectionEventsEventHandler(ConnectionEvent);
                    break;
                case enConnectionMode_t.enConnectionModeModem:
                    // Makes the same four subscriptions as the direct case, for the object that
                    // receives remotePhoneNumber in ConnectionStart.
                    m_remoteModemConnection = new RemoteModemConnection();
                    m_remoteModemConnection.messageEvent += new RemoteModemConnection.MessageEventHandler(MessageEvent);
                    m_remoteModemConnection.statusEvent += new RemoteModemConnection.StatusEventHandler(StatusEvent);
                    m_remoteModemConnection.doEvent += new RemoteModemConnection.DoEventHandler(DoEvent);
                    m_remoteModemConnection.connectionEventsEvent += new ConnectionEvents.ConnectionEventsEventHandler(ConnectionEvent);
                    break;
                case enConnectionMode_t.enConnectionModeTunnel:
                    // Makes the same four subscriptions for the tunnel object. That object is
                    // opened with a measure point rather than a serial port.
                    m_rallatroModemConnection = new RallatroModemConnection();
                    m_rallatroModemConnection.messageEvent += new RallatroModemConnection.MessageEventHandler(MessageEvent);
                    m_rallatroModemConnection.statusEvent += new RallatroModemConnection.StatusEventHandler(StatusEvent);
                    m_rallatroModemConnection.doEvent += new RallatroModemConnection.DoEventHandler(DoEvent);
                    m_rallatroModemConnection.connectionEventsEvent += new ConnectionEvents.ConnectionEventsEventHandler(ConnectionEvent);
                    break;
                default:
                    // Throws a plain System.Exception, so callers cannot tell this failure apart
                    // from others by its type.
                    throw new Exception("Подключение в данном режиме не поддерживается.");
            }
        }

        /// <summary>
        /// Деструктор класса
        /// </summary>
        ~Connections()
        {

        }

        #region Обработчики событий

        #region События от формы

        /// <summary>
        /// Событие формы
        /// </summary>
        public enum enFormEvent_t
        {
            /// <summary>
            /// The member order differs from ConnectionEvents.enConnectionState_t, so the two enums
            /// must be mapped by name in ConnectionEvent and never cast. For example, state Opened
            /// is 2, and 2 cast to this enum gives ConnectionClosed.
            /// </summary>
            ConnectionStart,
            ConnectionOpened,
            ConnectionClosed,
            ConnectionEstablished,
            ConnectionDisconnected,
            ParametersRecieved,
            ParametersSended,
            ErrorParametersRecieve,
            ErrorParametersSend,
            DeviceInfo
        }
        /// <summary>
        /// Обработчик события формы
        /// </summary>
        /// <param name="enConnectionState"></param>
        /// <param name="parametersList"></param>
        public delegate void FormEventsEventHandler(enFormEvent_t enConnectionState, List<ControllerParameter> parametersList);
        /// <summary>
        /// Событие формы
        /// </summary>
        public event FormEventsEventHandler formEventsEvent;
        /// <summary>
        /// Вызывает событие формы
        /// </summary>
        /// <param name="enConnectionState"></param>
        /// <param name="parametersList"></param>
        private void RiseFormEvent(enFormEvent_t enConnectionState, List<ControllerParameter> parametersList = null)
        {
            // With no subscribers the event is dropped silently. The optional list defaults to
            // null for states that carry no parameters.
            if (formEventsEvent != null)
            {
                formEventsEvent(enConnectionState, parametersList);
            }
        }

        /// <summary>
        /// Преобразует событие соединения в событие формы
        /// </summary>
        /// <param name="enConnectionState"></param>
        /// <param name="parametersList"></param>
        private void ConnectionEvent(ConnectionEvents.enConnectionState_t enConnectionState, List<ControllerParameter> parametersList)
        {
            // Created and Destroyed have no case and are never passed to the form. Only
            // received, sent and device-info states carry the parameter list; the others reach
            // the form with null.
            switch (enConnectionState)
            {
                case ConnectionEvents.enConnectionState_t.Start:
                    RiseFormEvent(enFormEvent_t.ConnectionStart);
                    break;
                case ConnectionEvents.enConnectionState_t.Opened:
                    RiseFormEvent(enFormEvent_t.ConnectionOpened);
                    break;
                case ConnectionEvents.enConnectionState_t.Closed:
                    RiseFormEvent(enFormEvent_t.ConnectionClosed);
                    break;
                case ConnectionEvents.enConnectionState_t.Established:
                    RiseFormEvent(enFormEvent_t.ConnectionEstablished);
                    break;
                case ConnectionEvents.enConnectionState_t.Disconnected:
                    RiseFormEvent(enFormEvent_t.ConnectionDisconnected);
                    break;
                case ConnectionEvents.enConnectionState_t.RecievedParameters:
                    RiseFormEvent(enFormEvent_t.ParametersRecieved, parametersList);
                    break;
                case ConnectionEvents.enConnectionState_t.SendedParameters:
                    RiseFormEvent(enFormEvent_t.ParametersSended, parametersList);
                    break;
                case ConnectionEvents.enConnectionState_t.ErrorRecieveParameters:
                    RiseFormEvent(enFormEvent_t.ErrorParametersRecieve);
                    break;
                case ConnectionEvents.enConnectionState_t.ErrorSendParameters:
                    RiseFormEvent(enFormEvent_t.ErrorParametersSend);
                    break;
                case ConnectionEvents.enConnectionState_t.DeviceInfo:
                    RiseFormEvent(enFormEvent_t.DeviceInfo, parametersList);
                    break;
            }
        }
        #endregion


        #region Сообщения от класса DirectModemConnection
        /// <summary>
        /// Обработчик сообщений
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="strMessage"></param>
        /// <param name="bPrintTime"></param>
        /// <param name="enDirectionType"></param>
        public delegate void MessageEventHandler(string strName, string strMessage, bool bPrintTime, enDirectionType_t enDirectionType);
        /// <summary>
        /// Событие класса сообщений
        /// </summary>
        public event MessageEventHandler messageEvent;

        /// <summary>
        /// Forwards the connection object's message to messageEvent without changing it. With no
        /// subscriber the message is dropped.
        /// </summary>
        private void MessageEvent(string strName, string strMessage, bool bPrintTime, enDirectionType_t enDirectionType)
        {
            if (messageEvent != null) messageEvent(strName, strMessage, bPrintTime, enDirectionType);
        }
        #endregion

        #region Сообщения о статусе работы
        /// <summary>
        /// Обработчик событий о статусе
        /// </summary>
        /// <param name="strStatus"></param>
        /// <param name="bIsBusy"></param>
        /// <param name="bChangeTextOnly"></param>
        public delegate void StatusEventHandler(string strStatus, bool bIsBusy, bool bChangeTextOnly);
        /// <summary>
        /// Событие о статусе
        /// </summary>
        public event StatusEventHandler statusEvent;

        /// <summary>
        /// The optional last argument lets callers omit it. GetParameters and SetParameters pass
        /// false explicitly.
        /// </summary>
        private void StatusEvent(string strStatus, bool bIsBusy, bool bChangeTextOnly = false)
        {
            if (statusEvent != null) statusEvent(strStatus, bIsBusy, bChangeTextOnly);
        }
        #endregion

        #region Событие Do
        public delegate void DoEventHandler();
        public event DoEventHandler doEvent;
        /// <summary>
        /// Carries no data. It only relays the connection object's doEvent to subscribers of this
        /// class.
        /// </summary>
        private void DoEvent()
        {
            if (doEvent != null) doEvent();
        }
        #endregion

        #endregion

        #region Properties
        /// <summary>
        /// Настройки порта меняются только в режимах с COM-портом и при закрытом порте
        /// </summary>
        private bool SerialSettingsChangeable
        {
            get
            {
                // The tunnel test must come first. In tunnel mode both the direct and remote
                // fields are null, and the && short-circuit keeps the open-port check from
                // dereferencing a null field. Outside tunnel mode the direct object is used if it
                // exists, otherwise the remote one.
                return m_enConnectionMode != enConnectionMode_t.enConnectionModeTunnel
                    && !(m_directModemConnection != null ? m_directModemConnection.IsOpen : m_remoteModemConnection.IsOpen);
            }
        }

        /// <summary>
        /// Unlike the other serial settings this setter has no guard. A change made while the port
        /// is open only matters at the next ConnectionStart.
        /// </summary>
        public bool serialPortSettingsAuto
        {
            get
            {
                return m_serialPortSettingsAuto;
            }
            set
            {
                m_serialPortSettingsAuto = value;
            }
        }

        public string serialPortName
        {
            get
            {
                return m_serialPortName;
            }
            set
            {
                // Unlike the numeric settings, which silently ignore assignments in tunnel mode,
                // this setter throws there.
                switch (m_enConnectionMode)
                {
                    case enConnectionMode_t.enConnectionModeDirect:
                        // While the port is open the new name is discarded without notice, and the
                        // old name stays.
                        if (!m_directModemConnection.IsOpen)
                            m_serialPortName = value;
                        break;
                    case enConnectionMode_t.enConnectionModeModem:
                        if (!m_remoteModemConnection.IsOpen)
                            m_serialPortName = value;
                        break;
                    default:
                        throw new Exception("Не поддерживается режим");
                }
            }
        }

        public int serialBoudRate
        {
            get
            {
                return m_serialBoudRate;
            }
            set
            {
                // Stored in direct and modem modes (ConnectionStart passes it to the port in manual
                // mode); in tunnel mode the assignment is silently ignored. The value is also
                // ignored while the port is open.
                if (SerialSettingsChangeable)
                    m_serialBoudRate = value;
            }
        }

        public int serialDataBits
        {
            get
            {
                return m_serialDataBits;
            }
            set
            {
                // Like the baud rate, stored only in the COM modes with the port closed; otherwise
                // the old value stays.
                if (SerialSettingsChangeable)
                    m_serialDataBits = value;
            }
        }

        public Parity serialParity
        {
            get
            {
                return m_serialParity;
            }
            set
            {
                // Stored only in the COM modes with the port closed; otherwise the old value stays.
                if (SerialSettingsChangeable)
                    m_serialParity = value;
            }
        }

        public StopBits serialStopBits
        {
            get
            {
                return m_serialStopBits;
            }
            set
            {
                // Stored only in the COM modes with the port closed; otherwise the old value stays.
                if (SerialSettingsChangeable)
                    m_serialStopBits = value;
            }
        }

        public bool serialRtsEnable
        {
            get
            {
                return m_serialRtsEnable;
            }
            set
            {
                // Stored only in the COM modes with the port closed; otherwise the old value stays.
                if (SerialSettingsChangeable)
                    m_serialRtsEnable = value;
            }
        }

        public bool IsConnected
        {
            get
            {
                // Reports the state of whichever connection object the mode selected. The default
                // branch cannot be reached, because the constructor already rejects other modes.
                switch (m_enConnectionMode)
                {
                    case enConnectionMode_t.enConnectionModeDirect:
                        return m_directModemConnection.IsConnected;
                    case enConnectionMode_t.enConnectionModeModem:
                        return m_remoteModemConnection.IsConnected;
                    case enConnectionMode_t.enConnectionModeTunnel:
                        return m_rallatroModemConnection.IsConnected;
                    default:
                        throw new Exception("Подключение в данном режиме не поддерживается.");
                }
            }
        }
        #endregion

        #region Других методов
        /// <summary>
        /// Перечислить все COM порты
        /// </summary>
        /// <returns></returns>
        public static string[] serialEnumeratePorts()
        {
            // Static, so ports can be listed before any instance exists. The list always comes
            // from DirectModemConnection, whatever mode a later instance uses.
            return DirectModemConnection.serialEnumeratePorts();
        }
        #endregion

        #region Методы класса

        #region Открытие/Закрытие сессии
        /// <summary>
        /// Открытие сессии
        /// </summary>
        /// <returns></returns>
        public bool ConnectionStart(object obj = null, bool bMainChannel = true)
        {
            // Returns the connection object's own result, so false here means that object's open
            // or connect attempt reported failure.
            switch (m_enConnectionMode)
            {
                case enConnectionMode_t.enConnectionModeDirect:
                    // The flag chooses between letting the connection object pick the serial
                    // settings and passing the buffered values.
                    if (m_serialPortSettingsAuto)
                    {
                        return m_directModemConnection.OpenAuto(m_serialPortName);
                    }
                    else
                    {
                        // Passes the buffered fields as they stand. If no setter ran they are the
                        // type defaults (baud rate 0, data bits 0).
                        return m_directModemConnection.serialOpenManual(m_serialPortName, m_serialBoudRate, m_serialDataBits, m_serialParity, m_serialStopBits, m_serialRtsEnable);
                    }
                case enConnectionMode_t.enConnectionModeModem:
                    if (m_serialPortSettingsAuto)
                    {
                        // remotePhoneNumber is passed even if it is still null. It is read only in
                        // this mode.
                        return m_remoteModemConnection.OpenAuto(m_serialPortName, remotePhoneNumber);
                    }
                    else
                    {
                        return m_remoteModemConnection.serialOpenManual(m_serialPortName, remotePhoneNumber, m_serialBoudRate, m_serialDataBits, m_serialParity, m_serialStopBits, m_serialRtsEnable);
                    }
                case enConnectionMode_t.enConnectionModeTunnel:
                    // In tunnel mode obj must be a Rallatro.Core.MeasurePoint or null; any other type
                    // throws InvalidCastException here. The serial port fields are not used in
                    // this mode.
                    return m_rallatroModemConnection.Connect((Rallatro.Core.MeasurePoint)obj, bMainChannel);
                default:
                    throw new Exception("Подключение в данном режиме не поддерживается.");
            }
        }

        /// <summary>
        /// Closes the serial port in direct and modem modes, and disconnects in tunnel mode.
        /// </summary>
        public bool ConnectionStop()
        {
            switch (m_enConnectionMode)
            {
                case enConnectionMode_t.enConnectionModeDirect:
                    m_directModemConnection.serialClose();
                    break;
                case enConnectionMode_t.enConnectionModeModem:
                    m_remoteModemConnection.serialClose();
                    break;
                case enConnectionMode_t.enConnectionModeTunnel:
                    m_rallatroModemConnection.Disconnect();
                    break;
                default:
                    throw new Exception("Подключение в данном режиме не поддерживается.");
            }
            // In every mode it handles this method returns false, so the return value says nothing
            // about whether closing succeeded. Callers learn of the close through the Closed or
            // Disconnected form events instead.
            return false;
        }
        #endregion

        #region Получение описаний присоеденнных устройств
        public string ConnectionName
        {
            get
            {
                // Returns the Name of the active connection object, whose content is decided by
                // that object.
                switch (m_enConnectionMode)
                {
                    case enConnectionMode_t.enConnectionModeDirect:
                        return m_directModemConnection.Name;
                    case enConnectionMode_t.enConnectionModeModem:
                        return m_remoteModemConnection.Name;
                    case enConnectionMode_t.enConnectionModeTunnel:
                        return m_rallatroModemConnection.Name;
                    default:
                        throw new Exception("Подключение в данном режиме не поддерживается.");
                }
            }
        }
        #endregion

        #region Чтение/Запись параметров

        /// <summary>
        /// Считывает необходимые параметры из подключенного устройства
        /// </summary>
        /// <param name="parametersList"></param>
        /// <returns></returns>
        public bool GetParameters(List<ControllerParameter> parametersList, string Password = "1234")
        {
            // The password must be 1 to 15 characters long. For example "1234" (4) passes, while
            // "" and a 16-character string are rejected. Only this failure is reported through
            // statusEvent. A null password throws NullReferenceException at the Length call.
            if (Password.Length == 0 || Password.Length > 15)
            {
                StatusEvent("Недействительный пароль доступа", false, false);
                return false;
            }

            // An empty list or a closed connection returns false without any status message.
            // Because of the && short-circuit, IsConnected is only queried when the list is
            // non-empty. A null list throws here.
            if ((parametersList.Count > 0) && (IsConnected))
            {
                switch (m_enConnectionMode)
                {
                    case enConnectionMode_t.enConnectionModeDirect:
                        return m_directModemConnection.GetParameters(parametersList, Password);
                    case enConnectionMode_t.enConnectionModeModem:
                        return m_remoteModemConnection.GetParameters(parametersList, Password);
                    case enConnectionMode_t.enConnectionModeTunnel:
                        return m_rallatroModemConnection.GetParameters(parametersList, Password);
                    default:
                        throw new Exception("Подключение в данном режиме не поддерживается.");
                }
            }

            // Reached only for an empty list or no connection.
            return false;
        }

        /// <summary>
        /// Записывает переданные параметры
        /// </summary>
        /// <param name="parametersList"></param>
        /// <returns></returns>
        public bool SetParameters(List<ControllerParameter> parametersList, string Password = "1234")
        {
            // The same 1 to 15 character rule as GetParameters. It is checked before the
            // connection state, so a bad password is reported even when disconnected.
            if (Password.Length == 0 || Password.Length > 15)
            {
                StatusEvent("Недействительный пароль доступа", false, false);
                return false;
            }

            // As in GetParameters, an empty list or a closed connection ends with false and no
            // status event.
            if ((parametersList.Count > 0) && (IsConnected))
            {
                switch (m_enConnectionMode)
                {
                    case enConnectionMode_t.enConnectionModeDirect:
                        return m_directModemConnection.SetParameters(parametersList, Password);
                    case enConnectionMode_t.enConnectionModeModem:
                        return m_remoteModemConnection.SetParameters(parametersList, Password);
                    case enConnectionMode_t.enConnectionModeTunnel:
                        return m_rallatroModemConnection.SetParameters(parametersList, Password);
                    default:
                        throw new Exception("Подключение в данном режиме не поддерживается.");
                }
            }

            return false;
        }
        #endregion
        #endregion

        #region События соединений
        /// <summary>
        /// Holds the state enum, the handler type and the event that the constructor subscribes to
        /// on each connection object. Only code inside this class or a derived class can raise the
        /// event, because RiseConnectionEvent is protected.
        /// </summary>
        public class ConnectionEvents
        {
            public enum enConnectionState_t
            {
                /// <summary>
                /// Created and Destroyed are the only members with no case in ConnectionEvent.
                /// DeviceInfo, RecievedParameters and SendedParameters are the ones whose list is
                /// forwarded to the form.
                /// </summary>
                Created = 0,
                Start,
                Opened,
                DeviceInfo,
                Established,
                RecievedParameters,
                SendedParameters,
                ErrorRecieveParameters,
                ErrorSendParameters,
                Disconnected,
                Closed,
                Destroyed
            }

            public delegate void ConnectionEventsEventHandler(enConnectionState_t enConnectionState, List<ControllerParameter> parametersList);
            public event ConnectionEventsEventHandler connectionEventsEvent;

            /// <summary>
            /// With no subscriber the state change is dropped. The list defaults to null, which is
            /// what the form receives for states other than the three that carry parameters.
            /// </summary>
            protected void RiseConnectionEvent(enConnectionState_t enConnectionState, List<ControllerParameter> parametersList = null)
            {
                if (connectionEventsEvent != null)
                {
                    connectionEventsEvent(enConnectionState, parametersList);
                }
            }
        }
        #endregion

        /// <summary>
        /// Класс для хранения одного параметра
        /// </summary>
        public class ControllerParameter
        {
            /// <summary>
            /// Always stored upper-cased by the setter and by both name constructors, so "port1"
            /// and "PORT1" end up as the same name, "PORT1". String.ToUpper uses the current
            /// culture.
            /// </summary>
            string m_strParameterName;
            public string Name
            {
                set
                {
                    // Assigning null throws NullReferenceException here, unlike the
                    // single-argument constructor, which leaves a null name in place.
                    m_strParameterName = value.ToUpper();
                }
                get
                {
                    return m_strParameterName;
                }
            }
            /// <summary>
            /// Separate slots for bool, int and string values, plus a Type field. Nothing in this
            /// class ties them to each other, so which slot holds the meaningful value is up to the
            /// code that fills and reads the object.
            /// </summary>
            public Type ParamenerType;
            public bool ParameterAsBool;
            public int ParameterAsInt;
            public string ParameterAsString;
            /// <summary>
            /// Set only by the three-argument action constructor. Otherwise it keeps its default
            /// value.
            /// </summary>
            public DirectModemConnection.LocalPortSettings localPortSettings;

            /// <summary>
            /// The numbers are explicit, so reordering the members would not change a code's value.
            /// None, 0, is the default for parameters created by name.
            /// </summary>
            public enum enActionCode_t
            {
                None = 0,

                ChangePort1Speed = 1,
                ChangePort2Speed = 2,

                GetPort1Speed = 3,
                GetPort2Speed = 4,

                GetGsmBaseStationList = 5,

                Restart = 6
            }
            /// <summary>
            /// Stays None for the two name constructors, and is set by each of the four action
            /// constructors.
            /// </summary>
            public enActionCode_t enActionCode = enActionCode_t.None;

            /// <summary>
            /// Starts false. Nothing in this class sets it to true.
            /// </summary>
            public bool ErrorWhileProcess = false;


            /// <summary>
            /// 
            /// </summary>
            /// <param name="_Name"></param>
            public ControllerParameter(string _Name)
            {
                // A null name is tolerated and leaves Name null, just as the action-code
                // constructors do.
                if (_Name != null) {
                    m_strParameterName = _Name.ToUpper();
                }
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="_Name"></param>
            /// <param name="_Value"></param>
            public ControllerParameter(string _Name, string _Value)
            {
                // Unlike the single-argument constructor, this one has no null check, so a null
                // name throws NullReferenceException.
                m_strParameterName = _Name.ToUpper();
                ParameterAsString = _Value;
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="_enActionCode"></param>
            public ControllerParameter(enActionCode_t _enActionCode)
            {
                // Leaves Name null and all value slots at their defaults. Only the action code
                // identifies this parameter.
                enActionCode = _enActionCode;
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="_enActionCode"></param>
            /// <param name="_ParameterAsInt"></param>
            public ControllerParameter(enActionCode_t _enActionCode, int _ParameterAsInt)
            {
                // Name stays null. The int argument goes into ParameterAsInt, and the action code
                // decides how it is used.
                enActionCode = _enActionCode;
                ParameterAsInt = _ParameterAsInt;
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="_enActionCode"></param>
            /// <param name="_ParameterAsInt"></param>
            /// <param name="_localPortSettings"></param>
            public ControllerParameter(enActionCode_t _enActionCode, int _ParameterAsInt, DirectModemConnection.LocalPortSettings _localPortSettings)
            {
                // Name stays null. The port settings are kept along with the int value and the
                // action code.
                enActionCode = _enActionCode;
                ParameterAsInt = _ParameterAsInt;
                localPortSettings = _localPortSettings;
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="_enActionCode"></param>
            /// <param name="_Value"></param>
            public ControllerParameter(enActionCode_t _enActionCode, string _Value)
            {
                // Name stays null. The string argument goes into ParameterAsString.
                enActionCode = _enActionCode;
                ParameterAsString = _Value;
            }
        }
    }
}
