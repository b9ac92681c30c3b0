/*
 * Stores application settings as indented JSON in config.json in the application base directory.
 * Load returns defaults when the file is missing or holds a JSON null. SaveLang reads the current
 * settings through Load, replaces only Language and writes the whole object back, so other stored
 * fields survive. Save overwrites the file with the given object as is.
 */
using System;
using System.IO;
using System.Text.Json;

namespace LANLETIA.Models
{
    public class AppConfig
    {
        /// <summary>
        /// This default applies whenever the file is missing or its JSON omits the Language
        /// property.
        /// </summary>
        public string Language { get; set; } = "zh-CN"; // 默认简体中文
    }

    public class ConfigManager
    {
        private static readonly string ConfigPath =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");

        // 加载配置
        public static AppConfig Load()
        {
            if (!File.Exists(ConfigPath))
                return new AppConfig();

            string json = File.ReadAllText(ConfigPath);
            // A literal null in the file deserializes to null and falls back to defaults;
            // malformed JSON makes Deserialize throw a JsonException instead.
            return JsonSerializer.Deserialize<AppConfig>(json) ?? new AppConfig();
        }

        // 只保存语言
        public static void SaveLang(string lang)
        {
            string dir = Path.GetDirectoryName(ConfigPath);

            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            // 先读取旧配置
            AppConfig config = Load();

            // 只修改语言
            config.Language = lang;

            string json = JsonSerializer.Serialize(config, new JsonSerializerOptions
            {
                WriteIndented = true//格式化
            });
            File.WriteAllText(ConfigPath, json);
        }

        // 保存整个配置
        public static void Save(AppConfig config)
        {
            string dir = Path.GetDirectoryName(ConfigPath);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            string json = JsonSerializer.Serialize(config, new JsonSerializerOptions
            {
                WriteIndented = true
            });
            File.WriteAllText(ConfigPath, json);
        }
    }
}
