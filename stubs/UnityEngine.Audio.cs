// Stand-in for AudioSource, AudioClip and AudioMixer (UnityEngine / UnityEngine.Audio): keeps the state the game sets and reads and plays clips in time; no sound.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Any parameter name is accepted and the call always returns true; Unity returns false
        /// when the mixer does not expose a parameter by that name.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip(string name = "", float length = 0f) { this.name = name; this.length = length; }
        public float length { get; }
    }

    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> live = new List<AudioSource>();
        static AudioSource() { Engine.Updated += Tick; }
        static void ResetState() => live.Clear();

        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop;
        bool clipOn;
        float position, delay, oneShotLeft;
        int startFrame = -1;

        // True from Play until Stop, or until the clip (or a one-shot) has run its length; a loop keeps playing.
        public bool isPlaying => (clipOn || oneShotLeft > 0f) && live.Contains(this);

        public void Play() => PlayDelayed(0f);
        public void PlayDelayed(float delay)
        {
            // A disabled source makes Play return here without any message; Unity logs a warning
            // that a disabled audio source can not play.
            if (clip == null || !isActiveAndEnabled) return;
            clipOn = true; position = 0f; this.delay = delay;
            Track();
        }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null || !isActiveAndEnabled) return;
            oneShotLeft = Mathf.Max(oneShotLeft, clip.length);
            Track();
        }
        public void Stop() { clipOn = false; position = oneShotLeft = 0f; }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip; source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }

        void Track() { startFrame = Time.frameCount; if (!live.Contains(this)) live.Add(this); }

        // Audio runs in real time (not scaled by Time.timeScale), faster or slower with pitch.
        static void Tick()
        {
            foreach (var s in live.ToArray())
            {
                if (s == null || !s.isActiveAndEnabled) { if ((object)s != null) s.Stop(); live.Remove(s); continue; }
                if (s.startFrame == Time.frameCount) continue;
                float step = Time.unscaledDeltaTime * Mathf.Abs(s.pitch);
                s.oneShotLeft = Mathf.Max(0f, s.oneShotLeft - step);
                if (s.clipOn && s.delay > 0f) s.delay -= Time.unscaledDeltaTime;
                else if (s.clipOn && (s.clip == null || (s.position += step) >= s.clip.length))
                {
                    if (s.loop && s.clip != null) s.position = s.clip.length > 0f ? s.position % s.clip.length : 0f;
                    else { s.clipOn = false; s.position = 0f; }
                }
                if (!s.isPlaying) live.Remove(s);
            }
        }
    }
}
