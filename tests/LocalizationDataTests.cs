/*
 * Checks LocalizationData against a four-slot table list. A good file fills slot 3 from the
 * shipped data, and a malformed file throws InvalidDataException without touching slot 3. Lines
 * whose key or English check does not match are skipped, a failure inside the LanguageManager
 * patch is logged, and Decode undoes the text escapes. Files are built in memory by Strings, and
 * the static rows and tables are put back after the test that changes them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HorseRussian;
using Xunit;

public class LocalizationDataTests : GameTest
{
    private const string PlayHash = "436e61016e26fcb773b9725745cbbf0afe7f001ea26041a814a7712c2925c442";

    private static List<Dictionary<string, string>> Tables()
    {
        // Slot 0 holds the English texts that file lines are checked against, and slot 3 holds
        // prior values that a rejected file must leave in place.
        return new List<Dictionary<string, string>>
        {
            new Dictionary<string, string> {{"MENU_PLAY", "Play"}, {"__VolumeLabel", "Volume"}},
            new Dictionary<string, string>(),
            new Dictionary<string, string>(),
            new Dictionary<string, string> {{"MENU_PLAY", "Jugar"}, {"__VolumeLabel", "Volumen"}}
        };
    }

    private static Stream Strings(string header, int count, params string[] fields)
    {
        MemoryStream stream = new MemoryStream();
        // Each field is written as a length-prefixed UTF-8 string and the count as four bytes.
        // leaveOpen keeps the stream usable after the writer is disposed, and the position is
        // reset so that reading starts at the header.
        using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
        {
            writer.Write(header);
            writer.Write(count);
            foreach (string field in fields) writer.Write(field);
        }
        stream.Position = 0;
        return stream;
    }

    [Fact]
    public void ConstructingLanguageManagerAppliesTheShippedFileToSlot3()
    {
        Log();
        new LanguageManager();
        Assert.Contains("Применено строк перевода: 3.", Log());
        string[] russian = LanguageManager.Rows.Select(row => LanguageManager.AllLanguageTables[3][row[0]]).ToArray();
        // The stored Russian texts keep their escapes (~, @ and a literal \n); LOC turns them into
        // quotes, commas and line breaks only when the text is read.
        Assert.Equal(new[] {"Громкость", "Играть", "Нажмите ~Start~@\\nзатем выберите лошадь"}, russian);
    }

    [Theory]
    [InlineData("MHD_RU_0", 1, "MENU_PLAY", PlayHash, "Играть")]
    [InlineData("MHD_RU_1", 50001)]
    [InlineData("MHD_RU_1", 2, "MENU_PLAY", PlayHash, "Играть", "MENU_PLAY", PlayHash, "Играть")]
    [InlineData("MHD_RU_1", 1, "MENU_PLAY", "436e61016e26", "Играть")]
    [InlineData("MHD_RU_1", 1, "MENU_PLAY", PlayHash, " ")]
    [InlineData("MHD_RU_1", 1, "MENU_PLAY", PlayHash, "Играть", "MENU_PLAY")]
    public void RejectedFileLeavesSlot3AsItWas(string header, int count, params string[] fields)
    {
        List<Dictionary<string, string>> tables = Tables();
        Dictionary<string, string> slot3 = tables[3];
        Assert.Throws<InvalidDataException>(() => LocalizationData.Apply(tables, Strings(header, count, fields)));
        Assert.Same(slot3, tables[3]);
        Assert.Equal("Jugar", slot3["MENU_PLAY"]);
    }

    [Fact]
    public void LinesForUnknownKeysOrOtherEnglishAreSkipped()
    {
        List<Dictionary<string, string>> tables = Tables();
        int applied = LocalizationData.Apply(tables, Strings("MHD_RU_1", 3, "NO_SUCH_KEY", PlayHash, "Нет", "__VolumeLabel", PlayHash, "Громкость", "MENU_PLAY", PlayHash, "Играть"));
        Assert.Equal(1, applied);
        Assert.Equal("Играть", tables[3]["MENU_PLAY"]);
        Assert.Equal("Volumen", tables[3]["__VolumeLabel"]);
        Assert.False(tables[3].ContainsKey("NO_SUCH_KEY"));
    }

    [Fact]
    public void FailureInsideThePatchIsLoggedAndKeepsTheTables()
    {
        List<string[]> rows = LanguageManager.Rows;
        // Cutting each row to four fields leaves only three tables, so slot 3 does not exist when
        // the patch runs.
        LanguageManager.Rows = rows.Select(row => row.Take(4).ToArray()).ToList();
        try
        {
            Log();
            new LanguageManager();
            Assert.Contains("Сохранён штатный перевод", Log());
            Assert.Equal(3, LanguageManager.AllLanguageTables.Count);
            Assert.Equal("Lautstärke", LanguageManager.AllLanguageTables[2]["__VolumeLabel"]);
        }
        finally
        {
            // Restores the rows and rebuilds the tables so that later tests see four slots again.
            LanguageManager.Rows = rows;
            new LanguageManager();
        }
    }

    [Fact]
    public void DecodeKeepsColourTagsAndUndoesOtherEscapes()
    {
        Assert.Equal("<color=#ff8800>\"Go\",\n，</color>", LocalizationData.Decode("<color=#ff8800>~Go~@\\n#</color>"));
    }
}
