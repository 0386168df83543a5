// Stand-in for the Unity engine (renders nothing): the Animator as its parameters, layer weights,
// speed and the state each layer plays, from a controller that names its layers, states, clips and
// parameters. It samples no clip; that is the engine's work. Written from the project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Nothing here advances: no clip time passes and no transition runs, so a layer's state
    /// changes only through Play or when a different controller resets every layer to its first
    /// state, and the state info reports the normalized time Play last set.
    /// </summary>
    public class AnimationClip : Object
    {
        // Stand-in only: Unity works these out from the clip's curves and settings.
        public float length { get; set; }
        public bool isLooping { get; set; }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public sealed class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    public class RuntimeAnimatorController : Object
    {
        // Stand-in only: a state of a layer and the clip it plays.
        public sealed class State
        {
            public string name;
            public AnimationClip clip;
        }

        public sealed class Layer
        {
            public string name;
            public State[] states = new State[0];   // the first is the default state
        }

        public Layer[] layers = new Layer[0];
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];

        // The clip a state plays, after overrides.
        internal virtual AnimationClip ClipOf(State state) => state.clip;

        internal virtual RuntimeAnimatorController Source => this;
    }

    public sealed class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly RuntimeAnimatorController _controller;
        readonly Dictionary<string, AnimationClip> _overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            _controller = controller;
            layers = controller.layers;
            parameters = controller.parameters;
        }

        public RuntimeAnimatorController runtimeAnimatorController => _controller;

        // By the name of an original clip: the clip that replaces it, or the original.
        public AnimationClip this[string name]
        {
            get
            {
                if (_overrides.TryGetValue(name, out var clip) && clip != null) return clip;
                foreach (var layer in layers)
                    foreach (var state in layer.states)
                        if (state.clip != null && state.clip.name == name) return state.clip;
                return null;
            }
            set => _overrides[name] = value;
        }

        internal override AnimationClip ClipOf(State state)
            => state.clip != null && _overrides.TryGetValue(state.clip.name, out var clip) && clip != null ? clip : _controller.ClipOf(state);
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public sealed class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController m_Controller;
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        float[] _weights = new float[0];
        RuntimeAnimatorController.State[] _playing = new RuntimeAnimatorController.State[0];
        float[] _playTime = new float[0];

        /// <summary>
        /// Only stored: nothing here scales playback by it, whereas Unity's speed multiplies how
        /// fast states play.
        /// </summary>
        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set { m_Controller = value; Sync(); } }

        // The layers follow the controller: every layer plays its default state, at weight 1.
        RuntimeAnimatorController _layersOf;
        void Sync()
        {
            if ((object)_layersOf == m_Controller && _layersOf != null) return;
            _layersOf = m_Controller;
            int n = m_Controller != null ? m_Controller.layers.Length : 0;
            _weights = new float[n];
            _playing = new RuntimeAnimatorController.State[n];
            _playTime = new float[n];
            for (int i = 0; i < n; i++)
            {
                _weights[i] = 1f;
                _playing[i] = m_Controller.layers[i].states.Length > 0 ? m_Controller.layers[i].states[0] : null;
            }
        }

        public AnimatorControllerParameter[] parameters => m_Controller != null ? m_Controller.parameters : new AnimatorControllerParameter[0];
        public int layerCount { get { Sync(); return _weights.Length; } }

        // A stable hash of a name, as the stand-in's state and parameter ids.
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return h;
            }
        }

        /// <summary>
        /// Like the other setters, any name is stored without a check against the controller's
        /// parameters, where Unity warns that the parameter does not exist.
        /// </summary>
        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetInteger(string name, int value) => _ints[name] = value;
        public int GetInteger(string name) => _ints.TryGetValue(name, out var v) ? v : 0;
        public bool GetBool(string name) => _bools.TryGetValue(name, out var v) && v;
        // A trigger stays set until the state machine consumes it; the stand-in has no transitions.
        public void SetTrigger(string name) => _bools[name] = true;

        public int GetLayerIndex(string layerName)
        {
            if (m_Controller == null) return -1;
            for (int i = 0; i < m_Controller.layers.Length; i++)
                if (m_Controller.layers[i].name == layerName) return i;
            return -1;
        }

        public void SetLayerWeight(int layer, float weight) { Sync(); _weights[layer] = weight; }
        /// <summary>
        /// Always false here, as no transition runs; in Unity it is true while a layer blends
        /// between states.
        /// </summary>
        public bool IsInTransition(int layer) => false;

        /// <summary>
        /// A name that matches no state goes on as hash 0 and logs nothing, where Unity logs that
        /// the state could not be found; an omitted normalizedTime is 0 here, negative infinity in
        /// Unity.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => Play(Find(stateName, layer, out int l), l, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            for (int i = 0; i < layerCount; i++)
            {
                if (layer >= 0 && i != layer) continue;
                foreach (var s in m_Controller.layers[i].states)
                    if (HashOf(i, s) == stateNameHash || StringToHash(s.name) == stateNameHash)
                    {
                        _playing[i] = s;
                        _playTime[i] = normalizedTime;
                        return;
                    }
            }
        }

        int Find(string stateName, int layer, out int foundLayer)
        {
            foundLayer = layer;
            for (int i = 0; i < layerCount; i++)
                if (layer < 0 || i == layer)
                    foreach (var s in m_Controller.layers[i].states)
                        if (s.name == stateName) { foundLayer = i; return HashOf(i, s); }
            return 0;
        }

        int HashOf(int layer, RuntimeAnimatorController.State s) => StringToHash(m_Controller.layers[layer].name + "." + s.name);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            Sync();
            var s = _playing[layer];
            if (s == null) return default;
            var clip = m_Controller.ClipOf(s);
            return new AnimatorStateInfo { fullPathHash = HashOf(layer, s), length = clip != null ? clip.length : 0f, normalizedTime = _playTime[layer] };
        }
    }
}
