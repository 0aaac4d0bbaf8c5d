using System;
using System.IO;
using TellaDor.Configuration;
using TellaDor.Services;
using UnityEngine;

namespace TellaDor.Log
{
    // Installs the program's log handler: the file log (Log_ToFile) or the tag formatter, and makes the Temp folder beside the
    // data folder, where the program saves its files. At the end the file log is moved to Temp/<HWID>_*.smklog, the HWID taken
    // from the context (Simulator_HWID), else the configuration, else the machine name.
    public class LogService : IGlobalService, IDisposable
    {
        readonly IConfiguration configuration;
        readonly IContextService context;
        ILogHandler previous;
        public MyLogHandler Handler { get; private set; }

        public LogService(IConfiguration configuration, IContextService context)
        {
            this.configuration = configuration;
            this.context = context;
        }

        public string ServiceName => "LogService";
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;

        public string HWID => context?.GetVariableValue<string>(ContextParamKeys.PARAM_SIM_HWID) ?? configuration.GetValue(ContextParamKeys.PARAM_SIM_HWID) ?? Environment.MachineName;

        public void GlobalInitialization()
        {
            if (Handler != null) return;
            previous = Debug.unityLogger.logHandler;
            configuration.TryGetValue("Log_ToFile", out bool toFile);
            Handler = toFile ? new FileLogHandler { HWID = HWID } : new MyLogHandler();
            Directory.CreateDirectory(Application.dataPath + "/../Temp");
            Debug.Log(toFile ? "[Log] logging to " + FileLogHandler.TempLogPath() : "[Log] logging to the console");
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        public void Dispose()
        {
            if (Handler == null) return;
            if (Handler is FileLogHandler file)
            {
                file.HWID = HWID;
                file.Close();
            }
            Debug.unityLogger.logHandler = previous;
            Handler = null;
        }
    }
}
