/*
 * Tests switching the UI language and loading config.json. Each test starts and ends with the file
 * deleted. One test covers the culture change and its saved code, one the default language without
 * a file, and one a malformed file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using LANLETIA.Models;
using LANLETIA.ViewModels;
using Xunit;

namespace LANLETIA.Tests;

/// <summary>
/// These tests share config.json beside the program, so they run one at a time.
/// </summary>
[Collection("config.json")]
public class ConfigAndLanguageTests : IDisposable
{
    private static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "config.json");

    /// <summary>
    /// xUnit builds a new instance per test, so every test begins with no config.json.
    /// </summary>
    public ConfigAndLanguageTests() => File.Delete(ConfigPath);

    public void Dispose() => File.Delete(ConfigPath);

    [Fact]
    public void ChangeLanguageSwitchesTextsRefreshesBindingsAndIsKept()
    {
        var localization = LocalizationViewModel.Instance;
        var changed = new List<string?>();
        localization.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        // ChangeLanguage both swaps the culture and writes the code to config.json, which the Load
        // check below reads back.
        localization.ChangeLanguage("en-US");

        Assert.Equal("Start", localization["start"]);
        Assert.Equal("en-US", localization.GetLanguage());
        Assert.Contains("Item[]", changed);
        Assert.Equal("en-US", ConfigManager.Load().Language);

        // Instance is a shared singleton, so switching back leaves later tests with the Chinese
        // culture.
        localization.ChangeLanguage("zh-CN");

        Assert.Equal("开始", localization["start"]);
    }

    [Fact]
    public void WithoutConfigFileTheLanguageIsChinese()
    {
        Assert.Equal("zh-CN", ConfigManager.Load().Language);
    }

    [Fact]
    public void MalformedConfigThrows()
    {
        // Truncated JSON, cut off after the property name.
        File.WriteAllText(ConfigPath, "{ \"Language\": ");
        Assert.Throws<JsonException>(() => ConfigManager.Load());
    }
}
