// Stand-in for the CefSharp assembly: only the members that src/CefSharp40.cs reaches.
using System;

namespace CefSharp
{
    public class AddressChangedEventArgs : EventArgs
    {
        public AddressChangedEventArgs(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }
    }

    public interface IBrowserProcessHandler
    {
    }

    public enum LogSeverity
    {
        Default = 0,
        Verbose,
        Info,
        Warning,
        Error,
        Fatal,
        Disable = 99
    }
}
