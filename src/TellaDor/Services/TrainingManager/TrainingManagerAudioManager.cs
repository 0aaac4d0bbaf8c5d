/*
 * Maps clip ids to audio file paths and records which id counts as playing; only this string state
 * changes, and no sound is played here. A clip must first be loaded from an existing file, and the
 * source must be enabled, before PlayAudioClip can select it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TellaDor.Services.TrainingManager
{
    // The exercise's audio clips by id (loaded from the exercise's audio folder) and the one playing.
    public class TrainingManagerAudioManager : MonoBehaviour
    {
        readonly Dictionary<string, string> clips = new Dictionary<string, string>();
        public bool SourceEnabled { get; private set; }
        public string Playing { get; private set; }

        public void EnableAudioSource(bool enable)
        {
            SourceEnabled = enable;
            if (!enable) Playing = null;
        }

        public void LoadAudioClip(string id, string path)
        {
            // A missing file is only logged, so any earlier path for that id stays in place; an
            // existing file overwrites it.
            if (System.IO.File.Exists(path)) clips[id] = path;
            else Debug.LogError($"[TM audio] no audio file '{path}' for '{id}'");
        }

        public void PlayAudioClip(string id)
        {
            // While the source is disabled, the request is dropped and Playing keeps its previous
            // value.
            if (!clips.ContainsKey(id)) Debug.LogError($"[TM audio] clip '{id}' was not loaded");
            else if (SourceEnabled) Playing = id;
        }

        public void StopAudioClip() => Playing = null;
    }
}

namespace TellaDor.HUD
{
    public class HCOM_IG_NavigationSystem : MonoBehaviour { }
}
