/*
 * Loads every text in the constructor, so a missing or empty file leaves the table empty.
 * GlobalInitialization then reports a critical failure instead of becoming ready. Lookups never
 * fail: an unknown key falls back to itself. Settings are a separate per-type table, filled by
 * each setting's own Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TellaDor.Configuration;
using UnityEngine;

namespace TellaDor.Services
{
    // Texts by key from Data/Localization.<Language>.txt (lines "key=text", '#' comments, "\n" for a line break);
    // the language comes from the configuration key Language (default "en"). An unknown key gives the key itself.
    public class LocalizationService : ILocalizationService, IGlobalService
    {
        /// <summary>
        /// Keys ignore case, so "Title" and "title" are the same entry. A later line with the same
        /// key overwrites the earlier one.
        /// </summary>
        readonly Dictionary<string, string> texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public LocalizationService(IConfiguration configuration)
        {
            Language = configuration.GetValue("Language") ?? "en";
            FilePath = Path.Combine(AppContext.BaseDirectory, "Data", $"Localization.{Language}.txt");
            if (!File.Exists(FilePath)) return;
            // Turns the two characters backslash and n into a real line break, so "a\nb" shows on
            // two lines.
            foreach (var (key, text) in FileManager.ReadKeyValueLines(FilePath)) texts[key] = text.Trim().Replace("\\n", "\n");
        }

        public string ServiceName => "LocalizationService";
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;
        public string Language { get; }
        public string FilePath { get; }

        public void GlobalInitialization()
        {
            if (texts.Count == 0)
            {
                OnServiceFailed?.Invoke(this, FatalErrors.InstallationError, ErrorSeverity.Critical, "No localization texts in " + FilePath);
                return;
            }
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        /// <summary>
        /// A null key returns null.
        /// </summary>
        public string Get(string key) => key != null && texts.TryGetValue(key, out var t) ? t : key;

        Dictionary<Type, ConfigurableSetting> settings = new Dictionary<Type, ConfigurableSetting>();
        public void AddSetting(ConfigurableSetting setting) { if (setting != null) setting.Write(ref settings); }
        /// <summary>
        /// Looks up by the exact requested type and returns null when nothing was stored under it.
        /// </summary>
        public T GetSetting<T>() where T : ConfigurableSetting => settings.TryGetValue(typeof(T), out var s) ? (T)s : null;
    }
}
