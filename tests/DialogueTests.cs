// The dialogue reader's rules: phrase breaks, speaker names, bracket actions, random chunks,
// typing speed, speech beeps and the menu pause.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

public class DialogueTests
{
    /// <summary>
    /// Set by the callback given to Play; phrases stops clicking once it is true.
    /// </summary>
    bool finished;

    DialogueReader play(string script, string save = null)
    {
        var gm = Start(save);
        // The main menu is hidden and the cutscene state shown first, because the reader does not
        // advance while the menu shows.
        gm.HideUI(GameManager.ModalState.MainMenu);
        gm.ShowUI(GameManager.ModalState.Cutscene);
        gm.DialogueReader.Play(() => finished = true, new TextAsset(script) { name = "test" });
        return gm.DialogueReader;
    }

    /// <summary>Clicks through the script, a phrase at a time, and lists each as "speaker: text".</summary>
    List<string> phrases(DialogueReader reader)
    {
        var shown = new List<string>();
        // The cap of 20 phrases ends the loop if a script never calls back.
        while (!finished && shown.Count < 20)
        {
            // The first click is expected to finish typing the phrase and the second to move to
            // the next one.
            reader.ClickAdvance();
            shown.Add(reader.SpeakerLabel.text + ": " + reader.TextBoxContents.text);
            reader.ClickAdvance();
            Host.Wait(1 / 60f);
        }
        return shown;
    }

    [Fact]
    public void PhrasesBreakAtBlankLinesAfterFiveLinesAndAtSpeakerChangesAndSkipComments()
    {
        // Expected: one and two join at the blank line; a to e fill five lines and break; f stands
        // alone because the speaker changes to B; the # line is dropped, so bear and more join.
        var reader = play("R: one\nR: two\n\nR: a\nR: b\nR: c\nR: d\nR: e\nR: f\nB: bear\n# hidden\nB: more");
        Assert.Equal(new[] { "Reptile: one\ntwo", "Reptile: a\nb\nc\nd\ne", "Reptile: f", "Bear: bear\nmore" }, phrases(reader));
    }

    [Fact]
    public void SpeakersAnswerToShortNamesLongNamesTheirNamesAndIndexes()
    {
        // Names match in any case, and 0 picks Friend by index. BOYFRIEND is expected to name
        // Bear, so the next Bear line joins that phrase. The unknown nobody keeps the Friend label
        // yet starts a phrase of its own.
        var reader = play("f: x\nreptile: y\nBOYFRIEND: z\nBear: w\n0: v\nnobody: u");
        Assert.Equal(new[] { "Friend: x", "Reptile: y", "Bear: z\nw", "Friend: v", "Friend: u" }, phrases(reader));
    }

    [Fact]
    public void AScriptWithNoKnownSpeakerPlaysWithoutALabel()
    {
        // With no known speaker the label is empty, and nobody: is not treated as a name.
        Assert.Equal(new[] { ": plain", ": more" }, phrases(play("plain\n\nnobody: more")));
    }

    [Fact]
    public void BracketActionsChangeExpressionBackgroundColourStyleAndFade()
    {
        var reader = play("R: [happy: 1]Hi\n\nR: [expression: surprised]Oh [sad]no\n\nR: [bgcolor: #FF000080][background: STREET]Street\n\n" +
            "R: [style: full]Full\n\nR: [style: portrait]Back\n\nR: [fadeout]Dark");
        var portrait = reader.Speakers[1].Portrait;
        reader.ClickAdvance();
        Assert.Equal("Reptile-portrait-Happy-1", portrait.sprite.name);
        // Two clicks reach the second phrase: [sad] overrides [expression: surprised], and the
        // brackets leave no text behind.
        reader.ClickAdvance();
        reader.ClickAdvance();
        Assert.Equal(("Reptile-portrait-Sad", "Oh no"), (portrait.sprite.name, reader.TextBoxContents.text));
        reader.ClickAdvance();
        reader.ClickAdvance();
        // Alpha byte 80 hex is 128, and 128 / 255 rounds to 0.502; STREET is expected to load the
        // lower-case bg-street.
        Assert.Equal(("bg-street", "RGBA(1.000, 0.000, 0.000, 0.502)"), (reader.Background.sprite.name, reader.Background.color.ToString()));
        reader.ClickAdvance();
        reader.ClickAdvance();
        Assert.True(reader.Speakers.All(s => s.Full.gameObject.activeSelf && !s.Portrait.gameObject.activeSelf));
        reader.ClickAdvance();
        reader.ClickAdvance();
        Assert.True(portrait.gameObject.activeSelf && !reader.Speakers[1].Full.gameObject.activeSelf);
        reader.ClickAdvance();
        Assert.False(Game.UIAnimator.GetBool("Fade"));
        reader.ClickAdvance();
        Assert.True(Game.UIAnimator.GetBool("Fade"));
    }

    [Fact]
    public void RandomPicksOneChunkOfTheRest()
    {
        var reader = play("R: Pick [random]\nR: one\n\nR: two\n\nR: three");
        var picked = new HashSet<string>();
        for (int i = 0; i < 12; i++)
        {
            // Replaying the same script draws again; the text before [random] is kept and joined
            // to the picked chunk by a line break.
            reader.Play(() => { }, reader.Script);
            reader.ClickAdvance();
            picked.Add(reader.TextBoxContents.text);
        }
        Assert.Superset(new HashSet<string> { "Pick \none", "Pick \ntwo", "Pick \nthree" }, picked);
        Assert.True(picked.Count > 1);
    }

    [Fact]
    public void TextIsTypedOverTimeWithPausesAfterPunctuationScaledByTextSpeed()
    {
        var reader = play("R: Hi, yo.", "{\"TextSpeed\":2}");
        // At TextSpeed 2, two 0.025 s ticks type two letters. The third tick brings the comma, the
        // 0.1 s tick is spent in the pause after it, and only the next tick adds the space.
        Engine.Tick(0.025f);
        Engine.Tick(0.025f);
        Assert.Equal("Hi", reader.TextBoxContents.text);
        Engine.Tick(0.025f);
        Engine.Tick(0.1f);
        Assert.Equal("Hi,", reader.TextBoxContents.text);
        Engine.Tick(0.025f);
        Assert.Equal("Hi, ", reader.TextBoxContents.text);
    }

    [Theory]
    [InlineData("{}", 2)]
    [InlineData("{\"PlaySpeechBeeps\":false}", 0)]
    [InlineData("{\"TextSpeed\":2.5}", 0)]
    public void SpeechBeepsSoundOnEveryFourthLetterUnlessOffOrFast(string save, int beeps)
    {
        // Beeps fall on each fourth letter, the fourth and eighth of nine, giving 2 with default
        // settings; turning beeps off or raising TextSpeed to 2.5 gives none.
        var reader = play("R: Abcdefghi", save);
        Engine.Tick(1f);
        Assert.Equal("Abcdefghi", reader.TextBoxContents.text);
        Assert.Equal(beeps, reader.BeepPlayer.GetComponents<AudioSource>().Sum(s => s.playingClips.Count()));
    }

    [Fact]
    public void NothingAdvancesWhileTheMenuShows()
    {
        var reader = play("R: Hello");
        Game.ShowUI(GameManager.ModalState.MainMenu);
        // Only the first letter, shown when Play starts, is expected after a second under the
        // menu.
        Host.Wait(1f);
        Assert.Equal("H", reader.TextBoxContents.text);
        Game.HideUI(GameManager.ModalState.MainMenu);
        Host.Wait(1f);
        Assert.Equal("Hello", reader.TextBoxContents.text);
    }
}
