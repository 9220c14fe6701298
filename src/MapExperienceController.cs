/*
 * Animates one earned reward: after a delay it plays a show tween, waits, flies the item to a
 * target, then destroys itself. Populate picks the reward type, colours the texts, sets the
 * sprite, writes the amount and starts the delay. The show tween's callback starts
 * ItemTransitionWait, which picks the end point. For faction XP that is the bottom menu's item
 * raised one unit; for hard currency it is the position given to Populate. ItemMoveSequence then
 * moves the item, plays the hide tween and notifies the matching menu before destroying the
 * object.
 */
using MisaFen;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapExperienceController : MonoBehaviour
{
    public enum RewardType
    {
        None = 0,
        FactionXP,
        HardCurrency
    }

    [Header("Earned Item Presentation")]
    [SerializeField]
    private LORNETIATextMeshProUGUI textAmount;
    [SerializeField]
    private Image imageItem;
    [SerializeField]
    private LORNETIATextMeshProUGUI[] colorizeTexts;

    [Header("Configurations")]
    [SerializeField]
    private Sprite FactionXPSprite;
    [SerializeField]
    private Color FactionXPTextColor;
    [SerializeField]
    private Sprite HardCurrencySprite;
    [SerializeField]
    private Color HardCurrencyTextColor;

    [Header("Tweens")]
    [SerializeField]
    private UITweenController showTween;
    [SerializeField]
    private UITweenController hideTween;
    [SerializeField]
    private UITweenController transitionTween;
    [SerializeField]
    private float transitionWaitTime;

    public RewardType rewardType;
    private Vector3 endPosition;

    /// <summary>
    /// _endPosition defaults to the zero vector and is used only for HardCurrency.
    /// </summary>
    public void Populate(float _wait, int _amount, RewardType _rewardType = RewardType.None, Vector3 _endPosition = new Vector3())
    {
        // None is treated as FactionXP, so ConfigureReward always configures one of the two real
        // types.
        if (_rewardType == RewardType.None)
        {
            rewardType = RewardType.FactionXP;
        }
        else
        {
            rewardType = _rewardType;
        }

        endPosition = _endPosition;
        ConfigureReward();

        textAmount.text = _amount.ToString();

        StartCoroutine(PresentationWait(_wait));
    }

    private void ConfigureReward()
    {
        if (rewardType == RewardType.FactionXP)
        {
            foreach(LORNETIATextMeshProUGUI t in colorizeTexts)
            {
                t.color = FactionXPTextColor;
            }
            imageItem.sprite = FactionXPSprite;
        }
        else if(rewardType == RewardType.HardCurrency)
        {
            foreach (LORNETIATextMeshProUGUI t in colorizeTexts)
            {
                t.color = HardCurrencyTextColor;
            }
            imageItem.sprite = HardCurrencySprite;
        }
    }

    private IEnumerator PresentationWait(float _time)
    {
        yield return new WaitForSeconds(_time);

        // Passing ShowTweenCallback makes the rest of the sequence start when the show tween calls
        // back.
        showTween.PlayWithCallback(ShowTweenCallback, true);
    }

    private IEnumerator ItemMoveSequence(Vector3 _start, Vector3 _end, float _time)
    {
        float elapsed = 0.0f;
        float rate = 0.0f;
        while (elapsed <= _time)
        {
            elapsed += Time.deltaTime;
            // Easing: rate is sin(t·π/2) squared, so at a quarter of the time it is about 0.146
            // and at half time 0.5.
            rate = elapsed / _time;

            // Accelerating animation
            rate = Mathf.Sin(rate * Mathf.PI * 0.5f);
            rate *= rate;

            var pos = Vector3.Lerp(_start, _end, rate);
            gameObject.transform.position = pos;

            yield return null;
        }

        // Set at end position to put at exact target position
        gameObject.transform.position = _end;
        // The item is placed exactly at the end first, because the last loop frame can overshoot
        // _time.
        hideTween.Play();

        // The 0.14 s pause lets the hide tween play before the menu is notified and the object is
        // destroyed.
        yield return new WaitForSeconds(0.14f);

        if (rewardType == RewardType.FactionXP)
        {
            if (BottomMenuController.HasInstance)
            {
                BottomMenuController.Instance.CloseMapExpMenuItem(BottomMenuController.MapExperienceType.FactionXP);
            }
        }
        else if(rewardType == RewardType.HardCurrency)
        {
            TopMenuController.Instance.PulseHardCurrency();
        }

        Destroy(gameObject);
    }

    public void ShowTweenCallback()
    {
        // ItemTransitionWait halves this value, so the item waits transitionWaitTime plus 0.25 s
        // before moving.
        float timeWait = 0.5f;

        // Unity cannot start a coroutine on an inactive object, so the sequence stops here if the
        // item is hidden.
        if (gameObject.activeInHierarchy)
            StartCoroutine(ItemTransitionWait(timeWait));
    }

    private IEnumerator ItemTransitionWait(float _time)
    {
        yield return new WaitForSeconds(transitionWaitTime);

        if (transitionTween != null)
        {
            transitionTween.Play();
        }

        Vector3 start = transform.position;
        Vector3 end = start;
        if (rewardType == RewardType.FactionXP)
        {
            if (BottomMenuController.HasInstance)
            {
                end = BottomMenuController.Instance.GetMapExpMenuItemPosition(BottomMenuController.MapExperienceType.FactionXP);
            }
            // Raised one unit from the menu item; with no bottom menu, end stays at start, so the
            // item only rises.
            end = new Vector3(end.x, end.y + 1.0f, end.z);

            if (BottomMenuController.HasInstance)
            {
                // This opening pairs with CloseMapExpMenuItem, which runs after the move ends.
                BottomMenuController.Instance.OpenMapExpMenuItem(BottomMenuController.MapExperienceType.FactionXP);
            }
        }
        else if (rewardType == RewardType.HardCurrency)
        {
            end = endPosition;
        }


        yield return new WaitForSeconds(_time * 0.5f);

        StartCoroutine(ItemMoveSequence(start, end, 0.5f));
    }
}
