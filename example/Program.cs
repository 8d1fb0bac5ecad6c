/*
 * Plays both the plug-in host and the game. Main attaches the plug-in. RunGame then builds a flow
 * manager with two pages of labels, a player UI and fresh language tables, calls Start and loads a
 * scene. For language slot 3 and then English, it sets the language and prints the language name,
 * every label on both pages and the player line. Under slot 3 it also clicks each page's link
 * button.
 */
using System;
using System.Runtime.CompilerServices;
using HorseRussian;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Does what BepInEx and the game would: attaches the plug-in, builds the game's objects,
// switches the language and clicks the plug-in's buttons, printing what comes back.
public static class Program
{
    public static void Main()
    {
        new GameObject("BepInEx_Manager").AddComponent<RussianLocalization>();
        RunGame();
    }

    // Kept apart from Main so that the game's methods are compiled only after the plug-in has
    // patched them.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void RunGame()
    {
        FlowManager flow = new GameObject("FlowManager").AddComponent<FlowManager>();
        // Each label object is named after its starting text, so each printed line shows the
        // English original beside the label's current text.
        flow.MainMenuUIPage = Page("MainMenuUIPage", "SETTINGS", "FOV");
        flow.PauseUIPage = Page("PauseUIPage", "V-Sync");
        Label(flow.PauseUIPage, "VolumeLabel", "Volume");
        PlayerUI player = new GameObject("PlayerUI").AddComponent<PlayerUI>();
        new LanguageManager();
        // Called by hand because the engine used here never calls Start on components.
        flow.Start();
        SceneManager.LoadScene("MainMenu");

        // (Language)3 has no named member in the enum; it is the slot that the plug-in fills with
        // Russian.
        foreach (Language language in new[] {(Language)3, Language.English})
        {
            flow.GameSettingManager.SetLanguage(language);
            Console.WriteLine("Language " + (int)language + ": " + LanguageManager.GetLanguageString(language));
            foreach (GameObject page in new[] {flow.MainMenuUIPage, flow.PauseUIPage})
                foreach (Text text in page.GetComponentsInChildren<Text>(true))
                    Console.WriteLine("  " + page.name + "/" + text.gameObject.name + ": " + text.text.Replace("\n", " | "));
            Console.WriteLine("  PlayerUI: " + player.BuildLine());
            if (language == (Language)3)
                foreach (GameObject page in new[] {flow.MainMenuUIPage, flow.PauseUIPage})
                    page.transform.Find("DrareDexLink").gameObject.GetComponent<Button>().onClick.Invoke();
        }
    }

    private static GameObject Page(string name, params string[] texts)
    {
        GameObject page = new GameObject(name, typeof(RectTransform));
        foreach (string value in texts) Label(page, value, value);
        return page;
    }

    private static void Label(GameObject page, string name, string value)
    {
        GameObject child = new GameObject(name, typeof(RectTransform), typeof(Text));
        child.transform.SetParent(page.transform, false);
        child.GetComponent<Text>().text = value;
    }
}
