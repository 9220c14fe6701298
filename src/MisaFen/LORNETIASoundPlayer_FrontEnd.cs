/*
 * Extends the sound player with one extra array of clips and inherits all playback.
 */
using UnityEngine;

namespace MisaFen
{
    public class LORNETIASoundPlayer_FrontEnd : LORNETIASoundPlayer
    {
        public AudioClip[] FrontEndSoundList;
    }
}
