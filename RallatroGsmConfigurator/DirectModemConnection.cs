/*
 * Drives a serial link to a controller that speaks AT commands: it probes a port with candidate
 * line settings until an AT command gets "OK", then checks the device's identity reply and reports
 * its model, firmware and serial number. Once connected, GetParameters and SetParameters send
 * at@cfg and at@port commands one parameter at a time and parse the text replies. State changes
 * and results go out through RiseConnectionEvent, log lines through messageEvent and progress
 * through statusEvent. All waiting is done by polling with short sleeps on the calling thread,
 * calling doEvent on each round so a host loop can keep running. One of the open methods must
 * succeed first, because the read and write paths require m_bConnectedState, which only those open
 * paths set true.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Collections;
using System.Threading;
using System.Timers;

using static RallatroGsmConfigurator.Connections;

namespace RallatroGsmConfigurator
{
    /// <summary>
    /// Wraps one SerialPort. The settings queue is filled by an open method and drained by
    /// FindController, so every probe sequence starts from a freshly cleared queue.
    /// </summary>
    public class DirectModemConnection : ConnectionEvents
    {
        /// <summary>
        /// Handlers receive the current port name, the text, whether to stamp the time, and a
        /// direction: Out for commands written, In for replies, None for notes.
        /// </summary>
        public delegate void MessageEventHandler(string strName, string strMessage, bool bPrintTime, enDirectionType_t enDirectionType);
        public event MessageEventHandler messageEvent;

        /// <summary>
        /// bIsBusy is true while a long operation runs; bChangeTextOnly is true when only the shown
        /// text changes, as with each probe line in FindController.
        /// </summary>
        public delegate void StatusEventHandler(string strStatus, bool bIsBusy, bool bChangeTextOnly);
        public event StatusEventHandler statusEvent;

        /// <summary>
        /// Invoked inside every wait loop, about once per millisecond in ReadTo and once per 20 ms
        /// in PauseMs, so a host can do its own work while this thread blocks.
        /// </summary>
        public delegate void DoEventHandler();
        public event DoEventHandler doEvent;

        private SerialPort m_serialPort;
        /// <summary>
        /// Accumulator for ReadTo; set to empty at the start of each call and emptied again when
        /// the wait times out.
        /// </summary>
        private string m_strReadedFromSerial;
        /// <summary>
        /// Filled by the identity check from the first and second parts of the device's reply.
        /// </summary>
        private string m_strConnectedModel;
        private string m_strConnectedModelSW;
        private System.Timers.Timer m_timerReadTimeout;

        private byte[] m_byteArrayWaitTo = new byte[0];
        private byte[] m_byteArrayReadBuffer = new byte[0];
        /// <summary>
        /// Line settings still to try. FindController dequeues them in order, so the order of
        /// Enqueue calls is the probe order.
        /// </summary>
        private Queue<LocalPortSettings> settingsQueue = new Queue<LocalPortSettings>();

        public enum enConnectionReadEventCause_t { enConnectionReadEventCauseReadBytes, enConnectionReadEventCauseRead };
        /// <summary>
        /// True only after a probe answered and the identity check passed; serialClose sets it
        /// false, and serialOpenManual clears it before trying.
        /// </summary>
        private bool m_bConnectedState = false;
                
        /// <summary>
        /// One candidate line configuration. StopBits holds a count, not the StopBits enum:
        /// FindController maps 1 to One and any other value to Two.
        /// </summary>
        public struct LocalPortSettings
        {
            public int BoudRate;
            public int DataBits;
            public Parity Parity;
            public int StopBits;
            public bool DtrEnable;
            public bool RtsEnable;
            public Handshake Handshake;
            /// <summary>
            /// Number of polling rounds ReadTo makes while waiting for "OK". Each round sleeps
            /// about 1 ms, so 150 means at least 150 ms.
            /// </summary>
            public int Timeout;

            /// <summary>
            /// Copies all eight fields in order. serialOpenManual instead uses the default struct,
            /// whose fields start at zero, Parity.None and Handshake.None, and fills it field by
            /// field.
            /// </summary>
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
        /// Creates a closed port with SerialPort's default settings; PortName changes only when an
        /// open method assigns it. Raises Created.
        /// </summary>
        public DirectModemConnection()
        {
            m_serialPort = new SerialPort();
            m_timerReadTimeout = new System.Timers.Timer();

            RiseConnectionEvent(enConnectionState_t.Created, null);
        }

        /// <summary>
        /// Closes the port if it is still open and raises Destroyed. As a finalizer this runs on
        /// the finalizer thread, so Destroyed handlers run there too.
        /// </summary>
        ~DirectModemConnection()
        {
            if (m_serialPort != null && m_serialPort.IsOpen) m_serialPort.Close();
            RiseConnectionEvent(enConnectionState_t.Destroyed, null);
        }

        /// <summary>
        /// Reflects only the port. It is true after a probe answered even if the identity check
        /// then failed, whereas IsConnected is not.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return m_serialPort.IsOpen;
            }
        }

        public bool IsConnected
        {
            get
            {
                return m_bConnectedState;
            }
        }

        /// <summary>
        /// Returns the last name an open method assigned.
        /// </summary>
        public string Name
        {
            get
            {
                return m_serialPort.PortName;
            }
        }

        /// <summary>
        /// Lists the port names currently known to the system.
        /// </summary>
        public static string[] serialEnumeratePorts()
        {
            return System.IO.Ports.SerialPort.GetPortNames();
        }

        /// <summary>
        /// Only the argument is upper-cased before the match, so "com3" matches "COM3", but the
        /// argument as given is the one stored in PortName. Any exception inside is swallowed and
        /// gives false.
        /// </summary>
        public bool OpenAuto(string strPortName)
        {
            string[] strPortNames = System.IO.Ports.SerialPort.GetPortNames();
            foreach (string PortName in strPortNames)
            {
                if (PortName == strPortName.ToUpper())
                {
                    try
                    {
                        // The port is closed first because SerialPort refuses a PortName change
                        // while it is open.
                        if (m_serialPort.IsOpen) m_serialPort.Close();
                        m_serialPort.PortName = strPortName;
                        RiseConnectionEvent(enConnectionState_t.Start, null);

                        // Cleared so entries left over from an earlier open are not probed.
                        settingsQueue.Clear();
                        // The queue built below holds 29 entries and sets the probe order: 9600
                        // and 115200 with and without RTS handshaking come first, then variants at
                        // 19200, 38400 and 57600, then 8-N-2 and other 9600 forms, then 2400, 1200
                        // and 4800, with 600 last.
                        Message("Поиск подключенного контроллера на различных скоростях обмена", true, enDirectionType_t.enDirectionTypeNone);

                        //Типы соединения с контроллером
                        settingsQueue.Enqueue(new LocalPortSettings(9600,   8, Parity.None, 1, true, true, Handshake.None, 150));
                        settingsQueue.Enqueue(new LocalPortSettings(115200, 8, Parity.None, 1, true, true, Handshake.None, 100));
                        settingsQueue.Enqueue(new LocalPortSettings(115200, 8, Parity.None, 1, true, true, Handshake.RequestToSend, 100));
                        settingsQueue.Enqueue(new LocalPortSettings(9600,   8, Parity.None, 1, true, true, Handshake.RequestToSend, 150));

                        settingsQueue.Enqueue(new LocalPortSettings(19200, 8, Parity.None, 1, true, true, Handshake.None, 150));
                        settingsQueue.Enqueue(new LocalPortSettings(19200, 8, Parity.None, 2, true, true, Handshake.None, 150));
                        settingsQueue.Enqueue(new LocalPortSettings(19200, 8, Parity.Odd, 1, true, true, Handshake.None, 150));
                        settingsQueue.Enqueue(new LocalPortSettings(19200, 8, Parity.Even, 1, true, true, Handshake.None, 100));

                        settingsQueue.Enqueue(new LocalPortSettings(38400, 8, Parity.None, 1, true, true, Handshake.None, 100));
                        settingsQueue.Enqueue(new LocalPortSettings(38400, 8, Parity.Odd, 1, true, true, Handshake.None, 100));
                        settingsQueue.Enqueue(new LocalPortSettings(38400, 8, Parity.Even, 1, true, true, Handshake.None, 100));

                        settingsQueue.Enqueue(new LocalPortSettings(57600, 8, Parity.None, 1, true, true, Handshake.None, 100));

                        // 8-N-2
                        settingsQueue.Enqueue(new LocalPortSettings(9600, 8, Parity.None, 2, true, true, Handshake.None, 150));
                        settingsQueue.Enqueue(new LocalPortSettings(9600, 8, Parity.None, 2, true, true, Handshake.RequestToSend, 150));
                        settingsQueue.Enqueue(new LocalPortSettings(9600, 8, Parity.Odd, 1, true, true, Handshake.None, 150));

                        settingsQueue.Enqueue(new LocalPortSettings(9600, 7, Parity.Even, 1, true, true, Handshake.None, 150));

                        // Timeouts grow as the rate falls: 300 rounds at 2400 and 4800, 600 at
                        // 1200 and 1000 at 600, since the same reply takes longer to arrive at a
                        // slower rate.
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

                        // CheckRallatroGSM runs only on the already open port with the settings that
                        // answered. A device that answers AT but fails identification leaves the
                        // method returning false with the port still open.
                        if (FindController())
                        {
                            // The identity result becomes the connection state directly, so
                            // IsConnected stays false when the device answers AT but fails
                            // identification.
                            m_bConnectedState = CheckRallatroGSM();
                            if (m_bConnectedState)
                            {
                                RiseConnectionEvent(enConnectionState_t.Established, null);
                                return true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Reached when no listed name matches, when probing or identification fails, or after
            // any exception in the block.
            return false;
        }

        /// <summary>
        /// Probes one caller-given configuration with a 3000-round wait instead of the probe list.
        /// SetParameters also uses it to reconnect after it changes the controller's port 1
        /// settings.
        /// </summary>
        public bool serialOpenManual(string strPortName, int iBoudRate, int iDataBits, Parity enParity, StopBits enStopBits, bool bRtsEnable)
        {
            string[] strPortNames = System.IO.Ports.SerialPort.GetPortNames();
            foreach (string PortName in strPortNames)
            {
                if (PortName == strPortName.ToUpper())
                {
                    try
                    {
                        if (m_serialPort.IsOpen) m_serialPort.Close();
                        m_serialPort.PortName = strPortName;
                        RiseConnectionEvent(enConnectionState_t.Start, null);

                        settingsQueue.Clear();
                        Message("Поиск подключенного контроллера на фиксированной скорости обмена", true, enDirectionType_t.enDirectionTypeNone);

                        LocalPortSettings settings = new LocalPortSettings();
                        settings.BoudRate = iBoudRate;
                        settings.DataBits = iDataBits;
                        settings.Parity = enParity;
                        // Any StopBits value other than One is stored as 2, and FindController
                        // turns 2 back into StopBits.Two.
                        settings.StopBits = (enStopBits == StopBits.One ? 1 : 2);
                        settings.DtrEnable = true;
                        settings.RtsEnable = true;
                        // bRtsEnable selects only the Handshake field. FindController shows that
                        // field in the probe text but always opens without handshaking.
                        settings.Handshake = (bRtsEnable ? Handshake.RequestToSend : Handshake.None);
                        // 3000 polling rounds, so at least 3 s, far longer than the 100 to 1000
                        // rounds used by the automatic probe.
                        settings.Timeout = 3000;

                        // Cleared before trying, so a failed manual open leaves IsConnected false.
                        // SetParameters checks this right after reopening.
                        m_bConnectedState = false;
                        // The body runs at most once because of i < 1. One entry is queued per
                        // round because FindController drains the queue.
                        for (int i = 0; (i < 1) && m_bConnectedState == false; i++)
                        {
                            settingsQueue.Enqueue(settings);

                            if (FindController())
                            {
                                m_bConnectedState = CheckRallatroGSM();

                                if (m_bConnectedState)
                                {
                                    RiseConnectionEvent(enConnectionState_t.Established, null);
                                    return true;
                                }
                            }

                            // Reached only after a failed attempt. It waits one second while still
                            // calling doEvent before the loop condition ends the loop.
                            PauseMs(1000);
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
        /// Disconnected is raised only if connected and Closed only if the port was open, in that
        /// order. A second call therefore raises nothing.
        /// </summary>
        public void serialClose()
        {
            if (m_bConnectedState)
            {
                m_bConnectedState = false;
                RiseConnectionEvent(enConnectionState_t.Disconnected, null);
            }

            if (m_serialPort.IsOpen)
            {
                m_serialPort.Close();
                RiseConnectionEvent(enConnectionState_t.Closed, null);
            }
        }

        /// <summary>
        /// For each parameter, builds a read command: at@cfg=0,password,name for plain entries, or
        /// at@port=1,2 or at@port=2,2 for port speed queries. For example, password "1234" and name
        /// "Speed" give at@cfg=0,1234,Speed. The GetGsmBaseStationList action leaves the command
        /// empty, so an empty line is written. Returns true whenever connected, whatever the
        /// individual replies were, and raises the list with RecievedParameters.
        /// </summary>
        public bool GetParameters(List<ControllerParameter> parametersList, string Password)
        {
            if (m_bConnectedState)
            {
                Message("Запрос параметров", true, enDirectionType_t.enDirectionTypeNone);

                Status("Запрос параметров", true, false);
                string strCommand = "";

                foreach (ControllerParameter parameter in parametersList)
                {
                    strCommand = "";

                    if (parameter.enActionCode == ControllerParameter.enActionCode_t.None)
                    {
                        strCommand += string.Format("at@cfg=0,{0},{1}", Password, parameter.Name);
                    }
                    else if (parameter.enActionCode == ControllerParameter.enActionCode_t.GetPort1Speed)
                    {
                        strCommand += "at@port=1,2";
                    }
                    else if (parameter.enActionCode == ControllerParameter.enActionCode_t.GetPort2Speed)
                    {
                        strCommand += "at@port=2,2";
                    }
                    else if (parameter.enActionCode == ControllerParameter.enActionCode_t.GetGsmBaseStationList)
                    {
                    }
                    
                    Message(strCommand, true, enDirectionType_t.enDirectionTypeOut);
                    // Flush resets the local buffer and flushes the stream, and the ReadExisting
                    // that follows takes in any bytes already waiting. That value is overwritten,
                    // so stale input does not mix into this command's reply.
                    Flush();
                    string strAnswer = m_serialPort.ReadExisting();
                    m_serialPort.WriteLine(strCommand);

                    // ReadTo returns "" if neither token arrives in time. Any bytes arriving just
                    // after the wait are then appended by the next ReadExisting.
                    strAnswer = ReadTo(new string[] { "OK", "ERROR" }, 3000);

                    strAnswer += m_serialPort.ReadExisting();
                    Message(strAnswer, true, enDirectionType_t.enDirectionTypeIn);


                    int iPos = 0;
                    if (parameter.enActionCode == ControllerParameter.enActionCode_t.None)
                    {
                        // IndexOf here is case-sensitive, so a lowercase echo of at@cfg does not
                        // match and the cut lands on the reply's own @CFG header.
                        iPos = strAnswer.IndexOf("@CFG");
                    }
                    else if ((parameter.enActionCode == ControllerParameter.enActionCode_t.GetPort1Speed) || (parameter.enActionCode == ControllerParameter.enActionCode_t.GetPort2Speed))
                    {
                        iPos = strAnswer.IndexOf("@PORT");
                    }
                    
                    // Uses > 0 rather than >= 0: a header already at position 0 needs no cut, and
                    // -1 leaves the text whole.
                    if (iPos > 0) strAnswer = strAnswer.Substring(iPos);

                    // For a reply such as "@CFG: Speed,R,\"9600\"\r\nOK\r\n", removing the header,
                    // ": ", the line breaks and OK leaves the single part Speed,R,"9600".
                    string[] strAnswerParts = strAnswer.Split(new string[] { "@CFG", "@PORT", ": ", "\r", "\n", "OK"}, StringSplitOptions.RemoveEmptyEntries);
                    if (strAnswerParts.Length > 0)
                    {
                        string[] strAnswerPartParams = new string[] { };
                        if (parameter.enActionCode == ControllerParameter.enActionCode_t.None)
                        {
                            // Splitting on ",R," and the quote turns Speed,R,"9600" into the
                            // tokens Speed and 9600. The first token is compared with the names in
                            // the list.
                            strAnswerPartParams = new string[] { ",R,", "\"" };

                            foreach (string strAnswerPart in strAnswerParts)
                            {
                                string[] strAnswerParameters = strAnswerPart.Split(strAnswerPartParams, StringSplitOptions.RemoveEmptyEntries);

                                foreach (ControllerParameter targetParam in parametersList)
                                {
                                    if (targetParam.Name == strAnswerParameters[0])
                                    {
                                        // A part with only a name, and nothing after ",R,", yields
                                        // an empty value.
                                        string strVal = (strAnswerParameters.Length == 1) ? "" : strAnswerParameters[1];
                                        parameter.ParameterAsString = strVal;

                                        break;
                                    }
                                }
                            }
                        }
                        else if ((parameter.enActionCode == ControllerParameter.enActionCode_t.GetPort1Speed) || (parameter.enActionCode == ControllerParameter.enActionCode_t.GetPort2Speed))
                        {
                            strAnswerPartParams = new string[] { "," };

                            foreach (ControllerParameter targetParam in parametersList)
                            {
                                string[] PortConfigPart = strAnswerParts[0].Split(strAnswerPartParams, StringSplitOptions.None);

                                if ((targetParam.enActionCode == ControllerParameter.enActionCode_t.GetPort1Speed) || (PortConfigPart[0] == "1"))
                                {
                                    string strVal = (strAnswerParts.Length == 1) ? strAnswerParts[0] : "";
                                    parameter.ParameterAsString = strVal;
                                    break;
                                }
                                else if ((targetParam.enActionCode == ControllerParameter.enActionCode_t.GetPort2Speed) || (PortConfigPart[0] == "2"))
                                {
                                    string strVal = (strAnswerParts.Length == 1) ? strAnswerParts[0] : "";
                                    parameter.ParameterAsString = strVal;
                                    break;
                                }
                            }
                        }
                    }
                }

                // The count reported is the size of the list, not the number of replies parsed.
                Message(string.Format("Получено {0} параметров", parametersList.Count), true, enDirectionType_t.enDirectionTypeNone);
                Status("Параметры считаны", false, false);
                RiseConnectionEvent(enConnectionState_t.RecievedParameters, parametersList);

                return true;
            }
            else
            {
                // Not connected: nothing is sent.
                RiseConnectionEvent(enConnectionState_t.ErrorRecieveParameters, null);
                Status("Сбой получения параметров", false, false);
                return false;
            }
        }

        /// <summary>
        /// Requires an open port and a connected state. Plain entries are written with at@cfg=1 and
        /// their confirmations are collected. Port-change actions reconfigure the controller, and
        /// for port 1 the host port as well. All confirmations go out together with
        /// SendedParameters at the end.
        /// </summary>
        public bool SetParameters(List<ControllerParameter> parametersList, string Password)
        {
            if (!m_serialPort.IsOpen)
            {
                Message("*** PortClosed = 0", false, enDirectionType_t.enDirectionTypeNone);
                return false;
            }

            if (m_bConnectedState)
            {
                List<ControllerParameter> confirmList = new List<ControllerParameter>();

                Message("Запись параметров", true, enDirectionType_t.enDirectionTypeNone);
                Status("Запись параметров", true, false);

                string strCommand = "AT";
                // Write replies carry ",W," where read replies carry ",R,", so these tokens
                // separate name from value in confirmations.
                string[] strAnswerPartParams = new string[] { ",W,", "\"" };

                // Any pending input is discarded before the first command is sent.
                m_serialPort.ReadExisting();
                Flush();

                foreach (ControllerParameter parameter in parametersList)
                {
                    if (parameter.enActionCode == ControllerParameter.enActionCode_t.None)
                    {
                        // An empty value is sent as two quote characters. Example: name "Speed"
                        // with value "" gives at@cfg=1,1234,Speed,"" and with value 9600 gives
                        // at@cfg=1,1234,Speed,9600.
                        strCommand = string.Format("at@cfg=1,{0},{1},{2}", Password, parameter.Name, parameter.ParameterAsString == "" ? "\"\"" : parameter.ParameterAsString);

                        Message(strCommand, true, enDirectionType_t.enDirectionTypeOut);

                        Flush();
                        PauseMs(100);
                        m_serialPort.WriteLine(strCommand);
                        string strAnswer = ReadTo(new string[] { "OK", "ERROR" }, 3000);

                        // On timeout ReadTo returns "". The code then waits one more second, takes
                        // whatever has arrived, and logs a marker line.
                        if (strAnswer.Length == 0)
                        {
                            PauseMs(1000);
                            strAnswer += m_serialPort.ReadExisting();
                            Message("*** AnswerLen = 0", false, enDirectionType_t.enDirectionTypeNone);
                        }

                        // An OK line must appear after position 0 for the reply to count as a
                        // confirmation. Each part then becomes a ControllerParameter holding the
                        // reported name and value.
                        if ((strAnswer.Length > 0) && (strAnswer.IndexOf("\r\nOK\r\n") > 0))
                        {
                            int iPos = strAnswer.IndexOf("@CFG");
                            if (iPos > 0) strAnswer = strAnswer.Substring(iPos);
                            
                            Message(strAnswer, true, enDirectionType_t.enDirectionTypeIn);
                         
                            string[] strAnswerParts = strAnswer.Split(new string[] { "@CFG", ": ", "\r", "\n", "OK" }, StringSplitOptions.RemoveEmptyEntries);

                            foreach (string strAnswerPart in strAnswerParts)
                            {
                                string[] strAnswerParameters = strAnswerPart.Split(strAnswerPartParams, StringSplitOptions.RemoveEmptyEntries);
                                if (strAnswerParameters[0].Length > 0)
                                {
                                    // A part holding only a name gets an empty value.
                                    ControllerParameter confirmParameter = new ControllerParameter(strAnswerParameters[0], (strAnswerParameters.Length == 1) ? "" : strAnswerParameters[1]);
                                    confirmList.Add(confirmParameter);
                                }
                            }
                        }
                        else if (strAnswer.Length == 0 || strAnswer.IndexOf("\r\nERROR\r\n") > 0)
                        {
                            ControllerParameter confirmParameter = new ControllerParameter(parameter.Name);
                            confirmParameter.ErrorWhileProcess = true;

                            confirmList.Add(confirmParameter);
                        }
                    }
                    else if (parameter.enActionCode == ControllerParameter.enActionCode_t.ChangePort1Speed)
                    {
                        Message(string.Format("Установка новых параметров порта COM1: {0},{1},{2},{3}, Упр. потоком:{4}, Исп. DTR:{5}",
                                                parameter.localPortSettings.BoudRate,
                                                parameter.localPortSettings.DataBits,
                                                parameter.localPortSettings.Parity.ToString(),
                                                parameter.localPortSettings.StopBits,
                                                (parameter.localPortSettings.RtsEnable ? "Вкл." : "Откл."),
                                                (parameter.localPortSettings.DtrEnable ? "Вкл." : "Откл.")), true, enDirectionType_t.enDirectionTypeNone);

                        // DTR enabled selects &D2 and disabled selects &D0. Example: DtrEnable
                        // true with ParameterAsInt 5 gives the line at&D2;@port=1,1,5.
                        strCommand = string.Format("at&D{0};@port=1,1,{1}", (parameter.localPortSettings.DtrEnable ? "2" : "0"), parameter.ParameterAsInt);
                        Message(strCommand, true, enDirectionType_t.enDirectionTypeOut);
                        Message("Wait to restart...", true, enDirectionType_t.enDirectionTypeNone);

                        Flush();
                        m_serialPort.WriteLine(strCommand);
                        // The reply is collected for only about 150 ms and not checked. The port
                        // is then closed so it can be reopened with the new line settings.
                        string strAnswer = m_serialPort.ReadExisting();
                        PauseMs(150);
                        strAnswer += m_serialPort.ReadExisting();
                        m_serialPort.Close();

                        PauseMs(150);

                        // PortName is still set after Close. serialOpenManual reruns the probe and
                        // the identity check at the new settings and resets m_bConnectedState from
                        // the result.
                        serialOpenManual(m_serialPort.PortName, parameter.localPortSettings.BoudRate,
                                                                parameter.localPortSettings.DataBits,
                                                                parameter.localPortSettings.Parity,
                                                                (parameter.localPortSettings.StopBits == 1 ? StopBits.One : StopBits.Two),
                                                                parameter.localPortSettings.RtsEnable);

                        // On failure the method returns at once, so later parameters are not sent
                        // and SendedParameters is not raised.
                        if (!IsConnected)
                        {
                            Message("Сбой установки скорости порта COM1", true, enDirectionType_t.enDirectionTypeNone);
                            RiseConnectionEvent(enConnectionState_t.ErrorSendParameters, null);
                            Status("Сбой записи параметров", false, false);
                            return false;
                        }
                    }
                    else if (parameter.enActionCode == ControllerParameter.enActionCode_t.ChangePort2Speed)
                    {
                        Message(string.Format("Установка новых параметров порта COM2: {0},{1},{2},{3}, Упр. потоком:{4}, Исп. DTR:{5}",
                                                parameter.localPortSettings.BoudRate,
                                                parameter.localPortSettings.DataBits,
                                                parameter.localPortSettings.Parity.ToString(),
                                                parameter.localPortSettings.StopBits,
                                                (parameter.localPortSettings.RtsEnable ? "Вкл." : "Откл."),
                                                (parameter.localPortSettings.DtrEnable ? "Вкл." : "Откл.")), true, enDirectionType_t.enDirectionTypeNone);

                        // Unlike the port 1 branch, the host port stays open with its settings
                        // unchanged. The reply is only logged as success when "OK" appears after
                        // position 0.
                        strCommand = string.Format("at&D{0};@port=2,1,{1}", (parameter.localPortSettings.DtrEnable ? "2" : "0"), parameter.ParameterAsInt);
                        Message(strCommand, true, enDirectionType_t.enDirectionTypeOut);

                        Flush();
                        m_serialPort.WriteLine(strCommand);
                        string strAnswer = m_serialPort.ReadExisting();
                        PauseMs(150);
                        strAnswer += m_serialPort.ReadExisting();

                        if ((strAnswer != "") && (strAnswer.IndexOf("OK") > 0))
                        {
                            Message("Настройки порта COM2 изменены", true, enDirectionType_t.enDirectionTypeNone);
                        }
                    }
                    else if (parameter.enActionCode == ControllerParameter.enActionCode_t.Restart)
                    {
                        //нечего не делаем, порты становятся неактивными
                    }
                }

                // Raised even when some entries failed; those entries carry ErrorWhileProcess in
                // confirmList.
                Status("Параметры записаны", false, false);
                RiseConnectionEvent(enConnectionState_t.SendedParameters, confirmList);
                
                return true;
            }
            else
            {
                RiseConnectionEvent(enConnectionState_t.ErrorSendParameters, null);
                Status("Сбой записи параметров", false, false);
                return false;
            }
        }

        /// <summary>
        /// Replaces the local byte buffer with an empty one and flushes the port's stream when it
        /// is open. Callers that need stale input gone also call ReadExisting.
        /// </summary>
        private void Flush()
        {
            m_byteArrayReadBuffer = new byte[] { };
            if (m_serialPort != null && m_serialPort.IsOpen) m_serialPort.BaseStream.Flush();
        }

        /// <summary>
        /// Dequeues entries until one gets "OK" within its Timeout. On success it returns with the
        /// port open at those settings and raises Opened, leaving any remaining entries queued.
        /// Closed is raised when the queue runs out or an exception escapes the loop.
        /// </summary>
        private bool FindController()
        {
            bool fFound = false;

            try
            {
                Status("Проверка подключенного контроллера", true, false);

                while (settingsQueue.Count > 0)
                {
                    LocalPortSettings settings = settingsQueue.Dequeue();
                    string strInfo = string.Format("Проверка: {0},{1},{2},{3},RTS:{4} ",
                                 settings.BoudRate,
                                 settings.DataBits,
                                 settings.Parity.ToString(),
                                 settings.StopBits,
                                 (settings.Handshake == Handshake.None ? "OFF" : "ON"));

                    // Message logs the attempt, while Status with bChangeTextOnly true only
                    // updates the shown text.
                    Message(strInfo, true, enDirectionType_t.enDirectionTypeNone);
                    Status(strInfo, false, true);

                    m_serialPort.BaudRate = settings.BoudRate;
                    m_serialPort.DataBits = settings.DataBits;
                    m_serialPort.Parity = settings.Parity;
                    m_serialPort.StopBits = (settings.StopBits == 1) ? StopBits.One : StopBits.Two;
                    // The port is always opened without handshaking and with RTS and DTR raised.
                    // The entry's Handshake field appears only as RTS:ON or RTS:OFF in the probe
                    // text.
                    m_serialPort.Handshake = Handshake.None;
                    m_serialPort.RtsEnable = true;
                    m_serialPort.DtrEnable = true;

                    // If Open throws, for example because the port is in use, the outer catch ends
                    // the loop and later entries are not tried.
                    m_serialPort.Open();
                    m_serialPort.WriteLine("\r\n\r\n");
                    PauseMs(200);
                    // ATE1 turns command echo on and ATQ0 turns result codes on, so an answering
                    // device replies with "OK".
                    m_serialPort.WriteLine("\r\nATE1\r\nATQ0\r\n");

                    try
                    {
                        // Returns "" unless "OK" appears within settings.Timeout rounds. The inner
                        // catch turns any read failure into a move to the next entry.
                        string strAnswer = ReadTo("OK", settings.Timeout);

                        if (strAnswer.Length > 0)
                        {
                            RiseConnectionEvent(enConnectionState_t.Opened, null);

                            // Waits another 100 ms to take the rest of the reply, so those bytes
                            // are not left waiting for the next command.
                            PauseMs(100);
                            strAnswer += m_serialPort.ReadExisting();

                            Message("Получен отклик оборудования", true, enDirectionType_t.enDirectionTypeNone);

                            fFound = true;
                            return fFound;
                        }
                    }
                    catch
                    {
                    }

                    // Each failed entry closes the port, and the next one reopens it with its own
                    // settings.
                    m_serialPort.Close();

                }
            }
            catch
            {
                if (m_serialPort.IsOpen) m_serialPort.Close();
            }

            // Reached when no entry answered or after an exception; in the latter case the port
            // has already been closed.
            RiseConnectionEvent(enConnectionState_t.Closed, null);

            return fFound;
        }

        //с ожиданием ответа контроллера
        private string ReadTo(string strToWait, int Timeout)
        {
            bool fFound = false;
            m_strReadedFromSerial = "";

            while (Timeout > 0)
            {
                Timeout--;
                if (doEvent != null) doEvent();

                Thread.Sleep(1);
                m_strReadedFromSerial += m_serialPort.ReadExisting();

                int pos = m_strReadedFromSerial.IndexOf(strToWait);
                if (pos >= 0)
                {
                    fFound = true;
                    break;
                }
            }

            // On timeout any partial text is discarded, so callers see "" rather than an
            // incomplete reply.
            if (!fFound) m_strReadedFromSerial = "";
            return m_strReadedFromSerial;
        }

        /// <summary>
        /// Same polling as the single-token version, but it stops at the first of any listed token.
        /// For example, a reply "\r\nERROR\r\n" ends a wait for {"OK","ERROR"} just as "OK" would;
        /// callers tell the two apart afterwards.
        /// </summary>
        private string ReadTo(string[] strsToWait, int Timeout)
        {
            bool fFound = false;
            m_strReadedFromSerial = "";

            while (Timeout > 0)
            {
                Timeout--;
                if (doEvent != null) doEvent();

                Thread.Sleep(1);
                m_strReadedFromSerial += m_serialPort.ReadExisting();

                foreach (string strToWait in strsToWait)
                {
                    int pos = m_strReadedFromSerial.IndexOf(strToWait);
                    if (pos >= 0)
                    {
                        fFound = true;
                        break;
                    }
                }

                if (fFound) break;
            }

            if (!fFound) m_strReadedFromSerial = "";
            return m_strReadedFromSerial;
        }

        /// <summary>
        /// Sleeps in 20 ms steps, calling doEvent after each, then sleeps the remainder. Example:
        /// 150 gives 7 steps (140 ms) then Sleep(10). A value of 20 or less sleeps once with no
        /// doEvent call.
        /// </summary>
        private void PauseMs(int intPause)
        {
            while (intPause > 20)
            {
                intPause -= 20;

                Thread.Sleep(20);
                if (doEvent != null) doEvent();

            }

            Thread.Sleep(intPause);
        }

        /// <summary>
        /// The current PortName is passed as the source name, so messages logged before any open
        /// carry SerialPort's default name.
        /// </summary>
        private void Message(string strMessage, bool bPrintTime, enDirectionType_t enDirectionType = enDirectionType_t.enDirectionTypeNone)
        {
            if (messageEvent != null) messageEvent(m_serialPort.PortName, strMessage, bPrintTime, enDirectionType);
        }

        private void Status(string strStatus, bool bIsBusy, bool bChangeTextOnly = false)
        {
            if (statusEvent != null) statusEvent(strStatus, bIsBusy, bChangeTextOnly);
        }

        /// <summary>
        /// Asks the device to report itself and accepts it only if the reply contains "RALLATRO".
        /// Model, firmware version and serial number are raised as DeviceInfo. Any exception, such
        /// as a reply with fewer than two parts, gives false.
        /// </summary>
        private bool CheckRallatroGSM()
        {
            bool fRallatro = false;

            if (m_serialPort.IsOpen)
            {
                string strLine = "";
                Status("Определение модели подключенного оборудования", true, false);

                PauseMs(50);

                Flush();
                // AT+CFUN=1 is the standard command for full functionality. The identity text is
                // expected to follow the OK reply and end with a "+S/N" line.
                m_serialPort.WriteLine("\r\nAT+CFUN=1\r\n");
                try
                {
                    strLine = ReadTo("OK", 20000);
                    // This second wait resets the accumulator, so the text from the OK wait is
                    // dropped. Only what arrives during this wait and the 100 ms after it is
                    // parsed.
                    strLine = ReadTo("+S/N", 5000);
                    PauseMs(100);
                    strLine += m_serialPort.ReadExisting();

                    int i = strLine.IndexOf("RALLATRO");
                    if (i >= 0)
                    {
                        // The text is cut at the marker, so the first part starts there and any
                        // echo or earlier lines are left out.
                        strLine = strLine.Substring(i);
                        // Example: text after the cut reading a model name, then " version 1.2", a
                        // line break and "+S/N: 77" splits into the model, "1.2" and "77". These
                        // become Model, SoftVersion and SerialNumber in that order.
                        string[] strAnswerParts = strLine.Split(new string[] { "\r\n", " version ", "+IMEI: ", " (C) RALLATRO", ": ", "\"", "+S/N" }, StringSplitOptions.RemoveEmptyEntries);
                        if (strAnswerParts.Length > 0)
                        {
                            List<ControllerParameter> parameterList = new List<ControllerParameter>();
                            ControllerParameter paramModel = new ControllerParameter("Model");
                            ControllerParameter paramSoftVersion = new ControllerParameter("SoftVersion");
                            ControllerParameter paramSerialNumber = new ControllerParameter("SerialNumber");

                            m_strConnectedModel = strAnswerParts[0];
                            m_strConnectedModelSW = strAnswerParts[1];
                            paramModel.ParameterAsString = m_strConnectedModel;
                            paramSoftVersion.ParameterAsString = m_strConnectedModelSW;
                            paramSerialNumber.ParameterAsString = strAnswerParts[strAnswerParts.Length - 1];

                            parameterList.Add(paramModel);
                            parameterList.Add(paramSoftVersion);
                            parameterList.Add(paramSerialNumber);

                            // DeviceInfo is raised before this method returns, so handlers see the
                            // device details before the open method raises Established.
                            RiseConnectionEvent(enConnectionState_t.DeviceInfo, parameterList);


                            fRallatro = true;
                        }
                    }
                }
                catch
                {
                }
            }

            return fRallatro;
        }
    }
}
