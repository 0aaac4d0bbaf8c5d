// Stand-in for the Unity engine (UnityEngine): ConfigurableJoint and AudioSource as plain state.
namespace UnityEngine
{
    public struct SoftJointLimit
    {
        public float limit;
    }

    public partial class ConfigurableJoint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor, connectedAnchor;
        public SoftJointLimit linearLimit;
    }

    public partial class AudioSource : Behaviour
    {
        public bool mute, loop, playOnAwake = true;
        public float volume = 1f, pitch = 1f;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// This only sets the flag, and nothing plays. In Unity, isPlaying turns false when a
        /// non-looping clip ends or no clip is set, but here it stays true until Stop.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
