// Stands in for Crestron's RAD SDK (no registry serves it): the enums, attributes, results and
// property types that the driver and the host stand-in use, and only those members.
using System;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;

namespace Crestron.RAD.Common.Enums
{
    public enum UserAttributeType { Boolean, Custom }
    public enum UserAttributeRequiredForConnectionType { Setup }
    public enum UserAttributeDataType { List, String }
    public enum DevicePropertyType { Number, Boolean, SimpleString }
}

namespace Crestron.RAD.Common.Attributes.Programming
{
    // Read by the host through reflection to offer operations, events and their arguments to sequences.
    public class ProgrammableOperationAttribute : Attribute
    {
        public ProgrammableOperationAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class ProgrammableEventAttribute : Attribute
    {
        public ProgrammableEventAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class DisplayAttribute : Attribute
    {
        public DisplayAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public enum Unit { Hour, Minute }

    public class UnitAttribute : Attribute
    {
        public UnitAttribute(Unit unit) { Unit = unit; }
        public Unit Unit { get; }
    }

    public class DefaultAttribute : Attribute
    {
        public DefaultAttribute(object value) { Value = value; }
        public object Value { get; }
    }

    public class MinAttribute : Attribute
    {
        public MinAttribute(object value) { Value = value; }
        public object Value { get; }
    }

    public class MaxAttribute : Attribute
    {
        public MaxAttribute(object value) { Value = value; }
        public object Value { get; }
    }
}

namespace Crestron.RAD.Common.Interfaces
{
    public interface IOperationResult
    {
        OperationResultCode Code { get; }
    }
}

namespace Crestron.RAD.Common
{
    public enum OperationResultCode { Success }

    public class OperationResult : IOperationResult
    {
        public OperationResult(OperationResultCode code) { Code = code; }
        public OperationResultCode Code { get; }
    }
}

namespace Crestron.RAD.Common.Interfaces.ExtensionDevice
{
    public class PropertyDefinition
    {
        public PropertyDefinition(string key, string label, DevicePropertyType type, object min = null, object max = null, object step = null)
        {
            Key = key;
            Label = label;
            Type = type;
            Min = min;
            Max = max;
            Step = step;
        }
        public string Key { get; }
        public string Label { get; }
        public DevicePropertyType Type { get; }
        public object Min { get; }
        public object Max { get; }
        public object Step { get; }
    }

    public class PropertyValue<T>
    {
        private readonly Action<string, object> _changed;
        private T _value;

        // changed records the key and new value with the device until its next Commit.
        public PropertyValue(string key, Action<string, object> changed)
        {
            Key = key;
            _changed = changed;
            Value = default(T);
        }
        public string Key { get; }
        public T Value
        {
            get { return _value; }
            set { _value = value; _changed(Key, value); }
        }
    }
}
