// Save data merging and loading, the settings bindings with a missing field, and how the machine's
// special prizes are picked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

public class SaveAndContentsTests
{
    /// <summary>
    /// Output is redirected to a StringWriter, and the finally block puts the real writer back even
    /// when the action throws.
    /// </summary>
    static string console(Action action)
    {
        var log = new StringWriter();
        var previous = Console.Out;
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(previous); }
        return log.ToString();
    }

    [Fact]
    public void PlayDataIsMergedWithoutRepeatsOrBlanks()
    {
        var save = new SaveData { SpecialItemsWon = new[] { "Teddy" }, EndingsSeen = new[] { "PlainEnding" } };
        // The repeated "Teddy", the empty string and the null are all dropped, and the repeated
        // ending is not added again.
        save.UpdateWithPlayData(new List<string> { "Teddy", "", null, "Duck" }, "PlainEnding");
        // An empty list and a null ending leave everything unchanged.
        save.UpdateWithPlayData(new List<string>(), null);
        save.UpdateWithIntroSeen("Intro1");
        save.UpdateWithIntroSeen("Intro1");
        save.UpdateWithIntroSeen("");
        Assert.Equal(new[] { "Teddy", "Duck" }, save.SpecialItemsWon);
        Assert.Equal(new[] { "PlainEnding" }, save.EndingsSeen);
        Assert.Equal(new[] { "Intro1" }, save.IntrosSeen);
    }

    [Fact]
    public void AnUnreadableSaveFileIsLoggedAndGivesDefaults()
    {
        GameManager gm = null;
        // The malformed JSON makes loading fail, so the message is captured and the defaults
        // apply.
        Assert.Contains("Error reading save file!", console(() => gm = Start("{not json")));
        Assert.Equal((5, 1f, true), (gm.SaveData.StartingTokens, gm.SaveData.TextSpeed, gm.SaveData.PlaySpeechBeeps));
    }

    [Fact]
    public void BindingsToAMissingFieldAreLoggedReadZeroAndWriteNothing()
    {
        var gm = Start();
        var go = new GameObject("Broken", typeof(RectTransform));
        var slider = go.AddComponent<SaveDataSliderFloatBinding>();
        slider.Slider = go.AddComponent<Slider>();
        slider.ValueTextDisplay = go.AddComponent<TextMeshProUGUI>();
        slider.TextStyle = SaveDataSliderBinding<float>.TextDisplayStyle.Percentage;
        // Neither of these names matches a SaveData field.
        slider.SaveDataFieldName = "Missing";
        var checkbox = go.AddComponent<SaveDataCheckboxBoolBinding>();
        checkbox.Toggle = go.AddComponent<Toggle>();
        checkbox.SaveDataFieldName = "AlsoMissing";
        // The bindings look up their fields during the next frames, so the wait has to run inside
        // the capture.
        string log = console(() => Host.Wait(0.1f));
        Assert.Contains("Value Missing cannot be bound by SaveDataSliderBinding", log);
        Assert.Contains("Value AlsoMissing cannot be bound by SaveDataCheckboxBoolBinding", log);
        slider.Value = 3;
        checkbox.Value = true;
        // Writes go nowhere and reads return zero, so the percentage text shows "0%".
        Assert.Equal((0f, false, "0%"), (slider.Value, checkbox.Value, slider.ValueTextDisplay.text));
        // Comparing serialized forms shows that the save data still equals a freshly constructed
        // one.
        Assert.Equal(JsonUtility.ToJson(new SaveData()), JsonUtility.ToJson(gm.SaveData));
    }

    [Fact]
    public void AnIntBindingRoundsHalvesToEven()
    {
        // Single fails unless the main menu holds exactly one int slider binding.
        var tokens = Start().MainMenu.GetComponentsInChildren<SaveDataSliderIntBinding>().Single();
        // 2.5 gives 2 and 3.5 gives 4, so halves go to the even neighbour rather than always up.
        tokens.Value = 2.5f;
        Assert.Equal(2, Game.SaveData.StartingTokens);
        tokens.Value = 3.5f;
        Assert.Equal(4, Game.SaveData.StartingTokens);
    }

    [Fact]
    public void PrizesNotYetWonAreThreeTimesAsLikely()
    {
        // Teddy and Robot have been won and Duck has not, giving weights of 3:1:1 and a Duck
        // chance of 3/5, which is 180 expected out of 300.
        var contents = Start("{\"SpecialItemsWon\":[\"Teddy\",\"Robot\"]}").CurrentClawMachine.ContentsGen;
        contents.SpecialObjectsToGenerate = 1;
        contents.FillerObjectsToGenerate = 0;
        contents.AnimatedStartDelay = 0;
        contents.AnimatedGenTime = 0.001f;
        int ducks = 0;
        for (int i = 0; i < 300; i++)
        {
            contents.GenerateAnimated();
            Host.Wait(1 / 60f);
            ducks += Prizes().Count(p => p.PrizeName == "Duck");
            // Destroyed objects disappear only at the end of a frame, so this wait keeps one
            // pass's prizes out of the next count.
            contents.Cleanup();
            Host.Wait(1 / 60f);
        }
        // The range allows 30 either way around the expected 180.
        Assert.InRange(ducks, 150, 210);
    }

    [Theory]
    [InlineData(4, new[] { "Duck", "Robot", "Teddy" })]
    [InlineData(5, new[] { "Duck", "Ring Box", "Robot", "Teddy" })]
    public void TheEndgamePrizeComesOnlyAfterFiveEndings(int endings, string[] expected)
    {
        // This builds the JSON array of ending names, "E0" up to "E3" or "E4".
        var seen = string.Join(",", Enumerable.Range(0, endings).Select(i => $"\"E{i}\""));
        var contents = Start("{\"EndingsSeen\":[" + seen + "]}").CurrentClawMachine.ContentsGen;
        // Asking for ten still yields one of each available prize, so the sorted names list the
        // whole pool.
        contents.SpecialObjectsToGenerate = 10;
        contents.FillerObjectsToGenerate = 0;
        contents.Generate();
        Assert.Equal(expected, Prizes().Select(p => p.PrizeName).OrderBy(n => n));
    }
}
