/*
 * Drives an AT modem on a local serial port to dial a remote controller, then reads and writes the
 * controller's parameters over that call. OpenAuto or serialOpenManual fills settingsQueue,
 * FindModem opens the port with each queued setting in turn until the modem answers OK, and
 * ConnectToRemote dials, performs a text handshake and reads model, software version and serial
 * number. Only when all of that succeeds is m_bConnectedState set, and GetParameters and
 * SetParameters refuse to work without it. Every exchange is a blocking polling loop (ReadTo,
 * ReadUtf8To, PauseMs) that calls doEvent while it waits. Progress goes out through messageEvent
 * and statusEvent, connection states through RiseConnectionEvent, and serialClose drops the call
 * and closes the port.
 */
using System;
using System.IO.Ports;
using System.Threading;

using System.Collections.Generic;
using System.Text;
using static RallatroGsmConfigurator.Connections;
using System.Timers;

namespace RallatroGsmConfigurator
{
    public partial class RemoteModemConnection : ConnectionEvents
    {
        /// <summary>
        /// One candidate line configuration for FindModem, queued in settingsQueue and consumed in
        /// order. Callers use it to describe the port settings they want.
        /// </summary>
        public struct LocalPortSettings
        {
            public int BoudRate;
            public int DataBits;
            public Parity Parity;
            /// <summary>
            /// Kept as an integer count rather than the StopBits enum; FindModem maps 1 to
            /// StopBits.One and every other value to StopBits.Two, so 0 or 3 silently become two
            /// stop bits.
            /// </summary>
            public int StopBits;
            public bool DtrEnable;
            public bool RtsEnable;
            /// <summary>
            /// FindModem always opens the port with Handshake.None, RtsEnable and DtrEnable set to
            /// true, and uses this field only to print RTS:ON or RTS:OFF in the progress text;
            /// SetParameters reads RtsEnable and DtrEnable from the parameter's own copy for its
            /// message and command.
            /// </summary>
            public Handshake Handshake;
            /// <summary>
            /// Passed to ReadTo as its loop count; each iteration sleeps at least 1 ms and pumps
            /// doEvent, so 150 means at least roughly 150 ms of waiting for "OK", usually more.
            /// </summary>
            public int Timeout;
            public LocalPortSettings(int _BoudRate, int _DataBits, Parity _Parity, int _StopBits, bool _DtrEnable, bool _RtsEnable, Handshake _Handshake, int _Timeout)
            {
                BoudRate = _BoudRate;
                DataBits = _DataBits;
                Parity = _Parity;
                StopBits = _StopBits;
                DtrEnable = _DtrEnable;
                RtsEnable = _RtsEnable;
                Handshake = _Handshake;
                Timeout = _Timeout;
            }
        }


        /// <summary>
        /// Single port object reused for every open/close cycle; FindModem changes its line
        /// settings between attempts while it is closed and leaves it open on the setting that
        /// answered.
        /// </summary>
        private SerialPort m_serialPort;
        /// <summary>
        /// Shared result buffer of ReadTo and ReadUtf8To; each call overwrites it, so the returned
        /// string must be used before the next read.
        /// </summary>
        private string m_strReadedFromSerial;

        /// <summary>
        /// Filled by ConnectToRemote from the device-information reply, together with
        /// m_strConnectedModelSW below.
        /// </summary>
        private string m_strConnectedModel;
        private string m_strConnectedModelSW;
        private string m_remotePhoneNumber;
        /// <summary>
        /// Work list for FindModem, which dequeues until empty or until the modem answers; callers
        /// clear it before enqueueing so earlier leftovers are never tried.
        /// </summary>
        private Queue<LocalPortSettings> settingsQueue = new Queue<LocalPortSettings>();
        private byte[] m_byteArrayWaitTo = new byte[0];
        /// <summary>
        /// Reset to empty by Flush before each command exchange.
        /// </summary>
        private byte[] m_byteArrayReadBuffer = new byte[0];
        private System.Timers.Timer m_timerReadTimeout;
        /// <summary>
        /// True only after the modem answered, the call connected and the device information was
        /// parsed; serialClose clears it before hanging up.
        /// </summary>
        private bool m_bConnectedState = false;


        public event MessageEventHandler messageEvent;
        public event StatusEventHandler statusEvent;
        /// <summary>
        /// ReadTo and ReadUtf8To invoke this handler without a null check, so a subscriber must be
        /// attached before any open or exchange or those loops throw NullReferenceException;
        /// PauseMs checks for null.
        /// </summary>
        public event DoEventHandler doEvent;

        /// <summary>
        /// Creates the port and timer unopened; the port name and line settings are set later by
        /// the open methods.
        /// </summary>
        public RemoteModemConnection()
        {
            this.m_serialPort = new SerialPort();
            this.m_timerReadTimeout = new System.Timers.Timer();
            this.RiseConnectionEvent(enConnectionState_t.Created, null);
        }
        /// <summary>
        /// When the object is finalized, closes a port that is still open and reports Destroyed;
        /// serialClose is the explicit way to hang up first.
        /// </summary>
        ~RemoteModemConnection()
        {
            if ((this.m_serialPort != null) && (this.m_serialPort.IsOpen == true))
            {
                this.m_serialPort.Close();
            }
            this.RiseConnectionEvent(enConnectionState_t.Destroyed, null);
        }

        /// <summary>
        /// Reflects only the serial port; the port can be open while IsConnected is false, for
        /// example after the modem answered but dialling failed.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this.m_serialPort.IsOpen;
            }
        }
        public bool IsConnected
        {
            get
            {
                return this.m_bConnectedState;
            }
        }


        public string Name
        {
            get
            {
                return this.m_serialPort.PortName;
            }
        }

        /// <summary>
        /// Returns the system's current serial port names, the same list the open methods check the
        /// requested name against.
        /// </summary>
        public static string[] serialEnumeratePorts()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// Метод ищет подключенный модем, перебирая набор настроек порта
        /// (скорость, биты данных, четность, стоп-биты, управление потоком),
        /// после чего вызывает ConnectToRemote для соединения с удаленным устройством
        /// </summary>
        public bool OpenAuto(string strPortName, string remotePhoneNumber)
        {
            // Список доступных портов
            string[] strPortList = SerialPort.GetPortNames();

            // Proceeds only when the requested name, upper-cased, equals an enumerated name;
            // "com3" matches "COM3", but a name absent from the list returns false without any
            // event.
            foreach (String port in strPortList)
            {
                if (port == strPortName.ToUpper())
                {
                    try
                    {
                        if (this.m_serialPort.IsOpen == true)
                        {
                            this.m_serialPort.Close();
                        }

                        this.m_remotePhoneNumber = remotePhoneNumber;
                        // The original spelling is assigned, not the upper-cased form used for the
                        // match.
                        this.m_serialPort.PortName = strPortName;
                        //?? Закрыли порт
                        this.RiseConnectionEvent(ConnectionEvents.enConnectionState_t.Start, null);
                        // Clearing first guarantees FindModem walks only the list built below,
                        // starting from the first entry.
                        settingsQueue.Clear();

                        this.Message("Поиск подключенного модема на различных скоростях обмена", true, enDirectionType_t.enDirectionTypeNone);

                        // Tried strictly in this order, and the first setting that gets "OK" wins.
                        // The last field is the OK wait, scaled to the speed: 100 or 150 at 9600
                        // and above, 300 at 2400 and 4800, 600 at 1200 and 1000 at 600 baud.
                        settingsQueue.Enqueue(new LocalPortSettings(9600, 8, Parity.None, 1, true, true, Handshake.None, 150));
                        settingsQueue.Enqueue(new LocalPortSettings(115200, 8, Parity.None, 1, true, true, Handshake.None, 100));
                        settingsQueue.Enqueue(new LocalPortSettings(115200, 8, Parity.None, 1, true, true, Handshake.RequestToSend, 100));
                        settingsQueue.Enqueue(new LocalPortSettings(9600, 8, Parity.None, 1, true, true, Handshake.RequestToSend, 150));
                        settingsQueue.Enqueue(new LocalPortSettings(19200, 8, Parity.None, 1, true, true, Handshake.None, 150));
                        settingsQueue.Enqueue(new LocalPortSettings(19200, 8, Parity.None, 2, true, true, Handshake.None, 150));
                        settingsQueue.Enqueue(new LocalPortSettings(19200, 8, Parity.Odd, 1, true, true, Handshake.None, 150));
                        settingsQueue.Enqueue(new LocalPortSettings(19200, 8, Parity.Even, 1, true, true, Handshake.None, 100));
                        settingsQueue.Enqueue(new LocalPortSettings(38400, 8, Parity.None, 1, true, true, Handshake.None, 100));
                        settingsQueue.Enqueue(new LocalPortSettings(38400, 8, Parity.Odd, 1, true, true, Handshake.None, 100));
                        settingsQueue.Enqueue(new LocalPortSettings(38400, 8, Parity.Even, 1, true, true, Handshake.None, 100));
                        settingsQueue.Enqueue(new LocalPortSettings(57600, 8, Parity.None, 1, true, true, Handshake.None, 100));
                        settingsQueue.Enqueue(new LocalPortSettings(9600, 8, Parity.None, 2, true, true, Handshake.None, 150));
                        settingsQueue.Enqueue(new LocalPortSettings(9600, 8, Parity.None, 2, true, true, Handshake.RequestToSend, 150));
                        settingsQueue.Enqueue(new LocalPortSettings(9600, 8, Parity.Odd, 1, true, true, Handshake.None, 150));
                        settingsQueue.Enqueue(new LocalPortSettings(9600, 7, Parity.Even, 1, true, true, Handshake.None, 150));
                        settingsQueue.Enqueue(new LocalPortSettings(2400, 8, Parity.Even, 1, true, true, Handshake.None, 300));
                        settingsQueue.Enqueue(new LocalPortSettings(2400, 8, Parity.None, 1, true, true, Handshake.None, 300));
                        settingsQueue.Enqueue(new LocalPortSettings(2400, 8, Parity.None, 2, true, true, Handshake.None, 300));
                        settingsQueue.Enqueue(new LocalPortSettings(2400, 8, Parity.Odd, 1, true, true, Handshake.None, 300));
                        settingsQueue.Enqueue(new LocalPortSettings(1200, 8, Parity.None, 1, true, true, Handshake.None, 600));
                        settingsQueue.Enqueue(new LocalPortSettings(1200, 8, Parity.None, 2, true, true, Handshake.None, 600));
                        settingsQueue.Enqueue(new LocalPortSettings(1200, 8, Parity.Odd, 1, true, true, Handshake.None, 600));
                        settingsQueue.Enqueue(new LocalPortSettings(4800, 8, Parity.Even, 1, true, true, Handshake.None, 300));
                        settingsQueue.Enqueue(new LocalPortSettings(4800, 8, Parity.None, 1, true, true, Handshake.None, 300));
                        settingsQueue.Enqueue(new LocalPortSettings(4800, 8, Parity.None, 2, true, true, Handshake.None, 300));
                        settingsQueue.Enqueue(new LocalPortSettings(4800, 8, Parity.Odd, 1, true, true, Handshake.None, 300));
                        settingsQueue.Enqueue(new LocalPortSettings(4800, 7, Parity.None, 2, true, true, Handshake.None, 300));
                        settingsQueue.Enqueue(new LocalPortSettings(600, 8, Parity.None, 1, true, true, Handshake.None, 1000));

                        // FindModem leaves the port open on success; if ConnectToRemote then fails
                        // the port stays open with m_bConnectedState false, and serialClose is
                        // what closes it.
                        if (FindModem() == true)
                        {
                            //?? Нашли модем
                            this.m_bConnectedState = this.ConnectToRemote();
                            if (this.m_bConnectedState == true)
                            {
                                this.RiseConnectionEvent(ConnectionEvents.enConnectionState_t.Established, null);
                                return true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Reached when the name was not found, the modem never answered, the call failed, or
            // any exception was thrown, since the empty catch swallows everything.
            return false;
        }


        /// <summary>
        /// Метод открывает последовательный порт для работы
        /// с заданными скоростью, битами данных, четностью, стоп-битами и управлением потоком
        /// </summary>
        public bool serialOpenManual(string strPortName, string remotePhoneNumber, int iBoudRate, int iDataBits, Parity enParity, StopBits enStopBits, bool bRtsEnable)
        {
            // Список доступных портов
            string[] strPortList = SerialPort.GetPortNames();

            foreach (String port in strPortList)
            {
                // Same name check as OpenAuto: the requested name is upper-cased and compared
                // against the enumerated list.
                if (port == strPortName.ToUpper())
                {
                    try
                    {
                        if (this.m_serialPort.IsOpen == true)
                        {
                            this.m_serialPort.Close();
                        }

                        this.m_remotePhoneNumber = remotePhoneNumber;
                        this.m_serialPort.PortName = strPortName;
                        //?? Закрыли порт
                        this.RiseConnectionEvent(ConnectionEvents.enConnectionState_t.Start, null);
                        settingsQueue.Clear();

                        this.Message("Поиск подключенного контроллера на фиксированной скорости обмена", true, enDirectionType_t.enDirectionTypeNone);

                        // Builds the single setting FindModem will try; unlike OpenAuto there is
                        // no fallback list.
                        LocalPortSettings SettingToTry = new LocalPortSettings();
                        SettingToTry.BoudRate = iBoudRate;
                        SettingToTry.DataBits = iDataBits;
                        SettingToTry.Parity = enParity;
                        // Any StopBits value other than One, including OnePointFive, is recorded
                        // as 2.
                        SettingToTry.StopBits = (enStopBits == StopBits.One ? 1 : 2);
                        SettingToTry.DtrEnable = true;
                        SettingToTry.RtsEnable = true;
                        // The RTS choice only changes the Handshake field, which FindModem shows
                        // in its progress line but does not apply to the port.
                        SettingToTry.Handshake = (bRtsEnable == true ? Handshake.RequestToSend : Handshake.None);
                        // A 3000-iteration wait for "OK", much longer than any OpenAuto entry.
                        SettingToTry.Timeout = 3000;

                        this.m_bConnectedState = false;

                        // The bound allows exactly one pass; the setting is enqueued inside the
                        // loop because FindModem empties the queue on every call.
                        for (int i = 0; (i < 1) && (this.m_bConnectedState == false); i++)
                        {
                            settingsQueue.Enqueue(SettingToTry);
                            if (FindModem() == true)
                            {
                                //?? Нашли контроллер
                                this.m_bConnectedState = this.ConnectToRemote();
                                if (this.m_bConnectedState == true)
                                {
                                    this.RiseConnectionEvent(ConnectionEvents.enConnectionState_t.Established, null);
                                    return true;
                                }
                            }
                            // Reached only after a failed attempt, since success returns above; it
                            // adds one second, in 20 ms slices that pump doEvent, before the
                            // method returns false.
                            this.PauseMs(1000);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Закрытие последовательного порта
        /// </summary>
        public void serialClose()
        {
            // The hang-up sequence runs only for an established call; otherwise the method just
            // closes the port and reports Closed.
            if (this.m_bConnectedState == true)
            {
                m_bConnectedState = false;

                // Переходим в командный режим для отрыва GSM
                Message("Разрываем соединение c контроллером", true, enDirectionType_t.enDirectionTypeNone);
                Status("Разрываем соединение c контроллером", true, false);
                // The one-second silences before and after "+++" are the guard times the Hayes
                // escape sequence requires, so the modem treats the three characters as a
                // command-mode request and not as data.
                PauseMs(1000);
                Message("+++", true, enDirectionType_t.enDirectionTypeOut);
                // Written with Write, not WriteLine, because any trailing newline would break the
                // bare escape sequence.
                m_serialPort.Write("+++"); // Переход в командный режим
                PauseMs(1000);
                // ReadTo returns an empty string when "OK" never arrives, so the else branch
                // reports no answer and the hang-up is still attempted.
                String strReadedFromSerial = this.ReadTo("OK", 3000);
                if (strReadedFromSerial.IndexOf("OK") >= 0)
                {
                    Message(strReadedFromSerial, true, enDirectionType_t.enDirectionTypeIn);
                }
                else
                {
                    Message("Ответ не получен", true, enDirectionType_t.enDirectionTypeNone);
                }

                // ATH0 hangs up the line once the modem is in command mode; its OK reply is only
                // logged and a missing reply does not stop the close.
                m_serialPort.WriteLine("ATH0"); // Разрыв соединения 
                Message("ATH0", true, enDirectionType_t.enDirectionTypeOut);
                strReadedFromSerial = this.ReadTo("OK", 3000);
                if (strReadedFromSerial.IndexOf("OK") >= 0)
                {
                    Message(strReadedFromSerial, true, enDirectionType_t.enDirectionTypeIn);
                }
                else
                {
                    Message("Ответ не получен", true, enDirectionType_t.enDirectionTypeNone);
                }

                Message("Соединение c контроллером разорвано", true, enDirectionType_t.enDirectionTypeNone);
                Status("Соединение c контроллером разорвано", false, false);
                PauseMs(500);
                RiseConnectionEvent(ConnectionEvents.enConnectionState_t.Disconnected, null);
            }

            // The port is closed and Closed reported in every case, whether or not a call was
            // active.
            if (this.m_serialPort.IsOpen == true)
            {
                this.m_serialPort.Close();
            }
            RiseConnectionEvent(ConnectionEvents.enConnectionState_t.Closed, null);
        }

        /// <summary>
        /// Метод выполняет запрос параметра к модулю:
        /// отсылает запрос и разбирает ответ
        /// </summary>
        public bool GetParameters(List<ControllerParameter> parametersList, string Password)
        {
            // The parameters are only queried while a call is established; otherwise the method
            // reports ErrorRecieveParameters and returns false without touching the port.
            if (this.m_bConnectedState == true)
            {
                {
                    try
                    {
                        Message("Запрос параметров", true, enDirectionType_t.enDirectionTypeNone);
                        Status("Запрос параметров", true, false);
                        String strCommand;
                        String strAnswer;
                        int iFound;
                        foreach (ControllerParameter param in parametersList)
                        {
                            strCommand = "";
                            param.ErrorWhileProcess = false;
                            // Picks the command text by action code: a plain parameter becomes
                            // "password;Name=?", and the port and base-station queries become the
                            // fixed codes "?1", "?2" and "?6" without the password. An action code
                            // not listed here leaves the command empty and is skipped by the send
                            // branches below.
                            if (param.enActionCode == ControllerParameter.enActionCode_t.None)
                            {
                                strCommand += string.Format("{0};{1}=?", Password, param.Name);
                            }
                            else if (param.enActionCode == ControllerParameter.enActionCode_t.GetPort1Speed)
                            {
                                strCommand += "?1";
                            }
                            else if (param.enActionCode == ControllerParameter.enActionCode_t.GetPort2Speed)
                            {
                                strCommand += "?2";
                            }
                            else if (param.enActionCode == ControllerParameter.enActionCode_t.GetGsmBaseStationList)
                            {
                                strCommand += "?6";
                            }


                            // The log line is written before the ESC terminator is appended, so
                            // the log shows the command without it.
                            Message(strCommand, true, enDirectionType_t.enDirectionTypeOut);
                            // ESC (code 27) ends every command sent to the controller.
                            strCommand += (char)(27); // escape character
                            strAnswer = "";
                            iFound = 0;


                            if (param.enActionCode == ControllerParameter.enActionCode_t.None)
                            {
                                // Flush together with ReadExisting drops any already-received
                                // text, so the name match below cannot hit a stale earlier reply.
                                Flush();
                                m_serialPort.ReadExisting();
                                m_serialPort.WriteLine(strCommand);

                                // Waits for the echoed parameter name. On timeout ReadUtf8To still
                                // returns whatever bytes arrived rather than an empty string, and
                                // the 300 ms pause that follows collects the tail of the reply.
                                strAnswer = ReadUtf8To(param.Name, 7000);
                                this.PauseMs(300);
                                strAnswer += m_serialPort.ReadExisting();
                                // A reply containing "?" is treated as failure; ReadUtf8To also
                                // turns any character not representable in windows-1251 into "?",
                                // so such a reply is rejected here too.
                                if ((strAnswer.Length > 0) && (strAnswer.IndexOf("?") < 0))
                                {
                                    Message(strAnswer, true, enDirectionType_t.enDirectionTypeIn);
                                    iFound = strAnswer.IndexOf('=');
                                    // Requires "=" past position 0 so that a parameter name
                                    // precedes it. Everything after the first "=" is taken as the
                                    // value; a reply without it is marked as an error.
                                    if (iFound > 0)
                                    {
                                        strAnswer = strAnswer.Substring(iFound + 1);
                                        // Strips a single trailing ESC. For example, "Name=123"
                                        // followed by ESC becomes "123"; if anything arrives after
                                        // the ESC, such as a line break, the ESC stays in the
                                        // stored value.
                                        if (strAnswer.EndsWith("\x1B"))
                                        {
                                            strAnswer = strAnswer.Substring(0, strAnswer.Length - 1);
                                        }
                                        param.ParameterAsString = strAnswer;
                                    }
                                    else param.ErrorWhileProcess = true;
                                }
                                else
                                {
                                    param.ErrorWhileProcess = true;
                                }
                            }
                            else if (param.enActionCode == ControllerParameter.enActionCode_t.GetGsmBaseStationList)
                            {
                                // The base-station list uses the same stale-input drop and
                                // WriteLine framing as the plain query.
                                Flush();
                                m_serialPort.ReadExisting();
                                m_serialPort.WriteLine(strCommand);

                                // Waits for the Cyrillic marker that the code expects near the end
                                // of the station list. The whole received text, minus a trailing
                                // ESC, becomes the value, and it is accepted whenever anything at
                                // all arrived.
                                strAnswer = ReadUtf8To("ОЦЕНКА", 7000);
                                this.PauseMs(300);
                                strAnswer += m_serialPort.ReadExisting();
                                if (strAnswer.Length > 0)
                                {
                                    Message(strAnswer, true, enDirectionType_t.enDirectionTypeIn);
                                    if (strAnswer.EndsWith("\x1B"))
                                    {
                                        strAnswer = strAnswer.Substring(0, strAnswer.Length - 1);
                                    }
                                    param.ParameterAsString = strAnswer;
                                }
                                else
                                {
                                    param.ErrorWhileProcess = true;
                                }
                            }
                            else if ((param.enActionCode == ControllerParameter.enActionCode_t.GetPort1Speed) ||
                                    (param.enActionCode == ControllerParameter.enActionCode_t.GetPort2Speed))
                            {
                                // Preset to failure and cleared only when the reply parses into at
                                // least 16 tokens, so a short or garbled port report stays marked
                                // as an error.
                                param.ErrorWhileProcess = true;
                                PauseMs(100);
                                Flush();
                                PauseMs(100);
                                m_serialPort.ReadExisting();
                                PauseMs(200);
                                // Unlike the other queries, this one is sent with Write, so no
                                // newline follows the ESC.
                                m_serialPort.Write(strCommand);

                                // The reply itself ends with ESC, which is both the wait marker
                                // here and one of the split tokens below.
                                strAnswer = ReadUtf8To("\x1B", 7000);
                                if (strAnswer.Length > 0)
                                {
                                    Message(strAnswer, true, enDirectionType_t.enDirectionTypeIn);
                                    // The split tokens reduce the port report to alternating
                                    // label/value pieces. The value indexes used below (3, 5, 7,
                                    // 9, 11, 13, 15, 17) depend on the exact wording of the
                                    // controller's reply.
                                    String[] resultStrings = strAnswer.Split(new string[] { "\r\n", " #", ": ", "COM", "\x1B" }, StringSplitOptions.RemoveEmptyEntries);
                                    // An 18-token reply yields eight comma-separated fields; a
                                    // reply with 16 or 17 tokens yields seven, with the last flag
                                    // fixed to 0.
                                    if (resultStrings.Length >= 18)
                                    {
                                        String strParameters = "";
                                        strParameters += resultStrings[3];
                                        strParameters += ",";
                                        // Token 5 becomes 0 when it is the "off" word or "000",
                                        // and 1 for any other text.
                                        strParameters += (((resultStrings[5] == "ВЫКЛ.") || (resultStrings[5] == "000")) ? "0" : "1");
                                        strParameters += ",";
                                        strParameters += resultStrings[7];
                                        strParameters += ",";
                                        strParameters += resultStrings[9];
                                        strParameters += ",";
                                        // Reduces token 11 to a single parity letter. Each letter
                                        // must appear after position 0: for example "8E1" gives E,
                                        // while "8N1" matches none of O, E, M or S and falls
                                        // through to N. The first match in the order O, E, M, S
                                        // wins.
                                        if (resultStrings[11].IndexOf("O") > 0) strParameters += "O";
                                        else if (resultStrings[11].IndexOf("E") > 0) strParameters += "E";
                                        else if (resultStrings[11].IndexOf("M") > 0) strParameters += "M";
                                        else if (resultStrings[11].IndexOf("S") > 0) strParameters += "S";
                                        else strParameters += "N";
                                        strParameters += ",";
                                        strParameters += resultStrings[13];
                                        strParameters += ",";
                                        // Tokens 15 and 17 become 0 only on an exact match with
                                        // their fixed Cyrillic words; any other text, including
                                        // the same word with different spacing, becomes 1.
                                        if (resultStrings[15] == "НЕ ИСП.") strParameters += "0,";
                                        else strParameters += "1,";
                                        if (resultStrings[17] == "ОТКЛ.") strParameters += "0";
                                        else strParameters += "1";
                                        param.ParameterAsString = strParameters;
                                        param.ErrorWhileProcess = false;
                                    }
                                    else if (resultStrings.Length >= 16)
                                    {
                                        // Same mapping as the 18-token case, for replies that stop
                                        // before token 17.
                                        String strParameters = "";
                                        strParameters += resultStrings[3];
                                        strParameters += ",";
                                        strParameters += (((resultStrings[5] == "ВЫКЛ.") || (resultStrings[5] == "000")) ? "0" : "1");
                                        strParameters += ",";
                                        strParameters += resultStrings[7];
                                        strParameters += ",";
                                        strParameters += resultStrings[9];
                                        strParameters += ",";
                                        if (resultStrings[11].IndexOf("O") > 0) strParameters += "O";
                                        else if (resultStrings[11].IndexOf("E") > 0) strParameters += "E";
                                        else if (resultStrings[11].IndexOf("M") > 0) strParameters += "M";
                                        else if (resultStrings[11].IndexOf("S") > 0) strParameters += "S";
                                        else strParameters += "N";
                                        strParameters += ",";
                                        strParameters += resultStrings[13];
                                        strParameters += ",";
                                        if (resultStrings[15] == "НЕ ИСП.") strParameters += "0,";
                                        else strParameters += "1,";
                                        // Fills the eighth field with 0 so that both branches
                                        // produce the same eight-field layout.
                                        strParameters += "0";
                                        param.ParameterAsString = strParameters;
                                        param.ErrorWhileProcess = false;
                                    }
                                }
                            }
                        }

                        // Counts every parameter whose ErrorWhileProcess is false, including any
                        // that were not sent because their action code had no branch above.
                        int iSuccessAddParamCount = 0;
                        foreach (ControllerParameter param in parametersList)
                        {
                            if (param.ErrorWhileProcess == false)
                            {
                                iSuccessAddParamCount++;
                            }
                        }
                        Message(string.Format("Получено {0} параметров", iSuccessAddParamCount), true, enDirectionType_t.enDirectionTypeNone);
                        // With an empty list the count is 0 and equals the list size, so an empty
                        // request reports that the parameters were read.
                        if (iSuccessAddParamCount == parametersList.Count)
                        {
                            Status("Параметры считаны", false, false);
                        }
                        else if ((iSuccessAddParamCount > 0) && (iSuccessAddParamCount < parametersList.Count))
                        {
                            Status("Параметры считаны не все параметры", false, false);
                        }
                        else
                        {
                            Status("Параметры не считаны", false, false);
                        }
                        // Both full and partial success raise RecievedParameters with the whole
                        // list and return true; callers must inspect ErrorWhileProcess on each
                        // entry to find the failures.
                        this.RiseConnectionEvent(ConnectionEvents.enConnectionState_t.RecievedParameters, parametersList);
                        return true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Reached when there is no established call or when any exception was thrown during
            // the exchange.
            this.RiseConnectionEvent(ConnectionEvents.enConnectionState_t.ErrorRecieveParameters, null);
            Status("Сбой получения параметров", false, false);
            return false;
        }

        /// <summary>
        /// Метод выполняет установку параметра в модуль:
        /// отсылает запрос, разбирает ответ и проверяет правильность ввода
        /// возвращает false в случае какой либо ошибки
        /// </summary>
        public bool SetParameters(List<ControllerParameter> parametersList, string Password)
        {
            // A closed port returns false with only a log message and no connection event, unlike
            // the not-connected case below.
            if (this.m_serialPort.IsOpen == false)
            {
                Message("*** PortClosed = 0", false, enDirectionType_t.enDirectionTypeNone);
                return false;
            }
            // Parameters are written only during an established call; otherwise
            // ErrorSendParameters is raised.
            if (this.m_bConnectedState == true)
            {
                List<ControllerParameter> errorList = new List<ControllerParameter>();
                Message("Запись параметров", true, enDirectionType_t.enDirectionTypeNone);
                Status("Запись параметров", true, false);
                string strCommand;
                String strAnswer = "AT";
                String[] strAnswerSplit;

                // Drops stale input once before the loop; each command drops it again with its own
                // Flush.
                m_serialPort.ReadExisting();
                Flush();
                foreach (ControllerParameter p in parametersList)
                {
                    if (p.enActionCode == ControllerParameter.enActionCode_t.None)
                    {
                        // Builds "password;Name=value" followed by ESC. An empty value is sent as
                        // two double-quote characters, so the controller receives an explicit
                        // empty string rather than "Name=" with nothing after it.
                        strCommand = string.Format("{0};{1}={2}{3}", Password, p.Name, (p.ParameterAsString == "") ? "\"\"" : p.ParameterAsString, (char)27);
                        Message(strCommand, true, enDirectionType_t.enDirectionTypeOut);
                        Flush();
                        PauseMs(100);
                        // Write sends the ESC-terminated command with no newline.
                        m_serialPort.Write(strCommand);
                        // Waits up to 7000 iterations for the parameter name in the reply.
                        strAnswer = ReadUtf8To(p.Name, 7000);
                        // An empty result gets one more chance: after a one-second pause, whatever
                        // is in the input buffer is taken.
                        if (strAnswer.Length == 0)
                        {
                            PauseMs(1000);
                            strAnswer += m_serialPort.ReadExisting();
                            Message("*** AnswerLen = 0", false, enDirectionType_t.enDirectionTypeNone);
                        }
                        Message(strAnswer, true, enDirectionType_t.enDirectionTypeIn);


                        // Any non-empty reply without a CRLF-framed ERROR counts as accepted. Only
                        // the else branch, for an empty or ERROR reply, adds entries to errorList.
                        if ((strAnswer.Length > 0) && (strAnswer.IndexOf("\r\nERROR\r\n") < 0)) // внятный ответ пришел !
                        {
                            strAnswerSplit = strAnswer.Split(new char[] { '=' });
                            // strAnswerSplit[0] - с именем параметра
                            // если одно - то подтверждение к записи, иначе - ошибка
                            if (strAnswerSplit.Length > 0)
                            {
                                ControllerParameter resultParameter = new ControllerParameter(strAnswerSplit[0], strAnswerSplit.Length == 1 ? "" : strAnswerSplit[1]);
                            }
                        }
                        else
                        {
                            // The failure entry carries only the parameter's name; the value and
                            // other fields of the original parameter are not copied into
                            // errorList.
                            ControllerParameter resultParameter = new ControllerParameter(p.Name);
                            resultParameter.ErrorWhileProcess = true;
                            errorList.Add(resultParameter);
                        }
                    }


                    else if ((p.enActionCode == ControllerParameter.enActionCode_t.ChangePort1Speed) ||
                            (p.enActionCode == ControllerParameter.enActionCode_t.ChangePort2Speed))
                    {
                        Message(string.Format("Установка новых параметров порта COM{6}: {0},{1},{2},{3}, Упр. потоком:{4}, Исп. DTR:{5}",
                            p.localPortSettings.BoudRate,
                            p.localPortSettings.DataBits,
                            p.localPortSettings.Parity.ToString(),
                            p.localPortSettings.StopBits,
                            p.localPortSettings.RtsEnable ? "Вкл." : "Откл.",
                            p.localPortSettings.DtrEnable ? "Вкл." : "Откл.",
                            (p.enActionCode == ControllerParameter.enActionCode_t.ChangePort1Speed) ? "1" : "2"), true, enDirectionType_t.enDirectionTypeNone);
                        // Produces "password;DT@d;USn@speed" followed by ESC, where d is 1 or 0
                        // from DtrEnable, n is the port number and speed is ParameterAsInt. For
                        // example, with password "P", DTR on, port 1 and 9600 it sends
                        // "P;DT@1;US1@9600" plus ESC.
                        strCommand = string.Format("{0};DT@{1};US{3}@{2}{4}", Password,
                                                    p.localPortSettings.DtrEnable ? "1" : "0",
                                                    p.ParameterAsInt,
                                                    (p.enActionCode == ControllerParameter.enActionCode_t.ChangePort1Speed) ? "1" : "2",
                                                    (char)27);
                        Message(strCommand, true, enDirectionType_t.enDirectionTypeOut);
                        Flush();
                        PauseMs(100);
                        m_serialPort.Write(strCommand);
                        // Waits for "=" in the reply, then pauses 300 ms to collect the rest.
                        strAnswer = ReadUtf8To("=", 7000);
                        this.PauseMs(300);
                        strAnswer += m_serialPort.ReadExisting();

                        if (strAnswer.Length == 0)
                        {
                            PauseMs(1000);
                            strAnswer += m_serialPort.ReadExisting();
                        }
                        Message(strAnswer, true, enDirectionType_t.enDirectionTypeIn);

                        if (strAnswer.Length > 0) // внятный ответ пришел !
                        {
                            // Splitting on "DT: ", "US" and ": " must leave exactly three tokens
                            // for the confirmation message, which takes the port number from the
                            // middle token; any other non-empty reply is still treated as a
                            // success and only logged.
                            string[] sResultStrings = strAnswer.Split(new string[] { "DT: ", "US", ": " },
                                                                      StringSplitOptions.RemoveEmptyEntries);
                            if (sResultStrings.Length == 3)
                            {
                                Message(string.Format("Настройки порта COM{0} изменены", sResultStrings[1]), true, enDirectionType_t.enDirectionTypeNone);
                            }
                        }
                        else
                        {
                            Message(string.Format("Сбой установки скорости порта COM{0}", (p.enActionCode == ControllerParameter.enActionCode_t.ChangePort1Speed) ? "1" : "2"), true, enDirectionType_t.enDirectionTypeNone);
                            // ErrorSendParameters is raised here while the loop goes on, so a
                            // caller can see this event and then SendedParameters for the same
                            // call.
                            RiseConnectionEvent(ConnectionEvents.enConnectionState_t.ErrorSendParameters, null);
                            Status("Сбой записи параметров", false, false);
                            ControllerParameter resultParameter = new ControllerParameter(p.Name);
                            resultParameter.ErrorWhileProcess = true;
                            errorList.Add(resultParameter);
                        }

                    }


                    else if ((p.enActionCode == ControllerParameter.enActionCode_t.Restart))
                    {
                        // Restart entries are skipped, and any action code not handled above is
                        // skipped as well.
                        continue; // Если пришла команда рестарта, то пропускаем ее
                    }
                }

                // Reported as written and returns true even when errorList is not empty; the
                // failures are delivered only through the list passed with SendedParameters.
                Status("Параметры записаны", false, false);
                RiseConnectionEvent(ConnectionEvents.enConnectionState_t.SendedParameters, errorList);
                return true;
            }
            RiseConnectionEvent(ConnectionEvents.enConnectionState_t.ErrorSendParameters, null);
            Status("Сбой записи параметров", false, false);
            return false;
        }

        /// <summary>
        /// Метод очищает входной буфер данных усройства
        /// </summary>
        private void Flush()
        {
            // Clears the local read buffer field even when the port is closed.
            m_byteArrayReadBuffer = new byte[0];
            if ((this.m_serialPort != null) && (this.m_serialPort.IsOpen == true))
            {
                // Callers pair this with ReadExisting when they need to drop text that has already
                // been received.
                this.m_serialPort.BaseStream.Flush();
            }
        }

        /// <summary>
        /// Метод пытается подобрать настройки порта при которых модем отвечает на AT-команды,
        /// перебирая настройки из очереди settingsQueue
        /// </summary>
        /// <returns></returns>
        private bool FindModem()
        {
            // Returns true with the port left open on the first setting that answers; otherwise
            // the port is closed and Closed is raised.
            bool bIsFound = false;
            try
            {
                Status("Проверка подключенного модема", true, false);
                // Each pass consumes one setting, so on success the untried settings stay in the
                // queue until the next open clears it.
                while (settingsQueue.Count > 0)
                {
                    string sStringToDisplay;

                    LocalPortSettings currSettings = settingsQueue.Dequeue();
                    sStringToDisplay = string.Format("Проверка: {0},{1},{2},{3},RTS:{4} ", currSettings.BoudRate,
                                                                      currSettings.DataBits,
                                                                      currSettings.Parity.ToString(),
                                                                      currSettings.StopBits,
                                                                      currSettings.Handshake == Handshake.None ? "OFF" : "ON");
                    Message(sStringToDisplay, true, enDirectionType_t.enDirectionTypeNone);
                    Status(sStringToDisplay, false, true);

                    // The line settings are applied while the port is closed, since the port is
                    // closed at the end of every failed attempt.
                    m_serialPort.BaudRate = currSettings.BoudRate;
                    m_serialPort.DataBits = currSettings.DataBits;
                    m_serialPort.Parity = currSettings.Parity;
                    m_serialPort.StopBits = (currSettings.StopBits == 1) ? StopBits.One : StopBits.Two;
                    // Handshake is always forced to None, and RTS and DTR are always raised,
                    // whatever the queued setting holds.
                    m_serialPort.Handshake = Handshake.None;
                    m_serialPort.RtsEnable = true;
                    m_serialPort.DtrEnable = true;
                    // The inner try covers only the read, so an exception here, for example a port
                    // already in use, goes to the outer catch and abandons all remaining settings.
                    m_serialPort.Open();

                    // Blank lines are sent first and then a 200 ms pause, before the command line.
                    m_serialPort.WriteLine("\r\n\r\n");
                    PauseMs(200);
                    // ATE1 turns command echo on and ATQ0 turns result codes on, so a listening
                    // modem must reply with "OK". The later exchanges in ConnectToRemote run with
                    // echo on.
                    m_serialPort.WriteLine("\r\nATE1\r\nATQ0\r\n");
                    try
                    {
                        // ReadTo returns an empty string on timeout, so any non-empty result means
                        // "OK" was seen at the current settings.
                        sStringToDisplay = ReadTo("OK", currSettings.Timeout);
                        if (sStringToDisplay.Length > 0)
                        {
                            // Opened is raised before the extra 100 ms read that collects any text
                            // following "OK".
                            this.RiseConnectionEvent(ConnectionEvents.enConnectionState_t.Opened, null);
                            PauseMs(100);
                            sStringToDisplay += m_serialPort.ReadExisting();
                            Message("Получен отклик оборудования", true, enDirectionType_t.enDirectionTypeNone);
                            bIsFound = true;
                            return bIsFound;
                        }
                    }
                    catch
                    {
                        // iwillnotstopit !)
                    }
                    // Closing before the next attempt is required, because the line settings are
                    // changed on a closed port.
                    m_serialPort.Close();
                }
            }
            catch
            {
                // iwillnotstopit !)
                if ((m_serialPort != null) && (m_serialPort.IsOpen == true))
                {
                    m_serialPort.Close();
                }
            }
            // Reached only on failure; an empty queue at entry reports Closed without opening the
            // port.
            this.RiseConnectionEvent(ConnectionEvents.enConnectionState_t.Closed, null);
            return bIsFound;
        }

        /// <summary>
        /// Метод читает из порта данные пока не встретит заданные символы или не истечет 
        /// Timeout
        /// </summary>
        /// <returns></returns>
        private String ReadTo(string strToWait, int Timeout)
        {
            // Timeout counts loop passes, not milliseconds. Each pass pumps doEvent and sleeps at
            // least 1 ms, so the real wait is at least Timeout milliseconds and often longer.
            bool bWasFound = false;
            m_strReadedFromSerial = "";
            while (Timeout > 0)
            {
                Timeout--;
                doEvent();
                Thread.Sleep(1);
                // Text is accumulated and the whole buffer is searched on each pass, so a marker
                // split across two reads is still found.
                m_strReadedFromSerial += m_serialPort.ReadExisting();
                int iFound = m_strReadedFromSerial.IndexOf(strToWait);
                if (iFound >= 0)
                {
                    bWasFound = true;
                    break; // Нашли подстроку
                }
            }

            // On timeout everything read is discarded and an empty string is returned. On success
            // the result holds all text read so far, including any text after the marker that
            // arrived in the same chunk.
            if (bWasFound == false)
            {
                m_strReadedFromSerial = "";
            }

            return m_strReadedFromSerial;
        }

        /// <summary>
        /// Метод читает из порта в UTF8 данные пока не встретит заданные символы на 
        /// русском языке, или не истечет Timeout.
        /// </summary>
        /// <param name="strToWait"></param>
        /// <param name="Timeout"></param>
        /// <returns></returns>
        private String ReadUtf8To(string strToWait, int Timeout)
        {
            // Collects raw bytes and decodes the whole collection on every pass. Re-decoding from
            // the start means a multi-byte UTF-8 character split across two reads decodes
            // correctly once its last byte arrives.
            bool bWasFound = false;

            Encoding utf8 = Encoding.UTF8;
            // The received bytes are treated as UTF-8, converted to windows-1251 and decoded from
            // that. The net text equals a plain UTF-8 decode for Cyrillic and ASCII, while
            // characters outside windows-1251 become "?".
            Encoding wind1251 = Encoding.GetEncoding("windows-1251");

            byte[] bytesStart = new byte[0];
            byte[] bytesAll = new byte[0];
            byte[] unicodeBytes = new byte[0];
            byte[] bytesNow = new byte[0];
            string utf8String = "";


            // Same pass counting as ReadTo: Timeout passes of at least 1 ms each, and doEvent is
            // called every pass.
            while (Timeout > 0)
            {
                Timeout--;
                doEvent();
                Thread.Sleep(1);
                // Only passes that find pending bytes grow the collection and re-check the marker;
                // idle passes just spend the count.
                if (m_serialPort.BytesToRead > 0)
                {
                    bytesNow = new byte[m_serialPort.BytesToRead];
                    try
                    {
                        m_serialPort.Read(bytesNow, 0, bytesNow.Length);
                    }
                    catch
                    {
                        bytesNow = new byte[0];
                    }
                    if (bytesNow.Length > 0)
                    {
                        // Grows the collection by allocating a new array and copying, so each read
                        // costs time proportional to the whole reply received so far.
                        bytesAll = new byte[bytesStart.Length + bytesNow.Length];
                        bytesStart.CopyTo(bytesAll, 0);
                        bytesNow.CopyTo(bytesAll, bytesStart.Length);
                        bytesStart = bytesAll;
                    }
                    unicodeBytes = Encoding.Convert(utf8, wind1251, bytesAll);
                    utf8String = wind1251.GetString(unicodeBytes);
                    // Skips a leading ESC when the reply starts with ESC followed by "RALLATRO", so
                    // callers that index into the split text see the model name first.
                    if (utf8String.StartsWith((char)27 + "RALLATRO"))
                    {
                        utf8String = utf8String.Substring(1);
                    }
                    int iFound = utf8String.IndexOf(strToWait);
                    if (iFound >= 0)
                    {
                        // After the marker is seen, waits 100 ms and reads once more so that the
                        // text following the marker is included in the result.
                        Thread.Sleep(100);

                        bytesNow = new byte[m_serialPort.BytesToRead];
                        try
                        {
                            m_serialPort.Read(bytesNow, 0, bytesNow.Length);
                        }
                        catch
                        {
                            bytesNow = new byte[0];
                        }
                        if (bytesNow.Length > 0)
                        {
                            bytesAll = new byte[bytesStart.Length + bytesNow.Length];
                            bytesStart.CopyTo(bytesAll, 0);
                            bytesNow.CopyTo(bytesAll, bytesStart.Length);
                            bytesStart = bytesAll;
                        }
                        unicodeBytes = Encoding.Convert(utf8, wind1251, bytesAll);
                        utf8String = wind1251.GetString(unicodeBytes);
                        if (utf8String.StartsWith((char)27 + "RALLATRO"))
                        {
                            utf8String = utf8String.Substring(1);
                        }

                        m_strReadedFromSerial = utf8String; // Нашли подстроку
                        bWasFound = true;
                        break;
                    }
                }
            }

            // Unlike ReadTo, a timeout does not yield an empty string: everything received, plus
            // what is pending now, is returned. Callers therefore cannot treat a non-empty result
            // as proof that the marker arrived. The leading-ESC trim is not applied on this path.
            if (bWasFound == false)
            {
                bytesNow = new byte[m_serialPort.BytesToRead];
                try
                {
                    m_serialPort.Read(bytesNow, 0, bytesNow.Length);
                }
                catch
                {
                    bytesNow = new byte[0];
                }
                if (bytesNow.Length > 0)
                {
                    bytesAll = new byte[bytesStart.Length + bytesNow.Length];
                    bytesStart.CopyTo(bytesAll, 0);
                    bytesNow.CopyTo(bytesAll, bytesStart.Length);
                    bytesStart = bytesAll;
                }
                unicodeBytes = Encoding.Convert(utf8, wind1251, bytesAll);
                m_strReadedFromSerial = wind1251.GetString(unicodeBytes);
            }

            return m_strReadedFromSerial;
        }

        /// <summary>
        /// Метод читает из порта данные пока не встретит заданные строки или не истечет 
        /// Timeout
        /// </summary>
        /// <returns></returns>
        private String ReadTo(string[] strsToWait, int Timeout)
        {
            // Same pass-counted polling as the single-marker ReadTo. It stops as soon as any one
            // of the given strings occurs in the accumulated text, so callers must check which
            // marker arrived.
            bool bWasFound = false;
            m_strReadedFromSerial = "";
            while (Timeout > 0)
            {
                Timeout--;
                doEvent();
                Thread.Sleep(1);
                m_strReadedFromSerial += m_serialPort.ReadExisting();
                // The inner break only leaves the marker scan; the outer check below is what ends
                // the polling loop.
                foreach (string strToWait in strsToWait)
                {
                    int iFound = m_strReadedFromSerial.IndexOf(strToWait);
                    if (iFound >= 0)
                    {
                        bWasFound = true;
                        break; // Нашли подстроку
                    }
                }
                if (bWasFound == true)
                {
                    break;
                }
            }

            if (bWasFound == false)
            {
                m_strReadedFromSerial = "";
            }

            return m_strReadedFromSerial;
        }



        /// <summary>
        /// Пауза с фиксацией времени через прерывание через время
        /// </summary>
        private void PauseMs(int intPause)
        {
            // Splits the wait into 20 ms sleeps, pumping doEvent between them, and sleeps the
            // remainder at the end. For example, 50 gives two 20 ms slices followed by a 10 ms
            // sleep, and 1000 gives 49 slices plus 20 ms.
            while (intPause > 20)
            {
                intPause -= 20;
                System.Threading.Thread.Sleep(20);
                if (doEvent != null) doEvent();
            }
            // The remainder must not be negative: Thread.Sleep rejects negative values other than
            // -1, and -1 waits forever.
            System.Threading.Thread.Sleep(intPause);
        }

        /// <summary>
        /// Throw message event
        /// </summary>
        /// <returns></returns>
        private void Message(string strMessage, bool bPrintTime, enDirectionType_t enDirectionType = enDirectionType_t.enDirectionTypeNone)
        {
            // Every log line is tagged with the current port name, so the port must have a name
            // before the first message.
            if (messageEvent != null) messageEvent(m_serialPort.PortName, strMessage, bPrintTime, enDirectionType);
        }

        private void Status(string strStatus, bool bIsBusy, bool bChangeTextOnly = false)
        {
            // Passes bIsBusy and bChangeTextOnly straight through to the subscriber.
            if (statusEvent != null) statusEvent(strStatus, bIsBusy, bChangeTextOnly);
        }

        /// <summary>
        /// Метод набирает номер удаленного устройства через модем, подключенный к СОМ-порту,
        /// подключается к базе параметров и определяет модель, версию ПО и серийный номер устройства.
        /// 
        /// Метод возвращает true, если установлено соединение с удаленным устройством
        /// </summary>
        /// <returns></returns>
        private bool ConnectToRemote()
        {
            // Does nothing and returns false when the port is not open; every failure path below
            // returns false without closing the port.
            bool bResult = false;
            if (m_serialPort.IsOpen == true)
            {
                /////////////////////////////////////////////////////////////////////
                // 1. Набираем код удаленного устройства 
                Status("Производим набор номера", true, false);
                Message("Набор номера " + this.m_remotePhoneNumber, true, enDirectionType_t.enDirectionTypeNone);
                PauseMs(50);
                Flush();
                Message("ATD" + this.m_remotePhoneNumber, true, enDirectionType_t.enDirectionTypeOut);
                // The dial string is framed by CR LF on both sides and sent with Write.
                m_serialPort.Write("\r\nATD" + this.m_remotePhoneNumber + "\r\n");
                try
                {
                    // Allows up to 60000 polling passes for the call outcome, the longest wait in
                    // the class. It stops at CONNECT, NO CARRIER or ERROR.
                    String strResponse = ReadTo(new string[] { "CONNECT", "NO CARRIER", "ERROR" }, 60000);
                    this.PauseMs(100);
                    strResponse += m_serialPort.ReadExisting();

                    if (strResponse.Length > 0)
                    {
                        Message(strResponse, true, enDirectionType_t.enDirectionTypeIn);
                    }

                    // CONNECT must appear after at least one character, because a match at
                    // position 0 also takes the failure branch. The echoed dial command turned on
                    // by ATE1 normally comes before it.
                    int iIndex = strResponse.IndexOf("CONNECT");
                    if (iIndex > 0)
                    {
                        strResponse = strResponse.Substring(iIndex);
                    }
                    else
                    {
                        Message("Сбой набора номера" + this.m_remotePhoneNumber, true, enDirectionType_t.enDirectionTypeNone);
                        Status("Сбой набора номера", false, false);
                        return false;
                    }

                    Message("Подключение к базе параметров", true, enDirectionType_t.enDirectionTypeNone);
                    Status("Подключение к базе параметров", true, false);
                    Message("!SET:SMSG:96", true, enDirectionType_t.enDirectionTypeOut);
                    Flush();
                    // Sent with no terminator, then up to 10000 passes are allowed for one of four
                    // reply markers.
                    m_serialPort.Write("!SET:SMSG:96"); // Устанавливаем переход в режим обработки инструкции
                    // NO CARRIER, ERROR and "!ERR:" also end the wait; they fall into the failure
                    // branch below because only "!ACT:" counts as success.
                    strResponse = ReadTo(new string[] { "!ACT:SMSG:82", "NO CARRIER", "ERROR", "!ERR:" }, 10000);

                    this.PauseMs(100);
                    strResponse += m_serialPort.ReadExisting();

                    // The handshake succeeds only when "!ACT:" appears anywhere in the collected
                    // text.
                    if (strResponse.IndexOf("!ACT:") < 0)
                    {
                        Message("Сбой подключения к базе параметров", true, enDirectionType_t.enDirectionTypeNone);
                        Status("Сбой подключения к базе параметров", false, false);
                        return false;
                    }
                    else
                    {
                        Message("Подключены к базе параметров", true, enDirectionType_t.enDirectionTypeNone);
                        Status("Подключены к базе параметров", true, false);
                        this.PauseMs(500);
                        Message("Определение модели и серийного номера", true, enDirectionType_t.enDirectionTypeNone);
                        Status("Определение модели и серийного номера", true, false);
                        Message("?3", true, enDirectionType_t.enDirectionTypeOut);
                        strResponse = "";
                        iIndex = 0;
                        // Up to three attempts, each waiting up to 5000 passes for "IMEI". Because
                        // ReadUtf8To returns partial text on timeout, any received bytes stop the
                        // retries even when "IMEI" is missing.
                        while ((iIndex++ < 3) && strResponse.Length == 0)
                        {
                            Flush();
                            m_serialPort.Write("?3" + (char)27); 
                            PauseMs(300);
                            strResponse = ReadUtf8To("IMEI", 5000);

                        }
                        PauseMs(300);
                        strResponse += m_serialPort.ReadExisting();

                        Flush();

                        iIndex = strResponse.IndexOf("RALLATRO");
                        // Both "RALLATRO" and "IMEI" must be present before the reply is parsed.
                        if (iIndex >= 0 && strResponse.IndexOf("IMEI") >= 0)
                        {
                            String[] resultStrings = strResponse.Split(new string[] { "\r\n", " #", " (", " version ", "IMEI", " (C) RALLATRO", ": ", "\"", "+S/N" }, StringSplitOptions.RemoveEmptyEntries);
                            if (resultStrings.Length > 0)
                            {
                                List<ControllerParameter> parametersList = new List<ControllerParameter>();
                                ControllerParameter parameterAsModel = new ControllerParameter("Model");
                                ControllerParameter parameterAsSoftVer = new ControllerParameter("SoftVersion");
                                ControllerParameter parameterAsSerial = new ControllerParameter("SerialNumber");
                                // At least four tokens are needed. With fewer, the indexing
                                // throws, and the catch below reports the failure and returns
                                // false.
                                m_strConnectedModel = resultStrings[0];
                                m_strConnectedModelSW = resultStrings[3];
                                parameterAsModel.ParameterAsString = m_strConnectedModel;
                                parameterAsSoftVer.ParameterAsString = m_strConnectedModelSW;
                                parameterAsSerial.ParameterAsString = resultStrings[1];

                                parametersList.Add(parameterAsModel);
                                parametersList.Add(parameterAsSoftVer);
                                parametersList.Add(parameterAsSerial);
                                // DeviceInfo carries three new parameters, named Model,
                                // SoftVersion and SerialNumber, in that order.
                                RiseConnectionEvent(enConnectionState_t.DeviceInfo, parametersList);
                                bResult = true;
                            }
                        }
                        else
                        {
                            Message("Сбой подключения к базе параметров", true, enDirectionType_t.enDirectionTypeNone);
                            Status("Сбой подключения к базе параметров", false, false);
                            return false;

                        }

                    }
                }
                catch
                {
                    // iwillnotstopit !)
                    Message("Сбой подключения к базе параметров", true, enDirectionType_t.enDirectionTypeNone);
                    Status("Сбой подключения к базе параметров", false, false);
                }
            }
            // True only when the device information was parsed and DeviceInfo was raised; OpenAuto
            // and serialOpenManual store this value in m_bConnectedState.
            return bResult;
        }
    }
}
