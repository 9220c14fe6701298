/*
 * Screen with empty setup whose push routine simply runs the base UIScreen coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseUIScreen : UIScreen
{
    public override void Setup()
    {
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
		return base.PushRoutine(info);
    }

}
