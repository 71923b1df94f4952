/*
 * Checks that the Sage.Proxy.CefSharp wrappers forward to the CefSharp objects they wrap. Settings
 * values and the log level must reach the native settings, and Initialize and Shutdown must toggle
 * the engine state. Layout properties must reach the native control, and Load must raise
 * AddressChanged for whichever handlers are subscribed. Each test reads the wrapped object through
 * NativeObject and compares it with the wrapper's own properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Sage.Proxy.CefSharp;
using Sage.Proxy.CefSharp.WinForms;
using Xunit;

namespace Sage.Proxy.CefSharp.Tests
{
    public class WrapperTests
    {
        [Fact]
        public void SettingsReachTheNativeSettings()
        {
            var settings = new CefSettings();
            settings.LocalesDirPath = "locales";
            settings.Locale = "de";
            settings.CachePath = "cache";
            settings.LogSeverity = LogSeverity.Warning;
            settings.DisableGpuAcceleration();

            // global:: is needed because inside Sage.Proxy.CefSharp.Tests the bare name CefSharp
            // would resolve to Sage.Proxy.CefSharp rather than the wrapped library.
            var native = (global::CefSharp.CefSettingsBase) settings.NativeObject;
            Assert.Equal(new[] {"locales", "de", "cache"},
                new[] {settings.LocalesDirPath, settings.Locale, settings.CachePath});
            Assert.Equal(new[] {"locales", "de", "cache"},
                new[] {native.LocalesDirPath, native.Locale, native.CachePath});
            Assert.Equal(LogSeverity.Warning, settings.LogSeverity);
            Assert.Equal(global::CefSharp.LogSeverity.Warning, native.LogSeverity);
            Assert.True(native.CefCommandLineArgs.ContainsKey("disable-gpu"));

            // Disable is 99 in the native enum rather than the value after Fatal, so this checks a
            // value outside the consecutive run. Reading native again also shows that a change
            // made after the first checks still reaches it.
            settings.LogSeverity = LogSeverity.Disable;
            Assert.Equal(LogSeverity.Disable, settings.LogSeverity);
            Assert.Equal(global::CefSharp.LogSeverity.Disable, native.LogSeverity);
        }

        [Fact]
        public void InitializeAndShutdownTheEngine()
        {
            Cef.Initialize(new CefSettings(), false);
            Assert.True(Cef.IsInitialized);
            Cef.Shutdown();
            Assert.False(Cef.IsInitialized);
        }

        [Fact]
        public void BrowserLayoutReachesTheControl()
        {
            var browser = new ChromiumWebBrowser();
            browser.Dock = DockStyle.Fill;
            browser.Location = new Point(3, 4);
            browser.Name = "browser";
            browser.Size = new Size(200, 100);
            browser.TabIndex = 2;
            browser.ActivateBrowserOnCreation = true;

            Assert.Equal(DockStyle.Fill, browser.Dock);
            Assert.Equal(new Point(3, 4), browser.Location);
            Assert.Equal("browser", browser.Name);
            Assert.Equal(new Size(200, 100), browser.Size);
            Assert.Equal(2, browser.TabIndex);
            Assert.True(browser.ActivateBrowserOnCreation);
            var control = browser.NativeObject;
            Assert.Equal(new object[] {DockStyle.Fill, new Point(3, 4), "browser", new Size(200, 100), 2},
                new object[] {control.Dock, control.Location, control.Name, control.Size, control.TabIndex});
            using (var form = new Form())
            {
                // Disposing the form at the end of the using block also disposes the control added
                // to it.
                form.Controls.Add(control);
                Assert.Same(form, control.Parent);
            }
        }

        [Fact]
        public void LoadRaisesAddressChangedWhileSubscribed()
        {
            var browser = new ChromiumWebBrowser();
            var seen = new List<string>();
            EventHandler<AddressChangedEventArgs> handler = (sender, args) =>
            {
                Assert.Same(browser, sender);
                seen.Add(args.Address);
            };
            browser.AddressChanged += handler;
            browser.Load("http://a.example");
            browser.Load("http://b.example/page");
            // Load reports the normalized absolute uri, so the empty path of a.example becomes a
            // trailing slash while b.example/page is unchanged.
            Assert.Equal(new[] {"http://a.example/", "http://b.example/page"}, seen);

            // A malformed url is expected to surface as TargetInvocationException. The count check
            // below shows that neither this failed Load nor the one after unsubscribing adds an
            // entry.
            Assert.Throws<TargetInvocationException>(() => browser.Load("not a url"));
            browser.AddressChanged -= handler;
            browser.Load("http://c.example/");
            Assert.Equal(2, seen.Count);

            // Two subscribers each get an address once, and the one left keeps getting it.
            browser.AddressChanged += handler;
            browser.AddressChanged += (sender, args) => seen.Add("second " + args.Address);
            browser.Load("http://d.example/");
            browser.AddressChanged -= handler;
            browser.Load("http://e.example/");
            // GetRange skips the two earlier addresses. d.example reaches both handlers in
            // subscription order, and after handler is removed only the second one gets e.example.
            Assert.Equal(new[] {"http://d.example/", "second http://d.example/", "second http://e.example/"},
                seen.GetRange(2, seen.Count - 2));
        }
    }
}
