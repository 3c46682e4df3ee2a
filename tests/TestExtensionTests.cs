/*
 * xUnit tests that join TestExtension as the host would. The Connect helper counts commits,
 * settings saves and programmable events, restores optional stored JSON and then connects.
 * Assertions check shown, which holds the last committed value per key across all commits. The
 * final test reads the view XML from the build output and checks that each bound key was
 * committed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Crestron.RAD.Common.Attributes.Programming;
using SOLNOTEC.Extensions;
using Xunit;

// Each test joins TestExtension as the host does; the licence server can't be reached, so the
// driver is unlicensed throughout.
public class TestExtensionTests
{
    // The latest committed value of each key, as the host shows it.
    readonly Dictionary<string, object> shown = new Dictionary<string, object>();
    /// <summary>
    /// xUnit makes a new instance for each test, so these counters start at zero in every test.
    /// </summary>
    int commits, saves, events;

    TestExtension Connect(TestExtension driver, string storedSettings = null)
    {
        // Handlers are attached before restoring and connecting, so nothing that Connect commits
        // is missed.
        driver.PropertyValuesChanged += values =>
        {
            commits++;
            foreach (var value in values)
                shown[value.Key] = value.Value;
        };
        driver.DriverSettingsChanged += json => saves++;
        // IsDefined with false only finds attributes declared on the event itself.
        foreach (var ev in typeof(TestExtension).GetEvents().Where(e => e.IsDefined(typeof(ProgrammableEventAttribute), false)))
            ev.AddEventHandler(driver, (Action)(() => events++));
        if (storedSettings != null)
            driver.RestoreSettings(storedSettings);
        driver.Connect();
        return driver;
    }

    // Pairs of key and expected value.
    void AssertShown(params object[] pairs)
    {
        for (int i = 0; i < pairs.Length; i += 2)
            Assert.Equal($"{pairs[i]}={pairs[i + 1]}", $"{pairs[i]}={shown[(string)pairs[i]]}");
    }

    [Fact]
    public void Setup_offers_licence_key_and_show24_and_connect_commits_tile_and_12h_screen()
    {
        var driver = new TestExtension();
        // The order is the order in which the driver adds its attributes.
        Assert.Equal(new[] { "licenseKey", "show24" }, driver.UserAttributes.Select(a => a.Id));
        Connect(driver);
        // With nothing stored, the 24-hour picker shows the current hour.
        AssertShown("mainStatus", "^NotRunning", "mainIcon", "icTimeRegular", "hour24Value", DateTime.Now.Hour,
            "visible12", true, "showAmPm", true, "visible24", false, "showButtons", true);
    }

    [Fact]
    public void Connect_restores_stored_time_am_pm_and_disabled_state()
    {
        Connect(new TestExtension(), "{\"isEnabled\":false,\"hours\":19,\"minutes\":5}");
        // The stored hours value of 19 gives 7 on the 12-hour picker (19 minus 12), with pm
        // checked.
        AssertShown("hour24Value", 19, "minuteValue", 5, "hour12Value", 7, "pmIcon", "icCheckboxOn", "amIcon", "icCheckboxOff",
            "mainStatus", "^Disabled", "secIcon", "icRemoteButtonYellow");
    }

    [Fact]
    public void Connect_leaves_a_stored_active_alarm_to_AlarmStart_which_the_licence_refuses()
    {
        Connect(new TestExtension(), "{\"isActive\":true}");
        AssertShown("mainStatus", "^NotRunning", "mainIcon", "icTimeRegular", "startEnable", true);
        // No event fires, because the unlicensed driver refuses AlarmStart.
        Assert.Equal(0, events);
    }

    [Fact]
    public void Show24_before_connect_shows_the_24h_picker_and_after_connect_applies_at_once()
    {
        var driver = new TestExtension();
        driver.SetUserAttribute("show24", true);
        Connect(driver);
        AssertShown("visible24", true, "visible12", false, "showAmPm", false);
        driver.SetUserAttribute("show24", false);
        AssertShown("visible24", false, "visible12", true, "showAmPm", true);
    }

    [Fact]
    public void While_disabled_am_and_pm_switch_icons_and_enables()
    {
        var driver = Connect(new TestExtension(), "{\"isEnabled\":false,\"hours\":19}");
        driver.ExecuteCommand("am", new string[0]);
        AssertShown("amIcon", "icCheckboxOn", "pmIcon", "icCheckboxOff", "amEnable", false, "pmEnable", true);
        driver.ExecuteCommand("pm", new string[0]);
        AssertShown("amIcon", "icCheckboxOff", "pmIcon", "icCheckboxOn", "amEnable", true, "pmEnable", false);
    }

    [Fact]
    public void Unlicensed_with_a_key_commands_pickers_and_operations_change_nothing()
    {
        var driver = new TestExtension();
        driver.SetUserAttribute("licenseKey", "ABC-123");
        Connect(driver);
        // Only commits are reset after connecting; saves and events are not, so the final check
        // also covers Connect itself.
        commits = 0;
        foreach (var command in new[] { "start", "stop", "toggle" })
            driver.ExecuteCommand(command, new string[0]);
        foreach (var key in new[] { "hour24Value", "hour12Value", "minuteValue" })
            driver.SetPropertyValue(key, 3);
        driver.Enable();
        driver.SetHours(7);
        driver.SetMinutes(15);
        driver.AlarmStart();
        driver.AlarmStop();
        driver.Disable();
        // A single tuple comparison checks all three counters at once.
        Assert.Equal((0, 0, 0), (commits, saves, events));
    }

    [Fact]
    public void Picker_value_outside_0_to_65535_throws_while_disabled()
    {
        var driver = Connect(new TestExtension(), "{\"isEnabled\":false}");
        // 70000 overflows, and the exception reaches the caller rather than being caught.
        Assert.Throws<OverflowException>(() => driver.SetPropertyValue("minuteValue", 70000));
    }

    [Fact]
    public void Disconnect_clears_the_screen()
    {
        var driver = Connect(new TestExtension());
        driver.Disconnect();
        // These values replace the ones Connect committed, because Disconnect commits its cleared
        // values.
        AssertShown("showAmPm", false, "visible24", false, "visible12", false, "showButtons", false);
    }

    [Fact]
    public void Every_key_the_view_binds_is_committed_by_connect()
    {
        Connect(new TestExtension());
        // The XML is read from the build output, so it has to be copied there under
        // IncludeInPkg/UiDefinitions.
        var view = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "IncludeInPkg", "UiDefinitions", "AlarmClock.xml"));
        // Each binding is word characters between braces: "{hour24Value}" yields hour24Value.
        foreach (Match binding in Regex.Matches(view, @"\{(\w+)\}"))
            Assert.Contains(binding.Groups[1].Value, shown.Keys);
    }
}
