using static RallatroGsmConfigurator.Connections;

namespace RallatroGsmConfigurator
{
    public partial class RemoteModemConnection
    {
        public enum enConnectionReadEventCause_t
        {
            enConnectionReadEventCauseReadBytes,
            enConnectionReadEventCauseRead
        }
        public delegate void MessageEventHandler(string strName, string strMessage, bool bPrintTime, enDirectionType_t enDirectionType);
        public delegate void StatusEventHandler(string strStatus, bool bIsBusy, bool bChangeTextOnly);
        public delegate void DoEventHandler();
    }
}
