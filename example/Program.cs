/*
 * Opens one window that hosts a Chromium browser through the Sage.Proxy wrappers. It loads the
 * first command-line argument, or about:blank if there is none, and shows each new address as the
 * window title.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Sage.Proxy.CefSharp;
using Sage.Proxy.CefSharp.WinForms;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var settings = new CefSettings();
            settings.CachePath = Path.Combine(Path.GetTempPath(), "CefSharp40Example");
            settings.LogSeverity = LogSeverity.Warning;
            settings.DisableGpuAcceleration();
            // The engine is started before any browser is created. It is shut down only after
            // Application.Run returns, which happens when the form closes.
            Cef.Initialize(settings, false);

            var form = new Form();
            var browser = new ChromiumWebBrowser();
            browser.Dock = DockStyle.Fill;
            browser.ActivateBrowserOnCreation = true;
            browser.AddressChanged += (sender, e) => form.Text = e.Address;
            form.Controls.Add(browser.NativeObject);
            browser.Load(args.Length > 0 ? args[0] : "about:blank");

            Application.Run(form);
            Cef.Shutdown();
        }
    }
}
