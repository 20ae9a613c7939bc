/*
 * Loads per-locale string tables through the content client's cache and replaces #key# tokens in
 * text with the active table's values. Start sets the token pattern and the device culture, reads
 * localeSettings, and applies the default locale, which may be redirected by an OverrideLocale
 * entry. ApplyLocale tries up to three file names for a locale, then installs the table, picks an
 * override font by quality level and raises OnLocaleChanged. If the content client is still busy
 * at Start, a one-shot state handler reloads everything once it goes idle. The player's chosen
 * locale is saved and restored through SerializableData, and a debug menu section can force the
 * default or a test locale.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Singleton that owns the active locale's string table and override font, and raises
/// OnLocaleChanged whenever ApplyLocale installs a new table.
/// </summary>
public class SyberioLocalizationManager : SyberioExplicitSingletonComponent<SyberioLocalizationManager>, SyberioDebugMenu.Section {

    /// <summary>
    /// A font that ApplyLocale matches by Name against a locale's override font name plus a quality
    /// suffix; its assets come from Resources on demand and are released by DestroyFont.
    /// </summary>
    [Serializable]
    public class FontSettings {
        public string Name;
        public string FontFilePath;
        public string FontMaterialPath;

        public bool ClampFonts;
        public float MinCharacterSize = 1f;
        public float MaxCharacterSize = 1f;
        public float MinCharacterSpacing = 1f;
        public float MaxCharacterSpacing = 1f;

        public TextAsset FontFile { get; private set; }
        public Material FontMaterial { get; private set; }

        /// <summary>
        /// Each asset is loaded only while it is still null, so a second call after a partial
        /// failure retries just the missing one; the final warning fires if either is still null.
        /// </summary>
        public void LoadFont() {
            if (null == FontFile) {
                if (string.IsNullOrEmpty(FontFilePath)) {
                    Debug.LogWarning("SyberioLocalizationManager: FontFilePath not specified");
                } else {
                    FontFile = Resources.Load(FontFilePath, typeof(TextAsset)) as TextAsset;
                }
            }
            if (null == FontMaterial) {
                if (string.IsNullOrEmpty(FontMaterialPath)) {
                    Debug.LogWarning("SyberioLocalizationManager: FontFilePath not specified");
                } else {
                    FontMaterial = Resources.Load(FontMaterialPath, typeof(Material)) as Material;
                }
            }
            if (null == FontFile || null == FontMaterial) {
                Debug.LogWarning("SyberioLocalizationManager: Failed to load font");
            }
        }

        /// <summary>
        /// Unloads both assets and clears the properties, so a later LoadFont reads them from
        /// Resources again.
        /// </summary>
        public void DestroyFont() {
            if (null != FontFile) {
                Resources.UnloadAsset(FontFile);
                FontFile = null;
            }
            if (null != FontMaterial) {
                Resources.UnloadAsset(FontMaterial);
                FontMaterial = null;
            }
        }
    }

    /// <summary>
    /// Entry of localeSettings.txt, keyed by lower-case culture name such as "de-de":
    /// OverrideLocale redirects the detected locale in ApplyDefaultLocale, and OverrideFont is a
    /// Fonts name before the quality suffix is appended.
    /// </summary>
    [Serializable]
    private class LocaleSettings {
        public string OverrideLocale;
        public string OverrideFont;
    }

    /// <summary>
    /// One id/value pair read from a strings file; ApplyLocale copies these into a dictionary.
    /// </summary>
    private class StringEntry {
        public string Id;
        public string Value;

        public override string ToString() {
            return JsonWriter.Serialize(this);
        }
    }

    /// <summary>
    /// Holds the locale picked through ChangeLocale; it is what SerializeToJsonWriter writes and
    /// DeserializeFromJsonReader reads back.
    /// </summary>
    [Serializable]
    public class SerializableData {
        public string SelectedLocale;
    }

    /// <summary>
    /// Raised after every successful ApplyLocale that installs a table, forced reloads of the same
    /// locale included; being static, subscribing does not need the instance.
    /// </summary>
    public static event Action OnLocaleChanged;

    /// <summary>
    /// Candidates searched by Name when a locale asks for an override font.
    /// </summary>
    public FontSettings[] Fonts;

    /// <summary>
    /// When false, a locale change unloads the previous override font and drops every cached table
    /// except the new one.
    /// </summary>
    public bool KeepInactiveLoaded;
    public bool DebugLogging;
    /// <summary>
    /// Read only in Start: LocaleToTest is applied after the default locale, a failed test falls
    /// back to the default again, and the flag is then cleared.
    /// </summary>
    public bool TestLocale;
    /// <summary>
    /// One debug menu button is drawn per entry.
    /// </summary>
    public string[] SupportedTestLocales = { "en-US", "fr-fr", "it-it", "de-de", "es-es" };
    public string LocaleToTest = "de-de";

    private string locale;
    /// <summary>
    /// Key of the active table, possibly a fallback of the requested locale; the empty string means
    /// the base "strings" file.
    /// </summary>
    public string Locale {
        get {
            return locale;
        }
        private set {
            locale = value;
        }
    }

    private string language;
    /// <summary>
    /// First two characters of the locale that was requested, not of the fallback that loaded:
    /// requesting "pt-br" gives "pt".
    /// </summary>
    public string Language {
        get {
            return language;
        }
    }
    /// <summary>
    /// The Fonts entry chosen for the current locale, or null when the locale has none or it was
    /// not found.
    /// </summary>
    public FontSettings OverrideFont { get; private set; }

    /// <summary>
    /// Regex used by LocalizeString; it is null before Start, and LocalizeString then returns its
    /// input unchanged.
    /// </summary>
    public string StringPattern { get; set; }

    /// <summary>
    /// Set in Start from GetCultureFromUnity; ApplyDefaultLocale reads its Name.
    /// </summary>
    public System.Globalization.CultureInfo CultureInfo { get; set; }

    /// <summary>
    /// Loaded tables keyed by the locale they were stored under, which can be a fallback name like
    /// "pt" rather than the one requested.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> localeStrings = new Dictionary<string, Dictionary<string, string>>(1);
    /// <summary>
    /// Replaced as a whole by LoadLocaleSettings, and only when the loaded config has entries.
    /// </summary>
    private Dictionary<string, LocaleSettings> localeSettings = new Dictionary<string, LocaleSettings>(1);

    /// <summary>
    /// Null until the first successful ApplyLocale, during which LocalizeString passes text through
    /// unchanged.
    /// </summary>
    private Dictionary<string, string> currentLocaleStrings;

    /// <summary>
    /// Shared by LocalizeString calls and cleared at the start of each.
    /// </summary>
    private System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
    private SyberioDebugMenu.SectionHelper sectionHelper = new SyberioDebugMenu.SectionHelper("SyberioLocalizationManager");

    [SerializeField]
    private SerializableData serializableData = new SerializableData();

    /// <summary>
    /// The pattern and culture must be set before ApplyDefaultLocale, which reads CultureInfo.
    /// </summary>
    private void Start() {
        StringPattern = "\\#([^\\#]+)(?=(\\#))";

        CultureInfo = GetCultureFromUnity();

        LoadLocaleSettings();

        ApplyDefaultLocale();

        if (TestLocale) {
            if (!ApplyLocale(LocaleToTest)) {
                ApplyDefaultLocale();
            }
            TestLocale = false;
        }

        // Tables read while the client is updating may be replaced afterwards, so the handler
        // reloads them once it is idle; no handler is added when the client is already idle.
        if (SyberioCMSClient.InstanceExists && SyberioCMSClient.Instance.IsBusy) {
            SyberioCMSClient.Instance.OnStateChange += CMSStateChangeHandler;
        }
    }

    /// <summary>
    /// Removes the state handler in case it never fired, then unloads every configured font, not
    /// only the active override.
    /// </summary>
    public override void OnDestroy() {
        if (SyberioCMSClient.InstanceExists) {
            SyberioCMSClient.Instance.OnStateChange -= CMSStateChangeHandler;
        }

        foreach (var font in Fonts) {
            font.DestroyFont();
        }

        base.OnDestroy();
    }

    private void Log(object messageObject, UnityEngine.Object refObject = null) {
        if (DebugLogging) {
            if (null != refObject) {
                Debug.Log("SyberioLocalizationManager: " + messageObject, refObject);
            } else {
                Debug.Log("SyberioLocalizationManager: " + messageObject);
            }
        }
    }

    /// <summary>
    /// State changes while the client stays busy are ignored; the first idle one reloads settings,
    /// empties the cache, force-reapplies the current locale and then unsubscribes, so the reload
    /// runs once.
    /// </summary>
    public void CMSStateChangeHandler(SyberioCMSClient.State state) {
        if (!SyberioCMSClient.Instance.IsBusy) {
            LoadLocaleSettings();
            localeStrings.Clear();
            ApplyLocale(Locale, true);

            SyberioCMSClient.Instance.OnStateChange -= CMSStateChangeHandler;
        }
    }

    /// <summary>
    /// Returns true only when a non-empty config was read; an exception or empty result keeps the
    /// previous settings and returns false.
    /// </summary>
    private bool LoadLocaleSettings() {
        SyberioSerializableDictionary<string, LocaleSettings> localeConfig = null;
        try {
            localeConfig = SyberioCMSClient.Instance.GetCachedObject<SyberioSerializableDictionary<string, LocaleSettings>>("Localization", "localeSettings.txt", "Localization/localeSettings", SyberioUtils.IOSettings.Json);
        } catch (Exception e) {
            Debug.LogWarning("Failed to load locale settings with exception:" + e.Message, this);
        }
        if (null != localeConfig && localeConfig.Count > 0) {
            localeSettings = localeConfig;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Maps the device culture through any OverrideLocale entry in localeSettings, then falls back
    /// to the base strings file (empty locale) if that locale has no strings.
    /// </summary>
    private bool ApplyDefaultLocale(bool forceReload = false) {
        if (null == localeSettings || localeStrings.Count == 0) {
            if (!LoadLocaleSettings()) {
                return false;
            }
        }

        // Stays empty, meaning the base strings file, when the culture has no name.
        var locale = string.Empty;
        if (null != CultureInfo && !string.IsNullOrEmpty(CultureInfo.Name)) {
            // Lower-cased so "de-DE" becomes "de-de", the form used by localeSettings keys and
            // file names.
            locale = CultureInfo.Name.ToLower();

            Log("Detected locale " + locale);

            LocaleSettings localeSetting;
            if (localeSettings.TryGetValue(locale, out localeSetting)) {
                // Any non-null OverrideLocale redirects, so an empty one sends the device to the
                // base strings file.
                if (localeSetting.OverrideLocale != null) {
                    locale = localeSetting.OverrideLocale;
                    Log("Overriding with locale " + locale);
                }
            }
        }

        // If the locale found no file even after ApplyLocale's fallbacks, the base file is tried
        // and that result is returned.
        if (!ApplyLocale(locale, forceReload) && !string.IsNullOrEmpty(locale)) {
            Debug.LogWarning("Locale " + locale + " requested but not found, using default");
            return ApplyLocale(string.Empty, forceReload);
        }
        return true;
    }

    private bool ApplyLocale(string locale, bool forceReload = false) {
        // A null locale is handled as the empty one, the base file.
        if (null == locale) {
            locale = string.Empty;
        }
        // A locale shorter than two characters gives an empty language.
        var language = locale.Length >= 2 ? locale.Substring(0, 2) : string.Empty;

        // Skips reloading only when a table is already active, so the first call with the empty
        // locale still loads the base "strings" file.
        if (!forceReload && Locale == locale && null != currentLocaleStrings) {
            return true;
        }

        Dictionary<string, string> newLocaleStrings = null;
        // A forced reload bypasses the in-memory cache and reads the files again, as done after
        // the content client finishes updating.
        if (forceReload || !localeStrings.TryGetValue(locale, out newLocaleStrings)) {
            if (SyberioCMSClient.InstanceExists) {
                // Locale "de-de" reads strings.de-de.txt from the Localization package, with
                // Localization/strings.de-de as the resource path passed along.
                var file = "strings";
                if (!string.IsNullOrEmpty(locale)) {
                    file += "." + locale;
                }

                var locales = SyberioCMSClient.Instance.GetCachedObject<StringEntry[]>("Localization", file + ".txt", "Localization/" + file, SyberioUtils.IOSettings.Json);

                // Fallback example for "pt-br": strings.pt-br is tried, then strings.pt, then
                // strings.pt-pt; the first with entries wins and locale keeps that name.
                if (null != locales  && locales.Length > 0) {
                    newLocaleStrings = new Dictionary<string, string>(locales.Length);
                    foreach (var stringEntry in locales) {
                        // A duplicate Id overwrites the earlier value, so the last entry wins.
                        newLocaleStrings[stringEntry.Id] = stringEntry.Value;
                    }
                } else {
                    // try the first two letters without the trailing dash
                    locale = language;

                    file = "strings";
                    if (!string.IsNullOrEmpty(locale)) {
                        file += "." + locale;
                    }

                    locales = SyberioCMSClient.Instance.GetCachedObject<StringEntry[]>("Localization", file + ".txt", "Localization/" + file, SyberioUtils.IOSettings.Json);

                    if (null != locales && locales.Length > 0) {
                        newLocaleStrings = new Dictionary<string, string>(locales.Length);
                        foreach (var stringEntry in locales) {
                            newLocaleStrings[stringEntry.Id] = stringEntry.Value;
                        }
                    } else {
                        // try the first two letters repeated after a dash, like "xx-xx"
                        locale = string.Format("{0}-{0}", language);

                        file = "strings";
                        if (!string.IsNullOrEmpty(locale)) {
                            file += "." + locale;
                        }

                        locales = SyberioCMSClient.Instance.GetCachedObject<StringEntry[]>("Localization", file + ".txt", "Localization/" + file, SyberioUtils.IOSettings.Json);

                        if (null != locales && locales.Length > 0) {
                            newLocaleStrings = new Dictionary<string, string>(locales.Length);
                            foreach (var stringEntry in locales) {
                                newLocaleStrings[stringEntry.Id] = stringEntry.Value;
                            }
                        }
                    }
                }
            }
        }

        // Nothing below runs when no file produced entries, so a failed change leaves the previous
        // locale, table and font in place.
        if (null != newLocaleStrings) {
            // Runs before the new font is chosen, so reselecting the same font reloads its assets.
            if (!KeepInactiveLoaded && null != OverrideFont) {
                OverrideFont.DestroyFont();
            }

            OverrideFont = null;

            LocaleSettings localeSetting;
            // Looks up settings under the locale that actually loaded, which may be the fallback
            // rather than the requested name.
            if (localeSettings.TryGetValue(locale, out localeSetting)) {
                // try to apply the override font, starting from the ideal quality level and falling back through
                // the following levels if that quality hasn't been set up.

                if (!string.IsNullOrEmpty(localeSetting.OverrideFont)) {
                    // Example: an ideal level of 1 tries OverrideFont plus the level 1 suffix,
                    // then the level 2 suffix, and stops.
                    var qualityLevel = SyberioUtils.DetermineIdealQualityLevel();

                    // Tries the quality suffix for each level from the ideal one upward until a
                    // matching Fonts entry is found. Levels at 3 or above are never tried.
                    do {
                        var overrideName = localeSetting.OverrideFont + SyberioUtils.AssetQualitySuffixes[(int)qualityLevel];

                        foreach (var font in Fonts) {
                            // The first Fonts entry with that exact name is taken and loaded.
                            if (font.Name == overrideName) {
                                OverrideFont = font;
                                font.LoadFont();
                                break;
                            }
                        }

                        if (null != OverrideFont) {
                            break;
                        }

                        qualityLevel++;
                    } while ((int)qualityLevel < 3);

                    if (null == OverrideFont) {
                        Debug.LogWarning("Locale settings for " + locale + " requested override font " + localeSetting.OverrideFont + " but it isn't set up", this);
                    }
                }
            }

            // Unless KeepInactiveLoaded is set, only the new locale's table stays cached, and
            // switching back means reading its file again.
            if (!KeepInactiveLoaded) {
                localeStrings.Clear();
            }

            // Stored under the loaded name, so a later request for "pt-br" that fell back to "pt"
            // misses the cache and reads the files again.
            localeStrings[locale] = currentLocaleStrings = newLocaleStrings;

            // Locale takes the fallback name while language keeps the requested prefix.
            Locale = locale;
            this.language = language;

            // Logged whatever DebugLogging says.
            Debug.Log("Loaded locale " + locale + " with language " + language);

            if (null != OnLocaleChanged) {
                OnLocaleChanged();
            }

            return true;
        }


        // Reached when no tried file had entries and nothing was cached, or when no content client
        // exists for an uncached locale.
        return false;
    }

    /// <summary>
    /// Static entry point that returns the input unchanged when no manager exists, so text
    /// components can call it at any time.
    /// </summary>
    public static string SLocalizeString(string sIn) {
        if (SyberioLocalizationManager.InstanceExists) {
            return SyberioLocalizationManager.Instance.LocalizeString(sIn);
        } else {
            return sIn;
        }
    }

    // This is being used instead of standard Unity calls.  Unity has returned non-InvariantCulture calls in some circumstances.
    public static System.Globalization.CultureInfo GetCultureFromUnity() {
        // Each system language maps to one fixed culture name; ApplyDefaultLocale lower-cases it
        // before use.
        switch (Application.systemLanguage) {
            case SystemLanguage.Afrikaans:
                return new System.Globalization.CultureInfo("af-ZA");

            case SystemLanguage.Arabic:
                return new System.Globalization.CultureInfo("ar-SA");

            case SystemLanguage.Basque:
                return new System.Globalization.CultureInfo("eu-ES");

            case SystemLanguage.Belarusian:
                return new System.Globalization.CultureInfo("be-BY");

            case SystemLanguage.Bulgarian:
                return new System.Globalization.CultureInfo("bg-BG");

            case SystemLanguage.Catalan:
                return new System.Globalization.CultureInfo("ca-ES");

            case SystemLanguage.Chinese:
                // Chinese always maps to the simplified mainland culture.
                return new System.Globalization.CultureInfo("zh-CN");

            case SystemLanguage.Czech:
                return new System.Globalization.CultureInfo("cs-CZ");

            case SystemLanguage.Danish:
                return new System.Globalization.CultureInfo("da-DK");

            case SystemLanguage.Dutch:
                return new System.Globalization.CultureInfo("nl-NL");

            case SystemLanguage.English:
                return new System.Globalization.CultureInfo("en-US");

            case SystemLanguage.Estonian:
                return new System.Globalization.CultureInfo("et-EE");

            case SystemLanguage.Faroese:
                return new System.Globalization.CultureInfo("fo-FO");

            case SystemLanguage.Finnish:
                return new System.Globalization.CultureInfo("fi-FI");

            case SystemLanguage.French:
                return new System.Globalization.CultureInfo("fr-FR");

            case SystemLanguage.German:
                return new System.Globalization.CultureInfo("de-DE");

            case SystemLanguage.Greek:
                return new System.Globalization.CultureInfo("el-GR");

            case SystemLanguage.Hebrew:
                return new System.Globalization.CultureInfo("he-IL");

            case SystemLanguage.Hungarian:
                return new System.Globalization.CultureInfo("hu-HU");

            case SystemLanguage.Icelandic:
                return new System.Globalization.CultureInfo("is-IS");

            case SystemLanguage.Indonesian:
                return new System.Globalization.CultureInfo("id-ID");

            case SystemLanguage.Italian:
                return new System.Globalization.CultureInfo("it-IT");

            case SystemLanguage.Japanese:
                return new System.Globalization.CultureInfo("ja-JP");

            case SystemLanguage.Korean:
                return new System.Globalization.CultureInfo("ko-KR");

            case SystemLanguage.Latvian:
                return new System.Globalization.CultureInfo("lv-LV");

            case SystemLanguage.Lithuanian:
                return new System.Globalization.CultureInfo("lt-LT");

            // Norwegian is mapped to Nynorsk here, not Bokmål.
            case SystemLanguage.Norwegian:
                return new System.Globalization.CultureInfo("nn-NO");

            case SystemLanguage.Polish:
                return new System.Globalization.CultureInfo("pl-PL");

            // Portuguese maps to Portugal, so Brazilian devices also detect pt-pt.
            case SystemLanguage.Portuguese:
                return new System.Globalization.CultureInfo("pt-PT");

            case SystemLanguage.Romanian:
                return new System.Globalization.CultureInfo("ro-RO");

            case SystemLanguage.Russian:
                return new System.Globalization.CultureInfo("ru-RU");

            // SerboCroatian maps to the Croatian culture.
            case SystemLanguage.SerboCroatian:
                return new System.Globalization.CultureInfo("hr-HR");

            case SystemLanguage.Slovak:
                return new System.Globalization.CultureInfo("sk-SK");

            case SystemLanguage.Slovenian:
                return new System.Globalization.CultureInfo("sl-SI");

            case SystemLanguage.Spanish:
                return new System.Globalization.CultureInfo("es-ES");

            case SystemLanguage.Swedish:
                return new System.Globalization.CultureInfo("sv-SE");

            case SystemLanguage.Thai:
                return new System.Globalization.CultureInfo("th-TH");

            case SystemLanguage.Turkish:
                return new System.Globalization.CultureInfo("tr-TR");

            case SystemLanguage.Ukrainian:
                return new System.Globalization.CultureInfo("uk-UA");

            case SystemLanguage.Vietnamese:
                return new System.Globalization.CultureInfo("vi-VN");

            // Any language not listed, Unknown included, is treated as English (United States).
            default:
                return new System.Globalization.CultureInfo("en-US");
        }
    }

    /// <summary>
    /// Replaces every #key# whose key is in the current table. Unknown keys and their # marks are
    /// copied through as they are. For example "Go #play#!" with play=Jouer becomes "Go Jouer!".
    /// </summary>
    public string LocalizeString(string sIn) {
        // Without a pattern or an active table the input comes back as it is; null input is
        // returned as null.
        if (null == sIn || null == StringPattern || null == currentLocaleStrings) {
            return sIn;
        }

        stringBuilder.Length = 0;
        int lastIndex = 0;

        // The pattern captures up to the next '#' but only peeks at it, so a closing '#' is not
        // consumed and can open the next match.
        var matchCollection = Regex.Matches(sIn, StringPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        foreach (Match match in matchCollection) {
            // copy everything before the match
            if (match.Index > lastIndex) {
                stringBuilder.Append(sIn.Substring(lastIndex, match.Index - lastIndex));
                lastIndex = match.Index;
            }

            // replace the match
            var key = match.Groups[1].Value;

            string val;
            // Example: in "Go #play#!" the match "#play" sits at index 3 with length 5, so
            // lastIndex becomes 9 and only "!" is copied afterwards; the lookup is case-sensitive
            // even though the regex uses IgnoreCase.
            if (currentLocaleStrings.TryGetValue(key, out val)) {
                stringBuilder.Append(val);

                // we matched one-ahead to find the end, so skip one more char
                lastIndex = match.Index + match.Length + 1;
            }
        }

        // copy the rest
        if (lastIndex < sIn.Length) {
            stringBuilder.Append(sIn.Substring(lastIndex, sIn.Length - lastIndex));
        }

        // The extra comparison runs only when DebugLogging is on.
        if (DebugLogging && sIn == stringBuilder.ToString()) {
            Log("Localized string unchanged for " + sIn);
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Stores the choice so it is saved by SerializeToJsonWriter, even if ApplyLocale then fails to
    /// find it.
    /// </summary>
    public void ChangeLocale(string newLocale) {
        // The stored choice survives even when ApplyLocale then finds no file for it.
        serializableData.SelectedLocale = newLocale;
        ApplyLocale(newLocale);
    }

    public void SerializeToJsonWriter(JsonWriter writer) {
        writer.Write(serializableData);
    }

    /// <summary>
    /// A missing or null SelectedLocale resets the saved data and leaves the current locale as it
    /// is.
    /// </summary>
    public void DeserializeFromJsonReader(JsonReader reader) {
        // A successful read replaces the saved choice before it is applied.
        serializableData = reader.Deserialize<SerializableData>();
        if (null != serializableData && null != serializableData.SelectedLocale) {
            ApplyLocale(serializableData.SelectedLocale);
        } else {
            serializableData = new SerializableData();
        }
    }

    /// <summary>
    /// The buttons are drawn only when the helper's call returns true.
    /// </summary>
    public void OnDebugMenuGui() {
        if (sectionHelper.OnDebugMenuGui()) {
            if (GUILayout.Button("Default locale")) {
                TestLocale = false;
                // A forced reload rereads the device default's files even if that locale is
                // active.
                ApplyDefaultLocale(true);
                sectionHelper.DebugOutput = string.Empty;
            }

            foreach (var testLocale in SupportedTestLocales) {
                if (GUILayout.Button("Test " + testLocale)) {
                    // Only sets the flag. The test locale is applied in Start, so it takes effect
                    // on the next start.
                    TestLocale = true;
                    // The chosen locale is applied only when Start runs again.
                    LocaleToTest = testLocale;
                    sectionHelper.DebugOutput = "Testing Locale " + testLocale;
                }
            }

        }
    }

    /// <summary>
    /// Adds nothing to the debug info view.
    /// </summary>
    public void OnDebugInfoGui() {
    }
}
