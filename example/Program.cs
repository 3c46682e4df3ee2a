// Stands in for the Crestron Home host: loads the AlarmClock driver and does the host's part,
// from setup to taps, picker changes and sequences, read as typed lines.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Crestron.RAD.Common.Attributes.Programming;
using SOLNOTEC.Extensions;

// The first argument names the settings file; without one, a file of that name in the working
// directory is used.
string path = args.Length > 0 ? args[0] : "AlarmClock.settings.json";
// With logging on, the driver's Log lines go to the console.
var driver = new TestExtension { EnableLogging = true };

foreach (var attribute in driver.UserAttributes)
    Console.WriteLine($"attribute: {attribute.Id} \"{attribute.Label}\" default \"{attribute.DefaultValue}\"");
// RestoreSettings replaces the whole settings dictionary, so it runs before any save or Connect.
if (File.Exists(path))
    driver.RestoreSettings(File.ReadAllText(path));
// Each save hands over all settings as one JSON string, so the file is rewritten in full each
// time.
driver.DriverSettingsChanged += json => File.WriteAllText(path, json);
driver.PropertyValuesChanged += values =>
    Console.WriteLine("commit: " + string.Join(" ", values.Select(v => $"{v.Key}={v.Value}")));
// Each event marked as programmable gets a handler that prints its sequence name; the handler is
// an Action, so marked events are expected to be of that delegate type.
foreach (var ev in typeof(TestExtension).GetEvents())
{
    var name = ev.GetCustomAttribute<ProgrammableEventAttribute>()?.Name;
    if (name != null)
        ev.AddEventHandler(driver, (Action)(() => Console.WriteLine("event: " + name)));
}

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Only public methods with ProgrammableOperation are found. For an overloaded name, only the
    // first match is considered.
    var operation = words.Length > 1 && words[0] == "operation"
        ? typeof(TestExtension).GetMethods().FirstOrDefault(m => m.Name == words[1] && m.GetCustomAttribute<ProgrammableOperationAttribute>() != null)
        : null;
    try
    {
        // The bool check comes first: "attribute show24 true" goes to the bool overload, while
        // "attribute licenseKey ABC-123" goes to the string overload.
        if (words.Length == 3 && words[0] == "attribute" && bool.TryParse(words[2], out var flag))
            driver.SetUserAttribute(words[1], flag);
        else if (words.Length == 3 && words[0] == "attribute")
            driver.SetUserAttribute(words[1], words[2]);
        else if (line.Trim() == "connect")
            driver.Connect();
        else if (line.Trim() == "disconnect")
            driver.Disconnect();
        else if (words.Length > 1 && words[0] == "command")
            driver.ExecuteCommand(words[1], words.Skip(2).ToArray());
        else if (words.Length == 3 && words[0] == "set" && int.TryParse(words[2], out var number))
            driver.SetPropertyValue(words[1], number);
        else if (operation != null && operation.GetParameters().Length == words.Length - 2)
            operation.Invoke(driver, operation.GetParameters().Select((p, i) => Convert.ChangeType(words[i + 2], p.ParameterType)).ToArray());
        else
            Console.WriteLine("lines: attribute ID VALUE | connect | disconnect | command NAME [PARAM...] | set KEY NUMBER | operation METHOD [ARG...]");
    }
    catch (Exception e)
    {
        // Invoke wraps a method's exception in an outer one, so the inner message is printed when
        // there is one.
        Console.WriteLine("error: " + (e.InnerException ?? e).Message);
    }
}
