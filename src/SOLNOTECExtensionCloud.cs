/*
 * A base for cloud extension drivers: it keeps the property values it creates by key, a licence
 * checker, setup flags and the hooks that subclasses fill in. Setup attributes come in through two
 * overloads: the string one only stores the licence key, and the bool one hands the value to
 * onBools and refreshes through onUpdate once _isInitialized is set. establishAttributesScreen
 * must run before establishPropertiesMain, because the latter reads its two flags into the
 * showInHome and showInRoom properties. Disconnect clears through onClear and sends everything
 * that changed in one Commit.
 */
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;

namespace SOLNOTEC.Extensions
{
    public abstract class SOLNOTECExtensionCloud : AExtensionDevice
    {
        // The created PropertyValue objects by key.
        protected Dictionary<string, object> _properties = new Dictionary<string, object>();
        protected SOLNOTECLicense _license;
        protected string _licenseKey;

        // A tap on the tile sends a command.
        protected bool _onClick;
        // The tile opens no screen.
        protected bool _onlyTile;

        protected bool _isEnabled;
        // Set until Connect clears it; onUpdate writes nothing meanwhile.
        protected bool _initializing = true;
        protected bool _isInitialized;
        protected bool _hasError;

        private bool _showInHome;
        private bool _showInRoom;

        protected SOLNOTECExtensionCloud(string extensionId, string extensionName, bool enableLogging)
        {
            EnableLogging = enableLogging;
            // The checker gets the extension id now; its url is only set later, by
            // establishAttributesLicense.
            _license = new SOLNOTECLicense(extensionId);
        }

        protected void onConsole(string line)
        {
            Log(line);
        }

        protected void onException(string where, Exception e)
        {
            Log(string.Format("{0}: {1}", where, e.Message));
            // This class never clears _hasError again.
            _hasError = true;
        }

        protected void establishAttributesLicense(string url)
        {
            _license.url = url;
            // A string attribute with an empty default that is required at setup; the string
            // overload of SetUserAttribute stores what the user types.
            AddUserAttribute(UserAttributeType.Custom, "licenseKey", "License Key", "The licence key from " + url, true, UserAttributeRequiredForConnectionType.Setup, UserAttributeDataType.String, "");
        }

        protected void establishAttributesScreen(bool showInHome, bool showInRoom)
        {
            _showInHome = showInHome;
            _showInRoom = showInRoom;
        }

        protected void establishPropertiesMain()
        {
            // Each key maps to the PropertyValue object itself, not to its value; creating a key
            // again replaces the earlier entry.
            foreach (string key in new[] { "mainIcon", "secIcon", "mainStatus" })
                _properties[key] = CreateProperty<string>(new PropertyDefinition(key, "", DevicePropertyType.SimpleString));
            establishPropertyBool("showInHome", _showInHome);
            establishPropertyBool("showInRoom", _showInRoom);
        }

        void establishPropertyBool(string key, bool value)
        {
            PropertyValue<bool> property = CreateProperty<bool>(new PropertyDefinition(key, "", DevicePropertyType.Boolean));
            // Assigning after creation records the flag with the device, so the next Commit sends
            // it, for example showInHome=True.
            property.Value = value;
            _properties[key] = property;
        }

        public override void SetUserAttribute(string attributeId, string attributeValue)
        {
            // Other string attributes are ignored, and the key is only stored here, not checked
            // against the licence server.
            if (attributeId == "licenseKey")
                _licenseKey = attributeValue;
        }

        public override void SetUserAttribute(string attributeId, bool attributeValue)
        {
            // onBools runs even before initialization, so a value set during setup is kept for
            // Connect; the refresh waits until _isInitialized, as the test that sets show24 before
            // connecting shows.
            onBools(attributeId, attributeValue);
            if (_isInitialized)
                onUpdate();
        }

        // The base has no bool attribute of its own.
        protected virtual void onBools(string key, bool value)
        {
        }

        protected T getSetting<T>(string key, T defaultValue)
        {
            object value = GetSetting(key);
            // A missing key gives defaultValue. Otherwise the stored value is converted: a number
            // that JSON restored as a long 19 comes back as the int 19. A value that can't be
            // converted throws.
            return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T));
        }

        protected abstract void onUpdate();
        protected abstract void onClear();

        public override void Disconnect()
        {
            Connected = false;
            // onClear writes its values first, and Commit then sends them together, so the host
            // sees the cleared screen in one change.
            onClear();
            Commit();
        }
    }
}
