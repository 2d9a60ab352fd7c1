// Stand-in for the host's settings manager: the host itself can't be had.
using System;
using System.Collections.Concurrent;

namespace org.dmxc.lumos.Kernel.Settings
{
    public enum ESettingsRegisterType { USER }

    public enum ESettingsType { USER }

    public class SettingsMetadata
    {
        public SettingsMetadata(ESettingsRegisterType type, string category, string displayName, string name,
            string description, object options)
        {
            Name = name;
        }

        public string Name { get; }
        public double Min { get; set; }
        public double Max { get; set; }
    }

    public class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(string propertyName, object newValue)
        {
            PropertyName = propertyName;
            NewValue = newValue;
        }

        public string PropertyName { get; }
        public object NewValue { get; }
    }

    public delegate void SettingEvent(object sender, SettingChangedEventArgs args);

    public class SettingsManager
    {
        private static readonly SettingsManager Instance = new SettingsManager();

        private readonly ConcurrentDictionary<string, object> Values = new ConcurrentDictionary<string, object>();

        public static SettingsManager getInstance() { return Instance; }

        public event SettingEvent SettingChanged;

        public void registerSetting(SettingsMetadata metadata, object defaultValue) { Values[metadata.Name] = defaultValue; }

        public T getSetting<T>(ESettingsType type, string name) { return (T)Values[name]; }

        public void setSetting(ESettingsType type, string name, object value)
        {
            Values[name] = value;
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(name, value));
        }
    }
}
