/*
 * Drives the CefSharp browser through reflection, loading its assemblies and types by name at
 * runtime instead of referencing them at compile time. NativeTypes resolves the native types once
 * in its static constructor. Each wrapper's static constructor then caches the members it needs
 * from those types, and each instance forwards reads, writes and calls to the native object it
 * holds. Cef.Initialize takes a CefSettings wrapper and passes on its native object.
 * ChromiumWebBrowser turns the native AddressChanged event, whose argument type is known only at
 * runtime, into a typed event by closing a generic adapter method over that type.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Sage.Proxy.CefSharp
{
    public class AddressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Looked up once per AppDomain and shared by every instance, because reflection lookups
        /// are costly.
        /// </summary>
        private static PropertyInfo _AddressProp;
        private string _address;
        
        static AddressChangedEventArgs() {
            _AddressProp = NativeTypes.AddressChangedEventArgs.GetProperty("Address");
        }

        /// <summary>
        /// The address is copied at construction, so the value does not follow later changes to the
        /// native object. The argument must be an instance of the native args type, or GetValue
        /// throws.
        /// </summary>
        public AddressChangedEventArgs(object nativeObject) {
            _address = (string) _AddressProp.GetValue(nativeObject);
        }

        public string Address {
            get { return _address; }
        }
    }

    /// <summary>
    /// The LogSeverity setter and getter convert through int, so these numbers must match the
    /// native enum's values one for one, including Disable at 99.
    /// </summary>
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

    public class Cef
    {
        private static PropertyInfo _IsInitialized;
        private static MethodInfo _Initialize;
        private static MethodInfo _Shutdown;

        static Cef()
        {
            _IsInitialized = NativeTypes.CefType.GetProperty("IsInitialized");
            // Picks the Initialize overload by its exact parameter list: settings base, bool and
            // process handler. If no overload matches, _Initialize is null and Initialize throws.
            var types = new Type[]
                {NativeTypes.CefSettingsBaseType, typeof(bool), NativeTypes.IBrowserProcessHandlerType};
            _Initialize = NativeTypes.CefType.GetMethod("Initialize", types);
            _Shutdown = NativeTypes.CefType.GetMethod("Shutdown");
        }

        public static bool IsInitialized
        {
            // Static native property, so the target is null.
            get { return (bool) _IsInitialized.GetValue(null); }
        }

        public static void Initialize(WinForms.CefSettings settings, bool check)
        {
            // The native settings object is passed along and the process handler slot gets null.
            _Initialize.Invoke(null, new object[] {settings.NativeObject, check, null});
        }

        public static void Shutdown()
        {
            _Shutdown.Invoke(null, null);
        }
    }

    public static class NativeTypes
    {
        static NativeTypes()
        {
            // If LoadWithPartialName finds no assembly it returns null, and the GetType call below
            // throws. The type initializer then fails, and every later use of NativeTypes or of
            // the wrappers throws TypeInitializationException.
            var wfAssembly = Assembly.LoadWithPartialName("CefSharp.WinForms");
            ChromiumWebBrowserType = wfAssembly.GetType("CefSharp.WinForms.ChromiumWebBrowser");
            CefSettingsType = wfAssembly.GetType("CefSharp.WinForms.CefSettings");

            var baseAssembly = Assembly.LoadWithPartialName("CefSharp");
            AddressChangedEventArgs = baseAssembly.GetType("CefSharp.AddressChangedEventArgs");
            IBrowserProcessHandlerType = baseAssembly.GetType("CefSharp.IBrowserProcessHandler");

            var coreAssembly = Assembly.LoadWithPartialName("CefSharp.Core");
            CefType = coreAssembly.GetType("CefSharp.Cef");
            CefSettingsBaseType = coreAssembly.GetType("CefSharp.CefSettingsBase");
        }
        
        public static Type ChromiumWebBrowserType { get; private set; }

        public static Type CefSettingsType { get; private set; }

        public static Type CefSettingsBaseType { get; private set; }

        public static Type IBrowserProcessHandlerType { get; private set; }

        /// <summary>
        /// Holds the native Type; inside NativeTypes this name means this property, not the wrapper
        /// class of the same name.
        /// </summary>
        public static Type AddressChangedEventArgs { get; private set; }

        public static Type CefType { get; private set; }
    }
}

namespace Sage.Proxy.CefSharp.WinForms
{
    public class CefSettings
    {
        private static ConstructorInfo _Constructor;
        private static MethodInfo _DisableGpuAcceleration;
        private static PropertyInfo _LocalesDirPath;
        private static PropertyInfo _Locale;
        private static PropertyInfo _CachePath;
        private static PropertyInfo _LogSeverity;
        /// <summary>
        /// The native settings instance that the properties below read and write, and that
        /// Cef.Initialize hands to the native call.
        /// </summary>
        public object NativeObject;

        static CefSettings()
        {
            _Constructor = NativeTypes.CefSettingsType.GetConstructor(new Type[] { });
            _DisableGpuAcceleration = NativeTypes.CefSettingsType.GetMethod("DisableGpuAcceleration");
            _LocalesDirPath = NativeTypes.CefSettingsType.GetProperty("LocalesDirPath");
            _Locale = NativeTypes.CefSettingsType.GetProperty("Locale");
            _CachePath = NativeTypes.CefSettingsType.GetProperty("CachePath");
            _LogSeverity = NativeTypes.CefSettingsType.GetProperty("LogSeverity");
        }

        public CefSettings()
        {
            NativeObject = _Constructor.Invoke(null);
        }
        
        public void DisableGpuAcceleration()
        {
            _DisableGpuAcceleration.Invoke(NativeObject, null);
        }

        public string LocalesDirPath
        {
            get { return (string) _LocalesDirPath.GetValue(NativeObject); }
            set { _LocalesDirPath.SetValue(NativeObject, value); }
        }

        public string Locale
        {
            get { return (string) _Locale.GetValue(NativeObject); }
            set { _Locale.SetValue(NativeObject, value); }
        }

        public string CachePath
        {
            get { return (string) _CachePath.GetValue(NativeObject); }
            set { _CachePath.SetValue(NativeObject, value); }
        }

        public LogSeverity LogSeverity
        {
            // The getter unboxes the native enum as int and casts it to the local enum. The setter
            // writes the int value.
            get { return (LogSeverity) (int) _LogSeverity.GetValue(NativeObject); }
            set { _LogSeverity.SetValue(NativeObject, (int) value); }
        }
    }

    public class ChromiumWebBrowser
    {
        private static ConstructorInfo _Constructor;
        private static EventInfo _AddressChangedProxy;
        private static MethodInfo _Load;
        private static PropertyInfo _ActivateBrowserOnCreation;
        private static PropertyInfo _Dock;
        private static PropertyInfo _Location;
        private static PropertyInfo _Name;
        private static PropertyInfo _Size;
        private static PropertyInfo _TabIndex;
        
        /// <summary>
        /// The native browser control that every property and method forwards to.
        /// </summary>
        private object _NativeObject;
        private Delegate _AddressChangedDelegate;
        /// <summary>
        /// The open generic adapter. GetHandlerFor closes it over the native event's argument type.
        /// </summary>
        private static MethodInfo genericHandlerMethod;

        static ChromiumWebBrowser()
        {
            // NonPublic | Instance is needed because the adapter is a private instance method.
            genericHandlerMethod = typeof(ChromiumWebBrowser).GetMethod("_cefSharpEventAdapter",
                BindingFlags.NonPublic | BindingFlags.Instance);

            _Constructor = NativeTypes.ChromiumWebBrowserType.GetConstructor(new Type[] { });
            _Load = NativeTypes.ChromiumWebBrowserType.GetMethod("Load");
            _AddressChangedProxy = NativeTypes.ChromiumWebBrowserType.GetEvent("AddressChanged");
            _ActivateBrowserOnCreation = NativeTypes.ChromiumWebBrowserType.GetProperty("ActivateBrowserOnCreation");
            _Dock = NativeTypes.ChromiumWebBrowserType.GetProperty("Dock");
            _Location = NativeTypes.ChromiumWebBrowserType.GetProperty("Location");
            _Name = NativeTypes.ChromiumWebBrowserType.GetProperty("Name");
            _Size = NativeTypes.ChromiumWebBrowserType.GetProperty("Size");
            _TabIndex = NativeTypes.ChromiumWebBrowserType.GetProperty("TabIndex");
        }

        public ChromiumWebBrowser()
        {
            _NativeObject = _Constructor.Invoke(null);
            // One delegate is built per instance and kept, so the add and remove accessors always
            // attach and detach the same delegate object.
            _AddressChangedDelegate = GetHandlerFor(_AddressChangedProxy);
        }

        /// <summary>
        /// TArgs is the native args type. The native sender is dropped, and subscribers receive
        /// this wrapper as sender and a wrapped copy of the arguments.
        /// </summary>
        private void _cefSharpEventAdapter<TArgs>(object sender, TArgs args)
        {
            _AddressChanged?.Invoke(this, new AddressChangedEventArgs(args));
        }

        private Delegate GetHandlerFor(EventInfo eventInfo)
        {
            // Takes the second parameter of the handler's Invoke method; for EventHandler<X> that
            // yields X. This assumes the usual (sender, args) shape.
            var argsType = eventInfo.EventHandlerType?.GetMethod("Invoke")?.GetParameters()[1]?.ParameterType;
            if (argsType == null) throw new ApplicationException("Couldn't get event args type from eventInfo.");
            var handlerMethod = genericHandlerMethod?.MakeGenericMethod(argsType);
            if (handlerMethod == null) throw new ApplicationException("Couldn't get handlerMethod from genericHandlerMethod.");
            // The delegate is typed EventHandler<argsType> and bound to this instance, so raising
            // the native event calls _cefSharpEventAdapter<argsType> here.
            var handlerType = typeof(EventHandler<>).MakeGenericType(argsType);
            return Delegate.CreateDelegate(handlerType, this, handlerMethod);
        }

        private event EventHandler<AddressChangedEventArgs> _AddressChanged;

        /// <summary>
        /// The native handler is attached once, and detached when the last subscriber leaves; it
        /// forwards to every subscriber of the private event.
        /// </summary>
        public event EventHandler<AddressChangedEventArgs> AddressChanged
        {
            add
            {
                _AddressChanged += value;
                // Removing before adding keeps a single native registration, however many
                // subscribers there are. With two subscribers the sequence is add, remove, add,
                // and the native event ends with one handler. Removing a delegate that is not
                // attached does nothing.
                _AddressChangedProxy.RemoveEventHandler(NativeObject, _AddressChangedDelegate);
                _AddressChangedProxy.AddEventHandler(NativeObject, _AddressChangedDelegate);
            }
            remove
            {
                _AddressChanged -= value;
                // Once the last subscriber has left, the native handler is detached, so the native
                // event stops calling into this wrapper.
                if (_AddressChanged == null)
                {
                    _AddressChangedProxy.RemoveEventHandler(NativeObject, _AddressChangedDelegate);
                }
            }
        }

        /// <summary>
        /// Exposes the native browser as a Control so it can be placed in a form; it is null if the
        /// native object is not a Control.
        /// </summary>
        public Control NativeObject
        {
            get { return _NativeObject as Control; }
        }

        public void Load(string url)
        {
            // The url is passed to the native Load method, looked up by name only in the static
            // constructor.
            _Load.Invoke(_NativeObject, new object[] {url});
        }

        public bool ActivateBrowserOnCreation
        {
            get { return (bool) _ActivateBrowserOnCreation.GetValue(_NativeObject); }
            set { _ActivateBrowserOnCreation.SetValue(_NativeObject, value); }
        }

        public DockStyle Dock
        {
            // These unboxing casts need the native property types to be exactly DockStyle, Point,
            // Size and int, or they throw InvalidCastException.
            get { return (DockStyle) _Dock.GetValue(_NativeObject); }
            set { _Dock.SetValue(_NativeObject, value); }
        }

        public Point Location
        {
            get { return (Point) _Location.GetValue(_NativeObject); }
            set { _Location.SetValue(_NativeObject, value); }
        }

        public string Name
        {
            get { return (string) _Name.GetValue(_NativeObject); }
            set { _Name.SetValue(_NativeObject, value); }
        }

        public Size Size
        {
            get { return (Size) _Size.GetValue(_NativeObject); }
            set { _Size.SetValue(_NativeObject, value); }
        }

        public int TabIndex
        {
            get { return (int) _TabIndex.GetValue(_NativeObject); }
            set { _TabIndex.SetValue(_NativeObject, value); }
        }
    }
}
