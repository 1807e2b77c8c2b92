// One test a job of shared/JOBS.md, started as a player would through the example's scenes.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Play;

public class JobTests
{
    [Fact]
    public void Job01_Launch()
    {
        // MusicVolume 0.1 maps to 25 × log10(0.1) = −25 dB on the mixer. SFXVolume 0 has no
        // logarithm and is expected at the −80 dB floor.
        var gm = Start("{\"MusicVolume\":0.1,\"SFXVolume\":0}");
        Assert.Equal(0.1f, gm.SaveData.MusicVolume);
        Assert.Equal("CraneScene", SceneManager.GetActiveScene().name);
        Assert.True(gm.CurrentClawMachine);
        Assert.Equal(GameManager.ModalState.MainMenu, gm.State);
        Assert.True(gm.MainMenu.activeSelf);
        Assert.False(gm.ClawMachineUI.gameObject.activeSelf || gm.PrizePopup.gameObject.activeSelf || gm.DialogueReader.gameObject.activeSelf);
        Assert.Contains("TitleIntro", Sounding());
        gm.AudioMixer.GetFloat("musicVolume", out float music);
        gm.AudioMixer.GetFloat("sfxVolume", out float sfx);
        Assert.Equal(-25f, music, 3);
        Assert.Equal(-80f, sfx);
    }

    [Fact]
    public void Job02_SaveLoadAndDeleteProgress()
    {
        Start().SaveData.EndingsSeen = new[] { "PlainEnding" };
        // Quitting is expected to write the save, so the restarted host reads PlainEnding back
        // from disk.
        Run("click Quit");
        Assert.True(Application.HasQuit);
        Host.Start();
        Host.Wait(0.1f);
        Assert.Equal(new[] { "PlainEnding" }, Game.SaveData.EndingsSeen);
        // Deleting must clear both the loaded data and the file on disk.
        Run("click DeleteSave");
        Assert.Empty(Game.SaveData.EndingsSeen);
        Assert.DoesNotContain("PlainEnding", File.ReadAllText(SaveFile));
    }

    [Fact]
    public void Job03_Settings()
    {
        var gm = Start();
        // Clicking SpeechBeeps flips it from its default of on to off.
        Run("slide TextSpeed 2", "slide MusicVolume 0.75", "slide StartingTokens 3", "click SpeechBeeps", "wait 0.1");
        Assert.Equal((2f, 0.75f, 3, false), (gm.SaveData.TextSpeed, gm.SaveData.MusicVolume, gm.SaveData.StartingTokens, gm.SaveData.PlaySpeechBeeps));
        Assert.Equal(("2.0x", "75%", "3"), (Text("TextSpeedValue"), Text("MusicVolumeValue"), Text("StartingTokensValue")));
        gm.AudioMixer.GetFloat("musicVolume", out float music);
        // 0.75 maps to 25 × log10(0.75) ≈ −3.12 dB.
        Assert.Equal(25f * Mathf.Log10(0.75f), music, 3);
    }

    [Fact]
    public void Job04_Progress()
    {
        Start("{\"IntrosSeen\":[\"Intro1\"],\"SpecialItemsWon\":[\"Teddy\",\"Duck\"]}");
        // One intro of six seen, two of eight special prizes won, and no ending of eight seen.
        Assert.Equal(("1 / 6", "2 / 8", "0 / 8"), (Text("Openers"), Text("BigPrizes"), Text("Endings")));
    }

    [Fact]
    public void Job05_MenuButtons()
    {
        var gm = Start();
        var badge = Host.Find("HoverBadge").GetComponent<Image>();
        Run("hover Credits", "wait 0.1");
        Assert.True(badge.enabled);
        // Hovering Credits is expected to show the badge beside it at anchored (−520, 100);
        // leaving hides it again before the click.
        Assert.Equal(new Vector2(-520, 100), ((RectTransform)badge.transform).anchoredPosition);
        Run("leave Credits", "click Credits");
        Assert.False(badge.enabled);
        Assert.True(gm.Credits.activeSelf && gm.Credits.GetComponent<Animation>().isPlaying);
        // The save file is deleted first, so its presence afterwards shows that Quit wrote it.
        File.Delete(SaveFile);
        Run("click Quit");
        Assert.True(Application.HasQuit && File.Exists(SaveFile));
    }

    [Fact]
    public void Job06_StartARound()
    {
        var gm = Start("{\"IntrosSeen\":[\"Intro1\"],\"StartingTokens\":3}");
        Run("click Play", "wait 1.1");
        // With Intro1 seen, Play is expected to pick Intro2 and record it at once; three starting
        // tokens give three tokens in the tray.
        Assert.Equal(("Intro2", GameManager.ModalState.Cutscene), (gm.DialogueReader.Script.name, gm.State));
        Assert.Contains("Intro2", gm.SaveData.IntrosSeen);
        Assert.False(gm.MainMenu.activeSelf);
        Assert.Equal(3, gm.TokenTray.GetComponentsInChildren<MachineToken>().Length);
        Assert.Equal(new[] { "CrowdLoop" }, Sounding());
        Run("click Skip", "click Skip", "wait 2.2");
        // Prizes pop in over time: some but not all 13 are expected after 2.2 s, with a Pop sound,
        // and all 13 three seconds later.
        Assert.InRange(Prizes().Length, 1, 12);
        Assert.Contains(Sounding(), s => s.EndsWith("Pop"));
        Run("wait 3");
        var machine = gm.CurrentClawMachine;
        Assert.Equal((GameManager.ModalState.PlayCrane, ClawMachine.ModalState.Idle), (gm.State, machine.State));
        Assert.Equal(13, Prizes().Length);
        Assert.True(Host.Find("Retire"));
    }

    [Fact]
    public void Job07_Dialogue()
    {
        var gm = Start();
        // After 0.3 s the first line is only partly typed; a click on Next completes it before any
        // further click advances.
        Run("click Play", "wait 0.3");
        Assert.Equal("Friend", Text("SpeakerLabel"));
        Assert.Equal(("bg-arcade", "Friend-portrait-Neutral"), (gm.DialogueReader.Background.sprite.name, Host.Find("FriendPortrait").GetComponent<Image>().sprite.name));
        Assert.StartsWith("Here", Text("DialogueText"));
        Assert.NotEqual("Here we are, the arcade!", Text("DialogueText"));
        Run("click Next");
        Assert.Equal("Here we are, the arcade!", Text("DialogueText"));
        Run("click Next", "click Next");
        Assert.Equal(("Reptile", "Look at all the machines.\nThat claw machine looks rigged, though."), (Text("SpeakerLabel"), Text("DialogueText")));
        Assert.Equal("Reptile-portrait-Happy", Host.Find("ReptilePortrait").GetComponent<Image>().sprite.name);
        // Only the current speaker's portrait is expected to remain, so FriendPortrait is gone
        // while Reptile speaks.
        Assert.Null(Host.Find("FriendPortrait"));
        Run("click Skip");
        Assert.Equal("Fine, one go.", Text("DialogueText"));
        Assert.Equal("Reptile-portrait-Sad", Host.Find("ReptilePortrait").GetComponent<Image>().sprite.name);
        Run("click Skip", "wait 0.1");
        Assert.Equal(GameManager.ModalState.PlayCrane, gm.State);
    }

    [Fact]
    public void Job08_SpendAToken()
    {
        var machine = Round("{\"StartingTokens\":3}");
        // Three tokens sit 140 apart, centred on 0; the five in Job13 follow the same spacing.
        Assert.Equal(new[] { -140f, 0f, 140f }, Game.TokenTray.GetComponentsInChildren<MachineToken>().Select(t => t.transform.localPosition.x));
        var token = Host.Find("Token").GetComponent<MachineToken>();
        Run("click Token", "wait 0.3");
        // Spending a token starts play with 30 on the display and leaves two tokens in the tray.
        Assert.Equal((ClawMachine.ModalState.Play, "30"), (machine.State, machine.Display.text));
        Assert.Contains("SimpleIntro", Sounding());
        Assert.Equal(2, Game.TokenTray.TokenCount);
        // Only the spent token rises. After 3.8 s more it is destroyed, which the object's bool
        // test reports as false.
        Assert.True(token.transform.localPosition.y > 0);
        Assert.All(Game.TokenTray.GetComponentsInChildren<MachineToken>(), t => Assert.Equal(0f, t.transform.localPosition.y));
        Run("wait 3.8");
        Assert.False(token);
    }

    [Fact]
    public void Job09_SteerTheClaw()
    {
        var machine = Round();
        var anchor = machine.Claw.Anchor.transform;
        Run("click Token", "press Right", "wait 0.5", "release Right", "press Left", "wait 0.5");
        Assert.Equal("(1.00, 2.00, 0.75)", anchor.position.ToString());
        Assert.True(machine.Stick.transform.localRotation.y > 0.01f);
        Run("release Left", "key Vertical 1", "wait 0.5", "key Vertical 0", "wait 0.2");
        Assert.Equal("(0.74, 2.00, 0.73)", anchor.position.ToString());
        Run("key Grab 1", "wait 0.1");
        // Pressing Grab is expected to start the descent on both the machine and the claw.
        Assert.Equal((ClawMachine.ModalState.WaitForClawGrab, Claw.ModalState.LowerForGrab), (machine.State, machine.Claw.State));
    }

    [Fact]
    public void Job10_ClawCycle()
    {
        var machine = Round();
        Run("click Token", "press Left", "wait 0.5", "release Left", "press Grab");
        var states = new System.Collections.Generic.List<Claw.ModalState>();
        var heard = new System.Collections.Generic.HashSet<string>();
        // Runs up to 600 frames, ten seconds at 60 per second, recording the claw state each time
        // it changes and every clip heard.
        for (int frame = 0; frame < 600 && machine.State != ClawMachine.ModalState.Idle; frame++)
        {
            Host.Wait(1 / 60f);
            if (states.LastOrDefault() != machine.Claw.State || states.Count == 0) states.Add(machine.Claw.State);
            heard.UnionWith(Sounding());
        }
        // Idle states are dropped and a single Idle appended, so an Idle seen before the first
        // grab step does not upset the expected order.
        Assert.Equal(new[] { Claw.ModalState.LowerForGrab, Claw.ModalState.WaitForGrab, Claw.ModalState.Grab, Claw.ModalState.WaitAfterGrab,
            Claw.ModalState.FinishGrab, Claw.ModalState.HomeY, Claw.ModalState.HomeXZ, Claw.ModalState.WaitAfterHome,
            Claw.ModalState.ReleaseItem, Claw.ModalState.Idle }, states.Where(s => s != Claw.ModalState.Idle).Append(Claw.ModalState.Idle));
        Assert.Superset(new System.Collections.Generic.HashSet<string> { "Extend", "Motor", "Open", "Grab", "Lose" }, heard);
        Assert.Equal(ClawMachine.ModalState.Idle, machine.State);
        // The motor clip must have stopped once the machine is idle again.
        Assert.DoesNotContain("Motor", Sounding());
    }

    [Fact]
    public void Job11_WinAPrize()
    {
        var machine = Round();
        var gm = Game;
        // Teddy is moved to (1, 0.7, 1), and within 0.5 s a win is expected: the prize popup opens
        // with its name and description, and the machine waits for results.
        Run("click Token", "move Teddy 1 0.7 1", "wait 0.5");
        Assert.Equal((GameManager.ModalState.PrizePopup, ClawMachine.ModalState.WaitForResults), (gm.State, machine.State));
        Assert.Equal(("Teddy", "A plush bear with a stitched smile."), (Text("PrizeName"), Text("PrizeDesc")));
        Assert.Contains("Win", Sounding());
        var teddy = Host.Find("Teddy");
        Run("click PrizePopup", "wait 1");
        // After the first popup click, the prize's body is expected at the popup's display
        // location, compared as rounded strings, while its animation plays.
        Assert.Equal(gm.PrizePopup.PrizeDisplayLocation.ToString(), teddy.GetComponentInChildren<Rigidbody>().transform.position.ToString());
        Assert.True(teddy.GetComponent<Animation>().isPlaying);
        Run("click PrizePopup");
        Assert.Equal(("TeddyReaction", GameManager.ModalState.Cutscene), (gm.DialogueReader.Script.name, gm.State));
        Run("click Skip", "click Skip", "wait 0.1", "click PrizePopup", "wait 0.1");
        Assert.Equal((GameManager.ModalState.PlayCrane, ClawMachine.ModalState.Idle), (gm.State, machine.State));
        // Once the popup closes, Teddy is expected to be destroyed.
        Assert.False(gm.PrizePopup.gameObject.activeSelf || teddy);
    }

    [Fact]
    public void Job12_Lean()
    {
        var machine = Round();
        var camera = Game.MainCamera;
        Run("click LeanRight", "wait 0.1");
        // A lean of 1 is the right limit, so the right button is disabled while the left stays
        // usable.
        Assert.Equal(1f, camera.Lean);
        Assert.False(camera.RightButton.interactable);
        Assert.True(camera.LeftButton.interactable);
        // The Lean key at −1 passes through 0 on its way: the view is back at 0 after 0.2 s and
        // reaches −1 only after 0.1 s more.
        Run("key Lean -1", "wait 0.2");
        Assert.Equal(0f, camera.Lean);
        Run("wait 0.1");
        Assert.Equal(-1f, camera.Lean);
        Run("wait 1");
        // A lean of −1 is expected to turn the camera pivot to −90° about the y axis, within 2°.
        Assert.Equal(0f, Quaternion.Angle(Quaternion.AngleAxis(-90, new Vector3(0, 1, 0)), Host.Find("CameraPivot").transform.rotation), 2);
        // The claw shadow is expected on the floor at y 0, under the claw, which Job18's laser
        // also puts at x 1, z 1.
        Assert.Equal("(1.00, 0.00, 1.00)", Host.Find("ClawShadow").transform.position.ToString());
    }

    [Fact]
    public void Job13_EndOfARound()
    {
        Round();
        // Retiring plays TransitionRetired, then EndingPlain, then returns to the menu with
        // PlainEnding written to the save file.
        Run("click Retire", "wait 0.1");
        Assert.Equal("TransitionRetired", Game.DialogueReader.Script.name);
        Run("click Skip", "click Skip", "wait 0.1");
        Assert.Equal("EndingPlain", Game.DialogueReader.Script.name);
        Run("click Skip", "click Skip", "wait 0.1");
        Assert.Equal(GameManager.ModalState.MainMenu, Game.State);
        Assert.True(Game.MainMenu.activeSelf);
        Assert.Contains("PlainEnding", File.ReadAllText(SaveFile));
        Run("click Play", "wait 0.1");
        // The next round is expected to hand out five tokens, 140 apart.
        Assert.Equal(new[] { -280f, -140f, 0f, 140f, 280f }, Game.TokenTray.GetComponentsInChildren<MachineToken>().Select(t => t.transform.localPosition.x));
    }

    [Fact]
    public void Job14_MachineContents()
    {
        var contents = Start().CurrentClawMachine.ContentsGen;
        contents.Generate();
        Host.Wait(0.1f);
        var prizes = Prizes();
        // Generate is expected to fill the machine with 13 prizes, 3 of them major, and each
        // capsule's renderers to share one material.
        Assert.Equal(13, prizes.Length);
        Assert.Equal(3, prizes.Count(p => p.MajorPrize));
        Assert.All(prizes.Where(p => p.PrizeName == "Capsule"), p =>
            Assert.Single(p.GetComponentsInChildren<MeshRenderer>().Select(r => r.material).Distinct()));
        contents.Cleanup();
        Host.Wait(0.1f);
        Assert.Empty(Prizes());
        // Cleanup while prizes are still popping in after a round starts must stop the rest from
        // appearing, so no Pop is heard a second later.
        Run("click Play", "click Skip", "click Skip", "wait 1.5");
        contents.Cleanup();
        Run("wait 1");
        Assert.DoesNotContain(Sounding(), s => s.EndsWith("Pop"));
    }

    [Fact]
    public void Job15_CutsceneViewer()
    {
        var gm = Start();
        Assert.Equal(new[] { "Intro1", "Intro2", "TeddyReaction", "RobotReaction", "DuckReaction", "RingBoxReaction", "StickerReaction",
            "TransitionEmpty", "TransitionHaul", "TransitionRetired", "EndingRing", "EndingPlain" },
            Host.Find("Cutscenes").GetComponent<TMPro.TMP_Dropdown>().options.Select(o => o.text));
        // Index 3 counts from 0, so it picks RobotReaction, the fourth entry.
        Run("pick Cutscenes 3", "click PlayCutscene", "wait 0.1");
        Assert.Equal(("RobotReaction", GameManager.ModalState.Cutscene), (gm.DialogueReader.Script.name, gm.State));
        Assert.False(gm.MainMenu.activeSelf);
        Run("click Skip", "click Skip", "wait 0.1");
        Assert.Equal(GameManager.ModalState.MainMenu, gm.State);
        Assert.True(gm.MainMenu.activeSelf);
    }

    [Fact]
    public void Job16_MusicAndSound()
    {
        var gm = Start("{\"PlaySpeechBeeps\":false}");
        Assert.Contains("TitleIntro", Sounding());
        // The title intro is expected to have given way to its loop within 1.75 s.
        Run("wait 1.75");
        Assert.Contains("TitleLoop", Sounding());
        Assert.DoesNotContain("TitleIntro", Sounding());
        gm.BackgroundMusic.Stop(1f);
        // Stop fades over one second: the loop still sounds at 0.5 s and is gone after 1.1 s.
        Run("wait 0.5");
        Assert.Contains("TitleLoop", Sounding());
        Run("wait 0.6");
        Assert.DoesNotContain("TitleLoop", Sounding());
        Run("click Play", "wait 0.1");
        var beep = AudioClip.Create("beep", 4410, 1, 44100, false);
        // Eleven overlapping one-shots of a 0.1 s beep (4410 samples at 44100 Hz) are played, yet
        // only ten are expected to sound at once.
        for (int i = 0; i < 11; i++) gm.DialogueReader.BeepPlayer.PlayOneShot(beep);
        Assert.Equal(10, Sounding().Count(s => s == "beep"));
    }

    [Fact]
    public void Job17_ScreenSize()
    {
        var camera = Start().MainCamera.GetComponent<Camera>();
        // 45° is the starting field of view and the lowest expected. A 1920 × 2160 screen gives
        // 90°, a short wide one stays at 45°, and a very tall one stops at 160°.
        Assert.Equal(45f, camera.fieldOfView);
        Run("screen 1920 2160", "wait 0.05");
        Assert.Equal(90f, camera.fieldOfView);
        Run("screen 1280 500", "wait 0.05");
        Assert.Equal(45f, camera.fieldOfView);
        Run("screen 1280 9000", "wait 0.05");
        Assert.Equal(160f, camera.fieldOfView);
    }

    [Fact]
    public void Job18_LaserAim()
    {
        var machine = Round();
        Game.TokenTray.AddToken(TokenEffect.Laser);
        Run("click Token 6", "wait 0.1");
        Assert.True(machine.Laser.gameObject.activeSelf);
        // The laser is expected to run straight down at x 1, z 1, from y 1.90 to 0.05, with its
        // light at y 0.09.
        Assert.Equal("(1.00, 1.90, 1.00) (1.00, 0.05, 1.00)", $"{machine.Laser.Line.GetPosition(0)} {machine.Laser.Line.GetPosition(1)}");
        Assert.Equal("(1.00, 0.09, 1.00)", machine.Laser.LaserLight.transform.position.ToString());
    }

    [Fact]
    public void Job19_DropdownSample()
    {
        Start();
        Run("click SampleButton");
        // Without a pick in each dropdown the label shows an error; with picks it lists them, 1
        // and 2 here.
        Assert.Equal("Error: Please make a selection", Text("SampleLabel"));
        Run("pick DropdownA 1", "pick DropdownB 2", "click SampleButton");
        Assert.Equal("Selected values:\n1 - 2", Text("SampleLabel"));
    }

    [Fact]
    public void Job20_CameraAnimationCallback()
    {
        var gm = Start();
        // State is set to Cutscene by hand. The end of the camera's intro animation, within 1.1 s,
        // is expected to switch to crane play and show the machine UI.
        gm.State = GameManager.ModalState.Cutscene;
        gm.MainCamera.StartIntro();
        Host.Wait(1.1f);
        Assert.Equal(GameManager.ModalState.PlayCrane, gm.State);
        Assert.True(gm.ClawMachineUI.gameObject.activeSelf);
    }
}
