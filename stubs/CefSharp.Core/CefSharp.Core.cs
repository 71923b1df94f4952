// Stand-in for the CefSharp.Core assembly: settings and engine state only, no Chromium.
using System.Collections.Generic;

namespace CefSharp
{
    public class CefSettingsBase
    {
        public CefSettingsBase()
        {
            CefCommandLineArgs = new Dictionary<string, string>();
        }

        public Dictionary<string, string> CefCommandLineArgs { get; private set; }

        public string LocalesDirPath { get; set; }

        public string Locale { get; set; }

        public string CachePath { get; set; }

        public LogSeverity LogSeverity { get; set; }

        public void DisableGpuAcceleration()
        {
            CefCommandLineArgs["disable-gpu"] = "1";
        }
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSettingsBase settings, bool performDependencyCheck,
            IBrowserProcessHandler browserProcessHandler)
        {
            // This stub ignores its arguments and just flags success, whereas real CefSharp starts
            // the Chromium engine with these settings.
            IsInitialized = true;
            return true;
        }

        public static void Shutdown()
        {
            IsInitialized = false;
        }
    }
}
