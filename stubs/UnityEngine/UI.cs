// Stand-in for Unity's events, UI controls, pointer event interfaces and scene manager, and for
// TextMesh Pro's text and dropdown. Nothing is drawn: the host reads their values. Not Unity's or
// TextMesh Pro's code.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke()
        {
            foreach (var listener in listeners.ToArray()) listener();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0)
        {
            foreach (var listener in listeners.ToArray()) listener(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public enum EventTriggerType
    {
        PointerEnter,
        PointerExit,
        PointerDown,
        PointerUp,
        PointerClick
    }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void fire(EventTriggerType id, BaseEventData eventData) =>
            triggers.FindAll(e => e.eventID == id).ForEach(e => e.callback.Invoke(eventData));

        public void OnPointerEnter(PointerEventData eventData) => fire(EventTriggerType.PointerEnter, eventData);
        public void OnPointerExit(PointerEventData eventData) => fire(EventTriggerType.PointerExit, eventData);
        public void OnPointerDown(PointerEventData eventData) => fire(EventTriggerType.PointerDown, eventData);
        public void OnPointerUp(PointerEventData eventData) => fire(EventTriggerType.PointerUp, eventData);
        public void OnPointerClick(PointerEventData eventData) => fire(EventTriggerType.PointerClick, eventData);
    }
}

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && isActiveAndEnabled) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// These are plain fields, so changing minValue or maxValue does not re-clamp the current
        /// value, unlike Unity's Slider, whose setters re-apply the range.
        /// </summary>
        public float minValue = 0f, maxValue = 1f;
        public bool wholeNumbers;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        [SerializeField] float m_Value;

        public float value { get => m_Value; set => set(value, true); }

        public void SetValueWithoutNotify(float input) => set(input, false);

        void set(float input, bool notify)
        {
            input = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) input = Mathf.Round(input);
            if (input == m_Value) return;
            m_Value = input;
            if (notify) onValueChanged.Invoke(input);
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        [SerializeField] bool m_IsOn;

        public bool isOn { get => m_IsOn; set => set(value, true); }

        public void SetIsOnWithoutNotify(bool value) => set(value, false);

        void set(bool value, bool notify)
        {
            if (value == m_IsOn) return;
            m_IsOn = value;
            if (notify) onValueChanged.Invoke(value);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && isActiveAndEnabled) isOn = !isOn;
        }
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public float alphaHitTestMinimumThreshold;

        /// <summary>Placeholder sprites have no pixel size, so the rectangle keeps its own.</summary>
        public void SetNativeSize() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal readonly Engine.SceneInfo info;

        internal Scene(Engine.SceneInfo info) { this.info = info; }

        public string name => info?.name;

        public bool IsValid() => info != null && info.loaded;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void Clear() => sceneLoaded = null;

        internal static void Loaded(Scene scene, bool additive) =>
            sceneLoaded?.Invoke(scene, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);

        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        public static Scene GetSceneByName(string name) => new Scene(Engine.scenes.Find(s => s.name == name && s.loaded));

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            Engine.LoadScene(sceneName, mode == LoadSceneMode.Additive);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid()) return false;
            Engine.activeScene = scene.info;
            return true;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";
    }

    public class TMP_Dropdown : UnityEngine.UI.Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData() { }

            public OptionData(string text) { this.text = text; }
        }

        public List<OptionData> options = new List<OptionData>();
        /// <summary>
        /// A plain field: setting it neither clamps to the option count nor raises an event, and
        /// there is no onValueChanged here, unlike TextMesh Pro's dropdown, whose value setter does
        /// both.
        /// </summary>
        public int value;
    }
}
