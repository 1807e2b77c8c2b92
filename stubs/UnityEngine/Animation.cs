// Stand-in for Unity's Animator and Animation. No curves are played: an Animator keeps its
// parameters and a current state per layer, and the host hangs on it what the animation
// controller would do; an Animation plays a clip of a given length and calls its end events.
// Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public float normalizedTime;

        public bool IsName(string name) => Animator.StringToHash(name) == shortNameHash;
    }

    public class Animator : Behaviour
    {
        class Layer
        {
            public string name, defaultState, state;
            public float time;
        }

        static readonly Dictionary<int, string> names = new Dictionary<int, string>();

        [NonSerialized] readonly List<Layer> layers = new List<Layer>();
        [NonSerialized] readonly Dictionary<string, string> exits = new Dictionary<string, string>();
        [NonSerialized] readonly Dictionary<string, Action> onTrigger = new Dictionary<string, Action>();
        [NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] readonly HashSet<string> triggers = new HashSet<string>();

        /// <summary>Host: adds a layer that starts, and restarts on activation, in defaultState.</summary>
        public void AddLayer(string name, string defaultState) =>
            layers.Add(new Layer { name = name, defaultState = defaultState, state = defaultState });

        /// <summary>Host: when state has played to its end, the layer goes on to next.</summary>
        public void AddExit(string state, string next) => exits[state] = next;

        /// <summary>Host: what the controller does when the trigger is set; the trigger is used up.</summary>
        public void OnTrigger(string trigger, Action action) => onTrigger[trigger] = action;

        public static int StringToHash(string name)
        {
            int hash = 0;
            foreach (char c in name) hash = unchecked(hash * 31 + c);
            names[hash] = name;
            return hash;
        }

        public int GetLayerIndex(string layerName) => layers.FindIndex(l => l.name == layerName);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { shortNameHash = StringToHash(layers[layerIndex].state), normalizedTime = layers[layerIndex].time };

        public void Play(string stateName, int layer = 0, float normalizedTime = 0f)
        {
            layers[layer].state = stateName;
            layers[layer].time = normalizedTime;
        }

        public void Play(int stateNameHash, int layer, float normalizedTime) => Play(names[stateNameHash], layer, normalizedTime);

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        public void ResetTrigger(string name) => triggers.Remove(name);

        public void SetTrigger(string name)
        {
            triggers.Add(name);
            if (onTrigger.TryGetValue(name, out var action))
            {
                triggers.Remove(name);
                action();
            }
        }

        internal override void Activate()
        {
            foreach (var l in layers)
            {
                l.state = l.defaultState;
                l.time = 0;
            }
        }

        /// <summary>Each state lasts one second.</summary>
        internal override void Advance()
        {
            foreach (var l in layers)
            {
                l.time += Time.deltaTime;
                if (l.time >= 1f && exits.TryGetValue(l.state, out var next)) Play(next, layers.IndexOf(l));
            }
        }
    }

    public class Animation : Behaviour
    {
        /// <summary>Host: the clip's length in seconds.</summary>
        public float length = 1f;

        /// <summary>Host: the methods that the clip's events call on this object when it ends.</summary>
        public string[] endEvents = new string[0];

        [NonSerialized] float remaining;

        public bool isPlaying => remaining > 0;

        public bool Play()
        {
            remaining = length;
            return true;
        }

        internal override void Advance()
        {
            if (remaining <= 0) return;
            remaining -= Time.deltaTime;
            if (remaining > 0) return;
            foreach (var method in endEvents)
            {
                foreach (var m in GetComponents<MonoBehaviour>()) Engine.Send(m, method);
            }
        }
    }
}
