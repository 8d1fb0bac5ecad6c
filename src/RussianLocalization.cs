/*
 * Replaces one of the game's language tables with Russian text read from an embedded binary
 * resource, and translates UI text that the table does not cover. A Harmony postfix on the
 * LanguageManager constructor passes the resource to LocalizationData.Apply. Apply accepts a line
 * only when the SHA-256 of the decoded English source matches the hash stored with it.
 * StaticTextPatch remembers Text components whose English it recognizes and rewrites them on each
 * language change, scene load and FlowManager start. InlineTextPatch reroutes selected string
 * literals in UI methods through a language check, and the plugin adds a link button to the main
 * menu and pause pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace HorseRussian
{
    public static class LocalizationData
    {
        /// <summary>
        /// Reverses the escaping used in table text. Because "#" becomes a fullwidth comma first,
        /// the last Replace restores colour tags. For example, "color=#ff0000" turns into
        /// "color=，ff0000" and then back into "color=#ff0000".
        /// </summary>
        public static string Decode(string text)
        {
            return text.Replace("#", "，").Replace("@", ",").Replace("~", "\"")
                .Replace("\\n", "\n").Replace("color=，", "color=#");
        }

        /// <summary>
        /// Reads the binary translation stream and returns how many lines were accepted. All edits
        /// go into a copy of tables[3], which is swapped in only after the whole stream validates.
        /// Any exception therefore leaves the game's table as it was.
        /// </summary>
        public static int Apply(List<Dictionary<string, string>> tables, Stream stream)
        {
            // Index 0 serves as the English source for hashing and index 3 is the slot being
            // replaced, so both must exist.
            if (tables == null || tables.Count <= 3 || tables[0] == null || tables[3] == null)
                throw new InvalidDataException("Таблица языков недоступна.");
            Dictionary<string, string> replacement = new Dictionary<string, string>(tables[3]);
            int applied = 0;
            using (BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8))
            using (System.Security.Cryptography.SHA256 hasher = System.Security.Cryptography.SHA256.Create())
            {
                // The stream layout is a header string, an Int32 count, and then count records,
                // each made of key, hash and text strings.
                if (reader.ReadString() != "MHD_RU_1") throw new InvalidDataException("Неизвестный формат перевода.");
                int count = reader.ReadInt32();
                // Rejects negative or oversized counts before the loop trusts the number.
                if (count < 0 || count > 50000) throw new InvalidDataException("Некорректное число строк.");
                HashSet<string> keys = new HashSet<string>();
                for (int index = 0; index < count; index++)
                {
                    string key = reader.ReadString();
                    string hash = reader.ReadString();
                    string text = reader.ReadString();
                    // Each key may appear once. A hash must be 64 characters, the length of a hex
                    // SHA-256, and the text must not be blank.
                    if (!keys.Add(key) || hash.Length != 64 || string.IsNullOrWhiteSpace(text))
                        throw new InvalidDataException("Некорректная строка перевода.");
                    string english;
                    // Keys unknown to the English table are skipped silently rather than treated
                    // as errors.
                    if (!tables[0].TryGetValue(key, out english)) continue;
                    // Hashes the decoded English string, not the raw table value, and formats it
                    // as lowercase hex with no dashes so it can be compared with the stored hash.
                    byte[] bytes = hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Decode(english)));
                    string actual = BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
                    // A mismatch means the English source differs from what the line was made for,
                    // so that line keeps the existing text.
                    if (actual == hash)
                    {
                        replacement[key] = text;
                        applied++;
                    }
                }
                // Trailing bytes after the last record make the whole stream invalid.
                if (stream.Position != stream.Length) throw new InvalidDataException("Лишние данные в переводе.");
            }
            tables[3] = replacement;
            return applied;
        }
    }

    [BepInPlugin("online.draredex.horse.russian", "Русский перевод DrareDex", "1.0.0")]
    public sealed class RussianLocalization : BaseUnityPlugin
    {
        internal static ManualLogSource Log;

        /// <summary>
        /// Keeps the logger in a static field so the patch classes can write to it. Errors during
        /// patching are logged instead of stopping the plugin.
        /// </summary>
        void Awake()
        {
            Log = Logger;
            try
            {
                new Harmony("online.draredex.horse.russian").PatchAll();
                SceneManager.sceneLoaded += OnSceneLoaded;
                Logger.LogInfo("Русский перевод 1.0.0 загружен. Проверенная сборка: 25627094.");
            }
            catch (Exception error)
            {
                Logger.LogError("Не удалось включить перевод: " + error);
            }
        }

        /// <summary>
        /// Each newly loaded scene can create fresh Text objects, so they are scanned again.
        /// </summary>
        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            StaticTextPatch.Register();
        }

        /// <summary>
        /// Unsubscribes the static handler so it does not outlive the plugin.
        /// </summary>
        void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    [HarmonyPatch(typeof(LanguageManager), MethodType.Constructor)]
    internal static class LanguageTablePatch
    {
        static void Postfix()
        {
            try
            {
                // Reads the private static list of language tables by reflection, right after the
                // constructor has filled it.
                FieldInfo field = AccessTools.Field(typeof(LanguageManager), "AllLanguageTables");
                List<Dictionary<string, string>> tables = (List<Dictionary<string, string>>)field.GetValue(null);
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("HorseRussian.strings"))
                {
                    // A missing resource is raised as an exception so it reaches the same log path
                    // as a bad stream.
                    if (stream == null) throw new InvalidOperationException("Файл перевода отсутствует.");
                    int count = LocalizationData.Apply(tables, stream);
                    RussianLocalization.Log.LogInfo("Применено строк перевода: " + count + ".");
                }
            }
            catch (Exception error)
            {
                // Apply swaps the table only on success, so after any failure the game keeps its
                // own text.
                RussianLocalization.Log.LogError("Сохранён штатный перевод: " + error);
            }
        }
    }

    [HarmonyPatch(typeof(LanguageManager), "GetLanguageString")]
    internal static class LanguageNamePatch
    {
        /// <summary>
        /// Overrides the display name returned for language value 3.
        /// </summary>
        static void Postfix(Language __0, ref string __result)
        {
            if (__0 == (Language)3) __result = "Русский";
        }
    }

    [HarmonyPatch(typeof(FlowManager), "Start")]
    internal static class MenuLinkPatch
    {
        /// <summary>
        /// Scans Text objects and adds the link buttons. A failure only logs a warning and does not
        /// affect the game's Start.
        /// </summary>
        static void Postfix(FlowManager __instance)
        {
            try
            {
                StaticTextPatch.Register();
                AddLink(__instance.MainMenuUIPage, "horse-mm");
                AddLink(__instance.PauseUIPage, "horse-ps");
            }
            catch (Exception error)
            {
                RussianLocalization.Log.LogWarning("Не удалось добавить ссылку DrareDex: " + error.Message);
            }
        }

        private static void AddLink(GameObject parent, string code)
        {
            // A child already named DrareDexLink means the button exists, so repeated Start calls
            // add no duplicates.
            if (parent == null || parent.transform.Find("DrareDexLink") != null) return;
            GameObject gameObject = new GameObject("DrareDexLink", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
            gameObject.transform.SetParent(parent.transform, false);
            RectTransform rect = (RectTransform)gameObject.transform;
            rect.anchorMin = new Vector2(.5f, 0f);
            rect.anchorMax = new Vector2(.5f, 0f);
            rect.pivot = new Vector2(.5f, 0f);
            // Anchored at the bottom centre, 24 units above the edge, with a size of 340 by 64.
            rect.anchoredPosition = new Vector2(0f, 24f);
            rect.sizeDelta = new Vector2(340f, 64f);

            Image image = gameObject.GetComponent<Image>();
            image.color = new Color(.08f, .09f, .12f, .95f);
            Button button = gameObject.GetComponent<Button>();
            button.targetGraphic = image;
            var colors = button.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1f, .55f, .45f);
            colors.pressedColor = new Color(.85f, .3f, .25f);
            button.colors = colors;
            // The lambda captures code, so each page's button opens its own page path.
            button.onClick.AddListener(() => OpenSite(code));

            GameObject labelObject = new GameObject("Label", typeof(RectTransform), typeof(Text));
            labelObject.transform.SetParent(gameObject.transform, false);
            RectTransform labelRect = (RectTransform)labelObject.transform;
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = Vector2.one;
            // The label fills the button, inset 10 units at the sides and 5 at the top and bottom.
            labelRect.offsetMin = new Vector2(10f, 5f);
            labelRect.offsetMax = new Vector2(-10f, -5f);

            Text label = labelObject.GetComponent<Text>();
            // Borrows the first font already used in the page so the label matches the menu. If
            // none is found, the built-in Arial is used.
            foreach (Text source in parent.GetComponentsInChildren<Text>(true))
            {
                if (source != label && source.font != null) { label.font = source.font; break; }
            }
            if (label.font == null) label.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            label.text = "Другие русификаторы и игры\nDrareDex.example";
            label.fontSize = 19;
            label.color = Color.white;
            label.alignment = TextAnchor.MiddleCenter;
            // Disables raycasts on the label so clicks reach the Button underneath.
            label.raycastTarget = false;
        }

        /// <summary>
        /// Opens an external web page whose path ends with the given code.
        /// </summary>
        private static void OpenSite(string code)
        {
            Application.OpenURL("https://draredex.example/g/" + code);
        }
    }

    /// <summary>
    /// Runs as a postfix on SettingManager.SetLanguage, and Register also calls it directly.
    /// </summary>
    [HarmonyPatch(typeof(SettingManager), "SetLanguage")]
    internal static class StaticTextPatch
    {
        /// <summary>
        /// Fixed English-to-Russian pairs for labels matched by their exact current text.
        /// </summary>
        private static readonly Dictionary<string, string> Translations = new Dictionary<string, string>
        {
            {"SETTINGS", "НАСТРОЙКИ"},
            {"FOV", "Угол обзора"},
            {"V-Sync", "Верт. синхронизация"}
        };
        /// <summary>
        /// Maps each recognized Text to its original English so it can be restored when another
        /// language is chosen.
        /// </summary>
        private static readonly Dictionary<Text, string> Originals = new Dictionary<Text, string>();
        /// <summary>
        /// Maps each Text to the table key "__" plus its GameObject name, used when that key's
        /// decoded English equals the text shown.
        /// </summary>
        private static readonly Dictionary<Text, string> Keys = new Dictionary<Text, string>();

        /// <summary>
        /// Does nothing until the language tables exist. Each component is recorded only once, so
        /// later scans while Russian is shown do not overwrite the stored English.
        /// </summary>
        internal static void Register()
        {
            FieldInfo field = AccessTools.Field(typeof(LanguageManager), "AllLanguageTables");
            List<Dictionary<string, string>> tables = (List<Dictionary<string, string>>)field.GetValue(null);
            if (tables == null || tables.Count == 0) return;
            // The true argument includes inactive objects, so hidden menus are captured too.
            foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>(true))
            {
                if (Translations.ContainsKey(text.text) && !Originals.ContainsKey(text))
                    Originals.Add(text, text.text);
                string key = "__" + text.gameObject.name;
                string value;
                if (tables[0].TryGetValue(key, out value) && LocalizationData.Decode(value) == text.text && !Keys.ContainsKey(text))
                    Keys.Add(text, key);
            }
            // Applies the current language immediately to everything just recorded.
            Postfix();
        }

        static void Postfix()
        {
            FlowManager flow = FlowManager.Instance;
            if (flow == null || flow.GameSettingManager == null) return;
            // Language value 3 selects the Russian strings, and any other value restores the
            // recorded text.
            bool russian = flow.GameSettingManager.CurrentSettings.Language == (Language)3;
            // Destroyed Unity objects compare equal to null, so they are skipped but stay in the
            // dictionary.
            foreach (var pair in Originals) if (pair.Key != null) pair.Key.text = russian ? Translations[pair.Value] : pair.Value;
            // Keyed texts are always re-read through LanguageManager.LOC, whatever the language.
            foreach (var pair in Keys) if (pair.Key != null) pair.Key.text = LanguageManager.LOC(pair.Value);
        }
    }

    [HarmonyPatch]
    internal static class InlineTextPatch
    {
        /// <summary>
        /// Literals to intercept, matched by exact equality, so even a lone "s" literal in a target
        /// method is rerouted.
        /// </summary>
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            {"Lv.", "Ур. "},
            {"Lv. ", "Ур. "},
            {" XP", " опыта"},
            {"XP: ", "Опыт: "},
            {"s", " с"}
        };

        /// <summary>
        /// Each named type that exists is checked, and a method is yielded once as soon as any of
        /// its ldstr operands is a key in Texts.
        /// </summary>
        static IEnumerable<MethodBase> TargetMethods()
        {
            string[] names = {"ForgeUI", "HorseGainTraitUI", "HorseTrainingFacilityUI", "HorseTrainingUI", "PlayerUI", "SelectedContractUI", "SingleContractUI", "SingleHorseTraitUI", "ContractSummaryUI"};
            foreach (string name in names)
            {
                Type type = AccessTools.TypeByName(name);
                if (type == null) continue;
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (method.GetMethodBody() != null)
                        foreach (var instruction in PatchProcessor.ReadMethodBody(method))
                            if (instruction.Key == OpCodes.Ldstr && Texts.ContainsKey((string)instruction.Value)) { yield return method; break; }
            }
        }

        /// <summary>
        /// Inserts a call to Localize right after each matching ldstr. The call takes the string
        /// from the stack and pushes its replacement, so the stack stays balanced.
        /// </summary>
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo localize = AccessTools.Method(typeof(InlineTextPatch), "Localize");
            foreach (CodeInstruction instruction in instructions)
            {
                yield return instruction;
                if (instruction.opcode == OpCodes.Ldstr && Texts.ContainsKey((string)instruction.operand))
                    yield return new CodeInstruction(OpCodes.Call, localize);
            }
        }

        /// <summary>
        /// Returns the literal unchanged unless the current language is value 3. The lookup cannot
        /// miss, because only keys of Texts are routed here.
        /// </summary>
        private static string Localize(string text)
        {
            FlowManager flow = FlowManager.Instance;
            if (flow == null || flow.GameSettingManager == null || flow.GameSettingManager.CurrentSettings.Language != (Language)3) return text;
            return Texts[text];
        }
    }
}
