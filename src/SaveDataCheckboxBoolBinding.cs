/*
 * Binds a Toggle to a SaveData field named in the inspector, which Start finds by reflection.
 * Every frame the toggle is set from the field without firing its change event, and Value writes
 * back to the field. When no field has that name, Value reads false, writes nothing, and Start
 * logs the name.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class SaveDataCheckboxBoolBinding : MonoBehaviour
{
   public Toggle Toggle;

   public string SaveDataFieldName;

   private FieldInfo valueFieldInfo;

   // Start is called before the first frame update
   void Start()
   {
      try
      {
         System.Type objType = typeof(SaveData);
         valueFieldInfo = objType.GetField(SaveDataFieldName);
      }
      catch { }

      if (valueFieldInfo == null || valueFieldInfo.FieldType != typeof(bool))
      {
         Debug.Log(string.Format("Value {0} cannot be bound by SaveDataCheckboxBoolBinding", SaveDataFieldName));
      }
   }

   // Update is called once per frame
   void Update()
   {
      Toggle.SetIsOnWithoutNotify(Value);
   }

   public bool Value
   {
      get
      {
         return valueFieldInfo != null && (bool)(valueFieldInfo.GetValue(GameManager.Global.SaveData));
      }
      set
      {
         valueFieldInfo?.SetValue(GameManager.Global.SaveData, value);
      }
   }
}
