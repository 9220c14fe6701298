/*
 * A base screen. On push it reads "MenuType" from the ScreenInfo and shows the bottom menu with
 * that enum name; on pop it hides that menu, but only if the controller still exists.
 */
using System.Collections;
using UnityEngine;
using MisaFen;

public abstract class StackBaseController : UIScreen
{
    protected MenuType type;

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        type = info.Get<MenuType>("MenuType");
        Singleton<BottomMenuController>.Instance.ShowSingleMenu(type.ToString(), false, true);
        return base.PushRoutine(info);
    }

    public override IEnumerator PopRoutine()
    {
        if (Singleton<BottomMenuController>.HasInstance)
            Singleton<BottomMenuController>.Instance.HideMenu(type.ToString());

        return base.PopRoutine();
    }
}
