// Stand-in for the Unity engine's AudioClip and AudioSource (play state and time; no sound is made).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, mute;
        public float time;
        bool playing, paused;

        public bool isPlaying { get { return playing && !paused; } }

        public void Play() { if (playing) time = 0; playing = clip != null; paused = false; }
        public void Stop() { time = 0; playing = paused = false; }
        public void Pause() { paused = true; }
        public void UnPause() { paused = false; }
        /// <summary>
        /// This does nothing, so isPlaying stays false, while in Unity a one-shot plays the clip
        /// and counts as playing.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }

        private void Update()
        {
            if (!isPlaying) return;
            float length = clip != null ? clip.length : 0;
            time += Time.unscaledDeltaTime * pitch;
            if (time < length) return;
            if (!loop) Stop();
            else if (length > 0) time %= length;
        }
    }
}
