/*
 * Shows one randomly chosen entry of movieFX at a time. Start hides every entry and turns one on,
 * then RandomPlay runs every 1.5 seconds after a one-second wait and picks again.
 */
using UnityEngine;

public class FX_BannerControl : MonoBehaviour
{
    public GameObject[] movieFX;

    void Start()
    {
        int i = 0;
        for (i = 0; i < movieFX.Length; i++)
        {
            movieFX[i].SetActive(false);
        }

        movieFX[Random.Range(0, movieFX.Length)].SetActive(true);

        InvokeRepeating("RandomPlay", 1, 1.5f);
    }

    public void RandomPlay()
    {
        int i = 0;
        // A new pick can repeat the previous one, so the same effect may stay on across ticks.
        int r = Random.Range(0, movieFX.Length);
        for (i = 0; i < movieFX.Length; i++)
        {
            if (i == r)
            {
                movieFX[i].SetActive(true);
            }
            else
            {
                movieFX[i].SetActive(false);
            }
        }
    }
}
