/*
 * Each test reloads AppConfigStore from a fresh folder and checks its behaviour there. On first
 * load the defaults are written to disk. Edits made through AppConfigEditor show up only after
 * Save and Reload. An unreadable file is set aside under a config.corrupt name and defaults are
 * used. A value below its minimum is replaced. A dot-decimal value survives a comma-decimal
 * culture. The class shares the "AppConfigStore" collection with GloveShowLinkTests, so xunit
 * never runs them at the same time while they change XDG_DATA_HOME.
 */
using System.Configuration;
using System.Globalization;
using VelbeDor.Services;
using Xunit;

namespace Program.Tests.Velbe;

/// <summary>
/// AppConfigStore keeps config.json under LocalApplicationData, which on Linux follows
/// XDG_DATA_HOME: each test points it at a fresh folder.
/// </summary>
[Collection("AppConfigStore")]
public class AppConfigStoreTests
{
    public AppConfigStoreTests()
    {
        // xunit builds a new instance per test, so each test gets its own empty folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
    }

    [Fact]
    public void DefaultsAreStoredAndASavedValueReadsBack()
    {
        AppConfigStore.Reload();
        Assert.True(File.Exists(AppConfigStore.ConfigFilePath));
        Assert.Equal("false", AppConfigStore.AppSettings["VRDefault"]);
        Assert.Equal("100", AppConfigStore.AppSettings["R_GrabValue_Max"]);

        AppConfigEditor editor = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
        editor.AppSettings.Settings["OSC_PORT"].Value = "9000";
        // The edit is not visible in AppSettings before Save and Reload.
        Assert.Equal("", AppConfigStore.AppSettings["OSC_PORT"]);
        editor.Save();
        AppConfigStore.Reload();

        Assert.Equal("9000", AppConfigStore.AppSettings["OSC_PORT"]);
    }

    [Fact]
    public void ABrokenFileIsSetAsideAndAValueBelowItsMinimumIsReplaced()
    {
        Directory.CreateDirectory(AppConfigStore.ConfigDirectoryPath);
        File.WriteAllText(AppConfigStore.ConfigFilePath, "{ not json");
        AppConfigStore.Reload();
        // Exactly one copy of the broken file is set aside.
        Assert.Single(Directory.GetFiles(AppConfigStore.ConfigDirectoryPath, "config.corrupt.*.json"));
        Assert.Equal("false", AppConfigStore.AppSettings["IsSteamOpen"]);

        File.WriteAllText(AppConfigStore.ConfigFilePath, "{ \"Settings\": { \"L_GrabValue\": \"5\" } }");
        AppConfigStore.Reload();
        // The stored 5 is below the minimum and reads back as 50.
        Assert.Equal("50", AppConfigStore.AppSettings["L_GrabValue"]);
    }

    [Fact]
    public void AValueWithADecimalPointIsKeptUnderACommaDecimalCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // fr-FR writes decimals with a comma.
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        try
        {
            AppConfigStore.Reload();
            AppConfigEditor editor = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
            editor.AppSettings.Settings["L_GrabValue"].Value = 35f.ToString("F2", CultureInfo.InvariantCulture);
            editor.Save();
            AppConfigStore.Reload();

            // The value reads back as "35.00", not rewritten with a comma.
            Assert.Equal("35.00", AppConfigStore.AppSettings["L_GrabValue"]);
        }
        finally
        {
            // Restored so later tests on this thread keep the original culture.
            CultureInfo.CurrentCulture = culture;
        }
    }
}
