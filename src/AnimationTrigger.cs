/*
 * Turns a call to Trigger(index) into an AnimationEventTrigger event sent through EventDispatcher.
 * The event carries the index and this GameObject, so listeners can tell which object fired it.
 */
using UnityEngine;

public class AnimationTrigger : MonoBehaviour {
    public struct TriggerData
    {
        public int index;
        public GameObject AnimGo;
    }

    public const string AnimationEventTrigger = "AnimationEventTrigger";

    private void Trigger(int index)
    {
        TriggerData td = new TriggerData();
        td.index = index;
        td.AnimGo = gameObject;

        EventDispatcher.GetInstance().dispatch(new MyEvent(AnimationEventTrigger, td));
    }
}
