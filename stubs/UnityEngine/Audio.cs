// Stand-in for Unity's UnityEngine.AudioClip and AudioSource (the engine is not here): blank clips, playing is logged.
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
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;

        public void Play()
        {
            if (clip != null)
                Debug.Log("[Audio] play " + clip.name);
        }
    }
}
