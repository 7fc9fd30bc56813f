using System;

namespace EVVELOR
{
    /// <summary>
    /// What the log browser is opened with: the internet proxy for "Lookup Error Online", whether
    /// "Clear All Logs" is offered, where the log requests go and the client they are about.
    /// </summary>
    public class StartArgs_LogWrapper
    {
        public bool proxy;
        public string proxyOrNull;
        public int proxyPort;
        public bool allowClear;
        public CLogRequest.Target target;
        public CClientExport cdata;

        public StartArgs_LogWrapper()
        {
            target = CLogRequest.Target.LOCAL;
            cdata = new CClientExport();
        }
    }
}
