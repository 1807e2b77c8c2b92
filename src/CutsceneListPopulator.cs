/*
 * Fills a debug dropdown with every dialogue script the GameManager lists and plays the chosen
 * one. Start adds intro cutscenes, prize and inner-prize post-win conversations, ending
 * transitions and ending cutscenes to a dictionary keyed by asset name, adding a matching option
 * for each. PlaySelectedCutscene maps the selected option's text back to its asset.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CutsceneListPopulator : MonoBehaviour
{
  public TMP_Dropdown Dropdown;

  private Dictionary<string, TextAsset> dialogues;

  private void addDialog(TextAsset dialog)
  {
    if (dialog != null)
    {
      // Null assets are skipped. An asset with an already-used name replaces the dictionary entry
      // but still adds another option, so both options resolve to the later asset.
      dialogues[dialog.name] = dialog;
      Dropdown.options.Add(new TMP_Dropdown.OptionData(dialog.name));
    }
  }

  public TextAsset getDialog(string name)
  {
    // An unknown name yields null.
    if (dialogues.ContainsKey(name)) return dialogues[name];
    return null;
  }

  void Start()
  {
    // Must run before PlaySelectedCutscene, which reads this dictionary.
    dialogues = new Dictionary<string, TextAsset>();
    
    foreach (TextAsset intro in GameManager.Global.IntroCutscenes)
    {
      addDialog(intro);
    }
    foreach (PrizeParent prizePrefab in GameManager.Global.AllPrizePrefabs)
    {
      addDialog(prizePrefab.PostWinConvo);
      foreach (InnerPrize innerPrize in prizePrefab.InnerPrizes)
      {
        addDialog(innerPrize.PostWinConvo);
      }
    }
    foreach (HaulDialog haulDialog in GameManager.Global.EndingTransitions)
    {
      addDialog(haulDialog.Script);
    }
    foreach (EndingCutscene endingCutscene in GameManager.Global.EndingCutscenes)
    {
      addDialog(endingCutscene.Script);
    }
  }

  public void PlaySelectedCutscene()
  {
    // The option's display text is the lookup key, so an option not added by addDialog resolves to
    // null.
    GameManager.Global.DebugCutscene(getDialog(Dropdown.options[Dropdown.value].text));
  }
}
