// Stand-in for the Unity engine (UnityEngine.Video): the video clip asset type.
namespace UnityEngine.Video
{
    public class VideoClip : Object { }
}
