using System.Collections.Generic;
using UnityEngine;

namespace MisaFen
{
    /// <summary>
    /// The (original clip, override clip) pairs of an AnimatorOverrideController, filled by
    /// GetOverrides.
    /// </summary>
    public class AnimationClipOverrides : List<KeyValuePair<AnimationClip, AnimationClip>>
    {
        public AnimationClipOverrides(int capacity) : base(capacity)
        {
        }

        /// <summary>
        /// The original clip with this name; null when the controller has none.
        /// </summary>
        public AnimationClip GetOriginalClip(string name)
        {
            int index = FindIndex(x => x.Key != null && x.Key.name == name);
            return index >= 0 ? this[index].Key : null;
        }
    }
}
