/*
 * Connects to a remote controller through a console channel taken from a measuring point's poll
 * settings, then reads and writes its parameters as short text commands. Connect calls
 * ConnectToRemote, which picks the main or backup server link, retries the asynchronous connect,
 * waits for the link to come up, switches the device into a text exchange and reads its model,
 * serial number and firmware. GetParameters and SetParameters send one escape-terminated command
 * per parameter, each after a Flush, and then block in a polling read. The receive handler appends
 * incoming bytes to a shared byte buffer and a decoded string, and the read methods spin on 1 ms
 * sleeps, invoking doEvent each tick, until the awaited text appears. Both parameter methods
 * depend on m_bConnectedState and m_remoteConsole, so Connect must succeed first.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using Timer = System.Timers.Timer;
using Rallatro.Core;
using Rallatro.Poll;

using Rallatro.Common;
using static RallatroGsmConfigurator.Connections;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace RallatroGsmConfigurator
{

    /// <summary>
    /// RiseConnectionEvent is called without qualification throughout to report each lifecycle
    /// state: Created, Start, Opened, Established, DeviceInfo, the parameter results, Disconnected,
    /// Closed and Destroyed.
    /// </summary>
    public class RallatroModemConnection : Connections.ConnectionEvents
    {


        /// <summary>
		/// Сообщение
		/// </summary>
		public delegate void MessageEventHandler(String strName, String strMessage, bool bPrintTime, enDirectionType_t enDirectionType);
        /// <summary>
        /// Raised by Message with a fixed source name, carrying outgoing commands, incoming replies
        /// and progress text, each tagged with its direction.
        /// </summary>
        public event MessageEventHandler messageEvent;
        /// <summary>
        /// Status passes bIsBusy as true while a step is running and false once it has finished or
        /// failed.
        /// </summary>
        public delegate void StatusEventHandler(String strStatus, Boolean bIsBusy, Boolean bChangeTextOnly);
        public event StatusEventHandler statusEvent;

        public delegate void DeviceDataReceivedEventHandler(object sender, Rallatro.Poll.DeviceDataEventArgs args);

        /// <summary>
        /// doEvent is invoked on every tick of every wait loop (ReadTo, ReadUtf8To, PauseMs and the
        /// link wait), so a subscriber gets to run while this object blocks the calling thread for
        /// seconds at a time.
        /// </summary>
        public delegate void DoEventHandler();
        public event DoEventHandler doEvent;
        public enum enConnectionReadEventCause_t
        {
            enConnectionReadEventCauseReadBytes,
            enConnectionReadEventCauseRead
        }
        private byte[] m_byteArrayWaitTo = { };
        /// <summary>
        /// Raw bytes received since the last Flush; the receive handler replaces it with a longer
        /// copy on each chunk, and ReadUtf8To converts the whole of it on every check.
        /// </summary>
        private byte[] m_byteArrayReadBuffer = { };
        /// <summary>
        /// Decoded text of the current exchange. Flush clears it before a send, ReadTo waits for the
        /// receive handler to append; ReadUtf8To overwrites it with its result.
        /// </summary>
        String m_strReadedFromSerial;
        /// <summary>
		/// Модель контроллера в котором был произведён коннект
		/// </summary>
		String m_strConnectedModel;
        /// <summary>
        /// Версия ПО контроллера в котором был произведён коннект
        /// </summary>
        String m_strConnectedModelSW;
        /// <summary>
        /// Точка учёта
        /// </summary>
        private Rallatro.Core.MeasurePoint m_measurePoint;
        /// <summary>
        /// Is never set, so dial-failure messages print only their fixed text.
        /// </summary>
        private string m_remotePhoneNumber = "";




        /// <summary>
        /// RemoteConsole объект используемый для коммнукации с контроллером 
        /// </summary>
        Rallatro.Poll.RemoteConsole m_remoteConsole;
        public struct LocalPortSettings
        {
            public int Timeout;
        }

        Queue<LocalPortSettings> settingsQueue = new Queue<LocalPortSettings>();
        System.Timers.Timer m_timerReadTimeout;


        /// <summary>
		/// Конструктор объекта
		/// </summary>
		public RallatroModemConnection()
        {
            m_timerReadTimeout = new Timer();
            // Raised before any subscriber can have attached to this instance, since the
            // constructor has not yet returned.
            RiseConnectionEvent(Connections.ConnectionEvents.enConnectionState_t.Created, null);

        }
        /// <summary>
        /// Деструктор объекта
        /// </summary>
        ~RallatroModemConnection()
        {
            // A finalizer runs on the runtime's finalizer thread, so the disconnect and the
            // Destroyed handlers run there and not on the thread that used the connection.
            if (m_remoteConsole != null && m_remoteConsole.IsConnected)
            {
                m_remoteConsole.Disconnect();
            }
            RiseConnectionEvent(Connections.ConnectionEvents.enConnectionState_t.Destroyed, null);
        }

        /// <summary>
        /// Set only from the result of ConnectToRemote, and cleared by Disconnect and by a send
        /// that throws; GetParameters and SetParameters refuse to work while it is false.
        /// </summary>
        private bool m_bConnectedState = false;




        /// <summary>
        /// Открыт или нет канал связи (Serial Port, или сокет, или что-то ещё) с контроллером
        /// </summary>
        public Boolean IsOpen
        {
            get
            {
                // Reflects the transport only; after a failed handshake the console can still be
                // connected while IsConnected reports false.
                return m_remoteConsole != null && m_remoteConsole.IsConnected;
            }
        }
        /// <summary>
        /// Произведено или нет подключение к контроллеру
        /// </summary>
        public Boolean IsConnected
        {
            get
            {
                return m_bConnectedState;
            }
        }
        public String Name
        {
            get
            {
                // Matches the source name Message passes to messageEvent.
                return "ЛЭРС УЧЕТ";
            }
        }

        #region Опрос через Serial Port напрямую

        /// <summary>
        /// Возвращает массив существующих в системе последовательных портов
        /// </summary>
        /// <returns>Массив существующих в системе последовательных портов</returns>
        public static String[] serialEnumeratePorts()
        {
            // Static and independent of any connection; returns whatever port names the operating
            // system reports, which may be an empty array.
            return SerialPort.GetPortNames();
        }


        #endregion

        /// <summary>
        /// Произвести соединение точкой учёта
        /// </summary>
        /// <param name="measurePoint">Точка учёта, с которой следует установить соединение</param>
        public bool Connect(MeasurePoint measurePoint, bool bUseMainChannel)
        {
            // Stored before ConnectToRemote runs, because that method reads the device's poll
            // connections from this measuring point.
            m_measurePoint = measurePoint;

            RiseConnectionEvent(Connections.ConnectionEvents.enConnectionState_t.Start, null);
            // True only when the whole handshake, including the device identity read, succeeded.
            m_bConnectedState = ConnectToRemote(bUseMainChannel);
            if (m_bConnectedState)
            {
                RiseConnectionEvent(Connections.ConnectionEvents.enConnectionState_t.Established, null);
                return true;
            }
            else
            {
                // Не смогли, ну и ладно, мы не гордые, никто не признает!:) =Правда жаль!=)
                PauseMs(1000);
                // On failure no failure event is raised here, so Start remains the last state
                // reported by this method.
                return false;
            }
        }


        /// <summary>
        /// Разорвать соединение с контроллером
        /// </summary>
        public void Disconnect()
        {
            // The progress messages and the Disconnected event happen only if the handshake had
            // succeeded; closing the transport and raising Closed happen on every call.
            if (m_bConnectedState)
            {
                // Cleared before the pauses, so any parameter call made from a doEvent handler
                // during them is refused.
                m_bConnectedState = false;

                Message("Разрываем соединение c контроллером", true, enDirectionType_t.enDirectionTypeNone);
                Status("Разрываем соединение c контроллером", true, false);

                PauseMs(1000);

                Message("Соединение c контроллером разорвано", true, enDirectionType_t.enDirectionTypeNone);
                Status("Соединение c контроллером разорвано", false, false);

                PauseMs(500);

                RiseConnectionEvent(Connections.ConnectionEvents.enConnectionState_t.Disconnected, null);
            }
            // Also closes a transport left connected by a handshake that failed after the link
            // came up.
            if (m_remoteConsole != null && m_remoteConsole.IsConnected)
            {
                m_remoteConsole.Disconnect();
            }
            RiseConnectionEvent(Connections.ConnectionEvents.enConnectionState_t.Closed, null);
        }


        /// <summary>
        /// Считывает параметры из контроллера
        /// </summary>
        /// <param name="parametersList">Список параметров для чтения из контроллера</param>
        /// <param name="Password">Пароль необходимый для выполнения операции</param>
        /// <returns>true, если операция выполнена без ошибок, или false, если произошла ошибка</returns>
        public bool GetParameters(List<ControllerParameter> parametersList, string Password)
        {
            // Every parameter is processed in turn while the connection flag is set; values and
            // error flags are written into the caller's objects in place.
            if (m_bConnectedState)
            {
                Message("Запрос параметров", true, enDirectionType_t.enDirectionTypeNone);
                Status("Запрос параметров", true, false);

                string strCommand = "";

                foreach (ControllerParameter parameter in parametersList)
                {
                    strCommand = "";
                    // The command depends on the action code: None asks for a named value with the
                    // password, the port and base station codes use fixed short queries, and any
                    // other code leaves the command empty so that nothing is sent below and the
                    // parameter's flags are untouched.
                    if (parameter.enActionCode == ControllerParameter.enActionCode_t.None)
                    {
                        strCommand += string.Format("{0};{1}=?", Password, parameter.Name);
                    }
                    else if (parameter.enActionCode == ControllerParameter.enActionCode_t.GetPort1Speed)
                    {
                        strCommand += "?1";
                    }
                    else if (parameter.enActionCode == ControllerParameter.enActionCode_t.GetPort2Speed)
                    {
                        strCommand += "?2";
                    }
                    else if (parameter.enActionCode == ControllerParameter.enActionCode_t.GetGsmBaseStationList)
                    {
                        strCommand += "?6";
                    }
                    // Logged before the escape terminator is appended, so the log shows the
                    // command without it; for an unmatched action code an empty line is logged.
                    Message(strCommand, true, enDirectionType_t.enDirectionTypeOut);
                    // ESC ends every command sent to the controller.
                    strCommand += "\x1B";
                    string strResult = "";
                    int i = 0;
                    if (parameter.enActionCode == ControllerParameter.enActionCode_t.None)
                    {
                        i = 0;
                        // Up to three attempts; the loop stops early only when the reply starts
                        // with "ЧТ". If all three fail, the last reply, possibly a partial buffer
                        // returned on timeout, is still parsed below.
                        while (i < 3 && (strResult == "" || !(strResult.StartsWith("ЧТ"))))
                        {
                            // Flushing before each attempt keeps bytes from the previous attempt
                            // out of the reply search.
                            Flush();
                            //если на передачу нет таймаута - уходим
                            if (!SendToRemote(strCommand, 500)) return false;

                            // Waits until the parameter's own name appears anywhere in the decoded
                            // reply, for up to 7000 one-millisecond ticks.
                            strResult = ReadUtf8To(parameter.Name, 7000);
                            PauseMs(300);

                            i++;
                        }
                        // A reply containing '?' is treated as a rejected query. Otherwise the
                        // value is the text after the first '=': "ЧТ NAME=5\x1B" gives "5". A
                        // reply with no '=' after its first character is marked as an error.
                        if (strResult.Length > 0 && strResult.IndexOf("?") < 0)
                        {
                            Message(strResult, true, enDirectionType_t.enDirectionTypeIn);
                            // i is reused here as the index of the first '='; an '=' at position 0
                            // counts as missing.
                            i = strResult.IndexOf("=");
                            if (i > 0)
                            {
                                strResult = strResult.Substring(i + 1);
                                // The reply usually carries the ESC terminator, which is stripped
                                // so the stored value is only the text.
                                if (strResult.EndsWith("\x1B"))
                                {
                                    strResult = strResult.Substring(0, strResult.Length - 1);
                                }
                                parameter.ParameterAsString = strResult;
                            }
                            else parameter.ErrorWhileProcess = true;
                        }
                        else
                        {
                            parameter.ErrorWhileProcess = true;
                        }
                    }
                    else if (parameter.enActionCode == ControllerParameter.enActionCode_t.GetGsmBaseStationList)
                    {
                        // A single attempt that waits for the text "ОЦЕНКА"; because ReadUtf8To
                        // returns whatever arrived on timeout, any non-empty partial reply is
                        // stored as a result.
                        Flush();
                        //если на передачу нет таймаута - уходим
                        if (!SendToRemote(strCommand, 500)) return false;

                        strResult = ReadUtf8To("ОЦЕНКА", 7000);
                        PauseMs(300);

                        if (strResult.Length > 0)
                        {
                            Message(strResult, true, enDirectionType_t.enDirectionTypeIn);
                            if (strResult.EndsWith("\x1B"))
                            {
                                strResult = strResult.Substring(0, strResult.Length - 1);
                            }
                            // The whole reply, minus a trailing ESC, becomes the value; no field
                            // parsing is done for this code.
                            parameter.ParameterAsString = strResult;
                        }
                        else
                        {
                            parameter.ErrorWhileProcess = true;
                        }
                    }
                    else if (parameter.enActionCode == ControllerParameter.enActionCode_t.GetPort1Speed || parameter.enActionCode == ControllerParameter.enActionCode_t.GetPort2Speed)
                    {
                        // Marked as failed up front and cleared only when the reply splits into
                        // enough fields, so an empty or short reply leaves the error flag set.
                        parameter.ErrorWhileProcess = true;
                        Flush();
                        //если на передачу нет таймаута - уходим
                        if (!SendToRemote(strCommand, 500)) return false;

                        // Waits for the ESC terminator itself, so the read ends as soon as the
                        // full reply has arrived.
                        strResult = ReadUtf8To("\x1B", 7000);
                        PauseMs(300);

                        if (strResult.Length > 0)
                        {
                            Message(strResult, true, enDirectionType_t.enDirectionTypeIn);
                            if (strResult.EndsWith("\x1B"))
                            {
                                strResult = strResult.Substring(0, strResult.Length - 1);
                            }
                            string[] resultStrings;

                            // The code reads indexes 3 to 17 in steps of two, taking each as a
                            // value; fewer than 16 fields leaves the parameter marked as failed.
                            resultStrings = strResult.Split(new string[] { "\r\n", " #", ": ", "COM" }, StringSplitOptions.RemoveEmptyEntries);
                            // Для ПО 1.10 и выше
                            if (resultStrings.Length >= 18)
                            {
                                string strParameters = "";
                                strParameters += resultStrings[3];//Порт
                                strParameters += ",";
                                // Power is "0" for either of the two off markers and "1" for any
                                // other text.
                                strParameters += (resultStrings[5] == "ВЫКЛ." || resultStrings[5] == "000" ? "0" : "1");//Отдельное питание
                                strParameters += ",";
                                strParameters += resultStrings[7];//скорость
                                strParameters += ",";
                                strParameters += resultStrings[9];//биты данных
                                strParameters += ",";
                                // IndexOf > 0 counts a letter only past the field's first
                                // character, and letters are tried in the order O, E, M, S with N
                                // as the fallback; a field "xE" gives "E", while a field "E" alone
                                // gives "N".
                                if (resultStrings[11].IndexOf("O") > 0)
                                    strParameters += "O";
                                else if (resultStrings[11].IndexOf("E") > 0)
                                    strParameters += "E";
                                else if (resultStrings[11].IndexOf("M") > 0)
                                    strParameters += "M";
                                else if (resultStrings[11].IndexOf("S") > 0)
                                    strParameters += "S";
                                else strParameters += "N";
                                strParameters += ",";
                                strParameters += resultStrings[13];//стоп-биты
                                strParameters += ",";
                                // Flow control is "0" only for an exact match of the marker text;
                                // any other text, including different spacing or case, gives "1".
                                if (resultStrings[15] == "НЕ ИСП.")//управление потоком
                                    strParameters += "0,";
                                else strParameters += "1,";
                                // Likewise DTR is "0" only for an exact match of its off marker.
                                if (resultStrings[17] == "ОТКЛ.")//DTR
                                    strParameters += "0";
                                else strParameters += "1";


                                parameter.ParameterAsString = strParameters;
                                parameter.ErrorWhileProcess = false;
                            }
                            // для ПО 1.09 и ниже
                            else if (resultStrings.Length >= 16)
                            {
                                string strParameters = "";
                                strParameters += resultStrings[3];//Порт
                                strParameters += ",";
                                strParameters += (resultStrings[5] == "ВЫКЛ." || resultStrings[5] == "000" ? "0" : "1");//Отдельное питание
                                strParameters += ",";
                                strParameters += resultStrings[7];//скорость
                                strParameters += ",";
                                strParameters += resultStrings[9];//биты данных
                                strParameters += ",";
                                if (resultStrings[11].IndexOf("O") > 0)
                                    strParameters += "O";
                                else if (resultStrings[11].IndexOf("E") > 0)
                                    strParameters += "E";
                                else if (resultStrings[11].IndexOf("M") > 0)
                                    strParameters += "M";
                                else if (resultStrings[11].IndexOf("S") > 0)
                                    strParameters += "S";
                                else strParameters += "N";
                                strParameters += ",";
                                strParameters += resultStrings[13];//стоп-биты
                                strParameters += ",";
                                if (resultStrings[15] == "НЕ ИСП.")//управление потоком
                                    strParameters += "0,";
                                else strParameters += "1,";
                                strParameters += "0";

                                parameter.ParameterAsString = strParameters;
                                parameter.ErrorWhileProcess = false;
                            }
                        }
                    }
                }
                // Counts only parameters whose error flag is clear.
                int iCount = 0;
                foreach (ControllerParameter parameter in parametersList)
                {
                    if (!(parameter.ErrorWhileProcess)) iCount++;
                }

                Message(string.Format("Получено {0} параметров", iCount), true, enDirectionType_t.enDirectionTypeNone);
                // With an empty list iCount and Count are both zero, so the status reports every
                // parameter as read.
                if (iCount == parametersList.Count)
                {
                    Status("Параметры считаны", false, false);
                }
                else if (iCount > 0 && iCount < parametersList.Count)
                {
                    Status("Параметры считаны не все параметры", false, false);
                }
                else
                {
                    Status("Параметры не считаны", false, false);
                }

                // The event carries the caller's list with its updated values and flags; true
                // means the loop ran to the end, not that any parameter was read.
                RiseConnectionEvent(Connections.ConnectionEvents.enConnectionState_t.RecievedParameters, parametersList);
                return true;
            }
            else
            {
                // Reached only when no handshake has succeeded, or after Disconnect or a failed
                // send cleared the flag.
                RiseConnectionEvent(Connections.ConnectionEvents.enConnectionState_t.ErrorRecieveParameters, null);
                Status("Сбой получения параметров", false, false);
                return false;
            }
        }
        /// <summary>
        /// Отправляет параметры в контроллер
        /// </summary>
        /// <param name="parametersList">Параметры для отправки в контроллер</param>
        /// <returns>true при успешном выполении или false при возникновении ошибки</returns>
        public bool SetParameters(List<ControllerParameter> parametersList, string Password)
        {
            if (m_bConnectedState)
            {
                // Collects new placeholder parameters, named after each failed write and flagged
                // as errors; it is the payload of the final SendedParameters event.
                List<ControllerParameter> errorList = new List<ControllerParameter>();

                Message("Запись параметров", true, enDirectionType_t.enDirectionTypeNone);
                Status("Запись параметров", true, false);

                string strCommand = "AT";

                string val;
                string[] vals;
                ControllerParameter resultParameter;

                Flush();

                foreach (ControllerParameter parameter in parametersList)
                {
                    if (parameter.enActionCode == ControllerParameter.enActionCode_t.None)
                    {
                        // An empty value is written as two double quotes; for example password p,
                        // name X and an empty value give p;X="" followed by ESC. Unlike
                        // GetParameters, the logged text includes the terminator.
                        strCommand = string.Format("{0};{1}={2}\x1B", Password, parameter.Name, (parameter.ParameterAsString == "" ? "\"\"" : parameter.ParameterAsString));


                        Message(strCommand, true, enDirectionType_t.enDirectionTypeOut);

                        Flush();
                        // The 100 ms pause after each Flush comes before every write command in
                        // this method.
                        PauseMs(100);
                        //если на передачу нет таймаута - уходим
                        if (!SendToRemote(strCommand, 500)) return false;

                        // Waits for the parameter's name to appear in the reply; on timeout
                        // whatever bytes arrived are returned, possibly an empty string.
                        val = ReadUtf8To(parameter.Name, 7000);
                        if (val.Length == 0)
                        {
                            // Выжно, так как контроллер дуже "глючит" при выходе из монитора =)
                            PauseMs(1000);
                        }
                        Message(val, true, enDirectionType_t.enDirectionTypeIn);

                        // A non-empty reply without a CRLF-framed ERROR is split on '=' into a new
                        // parameter that is never added to the result, so only the error path
                        // below changes errorList.
                        if (val.Length > 0 && val.IndexOf("\r\nERROR\r\n") < 0)
                        {
                            vals = val.Split(new char[1] { '=' }, StringSplitOptions.None);
                            if (vals.Length > 0)
                            {
                                resultParameter = new ControllerParameter(vals[0], (vals.Length == 1 ? "" : vals[1]));
                            }
                        }
                        else
                        {
                            // Reached for an empty reply or one containing ERROR framed by CRLF.
                            resultParameter = new ControllerParameter(parameter.Name);
                            resultParameter.ErrorWhileProcess = true;
                            errorList.Add(resultParameter);
                        }
                    }
                    else if (parameter.enActionCode == ControllerParameter.enActionCode_t.ChangePort1Speed || parameter.enActionCode == ControllerParameter.enActionCode_t.ChangePort2Speed)
                    {
                        // Logs the requested local port settings before any command is sent; the
                        // port digit is format argument 6.
                        Message(String.Format("Установка новых параметров порта COM{6}: {0},{1},{2},{3}, Упр. потоком:{4}, Исп. DTR:{5}",
                            parameter.localPortSettings.BoudRate,
                            parameter.localPortSettings.DataBits,
                            parameter.localPortSettings.Parity.ToString(),
                            parameter.localPortSettings.StopBits,
                            parameter.localPortSettings.RtsEnable ? "Вкл." : "Откл.",
                            parameter.localPortSettings.DtrEnable ? "Вкл." : "Откл.",
                             (parameter.enActionCode == ControllerParameter.enActionCode_t.ChangePort1Speed ? "1" : "2")), true, enDirectionType_t.enDirectionTypeNone);
                        // Only format arguments 0, 2 and 3 are used: password, ParameterAsInt and
                        // the port digit. For example password p, port 2 and value 5 give p;US2@5
                        // followed by ESC.
                        strCommand = string.Format("{0};US{3}@{2}\x1B",
                            Password, parameter.localPortSettings.DtrEnable ? "1" : "0", parameter.ParameterAsInt,
                            (parameter.enActionCode == ControllerParameter.enActionCode_t.ChangePort1Speed ? "1" : "2"));

                        Message(strCommand, true, enDirectionType_t.enDirectionTypeOut);

                        Flush();
                        PauseMs(100);
                        //если на передачу нет таймаута - уходим
                        if (!SendToRemote(strCommand, 500)) return false;
                        // Both port commands wait only for an '=' in the reply.
                        val = ReadUtf8To("=", 7000);
                        PauseMs(300);

                        if (val.Length == 0)
                        {
                            // Выжно, так как контроллер дуже "глючит" при выходе из монитора =)
                            PauseMs(1000);
                        }
                        Message(val, true, enDirectionType_t.enDirectionTypeIn);
                        if (val.Length > 0)
                        {
                            // Exactly two fields after splitting are reported as a change, with
                            // the first taken as the port number; a non-empty reply with any other
                            // field count neither reports success nor records an error.
                            vals = val.Split(new string[] { "DT: ", "US", ": " }, StringSplitOptions.RemoveEmptyEntries);
                            if (vals.Length == 2)
                            {
                                Message(String.Format("Настройки порта COM{0} изменены", vals[0]), true, enDirectionType_t.enDirectionTypeNone);
                            }
                        }
                        else
                        {
                            Message(String.Format("Сбой установки скорости порта COM{0}", (parameter.enActionCode == ControllerParameter.enActionCode_t.ChangePort1Speed ? "1" : "2")), true, enDirectionType_t.enDirectionTypeNone);
                            // This error event and status are raised in the middle of the loop;
                            // processing still goes on to the DTR command, and the final status
                            // below overwrites this one.
                            RiseConnectionEvent(Connections.ConnectionEvents.enConnectionState_t.ErrorSendParameters, null);
                            Status("Сбой записи параметров", false, false);

                            resultParameter = new ControllerParameter(parameter.Name);
                            resultParameter.ErrorWhileProcess = true;
                            errorList.Add(resultParameter);
                        }



                        // Управление DTR
                        strCommand = string.Format("{0};DT@{1}\x1B",
                            Password, parameter.localPortSettings.DtrEnable ? "1" : "0", parameter.ParameterAsInt,
                            (parameter.enActionCode == ControllerParameter.enActionCode_t.ChangePort1Speed ? "1" : "2"));

                        Message(strCommand, true, enDirectionType_t.enDirectionTypeOut);

                        Flush();
                        PauseMs(100);
                        //если на передачу нет таймаута - уходим
                        if (!SendToRemote(strCommand, 500)) return false;
                        val = ReadUtf8To("=", 7000);
                        PauseMs(300);

                        if (val.Length == 0)
                        {
                            // Выжно, так как контроллер дуже "глючит" при выходе из монитора =)
                            PauseMs(1000);
                        }
                        Message(val, true, enDirectionType_t.enDirectionTypeIn);
                        if (val.Length > 0)
                        {
                            vals = val.Split(new string[] { "DT: ", "US", ": " }, StringSplitOptions.RemoveEmptyEntries);
                            // Exactly one field after splitting is reported as the resulting DTR
                            // state.
                            if (vals.Length == 1)
                            {
                                Message(String.Format("Сигнал DTR:{0}", vals[0]), true, enDirectionType_t.enDirectionTypeNone);
                            }
                        }
                        else
                        {
                            Message(String.Format("Сбой установки параметров порта COM{0}", (parameter.enActionCode == ControllerParameter.enActionCode_t.ChangePort1Speed ? "1" : "2")), true, enDirectionType_t.enDirectionTypeNone);
                            RiseConnectionEvent(Connections.ConnectionEvents.enConnectionState_t.ErrorSendParameters, null);
                            Status("Сбой записи параметров", false, false);

                            resultParameter = new ControllerParameter(parameter.Name);
                            resultParameter.ErrorWhileProcess = true;
                            errorList.Add(resultParameter);
                        }

                    }
                    else if (parameter.enActionCode == ControllerParameter.enActionCode_t.Restart)
                    {
                        // Restart entries send nothing here, and other unmatched action codes are
                        // skipped as well.
                        continue;
                    }
                }

                // The success status and SendedParameters event come after the loop whatever
                // failed, so subscribers must inspect errorList to learn which writes did not
                // succeed.
                Status("Параметры записаны", false, false);
                RiseConnectionEvent(Connections.ConnectionEvents.enConnectionState_t.SendedParameters, errorList);
                return true;
            }
            else
            {
                RiseConnectionEvent(Connections.ConnectionEvents.enConnectionState_t.ErrorSendParameters, null);
                Status("Сбой записи параметров", false, false);
                return false;
            }
        }


        /// <summary>
        ///  Опустошает все входные и выходные буфера
        /// </summary>
        private void Flush()
        {
            // Clears only the local buffers, not the transport; bytes from an earlier reply that
            // arrive after this call are still appended and can match the next search.
            m_byteArrayReadBuffer = new byte[0];
            m_strReadedFromSerial = "";
        }





        /// <summary>
        /// Что-то пришло на ремоту, пора обрабатывать ответ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void remoteConsole_DeviceDataReceived(object sender, Rallatro.Poll.DeviceDataEventArgs args)
        {
            // Добавление в буфер
            m_strReadedFromSerial += Encoding.UTF8.GetString(args.Response, 0, args.Response.Count());


            // Each chunk copies all earlier bytes into a new array, so the cost grows with the
            // size of the reply. The bytes are kept whole because decoding each chunk separately
            // into the string turns a multi-byte UTF-8 character split across chunks into
            // replacement characters, while ReadUtf8To converts the full byte buffer.
            var tmp = new byte[m_byteArrayReadBuffer.Length + args.Response.Count()];
            m_byteArrayReadBuffer.CopyTo(tmp, 0);
            args.Response.CopyTo(tmp, m_byteArrayReadBuffer.Length);
            m_byteArrayReadBuffer = tmp;
        }


        /// <summary>
        /// Считать / ждать пока появится в потоке данных, строки strToWait (с учётом таймаута Timeout, в мс)
        /// </summary>
        /// <param name="strToWait"></param>
        /// <param name="Timeout"></param>
        /// <returns></returns>
        private string ReadTo(string strToWait, int Timeout)
        {
            bool boolFound = false;
            m_strReadedFromSerial = "";
            while (Timeout > 0)
            {
                Timeout--;
                if (doEvent != null) doEvent.Invoke();
                Thread.Sleep(1);
                if (m_strReadedFromSerial.IndexOf(strToWait) >= 0)
                {
                    boolFound = true;
                    break;
                }
            }
            if (!boolFound)
            {
                m_strReadedFromSerial = "";
            }

            return m_strReadedFromSerial;
        }


        /// <summary>
        /// Считать в кодировке UTF8 / ждать пока появится в потоке данных, строки strToWait (с учётом таймаута Timeout, в мс)
        /// </summary>
        /// <param name="strToWait"></param>
        /// <param name="Timeout"></param>
        /// <returns></returns>
        private string ReadUtf8To(string strToWait, int Timeout)
        {
            // Unlike ReadTo, nothing is cleared on entry, so callers Flush first. Timeout counts 1
            // ms sleeps, so the real wait is at least Timeout milliseconds plus the time spent in
            // doEvent.
            bool boolFound = false;
            Encoding utf8Encoding = Encoding.UTF8;
            Encoding windows1251Encoding = Encoding.GetEncoding("windows-1251");
            byte[] unicodeBytes = { };
            byte[] asciiBytes;
            while (Timeout > 0)
            {
                Timeout--;
                if (doEvent != null) doEvent.Invoke();


                Thread.Sleep(1);

                if (m_byteArrayReadBuffer.Count() > 0)
                {
                    // The entire buffer is converted from UTF-8 to windows-1251 on every tick;
                    // characters that code page lacks come out through the encoder's replacement
                    // fallback as '?', which GetParameters reads as a rejected query.
                    asciiBytes = Encoding.Convert(utf8Encoding, windows1251Encoding, m_byteArrayReadBuffer);
                    var asciiString = windows1251Encoding.GetString(asciiBytes);
                    int i = asciiString.IndexOf(strToWait);
                    if (i >= 0)
                    {
                        m_strReadedFromSerial = asciiString;
                        boolFound = true;
                        break;
                    }
                }
            }
            // Если ничерта не понятно, то вернём загаженный c#-ом буфер!:)
            if (!boolFound)
            {
                // On timeout the partial text is returned rather than an empty string, so callers
                // judge success by what the result contains.
                asciiBytes = Encoding.Convert(utf8Encoding, windows1251Encoding, m_byteArrayReadBuffer);
                m_strReadedFromSerial = windows1251Encoding.GetString(asciiBytes);
            }
            return m_strReadedFromSerial;
        }


        /// <summary>
        /// Считать / ждать пока появится в потоке данных любая из строк strsToWait (с учётом таймаута Timeout, в мс)
        /// </summary>
        /// <param name="strsToWait"></param>
        /// <param name="Timeout"></param>
        /// <returns></returns>
        private string ReadTo(string[] strsToWait, int Timeout)
        {
            // Unlike ReadTo(string), this overload does not clear the decoded text on entry; the
            // caller's Flush decides where the search starts, and the whole accumulated text is
            // returned on a match of any listed string, or an empty string on timeout.
            Boolean boolFound = false;
            while (Timeout > 0)
            {
                Timeout--;
                if (doEvent != null) doEvent.Invoke();
                Thread.Sleep(1);
                foreach (string strToWait in strsToWait)
                {
                    if (m_strReadedFromSerial.IndexOf(strToWait) >= 0)
                    {
                        boolFound = true;
                        break;
                    }
                }
                if (boolFound) break;
            }
            if (!boolFound)
            {
                m_strReadedFromSerial = "";
            }
            return m_strReadedFromSerial;
        }

        private void PauseMs(int intPause)
        {
            // Sleeps in 20 ms slices with doEvent between them and then the remainder; 450 gives
            // 22 slices (440 ms) and a final 10 ms, and values of 20 or less sleep once without
            // invoking doEvent.
            while (intPause > 20)
            {
                intPause -= 20;
                Thread.Sleep(20);
                if (doEvent != null) doEvent.Invoke();
            }
            Thread.Sleep(intPause);
        }


        private void Message(string strMessage, bool bPrintTime, enDirectionType_t enDirectionType = enDirectionType_t.enDirectionTypeNone)
        {
            // Does nothing when no subscriber is attached.
            if (messageEvent != null) messageEvent.Invoke("ЛЭРС УЧЕТ", strMessage, bPrintTime, enDirectionType);
        }
        private void Status(string strStatus, bool bIsBusy, Boolean bChangeTextOnly = false)
        {
            // bChangeTextOnly is passed through unchanged; this class only ever passes false.
            if (statusEvent != null) statusEvent.Invoke(strStatus, bIsBusy, bChangeTextOnly);
        }


        private bool SendToRemote(Byte[] byteArray, int iTimeout)
        {
            
            try
            {
                // The send is started asynchronously with null callbacks and reported as
                // successful at once; only an exception thrown while starting it counts as a
                // failure, which also clears the connection flag.
                var cs = new CommandSettings("", iTimeout, 1024, 0x01);
                m_remoteConsole.SendCommandAsync(byteArray, cs, null, null);
                return true;
            }
            catch
            {
                m_bConnectedState = false;
                Status("Ошибка отправки данных", false, false);
                Message("Ошибка отправки данных. Возможно соединение разорвано", true, enDirectionType_t.enDirectionTypeNone);
                return false;
            }
        }
        private bool SendToRemote(string strMessage, int iTimeout)
        {
            // Encoding.ASCII replaces any character above 127 with '?', and that includes
            // characters in passwords and parameter values.
            Byte[] message = Encoding.ASCII.GetBytes(strMessage);
            return SendToRemote(message, iTimeout);
        }


        #region "Работа с удалёнными контроллерами (через GPRS / CSD / TCP1 / TCP2)"
        /// <summary>
		/// Производит соединение через сервер (по модему удаленному или по TCP)
		/// </summary>
		private bool ConnectToRemote(bool bUseMainChannel)
        {
            // Stays false unless the device identity is read and parsed; every earlier failure
            // either returns false or leaves it false.
            bool result = false;
            #region "Проверки - должны быть оба плюса ровно!"
            Rallatro.Poll.RemoteConsoleConnectParams remoteConsoleConnectParams = new Rallatro.Poll.RemoteConsoleConnectParams();
            remoteConsoleConnectParams.Connection = null;
            remoteConsoleConnectParams.StartMode = Rallatro.Common.PollManualStartMode.Start;
            PollConnection[] pollConnections = m_measurePoint.Device.PollSettings.Connections;
           
            // Later matching entries overwrite earlier ones, so the last entry of the required
            // link type wins; if none matches, Connection stays null and the method returns false
            // without any message.
            foreach (Rallatro.Poll.PollConnection pollConnection in pollConnections)
            {
                // Если мы должны использовать основной канал связи
                if (bUseMainChannel && pollConnection.CommLinkType == Rallatro.Poll.CommunicationLink.Server)
                {
                    remoteConsoleConnectParams.Connection = pollConnection;
                }
                // Если мы должны использовать запасной канал связи
                if (!bUseMainChannel && pollConnection.CommLinkType == Rallatro.Poll.CommunicationLink.Server2)
                {
                    remoteConsoleConnectParams.Connection = pollConnection;
                }
            }

            // A new console is created and subscribed on every call, even when no connection
            // matched.
            m_remoteConsole = new Rallatro.Poll.RemoteConsole(Plugin.Host.Server, m_measurePoint.Device);
            m_remoteConsole.DeviceDataReceived += new System.EventHandler<Rallatro.Poll.DeviceDataEventArgs>(this.remoteConsole_DeviceDataReceived);
            if (remoteConsoleConnectParams.Connection != null)
            {
                int i = 0;
                string strAnswer = "";

                Status("Производим подключение", true, false);
                if (bUseMainChannel)
                {
                    Message("Набор номера " + remoteConsoleConnectParams.Connection.DialNumber, true, enDirectionType_t.enDirectionTypeNone);
                }
                else
                {
                    Message("Подключение к GPRS-контроллеру №" + remoteConsoleConnectParams.Connection.ControllerSerialNumber, true, enDirectionType_t.enDirectionTypeNone);
                }
                // Starts at a non-success value so that the retry loop runs at least once.
                Rallatro.Common.PollManualStartResult asyncResult = Rallatro.Common.PollManualStartResult.ServerBusy;
                // пробуем подключиться 20 раз
                for (i = 0; i < 20 && !(asyncResult == Rallatro.Common.PollManualStartResult.Success); i++)
                {
                    Rallatro.Poll.ConnectRemoteConsoleAsyncOperation asyncOperation = m_remoteConsole.ConnectAsync(remoteConsoleConnectParams, null, null);
                    PauseMs(450); // не рекомендуется менять
                    asyncResult = asyncOperation.EndConnect();
                    PauseMs(50); // не рекомендуется менять
                }
                try
                {
                    if (asyncResult != Rallatro.Common.PollManualStartResult.Success)
                    {
                        if (bUseMainChannel)
                        {
                            Message("Сбой набора номера" + m_remotePhoneNumber, true, enDirectionType_t.enDirectionTypeNone);
                            Status("Сбой набора номера", false, false);
                        }
                        else
                        {
                            Message("Сбой подключения к " + remoteConsoleConnectParams.Connection.ControllerSerialNumber, true, enDirectionType_t.enDirectionTypeNone);
                            Status("Сбой подключения", false, false);
                        }
                        return false;
                    }
                    // Polls the transport for up to 60000 ms in 250 ms steps (240 checks); i
                    // reaching 60000 afterwards means the link never came up.
                    for (i = 0; i < 60000 && !m_remoteConsole.IsConnected; i += 250)
                    {
                        if (doEvent != null) doEvent.Invoke();
                        PauseMs(250);
                    }
                    if (i >= 60000)
                    {
                        if (bUseMainChannel)
                        {
                            Message("Сбой набора номера" + m_remotePhoneNumber, true, enDirectionType_t.enDirectionTypeNone);
                            Status("Сбой набора номера", false, false);
                        }
                        else
                        {
                            Message("Сбой подключения к " + remoteConsoleConnectParams.Connection.ControllerSerialNumber, true, enDirectionType_t.enDirectionTypeNone);
                            Status("Сбой подключения", false, false);
                        }
                        return false;
                    }

                    // Opened marks the transport as up; Established is raised later by Connect
                    // only if the identity read below also succeeds.
                    RiseConnectionEvent(Connections.ConnectionEvents.enConnectionState_t.Opened, null);

                    #region "Устанавливаем вывод в монитор"
                    Message("Подключение к базе параметров", true, enDirectionType_t.enDirectionTypeNone);
                    Status("Подключение к базе параметров", true, false);

                    // Unlike the later commands, this one is sent without an ESC terminator. The
                    // reply is awaited as either of two tokens, up to 20 reads of 500 ticks each,
                    // and the first non-empty match ends the loop.
                    Message("!SET:SMSG:96", true, enDirectionType_t.enDirectionTypeOut);
                    Flush();
                    //если на передачу нет таймаута - уходим
                    if (!SendToRemote("!SET:SMSG:96", 300)) return false;
                    PauseMs(300);

                    i = 0;
                    while (i < 20 && strAnswer.Length == 0)
                    {
                        strAnswer = ReadTo(new string[2] { "!ACT:SMSG:82", "!ERR:" }, 500);
                        i++;
                    }
                    PauseMs(100);
                    // Success requires "!ACT:" in the matched text, so an "!ERR:" reply ends the
                    // handshake with false.
                    if (strAnswer.IndexOf("!ACT:") < 0)
                    {
                        Message("Сбой подключения к базе параметров", true, enDirectionType_t.enDirectionTypeNone);
                        Status("Сбой подключения к базе параметров", false, false);
                        return false;
                    }
                    else
                    {
                        Message("Подключены к базе параметров", true, enDirectionType_t.enDirectionTypeNone);
                        Status("Подключены к базе параметров", true, false);
                    }
                    PauseMs(500);
                    #endregion
                    #region "Проверяем отклик"
                    Message("Определение модели и серийного номера", true, enDirectionType_t.enDirectionTypeNone);
                    Status("Определение модели и серийного номера", true, false);

                    // Up to three attempts of 5000 ticks each; any non-empty text ends the loop,
                    // including a partial buffer returned on timeout.
                    Message("?3", true, enDirectionType_t.enDirectionTypeOut);
                    strAnswer = "";
                    i = 0;
                    while (i < 3 && strAnswer.Length == 0)
                    {
                        Flush();
                        //если на передачу нет таймаута - уходим
                        if (!SendToRemote("?3\x1B", 200)) return false;
                        PauseMs(300);

                        strAnswer = ReadUtf8To("IMEI", 5000);
                        i++;
                    }
                    PauseMs(300);
                    // Clears the identity reply so it cannot match the searches of the first
                    // parameter command.
                    Flush();
                    // Both "RALLATRO" and "IMEI" must be present, so a partial reply taken from the
                    // timeout path fails here rather than being parsed.
                    if (strAnswer.IndexOf("RALLATRO") >= 0 && strAnswer.IndexOf("IMEI") >= 0)
                    {
                        // After splitting, the code takes field 0 as the model, field 1 as the
                        // serial number and field 3 as the firmware version. A reply with fewer
                        // than four fields throws, the exception is caught and reported below, and
                        // the method returns false.
                        string[] strSplitted = strAnswer.Split(new string[] { "\r\n", " #", " (", " version ", "IMEI", " (C) RALLATRO", ": ", "\"", "+S/N" }, StringSplitOptions.RemoveEmptyEntries);
                        if (strSplitted.Length > 0)
                        {
                            List<ControllerParameter> parametersList = new List<ControllerParameter>();

                            ControllerParameter paramModel;
                            ControllerParameter paramSoftVersion;
                            ControllerParameter paramSerialNumber;
                            // The model and firmware fields are also kept in fields of this
                            // instance.
                            m_strConnectedModel = strSplitted[0];
                            m_strConnectedModelSW = strSplitted[3];
                            paramModel = new ControllerParameter("Model");
                            paramSoftVersion = new ControllerParameter("SoftVersion");
                            paramSerialNumber = new ControllerParameter("SerialNumber");

                            paramModel.ParameterAsString = m_strConnectedModel;
                            paramSoftVersion.ParameterAsString = m_strConnectedModelSW;
                            paramSerialNumber.ParameterAsString = strSplitted[1];

                            parametersList.Add(paramModel);
                            parametersList.Add(paramSoftVersion);
                            parametersList.Add(paramSerialNumber);

                            // DeviceInfo carries three new parameters named Model, SoftVersion and
                            // SerialNumber.
                            RiseConnectionEvent(Connections.ConnectionEvents.enConnectionState_t.DeviceInfo, parametersList);

                            result = true;
                        }
                    }
                    else
                    {
                        Message("Сбой подключения к базе параметров", true, enDirectionType_t.enDirectionTypeNone);
                        Status("Сбой подключения к базе параметров", false, false);
                        return false;
                    }
                    #endregion
                }
                catch
                {
                    // Any exception inside the try, including the one from a short reply or one
                    // thrown by a DeviceInfo subscriber, ends up here with result still false.
                    Message("Сбой подключения к базе параметров", true, enDirectionType_t.enDirectionTypeNone);
                    Status("Сбой подключения к базе параметров", false, false);
                }
            }
            #endregion
            // Also reached with false when no poll connection of the required type was found.
            return result;
        }
        #endregion
    }

}
