/*
 * Holds the UI culture, which is read from the saved config once when Instance is first created,
 * and looks up texts by key in that culture. A language change also saves the code to the config.
 */
using System.Globalization;
using LANLETIA.Models;

namespace LANLETIA.ViewModels
{
    /// <summary>
    /// 界面文本的多语言来源：绑定到 Localization[key]，切换语言时全部刷新
    /// </summary>
    public class LocalizationViewModel : ViewModelBase
    {
        public static LocalizationViewModel Instance { get; } = new LocalizationViewModel();

        private CultureInfo _culture = new CultureInfo(ConfigManager.Load().Language);

        /// <summary>
        /// An unknown key yields null from GetString; the ! only silences the nullable warning.
        /// </summary>
        public string this[string key] => LANLETIA.Resources.Resources.ResourceManager.GetString(key, _culture)!;

        public string GetLanguage() => _culture.Name;

        public void ChangeLanguage(string langCode)
        {
            _culture = new CultureInfo(langCode);
            ConfigManager.SaveLang(langCode);
            // 索引器的变更通知，刷新所有 Localization[...] 绑定
            OnPropertyChanged("Item[]");
        }
    }
}
