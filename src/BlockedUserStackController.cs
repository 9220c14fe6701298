/*
 * A stack screen whose push releases the input lock before the base push routine runs.
 */
using System.Collections;

public class BlockedUserStackController : StackBaseController
{
	public override void Setup()
	{
	}

	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		InputLock.Unlock();
		return base.PushRoutine(info);
	}
}
