// The host's commands: runs frames when told, delivers pointer events, input and window size to the
// game, and prints what the screen and speakers would show.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
    /// <summary>
    /// Besides the help text, this string is how Run recognises verbs: a verb counts as known when
    /// it appears here followed by a space.
    /// </summary>
    public const string Commands =
        "wait S | click NAME [N] | press NAME | release NAME | hover NAME | leave NAME | key NAME VALUE | " +
        "slide NAME VALUE | pick NAME INDEX | move NAME X Y Z | screen W H | show | quit";

    /// <summary>Builds the scenes and loads the main one, as the engine does at start.</summary>
    public static void Start()
    {
        // Order matters: the scene builders must be registered before LoadScene asks for
        // Scenes.Main by name.
        Engine.Reset();
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.Main);
    }

    /// <summary>Runs frames of 1/60 s for the given seconds, or until the game quits.</summary>
    public static void Wait(float seconds)
    {
        // The frame count is rounded from seconds times 60, so "wait 0.5" runs 30 frames and "wait
        // 0.005" runs none; HasQuit is checked before every frame, so a quit stops the loop early.
        for (int i = 0; i < Math.Round(seconds * 60) && !Application.HasQuit; i++)
        {
            Engine.Tick(1f / 60f);
        }
    }

    /// <summary>The nth active object with this name (a copy's "(Clone)" may be left off).</summary>
    public static GameObject Find(string name, int nth = 1) =>
        Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
            .Where(g => g.name == name || g.name == name + "(Clone)").Skip(nth - 1).FirstOrDefault();

    /// <summary>
    /// Invariant culture makes "0.5" parse the same on every locale; text that is not a number
    /// throws FormatException, which Run catches.
    /// </summary>
    static float number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>Carries out one command line; false once the run should end.</summary>
    public static bool Run(string line)
    {
        // Empty entries are dropped, so repeated spaces are harmless and a blank line does nothing
        // but keep the run going.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        string verb = words[0];
        // "quit" ends the string with no trailing space, so it gets an explicit check, and so does
        // "show"; an unknown verb prints the help and keeps running.
        if (!Commands.Contains(verb + " ") && verb != "show" && verb != "quit")
        {
            Console.WriteLine($"unknown command: {verb} (commands: {Commands})");
            return true;
        }
        try
        {
            // Only quit returns false; every other path, including errors, returns true.
            if (verb == "quit") return false;
            if (verb == "show") Console.Write(Show());
            else if (verb == "wait") Wait(number(words[1]));
            else if (verb == "key") Input.Set(words[1], number(words[2]));
            else if (verb == "screen") ((RectTransform)Find("Canvas").transform).sizeDelta = new Vector2(number(words[1]), number(words[2]));
            else
            {
                // Only click reads an index, so "click Token 2" targets the second Token, while
                // every other verb uses the first match; a non-numeric index throws
                // FormatException.
                var go = Find(words[1], verb == "click" && words.Length > 2 ? int.Parse(words[2]) : 1);
                // Find returns null when nothing matches, which this check catches before any
                // handler or component is touched.
                if (!go)
                {
                    Console.WriteLine($"no active object named {words[1]}");
                    return true;
                }
                // Each command gets a fresh, empty event, so handlers see no pointer position; an
                // object with no matching handler is silently left alone, and any verb not listed
                // below is move, taking X Y Z.
                var data = new PointerEventData();
                if (verb == "click") Array.ForEach(go.GetComponents<IPointerClickHandler>(), h => h.OnPointerClick(data));
                else if (verb == "press") Array.ForEach(go.GetComponents<IPointerDownHandler>(), h => h.OnPointerDown(data));
                else if (verb == "release") Array.ForEach(go.GetComponents<IPointerUpHandler>(), h => h.OnPointerUp(data));
                else if (verb == "hover") Array.ForEach(go.GetComponents<IPointerEnterHandler>(), h => h.OnPointerEnter(data));
                else if (verb == "leave") Array.ForEach(go.GetComponents<IPointerExitHandler>(), h => h.OnPointerExit(data));
                else if (verb == "slide") go.GetComponent<Slider>().value = number(words[2]);
                else if (verb == "pick") go.GetComponent<TMP_Dropdown>().value = int.Parse(words[2]);
                else go.transform.position = new Vector3(number(words[2]), number(words[3]), number(words[4]));
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is NullReferenceException)
        {
            // Missing words, bad numbers and a missing Slider or TMP_Dropdown land here and only
            // print; any other exception type escapes to the caller.
            Console.WriteLine($"cannot do '{line}' (commands: {Commands})");
        }
        // The command was handled or reported, so reading continues.
        return true;
    }

    /// <summary>What the screen and speakers would show now, compactly.</summary>
    public static string Show()
    {
        // CurrentClawMachine is checked at the next step, so the machine and claw details are
        // skipped whenever no crane is present.
        var gm = GameManager.Global;
        var machine = gm.CurrentClawMachine;
        var text = new StringBuilder($"game: {gm.State}");
        if (machine)
        {
            var claw = machine.Claw;
            // The countdown is printed to one decimal place, and the extension and grab to two.
            text.Append($" | machine: {machine.State}, countdown {machine.Countdown:0.0}, display {machine.Display.text}");
            text.Append($" | claw: {claw.State}, anchor {claw.Anchor.transform.position}, extension {claw.TargetExtension:0.00}, grab {claw.Grab:0.00}");
        }
        // These are the five UI roots; only those active in the hierarchy are listed, by object
        // name.
        var panels = new[] { gm.MainMenu, gm.Credits, gm.ClawMachineUI.gameObject, gm.PrizePopup.gameObject, gm.DialogueReader.gameObject };
        text.Append("\npanels: " + string.Join(", ", panels.Where(p => p.activeInHierarchy).Select(p => p.name)));
        // Every text label that is not empty is shown, with its newlines replaced by " / " so that
        // each label stays on one line.
        foreach (var label in Object.FindObjectsOfType<TextMeshProUGUI>().Where(t => t.text != ""))
        {
            text.Append($"\n  {label.name}: {label.text.Replace("\n", " / ")}");
        }
        // Token effects appear in the tray's child order, separated by spaces.
        text.Append("\ntokens: " + string.Join(" ", gm.TokenTray.GetComponentsInChildren<MachineToken>().Select(t => t.TokenEffect)));
        // With channels at most 1, the sum reaches 4 only for opaque white, the untinted colour.
        bool white(Color c) => c.r + c.g + c.b + c.a >= 4;
        // Images that are enabled and not fully transparent are kept only if they have a sprite or
        // a tint, so blank untinted panels are left out.
        var images = Object.FindObjectsOfType<Image>().Where(i => i.enabled && i.color.a > 0 && (i.sprite || !white(i.color)));
        // An image with no sprite prints "-", and a tinted one gets its colour as #RRGGBBAA.
        text.Append("\nimages: " + string.Join(", ", images.Select(i => $"{i.name}={(i.sprite ? i.sprite.name : "-")}" +
            (white(i.color) ? "" : " #" + ColorUtility.ToHtmlStringRGBA(i.color)))));
        // Each line is the source name plus its playing clips joined with "+"; Distinct merges
        // identical lines from sources that share a name and clips.
        var sounds = Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying)
            .Select(s => $"{s.name}: {string.Join("+", s.playingClips.Select(c => c.name))}").Distinct();
        text.Append("\nsounds: " + string.Join(", ", sounds));
        // Both exposed mixer parameters are read by name and printed in decibels.
        gm.AudioMixer.GetFloat("musicVolume", out float music);
        gm.AudioMixer.GetFloat("sfxVolume", out float sfx);
        text.Append($"\nmixer: musicVolume {music:0.0} dB, sfxVolume {sfx:0.0} dB");
        // The laser line appears only when a machine exists and its laser object is active;
        // position 1 is the line's far end.
        if (machine && machine.Laser.gameObject.activeInHierarchy)
        {
            text.Append($"\nlaser: to {machine.Laser.Line.GetPosition(1)}");
        }
        // Field of view is rounded to a whole number.
        var camera = gm.MainCamera.GetComponent<Camera>();
        text.Append($"\ncamera: field of view {camera.fieldOfView:0}, lean {gm.MainCamera.Lean}");
        // Prizes are grouped by PrizeName, so ten capsules print as "Capsule x10" and a single
        // prize prints as its bare name.
        var prizes = Object.FindObjectsOfType<PrizeParent>().GroupBy(p => p.PrizeName).Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key);
        text.Append("\nprizes: " + string.Join(", ", prizes));
        // The popup's prize name is added only while the popup holds a prize.
        if (gm.PrizePopup.HasPrize) text.Append($"\nprize: {gm.PrizePopup.PrizeName.text}");
        // The trailing newline lets Run's Console.Write finish on a fresh line.
        return text.Append('\n').ToString();
    }
}
