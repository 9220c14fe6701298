/*
 * Shifts the hue of every child particle system's start color by ColorH_Adjust degrees. Awake
 * caches the systems. SetupAdjustedColor is called from outside; it records each original color,
 * builds the shifted color and then assigns the shifted list back to the systems by index.
 */
using System.Collections.Generic;
using UnityEngine;

public class FX_ColorControl : MonoBehaviour {

    public float ColorH_Adjust;
    public List<Color> OriginalColor;
    public List<Color> UpdatedColor;
    ParticleSystem[] all_particles;

    void Awake()
    {
        all_particles = GetComponentsInChildren<ParticleSystem>();
    }

    public void SetupAdjustedColor()
    {
        foreach (ParticleSystem particle in all_particles)
        {
            var main = particle.main;

            Color baseColor = main.startColor.color;
            float alpha = main.startColor.color.a;
            OriginalColor.Add(main.startColor.color);

            float H, S, V;
            HSVColorUtility.RGBToHSV(main.startColor.color, out H, out S, out V);
            // Degrees become a fraction of a turn before they are added, so an adjust of 90 adds
            // 0.25 to H.
            H = (ColorH_Adjust / 360f) + H;

            Color update = HSVColorUtility.HSVToRGB(H, S, V);
            // The original alpha is restored so that only the hue changes.
            update.a = alpha;
            UpdatedColor.Add(update);
        }
        AssignStartColorToParticle(UpdatedColor);
    }

    void AssignStartColorToParticle(List<Color> listColor)
    {
        for (int i = 0; i < all_particles.Length; i++)
        {
            var main = all_particles[i].main;
            // Index i matches the order in which SetupAdjustedColor appended the colors.
            main.startColor = listColor[i];
        }
    }

}
