// Stand-in for Thunder and Lightning (DigitalRuby): a lightning bolt effect that keeps its tint and draws nothing.
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
    public class LightningBoltPrefabScript : MonoBehaviour
    {
        public Color LightningTintColor = Color.white;
    }
}
