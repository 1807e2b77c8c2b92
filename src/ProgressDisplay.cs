/*
 * Every frame, writes the save data's counts of seen intros, special items won and endings seen
 * into three labels against fixed totals of 6, 8 and 8, such as "3 / 6".
 */
using TMPro;
using UnityEngine;

public class ProgressDisplay : MonoBehaviour
{
   public TextMeshProUGUI OpenersLabel;
   public TextMeshProUGUI BigPrizeLabel;
   public TextMeshProUGUI EndingsLabel;

   // Start is called before the first frame update
   void Start()
   {

   }

   // Update is called once per frame
   void Update()
   {
      var save = GameManager.Global.SaveData;

      OpenersLabel.text = string.Format("{0} / 6", save.IntrosSeen.Length);
      BigPrizeLabel.text = string.Format("{0} / 8", save.SpecialItemsWon.Length);
      EndingsLabel.text = string.Format("{0} / 8", save.EndingsSeen.Length);
   }
}
