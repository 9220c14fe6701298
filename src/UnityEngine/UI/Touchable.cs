/*
 * A Text subclass that InputLock.LockButtonInput also finds and locks.
 */
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class Touchable : Text {
        
        protected override void Awake () {
            base.Awake();
        }
    }
}
