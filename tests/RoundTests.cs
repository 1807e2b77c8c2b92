// The rules of a round: token effects and layout, the countdown, a jammed claw, the lean mapping,
// the popup's queue, capsules, transitions and the ring box's ending.
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>
/// Each test begins with Round, which rewrites the save file, reseeds Random with 1 and starts the
/// host, so the positions, counts and timings checked below come out the same on every run.
/// </summary>
public class RoundTests
{
    /// <summary>
    /// A prize counts as won in these tests once it is moved to (1, 0.7, 1) and given half a
    /// second; the popup and reaction checks below depend on that spot.
    /// </summary>
    static void win(string prize) => Run("move " + prize + " 1 0.7 1", "wait 0.5");

    [Fact]
    public void TokensWithoutEffectAreNotCountedButStayInTheCentredRow()
    {
        Round("{\"StartingTokens\":3}");
        Game.TokenTray.AddToken(TokenEffect.None);
        Assert.Equal(3, Game.TokenTray.TokenCount);
        // The expected x values are 140 apart and centred on zero, so the effectless token still
        // takes a fourth slot in the row although TokenCount stays at 3.
        Assert.Equal(new[] { -210f, -70f, 70f, 210f }, Game.TokenTray.GetComponentsInChildren<MachineToken>().Select(t => t.transform.localPosition.x));
    }

    [Fact]
    public void TheLastTokenPlaysEnergeticMusic()
    {
        Round("{\"StartingTokens\":1}");
        // With one starting token, this click spends the last one.
        Run("click Token", "wait 0.3");
        Assert.Contains("EnergeticIntro", Sounding());
    }

    [Fact]
    public void ADirectControlTokenGivesTheSlidersAStrongGripAndSixtySeconds()
    {
        var machine = Round();
        Game.TokenTray.AddToken(TokenEffect.DirectControl);
        // With no save file the tray starts with 5 tokens, so the added DirectControl token is the
        // sixth.
        Run("click Token 6", "slide Extend 0.5", "slide Close 0.8", "wait 0.1");
        Assert.True(Game.ClawMachineUI.DirectControl);
        // A Unity object converts to false when Find returns nothing, so this checks that the Grab
        // button is gone while the sliders exist.
        Assert.True(Host.Find("Extend") && Host.Find("Close") && !Host.Find("Grab"));
        Assert.Equal((90f, 0.5f, 0.8f), (machine.Claw.GripStrength, machine.Claw.TargetExtension, machine.Claw.Grab));
        // After the 0.1 second wait the countdown has only just left 60.
        Assert.InRange(machine.Countdown, 59, 60);
    }

    [Fact]
    public void TheCountdownReachingZeroStartsTheGrab()
    {
        var machine = Round();
        // Setting PlayTime before the token is spent gives a countdown of 0.5 seconds, which the
        // 0.6 second wait outlasts.
        machine.PlayTime = 0.5f;
        Run("click Token", "wait 0.6");
        Assert.Equal((ClawMachine.ModalState.WaitForClawGrab, "0"), (machine.State, machine.Display.text));
    }

    [Fact]
    public void AClawThatNeverGetsBackShowsErr()
    {
        var machine = Round();
        // A very low vertical speed keeps the claw from getting back up within the 10.2 seconds
        // waited.
        machine.Claw.MaxYVeloxity = 0.05f;
        Run("click Token", "press Grab", "wait 10.2");
        Assert.Equal((ClawMachine.ModalState.Idle, "Err"), (machine.State, machine.Display.text));
    }

    [Fact]
    public void LeaningRightTurnsTheArrowsAQuarterTurn()
    {
        var machine = Round();
        Run("click LeanRight", "click Token", "press Up", "wait 0.5", "release Up", "press Right", "wait 0.5", "release Right", "wait 0.1");
        // Comparing the formatted string checks the position to two decimals, which tolerates tiny
        // float drift.
        Assert.Equal("(0.74, 2.00, 0.73)", machine.Claw.Anchor.transform.position.ToString());
    }

    [Fact]
    public void ThePopupQueuesPrizesAndHoldsTheLeanAtZero()
    {
        Round();
        var gm = Game;
        Run("click LeanRight", "click Token");
        win("Teddy");
        win("Duck");
        // While the popup is open the lean is reset to zero and both lean buttons are disabled.
        Assert.Equal(0f, gm.MainCamera.Lean);
        Assert.False(gm.MainCamera.LeftButton.interactable || gm.MainCamera.RightButton.interactable);
        // The reference is kept so the later check can use Unity's destroyed-object test on it.
        var teddy = Host.Find("Teddy");
        // These clicks get through Teddy's popup and reaction, after which the queued Duck popup
        // appears.
        Run("click PrizePopup", "click PrizePopup", "click Skip", "click Skip", "wait 0.1", "click PrizePopup", "wait 0.1");
        Assert.False(teddy);
        Assert.Equal((GameManager.ModalState.PrizePopup, "Duck"), (gm.State, Text("PrizeName")));
        Run("click PrizePopup", "wait 1", "click PrizePopup");
        Assert.Equal("DuckReaction", gm.DialogueReader.Script.name);
    }

    [Theory]
    [InlineData(0, 2, "TokenPair")]
    [InlineData(1, 1, "LaserToken")]
    [InlineData(3, 0, "Sticker")]
    public void ACapsulesInnerPrizeGrantsTokens(int selection, int granted, string inner)
    {
        Round();
        var capsule = Prizes().First(p => p.PrizeName == "Capsule");
        // Indices 0, 1 and 3 grant 2, 1 and 0 tokens.
        capsule.InnerPrizeSelection = selection;
        capsule.gameObject.name = "Opened";
        Run("click Token");
        win("Opened");
        // This wait gives the capsule time to open and hand out its tokens.
        Run("wait 2.2");
        var tokens = Game.TokenTray.GetComponentsInChildren<MachineToken>().Select(t => t.TokenEffect);
        // Five starting tokens minus the one spent leave 4, so any granted tokens follow after
        // Skip(4).
        Assert.Equal(Enumerable.Repeat(capsule.InnerPrizes[selection].Effect, granted), tokens.Skip(4));
        Assert.Equal(inner + "(Clone)", capsule.InnerPrizeParent.transform.GetChild(0).name);
    }

    [Theory]
    [InlineData(false, "TransitionEmpty")]
    [InlineData(true, "TransitionHaul")]
    public void RunningOutOfTokensPicksTheTransitionForTheMajorPrizesWon(bool winTeddy, string transition)
    {
        // A single token means the round runs out as soon as this attempt is over.
        Round("{\"StartingTokens\":1}");
        var gm = Game;
        Run("click Token");
        if (winTeddy)
        {
            win("Teddy");
            Run("click PrizePopup", "wait 1", "click PrizePopup", "click Skip", "click Skip", "wait 0.1", "click PrizePopup", "wait 0.1");
        }
        else
        {
            // Grabbing at nothing wins no prize, so the empty transition is expected.
            Run("press Grab", "wait 10");
        }
        Assert.Equal(transition, gm.DialogueReader.Script.name);
    }

    [Fact]
    public void TheRingBoxsReactionEndsTheRoundWithItsEndingAndTheCredits()
    {
        Round();
        var gm = Game;
        Run("click Token");
        // The endgame prefab is placed straight at the winning spot because normal generation
        // leaves it out until five endings have been seen.
        Object.Instantiate(gm.CurrentClawMachine.ContentsGen.EndgamePrefab, new Vector3(1, 0.7f, 1), Quaternion.identity);
        Run("wait 0.5", "click PrizePopup", "click PrizePopup");
        Assert.Equal("RingBoxReaction", gm.DialogueReader.Script.name);
        Run("click Skip", "click Skip", "wait 0.1");
        Assert.Equal("EndingRing", gm.DialogueReader.Script.name);
        Run("click Skip", "click Skip", "wait 0.1");
        Assert.Equal(GameManager.ModalState.MainMenu, gm.State);
        Assert.True(gm.Credits.activeSelf && gm.Credits.GetComponent<Animation>().isPlaying);
        // Both the prize and the ending are written into the save data.
        Assert.Equal(new[] { "Ring Box" }, gm.SaveData.SpecialItemsWon);
        Assert.Equal(new[] { "RingEnding" }, gm.SaveData.EndingsSeen);
    }
}
