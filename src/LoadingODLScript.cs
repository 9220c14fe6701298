using System.Collections;
using UnityEngine;

/// <summary>
/// The loading indicator shown over an image while its on-demand texture loads. FadeAndDestroy
/// fades it out (its CanvasGroup, when it has one) and then destroys its object.
/// </summary>
public class LoadingODLScript : MonoBehaviour
{
    public float fadeDuration = 0.25f;

    private bool mFading;

    public void FadeAndDestroy()
    {
        if (mFading)
        {
            return;
        }
        mFading = true;
        if (!gameObject.activeInHierarchy)
        {
            Destroy(gameObject);
            return;
        }
        StartCoroutine(FadeRoutine());
    }

    private IEnumerator FadeRoutine()
    {
        CanvasGroup group = GetComponent<CanvasGroup>();
        if (group != null && fadeDuration > 0f)
        {
            float start = group.alpha;
            float elapsed = 0f;
            while (elapsed < fadeDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                group.alpha = Mathf.Lerp(start, 0f, elapsed / fadeDuration);
                yield return null;
            }
        }
        Destroy(gameObject);
    }
}
