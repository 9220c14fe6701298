/*
 * Shows each side's lost HP as a scrollbar position on the ladder UI and eases each bar toward it.
 * Init keeps the object only when the game uses the ladder UI. Each frame, Update recomputes every
 * destPosition from HP and writes currentPosition to the scrollbar. FixedUpdate moves
 * currentPosition toward destPosition, so the bar is shown easing on screen.
 */
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class LadderUIController : MonoBehaviour 
{
  public LadderUIController.ScrollbarInfo[] scrollbarInfo;

  /// <summary>
  /// Found with FindObjectOfType on first access and cached, so the lookup runs again only while no
  /// instance exists.
  /// </summary>
  private static LadderUIController the_instance;
  public static LadderUIController Instance
  {
    get
    {
      if (the_instance == null)
        the_instance = FindObjectOfType<LadderUIController>();
      return the_instance;
    }
  }

  public void Init()
  {
    if(Singleton<WPGame>.Instance.IsUsingLadderUI())
      gameObject.SetActive(true);
    else
      Destroy( gameObject );
  }
  
  // Update is called once per frame
  void Update ()
  {
    if(gameObject.activeInHierarchy)
    {
      UpdateLadderUI();
    }
  }

  private void FixedUpdate()
  {
    if(gameObject.activeInHierarchy)
    {
      foreach(ScrollbarInfo sbi in scrollbarInfo)
      {
        if(sbi.currentPosition != sbi.destPosition)
        {
          // Each fixed step covers 8% of the remaining gap, snapping once within 0.002. Example:
          // current 0.5 and destination 0 give 0.46, then about 0.423.
          float speed = 0.08f;
          float zeroThreshold = 0.002f;
          float deriv = sbi.destPosition - sbi.currentPosition;
          float newPosition = sbi.currentPosition;
          if(Mathf.Abs(deriv) <= zeroThreshold)
            newPosition = sbi.destPosition;
          else
            newPosition += deriv * speed;
          sbi.currentPosition = newPosition;

          if ( Mathf.Abs(sbi.destPosition - sbi.currentPosition) <= zeroThreshold)
          {
            sbi.currentPosition = sbi.destPosition;
            UpdateUIElements(sbi);
          }
        }
      }
    }
  }
  
  public void UpdateLadderUI()
  {
    WPGame wpGame = Singleton<WPGame>.Instance;
    if(wpGame == null || wpGame.Players == null || wpGame.Players.Length < 2) return;

    PlayerState player = wpGame.Players[0];
    PlayerState opponent = wpGame.Players[1];

    for( int i = 0; i < scrollbarInfo.Length; i++)
    {
      ScrollbarInfo sbi = scrollbarInfo[i];
      // Scrollbar 0 tracks the opponent and every other scrollbar tracks the player; HP is
      // truncated to whole numbers first.
      float currHP = (int)(i == 0 ? opponent : player).HP;
      float maxHP = (int)(i == 0 ? opponent : player).MaxHP;
      // Full HP gives 0 and no HP gives 1; for example, 30 of 120 HP gives 0.75.
      sbi.destPosition = 1-(currHP / maxHP);
      UpdateUIElements(sbi);
    }
  }
  
  private void UpdateUIElements(ScrollbarInfo sb)
  {
    if(sb != null && sb.scrollbar != null)
    {
      sb.scrollbar.value = sb.currentPosition;
    }
  }
  
  [System.Serializable]
  public class ScrollbarInfo
  {
    public Scrollbar scrollbar = null;
    public float currentPosition = 0.5f;
    public float destPosition = .5f;
  }
}
