// Stands in for Crestron's RAD SDK (no registry serves it): the driver base classes through which
// the host sets up, connects and drives an extension, with only the members that are called.
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Newtonsoft.Json;

namespace Crestron.RAD.Common.BasicDriver
{
    public class UserAttribute
    {
        public string Id { get; set; }
        public string Label { get; set; }
        public string DefaultValue { get; set; }
    }

    public abstract class ABaseDriver
    {
        private Dictionary<string, object> _settings = new Dictionary<string, object>();

        public bool EnableLogging { get; set; }
        public bool Connected { get; protected set; }
        // The attributes that the host shows in setup.
        public List<UserAttribute> UserAttributes { get; } = new List<UserAttribute>();
        // All settings as one JSON string, for the host to keep and hand back on the next start.
        public event Action<string> DriverSettingsChanged;

        public void Log(string message)
        {
            if (EnableLogging)
                Console.WriteLine(message);
        }

        public virtual void Connect() { }
        public virtual void Disconnect() { }
        public virtual void SetUserAttribute(string attributeId, string attributeValue) { }
        public virtual void SetUserAttribute(string attributeId, bool attributeValue) { }

        // The host gives back the JSON string of DriverSettingsChanged before Connect.
        public void RestoreSettings(string json)
        {
            _settings = JsonConvert.DeserializeObject<Dictionary<string, object>>(json) ?? new Dictionary<string, object>();
        }

        protected void AddUserAttribute(UserAttributeType type, string id, string label, string description, bool persistent,
            UserAttributeRequiredForConnectionType requiredForConnection, UserAttributeDataType dataType, string defaultValue)
        {
            UserAttributes.Add(new UserAttribute { Id = id, Label = label, DefaultValue = defaultValue });
        }

        protected void SaveSetting(string key, object value)
        {
            _settings[key] = value;
            DriverSettingsChanged?.Invoke(JsonConvert.SerializeObject(_settings));
        }

        protected object GetSetting(string key)
        {
            object value;
            return _settings.TryGetValue(key, out value) ? value : null;
        }
    }
}

namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
    public abstract class AExtensionDevice : ABaseDriver
    {
        private Dictionary<string, object> _changed = new Dictionary<string, object>();

        // The keys and values changed since the previous commit.
        public event Action<Dictionary<string, object>> PropertyValuesChanged;

        // Entry points of the host: a tap on a command: action, and a user change to a bound value.
        public IOperationResult ExecuteCommand(string command, string[] parameters)
        {
            return DoCommand(command, parameters);
        }

        public IOperationResult SetPropertyValue<T>(string propertyKey, T value)
        {
            return SetDriverPropertyValue(propertyKey, value);
        }

        protected abstract IOperationResult DoCommand(string command, string[] parameters);
        protected abstract IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value);
        protected abstract IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value);

        protected PropertyValue<T> CreateProperty<T>(PropertyDefinition definition)
        {
            return new PropertyValue<T>(definition.Key, (key, value) => _changed[key] = value);
        }

        protected void Commit()
        {
            if (_changed.Count == 0)
                return;
            Dictionary<string, object> changed = _changed;
            _changed = new Dictionary<string, object>();
            PropertyValuesChanged?.Invoke(changed);
        }
    }
}
