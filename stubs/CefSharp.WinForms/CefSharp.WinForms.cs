// Stand-in for the CefSharp.WinForms assembly: a plain Control that renders nothing; Load only
// parses the url and reports it as the new address.
using System;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class CefSettings : CefSettingsBase
    {
    }

    public class ChromiumWebBrowser : Control
    {
        public bool ActivateBrowserOnCreation { get; set; }

        public event EventHandler<AddressChangedEventArgs> AddressChanged;

        public void Load(string url)
        {
            var address = new Uri(url).AbsoluteUri;
            AddressChanged?.Invoke(this, new AddressChangedEventArgs(address));
        }
    }
}
