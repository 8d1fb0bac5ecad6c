// Stand-in for the game's own classes that the plug-in patches, in the global namespace as in the game.
using System.Collections.Generic;
using UnityEngine;

public enum Language
{
    English,
    French,
    German,
    Spanish
}

public class LanguageManager
{
    public static List<Dictionary<string, string>> AllLanguageTables = new List<Dictionary<string, string>>();

    // A key, then its text in each language by slot; the game reads the same rows from its table.
    public static List<string[]> Rows = new List<string[]>
    {
        new[] {"__VolumeLabel", "Volume", "Volume", "Lautstärke", "Volumen"},
        new[] {"MENU_PLAY", "Play", "Jouer", "Spielen", "Jugar"},
        new[] {"HINT_START", "Press ~Start~@\\nthen pick a horse", "Appuyez sur ~Start~", "Drücke ~Start~", "Pulsa ~Start~"}
    };

    public LanguageManager()
    {
        AllLanguageTables = new List<Dictionary<string, string>>();
        for (int slot = 1; slot < Rows[0].Length; slot++)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            foreach (string[] row in Rows) table[row[0]] = row[slot];
            AllLanguageTables.Add(table);
        }
    }

    public static string LOC(string key)
    {
        Language language = FlowManager.Instance.GameSettingManager.CurrentSettings.Language;
        return AllLanguageTables[(int)language][key].Replace("#", "，").Replace("@", ",").Replace("~", "\"")
            .Replace("\\n", "\n").Replace("color=，", "color=#");
    }

    public static string GetLanguageString(Language language)
    {
        return language.ToString();
    }
}

public class GameSettings
{
    public Language Language;
}

public class SettingManager
{
    public GameSettings CurrentSettings = new GameSettings();

    public void SetLanguage(Language language)
    {
        CurrentSettings.Language = language;
    }
}

public class FlowManager : MonoBehaviour
{
    public static FlowManager Instance;
    public GameObject MainMenuUIPage;
    public GameObject PauseUIPage;
    public SettingManager GameSettingManager = new SettingManager();

    void Awake()
    {
        Instance = this;
    }

    public void Start()
    {
    }
}

public class PlayerUI : MonoBehaviour
{
    public int Level = 3;
    public int Experience = 120;

    public string BuildLine()
    {
        return "Lv." + Level + "  " + Experience + " XP";
    }
}
