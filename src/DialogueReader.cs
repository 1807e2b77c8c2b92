/*
 * Parses plain-text dialogue scripts into a flat list of actions and plays them back as typed text
 * with speaker images, expressions, backgrounds and fades. parseScriptAndStart turns each line
 * into speaker changes, text segments and bracketed actions. It inserts EndPhrase markers at blank
 * lines, at speaker changes and after five lines, then ends the list with EndScript. Advance walks
 * the list from scriptProgress_, driven by Update with elapsed time or by ClickAdvance and
 * SkipToEnd, and holds at each EndPhrase until told to move on. At EndScript it parses the next
 * queued script or runs the finish callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class EmoteSprites
{
  public Emotion Emotion;
  public Sprite[] Sprites;
}

[Serializable]
public class NamedSprite
{
  public string Name;
  public Sprite Sprite;
}

[Serializable]
public class DialogueSpeaker
{
  public string Name;

  public Image Portrait;
  public Image Full;
  public EmoteSprites[] PortraitSprites;
  public EmoteSprites[] FullSprites;
  
  public AudioClip SpeechBeep;

  int currentExpressionVariant_ = 0;

  /// <summary>
  /// The enum name is matched case-insensitively and the first matching entry wins. The variant
  /// wraps, so variant 5 with 3 sprites picks index 2. With no match the result is null.
  /// </summary>
  Sprite getPortraitSprite(string expressionName, int variant = 0)
  {
    foreach (EmoteSprites es in PortraitSprites)
    {
      if (string.Equals(es.Emotion.ToString(), expressionName, StringComparison.OrdinalIgnoreCase))
        return es.Sprites[variant % es.Sprites.Length];
    }
    return null;
  }
  Sprite getFullSprite(string expressionName, int variant = 0)
  {
    foreach (EmoteSprites es in FullSprites)
    {
      if (string.Equals(es.Emotion.ToString(), expressionName, StringComparison.OrdinalIgnoreCase))
        return es.Sprites[variant % es.Sprites.Length];
    }
    return null;
  }

  /// <summary>
  /// In Portrait style only the current speaker's portrait shows. In Full style every speaker's
  /// full image shows, whoever is talking.
  /// </summary>
  public void SetImageActive(bool isCurrentSpeaker, PlaybackStyle playbackStyle)
  {
    if (Portrait) Portrait.gameObject.SetActive(isCurrentSpeaker && playbackStyle == PlaybackStyle.Portrait);
    if (Full) Full.gameObject.SetActive(playbackStyle == PlaybackStyle.Full);
  }

  string currentExpression_ = "";

  public void setExpression(string expressionName, int variant = 0)
  {
    currentExpression_ = expressionName;
    currentExpressionVariant_ = variant;
    if (Portrait)
    {
      Portrait.sprite = getPortraitSprite(expressionName, variant);
      // A missing sprite turns the image transparent instead of leaving a blank white box.
      Portrait.color = Portrait.sprite == null ? Color.clear : Color.white;
    }
    if (Full)
    {
      Full.sprite = getFullSprite(expressionName, variant);
      Full.color = Full.sprite == null ? Color.clear : Color.white;
    }
  }
}

public class DialogueReader : MonoBehaviour
{
  private enum ScriptActionEnum
  {
    ChangeSpeaker,
    ChangeExpression,
    ChangeBackground,
    ChangeBgColor,
    StartLine,
    ContinueLine,
    EndPhrase,
    ChangePlaybackStyle,
    FadeIn,
    FadeOut,
    EndScript,
  };
  private class ScriptAction
  {
    public ScriptActionEnum Action;
    public string Text;
    /// <summary>
    /// Number of characters of Text already appended to the text box.
    /// </summary>
    public int Progress = 0;
    /// <summary>
    /// Holds the speaker index for ChangeSpeaker and the expression variant for ChangeExpression.
    /// </summary>
    public int IntParam;

    public ScriptAction(ScriptActionEnum action) { Action = action; }
    public ScriptAction(ScriptActionEnum action, string text) { Action = action; Text = text; }
    public ScriptAction(ScriptActionEnum action, int intParam) { Action = action; IntParam = intParam; }
    public ScriptAction(ScriptActionEnum action, string text, int intParam) { Action = action; Text = text; IntParam = intParam; }

    /// <summary>
    /// Text actions are complete once every character has been revealed; the other kinds count as
    /// complete once Progress is nonzero.
    /// </summary>
    public bool Complete
    {
      get
      {
        if (Action == ScriptActionEnum.StartLine || Action == ScriptActionEnum.ContinueLine)
          return Progress >= Text.Length;
        return Progress != 0;
      }
    }
  }

  public DialogueSpeaker[] Speakers;
  /// <summary>
  /// Looked up by name case-insensitively; the first match wins.
  /// </summary>
  public NamedSprite[] Backgrounds;

  public TextMeshProUGUI SpeakerLabel;
  public TextMeshProUGUI TextBoxContents;
  public Image Background;

  /// <summary>
  /// The delays below are seconds divided by SpeedMultiplier. At 20 characters per second and a
  /// multiplier of 1, an ordinary character waits 0.05 s, a comma 0.25 s and a full stop 0.5 s.
  /// </summary>
  public float CharactersPerSecond = 20;
  public float HalfStopDelay = 0.25f;
  public float FullStopDelay = 0.5f;
  /// <summary>
  /// Overwritten every Update from the saved text speed.
  /// </summary>
  public float SpeedMultiplier = 1;
  public float FadeTime = 1;

  public PlaybackStyle PlaybackStyle = PlaybackStyle.Portrait;

  public TextAsset Script;
  public OverlappingAudioSource BeepPlayer;
  /// <summary>
  /// Scripts that play in order after the current one reaches EndScript.
  /// </summary>
  List<TextAsset> queuedScripts_ = new List<TextAsset>();

  List<ScriptAction> script_;
  /// <summary>
  /// Index into script_ of the action being executed.
  /// </summary>
  int scriptProgress_ = 0;
  DialogueSpeaker currentSpeaker_ = null;

  /// <summary>
  /// Fixed aliases are checked first, case-insensitively, and map to indices 0 to 2. After them
  /// come the speaker names and then a plain index string such as "3". Anything else gives -1.
  /// </summary>
  int speakerIdFromString(string name)
  {
    if (name.ToLower() == "f") return 0;
    if (name.ToLower() == "r") return 1;
    if (name.ToLower() == "b") return 2;
    if (name.ToLower() == "reptile") return 1;
    if (name.ToLower() == "bear") return 2;
    if (name.ToLower() == "player") return 1;
    if (name.ToLower() == "boyfriend") return 2;
    for (int i = 0; i < Speakers.Length; ++i)
    {
      if (name.ToLower() == Speakers[i].Name.ToLower()) return i;
      if (name == i.ToString()) return i;
    }
    return -1;
  }

  /// <summary>
  /// Counts 0 to 3 so that only every fourth consecutive letter or digit beeps. For "Hello" the
  /// beeps fall on H and o. Any other character resets the count, so each word starts with a beep.
  /// </summary>
  int audibleCharCount = 0;
  void playSoundForCharacters(string chars)
  {
    // No beeps when the text speed setting is above 2 or beeps are switched off.
    if (GameManager.Global.SaveData.TextSpeed > 2 || !GameManager.Global.SaveData.PlaySpeechBeeps) return;
    foreach (char c in chars)
    {
      bool isLetter = c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c >= '0' && c <= '9';
      // Letters with no speaker or no beep clip neither beep nor advance the count.
      if (isLetter && currentSpeaker_ != null && currentSpeaker_.SpeechBeep != null)
      {
        if (audibleCharCount == 0)
        {
          BeepPlayer.PlayOneShot(currentSpeaker_.SpeechBeep);
        }
        audibleCharCount = (audibleCharCount + 1) % 4;
      }
      else if (!isLetter)
      {
        audibleCharCount = 0;
      }
    }
  }

  /// <summary>
  /// Sums a delay for each character: a half stop for a comma, a full stop for '.', '!' or '?', and
  /// 1/(CharactersPerSecond*SpeedMultiplier) for everything else.
  /// </summary>
  float getCharDelay(string chars)
  {
    float total = 0;
    float charDelay = 1 / (CharactersPerSecond * SpeedMultiplier);
    foreach (char c in chars)
    {
      switch (c)
      {
        case ',':
          total += HalfStopDelay / SpeedMultiplier;
          break;
        case '.':
        case '!':
        case '?':
          total += FullStopDelay / SpeedMultiplier;
          break;
        default:
          total += charDelay;
          break;
      }
    }
    return total;
  }

  /// <summary>
  /// Handles the text inside one pair of brackets. Text with one colon is a key and value:
  /// background, bgcolor, expression and style have their own actions. Any other key is taken as an
  /// expression name, with the value parsed as a variant, so "happy: 2" gives
  /// ChangeExpression("happy", 2) and a non-numeric value gives variant 0. Text with more than one
  /// colon is ignored.
  /// </summary>
  void addScriptBracketAction(string actionStr)
  {
    string[] parts = actionStr.Split(":");
    if (parts.Length < 1 || parts.Length > 2) return;
    string actionBack = parts[parts.Length - 1].Trim();
    if (parts.Length == 2)
    {
      actionStr = parts[0].ToLower().Trim();
      if (actionStr == "background") script_.Add(new ScriptAction(ScriptActionEnum.ChangeBackground, actionBack));
      else if (actionStr == "bgcolor") script_.Add(new ScriptAction(ScriptActionEnum.ChangeBgColor, actionBack));
      else if (actionStr == "expression") script_.Add(new ScriptAction(ScriptActionEnum.ChangeExpression, actionBack, 0));
      else if (actionStr == "style") script_.Add(new ScriptAction(ScriptActionEnum.ChangePlaybackStyle, actionBack));
      else
      {
        int variant = 0;
        int.TryParse(actionBack, out variant);
        script_.Add(new ScriptAction(ScriptActionEnum.ChangeExpression, actionStr, variant));
      }
    }
    else
    {
      // Text without a colon is fadein or fadeout, matched case-insensitively; any other word is
      // an expression name with variant 0.
      if (string.Equals(actionBack, "fadein", StringComparison.InvariantCultureIgnoreCase))
        script_.Add(new ScriptAction(ScriptActionEnum.FadeIn));
      else if (string.Equals(actionBack, "fadeout", StringComparison.InvariantCultureIgnoreCase))
        script_.Add(new ScriptAction(ScriptActionEnum.FadeOut));
      else
        script_.Add(new ScriptAction(ScriptActionEnum.ChangeExpression, actionBack, 0));
    }
  }

  void Start()
  {
  }

  void Update()
  {
    // Reading the speed every frame makes a settings change take effect mid-line.
    SpeedMultiplier = GameManager.Global.SaveData.TextSpeed;
    if (Running)
    {
      // Playback freezes and the text box hides while a menu is showing.
      if (!GameManager.Global.MenuShowing)
      {
        Advance(AdvanceMode.Time, Time.deltaTime);
      }
    }
    TextBoxContents.gameObject.SetActive(!GameManager.Global.MenuShowing);
  }

  Action onFinished_;

  /// <summary>
  /// At least one script is needed: the first is started at once and the rest wait in the queue.
  /// </summary>
  public void Play(Action onFinished, params TextAsset[] scripts)
  {
    onFinished_ = onFinished;
    queuedScripts_.Clear();
    queuedScripts_.AddRange(scripts);
    TextAsset script = queuedScripts_[0];
    queuedScripts_.RemoveAt(0);
    parseScriptAndStart(script);
  }

  public void Play()
  {
    // The state at the start is captured, so the finish callback can fade back in and hand it to
    // EndCutscene.
    var returnState = GameManager.Global.State;
    onFinished_ = () =>
    {
      GameManager.Global.FadeIn();
      GameManager.Global.EndCutscene(returnState);
    };
    queuedScripts_.Clear();
    parseScriptAndStart(Script);
  }

  /// <summary>
  /// Resets skipping and replaces Script, then rebuilds script_ from the text and starts playback
  /// at its first action.
  /// </summary>
  private void parseScriptAndStart(TextAsset script)
  {
    skipped_ = false;
    skipStop_ = 0;
    Script = script;

    StringReader scriptReader = new StringReader(Script.text);
    script_ = new List<ScriptAction>();
    scriptProgress_ = 0;

    string line;
    // Kept across lines, so a line without a "Name: " prefix continues with the previous speaker.
    // lineInPhrase counts the StartLine actions in the current phrase.
    int lastSpeaker = -1;
    int lineInPhrase = 0;
    void addEndPhrase()
    {
      // A marker is added only if the list has actions, the last action is not already EndPhrase
      // and the phrase holds a line, so runs of blank lines give one marker. skipStop_ ends up at
      // the last marker, the final phrase's.
      if (script_.Count > 0 && script_[script_.Count - 1].Action != ScriptActionEnum.EndPhrase && lineInPhrase > 0)
      {
        script_.Add(new ScriptAction(ScriptActionEnum.EndPhrase));
        skipStop_ = script_.Count - 1;
        lineInPhrase = 0;
      }
    }

    int firstSpeaker = -1;
    // The background is reset to no sprite on black before any script actions run.
    ChangeBackground("");
    ChangeBackgroundColor(Color.black);

    while ((line = scriptReader.ReadLine()) != null)
    {
      line = line.Trim();
      if (line.StartsWith("#")) continue;

      if (string.IsNullOrEmpty(line))
      {
        addEndPhrase();
        continue;
      }

      int currentScriptSpeaker = lastSpeaker;


      // The first ": " after at least one character splits off the speaker name. "Bear: Hi [happy]
      // there" gives speaker "Bear" and segments "Hi ", "happy" and " there". Even indices are
      // dialogue and odd indices are bracket contents.
      int splitIndex = line.IndexOf(": ");
      string[] splitLine;
      if (splitIndex > 0)
      {
        currentScriptSpeaker = speakerIdFromString(line.Substring(0, splitIndex));
        splitLine = line.Substring(splitIndex + 2).Trim().Split(new char[] { '[', ']' });
        if (firstSpeaker == -1) firstSpeaker = currentScriptSpeaker;
      }
      else
      {
        splitLine = line.Trim().Split(new char[] { '[', ']' });
      }

      bool changingSpeakers = lastSpeaker != -1 && lastSpeaker != currentScriptSpeaker && lineInPhrase > 0;
      // A sixth line arriving with lineInPhrase at 5 starts a new phrase. A speaker change splits
      // the phrase only if the phrase already has a line.
      if (lineInPhrase >= 5 || changingSpeakers)
      {
        addEndPhrase();
      }

      // ChangeSpeaker is emitted only on a real change. An unknown speaker (-1) emits nothing and
      // leaves lastSpeaker as it was.
      if (lastSpeaker != currentScriptSpeaker && currentScriptSpeaker != -1)
      {
        script_.Add(new ScriptAction(ScriptActionEnum.ChangeSpeaker, currentScriptSpeaker));
        lastSpeaker = currentScriptSpeaker;
      }

      // The first text segment of a line becomes StartLine and is put on a new line in the box;
      // later segments are appended to the same line.
      bool started = false;
      for (int i = 0; i < splitLine.Length; ++i)
      {
        // Skipping a blank segment still consumes its index, so the even/odd split between
        // dialogue and actions holds, as in "[happy] Hi".
        if (splitLine[i].Trim() == "") // filter out empty entries, but there could be whitespace at the end
          continue;
        if (i % 2 == 0) // this is a dialog
        {
          if (!started)
          {
            script_.Add(new ScriptAction(ScriptActionEnum.StartLine, splitLine[i]));
            lineInPhrase++;
            started = true;
          }
          else
          {
            script_.Add(new ScriptAction(ScriptActionEnum.ContinueLine, splitLine[i]));
          }
        }
        else // this is an action
        {
          if (string.Equals(splitLine[i], "random", StringComparison.InvariantCultureIgnoreCase))
          {
            // [random] reads the rest of the script, splits it into blocks separated by blank
            // lines, and continues parsing from one block chosen at random; Random.Range excludes
            // the upper bound.
            string[] chunks = scriptReader.ReadToEnd().Split("\n\n", StringSplitOptions.RemoveEmptyEntries);
            scriptReader = new StringReader(chunks[UnityEngine.Random.Range(0, chunks.Length)]);
          }
          else
          {
            addScriptBracketAction(splitLine[i]);
          }
        }
      }
    }

    // Closes the last phrase and adds EndScript, which ends playback.
    addEndPhrase();
    script_.Add(new ScriptAction(ScriptActionEnum.EndScript));

    // Every speaker starts at "neutral", and the first named speaker is shown before its
    // ChangeSpeaker action runs.
    foreach (var s in Speakers) s.setExpression("neutral");
    ChangeSpeaker(firstSpeaker >= 0 ? Speakers[firstSpeaker] : null);

    SpeakerLabel.text = "";
    CurrentText = "";
    timeToNextEval_ = 0;

    Running = true;
    // A zero-time step runs the instant actions and reveals the first character at once.
    Advance(AdvanceMode.Time, 0);
  }

  public void ClickAdvance()
  {
    // At an EndPhrase a click moves to the next phrase; inside a phrase it reveals the rest
    // instantly. At EndScript a click does nothing, and the time-driven path finishes the script.
    if (Running && scriptProgress_ >= 0 && scriptProgress_ < script_.Count)
    {
      if (script_[scriptProgress_].Action == ScriptActionEnum.EndPhrase)
        Advance(AdvanceMode.NextPhrase);
      else if (script_[scriptProgress_].Action != ScriptActionEnum.EndScript)
        Advance(AdvanceMode.ShowPhrase);
    }
  }

  bool skipped_ = false;
  int skipStop_ = 0;
  /// <summary>
  /// The first call reveals text and passes every EndPhrase until the one at skipStop_, so the
  /// final phrase stays on screen. Later calls act like NextPhrase. skipped_ is cleared when a
  /// script is parsed.
  /// </summary>
  public void SkipToEnd()
  {
    if (Running)
    {
      if (!skipped_)
      {
        Advance(AdvanceMode.Skip);
      }
      else
      {
        Advance(AdvanceMode.NextPhrase);
      }
      skipped_ = true;
    }
  }

  public bool Running { get; private set; }

  float timeToNextEval_ = 0;
  public enum AdvanceMode
  {
    Time,
    ShowPhrase,
    NextPhrase,
    Skip,
  }
  public void Advance(AdvanceMode mode, float timeDelta = 0)
  {
    // Only Time mode waits on the timer; the other modes clear it and run without delay.
    if (mode == AdvanceMode.Time)
      timeToNextEval_ -= timeDelta;
    else
      timeToNextEval_ = 0;
    bool stallRequested = false;
    while (scriptProgress_ < script_.Count && !stallRequested)
    {
      var currentAction = script_[scriptProgress_];
      if (mode == AdvanceMode.Time && timeToNextEval_ > 0) return;
      switch (currentAction.Action)
      {
        case ScriptActionEnum.ChangeSpeaker:
          ChangeSpeaker(Speakers[currentAction.IntParam]);
          scriptProgress_++;
          break;
        case ScriptActionEnum.ChangeExpression:
          ChangeExpression(currentAction.Text, currentAction.IntParam);
          scriptProgress_++;
          break;
        case ScriptActionEnum.ChangeBackground:
          ChangeBackground(currentAction.Text);
          scriptProgress_++;
          break;
        case ScriptActionEnum.ChangeBgColor:
          Color backgroundColor = new Color();
          // Accepts HTML colour strings such as "#FF8800" or colour names.
          ColorUtility.TryParseHtmlString(currentAction.Text, out backgroundColor);
          ChangeBackgroundColor(backgroundColor);
          scriptProgress_++;
          break;
        case ScriptActionEnum.ChangePlaybackStyle:
          var style = PlaybackStyle;
          Enum.TryParse<PlaybackStyle>(currentAction.Text, true, out style);
          PlaybackStyle = style;
          // The image visibility is re-applied so it matches the new style.
          ChangeSpeaker(currentSpeaker_);
          scriptProgress_++;
          break;
        case ScriptActionEnum.FadeIn:
          GameManager.Global.FadeIn();
          // In Time mode the next action waits 1.5 s, letting the fade play out.
          timeToNextEval_ += 1.5f;
          scriptProgress_++;
          break;
        case ScriptActionEnum.FadeOut:
          GameManager.Global.FadeOut();
          timeToNextEval_ += 1.5f;
          scriptProgress_++;
          break;
        case ScriptActionEnum.StartLine:
        case ScriptActionEnum.ContinueLine:
          if (currentAction.Complete)
          {
            scriptProgress_++;
          }
          else
          {
            StringBuilder curText = new StringBuilder(CurrentText);
            if (mode == AdvanceMode.Time)
            {
              bool inHtmlTag = false;
              while (timeToNextEval_ <= 0 && !currentAction.Complete)
              {
                // A line break is added only when the box already has text, so the first line of a
                // phrase starts at the top.
                if (currentAction.Action == ScriptActionEnum.StartLine && curText.Length > 0 && currentAction.Progress == 0)
                {
                  curText.Append("\n");
                }
                if (currentAction.Action == ScriptActionEnum.StartLine && currentAction.Progress == 0)
                {
                  audibleCharCount = 0;
                }
                string nextChar = currentAction.Text.Substring(currentAction.Progress, 1);
                if (nextChar == "<")
                {
                  // Characters from '<' up to the closing '>' add no delay, so rich-text tags do
                  // not slow the typing.
                  inHtmlTag = true;
                }
                if (nextChar == ">")
                {
                  inHtmlTag = false;
                }
                if (!inHtmlTag)
                {
                  timeToNextEval_ += getCharDelay(nextChar);
                }
                playSoundForCharacters(nextChar);
                ++currentAction.Progress;
                curText.Append(nextChar);
              }
            }
            else
            {
              // Click and skip modes append the whole remainder at once, with no beeps.
              if (currentAction.Action == ScriptActionEnum.StartLine && curText.Length > 0 && currentAction.Progress == 0)
              {
                curText.Append("\n");
              }
              curText.Append(currentAction.Text.Substring(currentAction.Progress));
              currentAction.Progress = currentAction.Text.Length;
            }
            CurrentText = curText.ToString();
          }
          break;
        case ScriptActionEnum.EndPhrase:
          // Time and ShowPhrase stop here to wait for the player. Skip passes earlier markers but
          // stops at skipStop_. NextPhrase clears the box, steps past the marker and stops, so
          // typing resumes in Update.
          if (mode == AdvanceMode.Time || mode == AdvanceMode.ShowPhrase)
          {
            stallRequested = true;
          }
          else if (mode == AdvanceMode.Skip && scriptProgress_ == skipStop_)
          {
            stallRequested = true;
          }
          else
          {
            CurrentText = "";
            scriptProgress_++;
            if (mode == AdvanceMode.NextPhrase)
            {
              stallRequested = true;
            }
          }
          break;
        case ScriptActionEnum.EndScript:
          // A queued script is parsed and started in place of finishing.
          if (queuedScripts_.Count > 0)
          {
            TextAsset script = queuedScripts_[0];
            queuedScripts_.RemoveAt(0);
            parseScriptAndStart(script);
            return;
          }
          onFinished_.Invoke();
          return;
      }
    }
  }

  private string currentText_ = "";
  private string CurrentText
  {
    get => currentText_;
    set
    {
      currentText_ = value;
      // Every change is pushed straight to the visible text box.
      TextBoxContents.text = closeTags(currentText_);
    }
  }

  private string closeTags(string input)
  {
    return input;
  }

  /// <summary>
  /// Passing null hides all portraits and clears the name label.
  /// </summary>
  public void ChangeSpeaker(DialogueSpeaker speaker)
  {
    foreach (var s in Speakers) s.SetImageActive(speaker == s, PlaybackStyle);
    if (speaker != null) SpeakerLabel.text = speaker.Name;
    else SpeakerLabel.text = "";
    currentSpeaker_ = speaker;
  }

  public void ChangeExpression(string expressionName, int variant = 0)
  {
    // Applies only to the current speaker; with none set it is ignored.
    currentSpeaker_?.setExpression(expressionName, variant);
  }

  public void ChangeBackground(string backgroundName)
  {
    Sprite sprite = null;
    foreach (NamedSprite bg in Backgrounds)
    {
      if (string.Equals(bg.Name, backgroundName, StringComparison.OrdinalIgnoreCase))
      {
        sprite = bg.Sprite;
        break;
      }
    }
    // An empty or unknown name leaves no sprite. SetNativeSize resizes the image to the chosen
    // sprite.
    Background.sprite = sprite;
    Background.SetNativeSize();
  }

  public void ChangeBackgroundColor(Color backgroundColor)
  {
    Background.color = backgroundColor;
  }
}
