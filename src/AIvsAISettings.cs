/*
 * Inspector-editable asset that describes a batch of AI-versus-AI matches. Each MatchSetting names
 * a match type, a loop count and its wrestlers, and each WrestlerSetting carries wrestler, gear
 * and AI levels plus nested ability and trainer lists.
 */
using System;
using UnityEngine;

[Serializable]
public class AIvsAISettings : ScriptableObject
{
    public MatchSetting[] matches;

    [Serializable]
    public class AbilitySetting
    {
        public string abilityID;
        public int abilityLevel;
        /// <summary>
        /// Starts at -1 unless the asset sets another value.
        /// </summary>
        public int abilityPriority = -1;
    }

    [Serializable]
    public class TrainerSetting
    {
        public string wrestlerID;
        public int talent;
    }

    [Serializable]
    public class WrestlerSetting
    {
        public string wrestlerID;
        public int wrestlerLevel;
        public int gearLevel;
        public int aiLevel;
        public AbilitySetting[] abilities;
        public TrainerSetting[] trainers;
    }

    [Serializable]
    public class MatchSetting
    {
        public string matchId;
        public XvYMatchType matchType;
        public int matchLoops;
        public WrestlerSetting[] wrestlers;
    }
}
