// Stand-in for the localization add-on's service (SunCubeStudio.Localization): the launcher's texts,
// by language, from Localization.json (src/Resources), which the build copies beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace SunCubeStudio.Localization {
    public class LocalizationService {
        static readonly Dictionary<string, Dictionary<string, string>> texts =
            JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Localization.json")));

        public static LocalizationService Instance { get; } = new LocalizationService();

        // The language's name: English until one is set, then remembered in PlayerPrefs.
        public string Localization {
            get { return PlayerPrefs.GetString("Localization", "English"); }
            set { PlayerPrefs.SetString("Localization", value); }
        }

        public string GetTextByKey(string key) {
            return texts[Localization].TryGetValue(key, out string text) ? text : key;
        }
    }
}
