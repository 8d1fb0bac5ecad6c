/*
 * Runs the plug-in against the stubbed game. GameTest redirects console output so that Log can
 * read and clear it, and it attaches the plug-in once. BuildGame makes two pages of labels and
 * fresh language tables, then calls Start. The tests check the start message and the scene-load
 * hook, the slot 3 language name, one link per page and the link label's font. They also check
 * that labels and the player line are translated under slot 3 and return when the language changes
 * back.
 */
using System;
using System.IO;
using System.Linq;
using HorseRussian;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The plug-in is attached once per process, as BepInEx does, before any test method is compiled,
// so that no game method is inlined ahead of its patch.
public abstract class GameTest
{
    protected static readonly StringWriter Output = new StringWriter();
    protected static readonly RussianLocalization Plugin;
    protected static readonly string StartLog;

    static GameTest()
    {
        // Set before the plug-in is attached so that its start message lands in Output and is kept
        // in StartLog.
        Console.SetOut(Output);
        Plugin = new GameObject("BepInEx_Manager").AddComponent<RussianLocalization>();
        StartLog = Log();
    }

    protected static string Log()
    {
        string log = Output.ToString();
        // Clearing after each read lets a test call Log once to drop earlier output before the
        // step it checks.
        Output.GetStringBuilder().Clear();
        return log;
    }

    protected static FlowManager BuildGame()
    {
        FlowManager flow = new GameObject("FlowManager").AddComponent<FlowManager>();
        flow.MainMenuUIPage = new GameObject("MainMenuUIPage", typeof(RectTransform));
        flow.PauseUIPage = new GameObject("PauseUIPage", typeof(RectTransform));
        // Only this label gets a font, so the main-menu link has one to reuse while the pause page
        // has none.
        AddText(flow.MainMenuUIPage, "SETTINGS", "SETTINGS").font = new Font();
        AddText(flow.MainMenuUIPage, "FOV", "FOV");
        AddText(flow.PauseUIPage, "V-Sync", "V-Sync");
        AddText(flow.PauseUIPage, "VolumeLabel", "Volume");
        new LanguageManager();
        // Called by hand because the stubbed engine never sends Start.
        flow.Start();
        return flow;
    }

    protected static Text AddText(GameObject page, string name, string value)
    {
        GameObject child = new GameObject(name, typeof(RectTransform), typeof(Text));
        child.transform.SetParent(page.transform, false);
        Text text = child.GetComponent<Text>();
        text.text = value;
        return text;
    }

    protected static T Child<T>(GameObject page, string name) where T : class
    {
        return page.transform.Find(name).gameObject.GetComponent<T>();
    }
}

public class PluginTests : GameTest
{
    [Fact]
    public void StartLogsHooksSceneLoadsAndUnhooksOnDestroy()
    {
        Assert.Contains("Русский перевод 1.0.0 загружен.", StartLog);
        FlowManager flow = BuildGame();
        flow.GameSettingManager.SetLanguage((Language)3);
        // This label is added after Start, so only the scene-load hook can translate it.
        Text madeAfterStart = AddText(flow.MainMenuUIPage, "FOV", "FOV");
        SceneManager.LoadScene("Stable");
        Assert.Equal("Угол обзора", madeAfterStart.text);

        // Destroying the shared plug-in sends OnDestroy; after that, a label added and a scene
        // loaded stay in English.
        UnityEngine.Object.Destroy(Plugin);
        Text madeAfterDestroy = AddText(flow.MainMenuUIPage, "FOV", "FOV");
        SceneManager.LoadScene("Stable");
        Assert.Equal("FOV", madeAfterDestroy.text);
    }

    [Fact]
    public void Slot3IsNamedRussianAndOtherSlotsKeepTheirNames()
    {
        string[] names = Enumerable.Range(0, 4).Select(slot => LanguageManager.GetLanguageString((Language)slot)).ToArray();
        Assert.Equal(new[] {"English", "French", "German", "Русский"}, names);
    }

    [Fact]
    public void EachPageGetsOneLinkThatOpensItsAddress()
    {
        FlowManager flow = BuildGame();
        // A second Start call must not add a second link, because each page is expected to hold
        // exactly one Button.
        flow.Start();
        foreach ((GameObject page, string code) in new[] {(flow.MainMenuUIPage, "horse-mm"), (flow.PauseUIPage, "horse-ps")})
        {
            Button button = Assert.Single(page.GetComponentsInChildren<Button>(true));
            Assert.Equal("DrareDexLink", button.gameObject.name);
            Log();
            button.onClick.Invoke();
            Assert.Contains("https://draredex.example/g/" + code + Environment.NewLine, Log());
        }
    }

    [Fact]
    public void LinkLabelTakesThePageFontOrBuiltInArial()
    {
        FlowManager flow = BuildGame();
        Text menuLabel = Child<Text>(flow.MainMenuUIPage.transform.Find("DrareDexLink").gameObject, "Label");
        Text pauseLabel = Child<Text>(flow.PauseUIPage.transform.Find("DrareDexLink").gameObject, "Label");
        Assert.Same(Child<Text>(flow.MainMenuUIPage, "SETTINGS").font, menuLabel.font);
        // The pause page's labels have no font, so the link label falls back to the built-in
        // resource, which the stub names after its path.
        Assert.Equal("Arial.ttf", pauseLabel.font.name);
    }

    [Fact]
    public void StaticAndKeyedTextsFollowLanguage3AndBack()
    {
        FlowManager flow = BuildGame();
        Text[] texts = {Child<Text>(flow.MainMenuUIPage, "SETTINGS"), Child<Text>(flow.MainMenuUIPage, "FOV"), Child<Text>(flow.PauseUIPage, "V-Sync"), Child<Text>(flow.PauseUIPage, "VolumeLabel")};
        flow.GameSettingManager.SetLanguage((Language)3);
        // The first three are fixed English labels. Volume is looked up through the __VolumeLabel
        // row, which is why German below gives Lautstärke rather than the original text.
        Assert.Equal(new[] {"НАСТРОЙКИ", "Угол обзора", "Верт. синхронизация", "Громкость"}, texts.Select(text => text.text));
        flow.GameSettingManager.SetLanguage(Language.German);
        Assert.Equal(new[] {"SETTINGS", "FOV", "V-Sync", "Lautstärke"}, texts.Select(text => text.text));
    }

    [Fact]
    public void PlayerLineIsRussianOnlyUnderLanguage3()
    {
        FlowManager flow = BuildGame();
        PlayerUI player = new GameObject("PlayerUI").AddComponent<PlayerUI>();
        Assert.Equal("Lv.3  120 XP", player.BuildLine());
        flow.GameSettingManager.SetLanguage((Language)3);
        Assert.Equal("Ур. 3  120 опыта", player.BuildLine());
    }
}
