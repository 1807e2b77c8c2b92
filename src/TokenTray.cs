/*
 * Keeps machine tokens as child objects of the tray and lays them out in one centred row. AddToken
 * spawns a token with a given effect. Reset replaces all tokens with the save data's starting
 * count, each keeping the prefab's own effect.
 */
using UnityEngine;

public class TokenTray : MonoBehaviour
{
   public GameObject MachineToken;

   // Start is called before the first frame update
   void Start()
   {
   }

   public void AddToken(TokenEffect effect)
   {
      var token = Instantiate(MachineToken, this.transform);
      token.GetComponent<MachineToken>().TokenEffect = effect;

      RedoLayout();
   }

   public void Reset()
   {
      var tokens = GetComponentsInChildren<MachineToken>();
      foreach (var token in tokens)
      {
         // Destroy takes effect at the end of the frame, so the old tokens leave the tray first;
         // otherwise RedoLayout below would still space the new tokens among them.
         token.transform.SetParent(null);
         Destroy(token.gameObject);
      }

      for (var i = 0; i < GameManager.Global.SaveData.StartingTokens; ++i)
      {
         Instantiate(MachineToken, this.transform);
      }

      RedoLayout();
   }

   public void RedoLayout()
   {
      var tokens = this.GetComponentsInChildren<MachineToken>();
      float tokenWidth = 140f;
      // Centres the row on the tray: three tokens 140 apart sit at -140, 0 and 140.
      float pos = -((tokens.Length - 1) * tokenWidth) / 2f;

      for (var i = 0; i < tokens.Length; ++i)
      {
         tokens[i].transform.localPosition
            = new Vector3(pos + tokenWidth * i, tokens[i].transform.localPosition.y, tokens[i].transform.localPosition.z);
      }
   }

   // Update is called once per frame
   void Update()
   {
   }

   public int TokenCount
   {
      get
      {
         var count = 0;
         var tokens = this.GetComponentsInChildren<MachineToken>();
         foreach (var token in tokens)
         {
            // Tokens with effect None are not counted.
            if (token.TokenEffect != TokenEffect.None)
            {
               count++;
            }
         }
         return count;
      }
   }
}
