/*
 * Covers EventDispatcher both as the shared bus for animation events and on its own. The first
 * test listens on the shared instance for AnimationTrigger's message and AnimationMachine's
 * enter/exit events. It removes its listeners in finally, because the instance would otherwise
 * keep them. The second test uses a fresh dispatcher: repeated adds of a delegate are ignored, a
 * null listener runs nothing, and removal is by name and delegate.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EventDispatcherTests
{
    public EventDispatcherTests() { GameScene.Reset(); }

    [Fact]
    public void AnimationEventsAndStatesReachListeners()
    {
        List<MyEvent> got = new List<MyEvent>();
        EventDispatcher.callBack cb = e => got.Add(e);
        EventDispatcher d = EventDispatcher.GetInstance();
        string[] names = { AnimationTrigger.AnimationEventTrigger, AnimationMachine.EnterState, AnimationMachine.ExitState };
        foreach (string n in names) d.addEventListener(n, cb);
        try
        {
            GameObject go = new GameObject("dancer");
            go.AddComponent<AnimationTrigger>();
            // The "Trigger" message with index 3 is dispatched as TriggerData carrying that index
            // and the GameObject.
            go.SendMessage("Trigger", 3);
            AnimationTrigger.TriggerData td = (AnimationTrigger.TriggerData)got[0].data;
            Assert.Equal(AnimationTrigger.AnimationEventTrigger, got[0].name);
            Assert.Equal(3, td.index);
            Assert.Same(go, td.AnimGo);

            Animator animator = go.AddComponent<Animator>();
            AnimationMachine m = new AnimationMachine { state = AnimationMachine.State.Action, ActionIndex = 5, actionLayer = AnimationMachine.Layer.DanceLayer };
            // Expected action codes: Action with ActionIndex 5 on the dance layer gives 105,
            // PetAction gives 5, Free gives -2 and StandBy gives 1. The layer checked below reads
            // 2, the value passed in this call.
            m.OnStateEnter(animator, default, 2);
            m.state = AnimationMachine.State.PetAction;
            m.OnStateExit(animator, default, 0);
            m.state = AnimationMachine.State.Free;
            m.OnStateEnter(animator, default, 0);
            m.state = AnimationMachine.State.StandBy;
            m.OnStateExit(animator, default, 0);

            Assert.Equal(new[] { "EnterState", "ExitState", "EnterState", "ExitState" }, got.GetRange(1, 4).ConvertAll(e => e.name));
            List<int> actions = got.GetRange(1, 4).ConvertAll(e => ((AnimationMachine.MessageData)e.data).action);
            Assert.Equal(new[] { 105, 5, -2, 1 }, actions);
            AnimationMachine.MessageData md = (AnimationMachine.MessageData)got[1].data;
            Assert.Equal(2, md.layer);
            Assert.Same(animator, md.animator);
        }
        finally
        {
            foreach (string n in names) d.removeEventListener(n, cb);
        }
    }

    [Fact]
    public void ListenersAreAddedOnceAndRemovedByName()
    {
        EventDispatcher d = new EventDispatcher();
        List<string> runs = new List<string>();
        EventDispatcher.callBack a = e => runs.Add("a" + e.data);
        EventDispatcher.callBack b = e => runs.Add("b" + e.data);
        d.addEventListener("x", a);
        // a is added three times and b once, yet one dispatch runs a once and then b.
        d.addEventListener("x", a);
        d.addEventListener("x", b);
        d.addEventListener("x", a);
        // A null listener under "y" is kept without effect; dispatching "y" runs nothing and does
        // not throw.
        d.addEventListener("y", null);
        d.dispatch(new MyEvent("x", 1));
        d.dispatch(new MyEvent("y", 1));
        Assert.Equal(new[] { "a1", "b1" }, runs);

        d.removeEventListener("x", a);
        d.dispatch(new MyEvent("x", 2));
        d.removeEventListener("x", b);
        // Removing from a name that was never added does nothing.
        d.removeEventListener("z", b);
        // With both listeners gone, "x" reaches no one.
        d.dispatch(new MyEvent("x", 3));
        // Once the last listener is gone the name is dropped, so it can be added afresh.
        d.addEventListener("x", a);
        d.dispatch(new MyEvent("x", 4));
        Assert.Equal(new[] { "a1", "b1", "b2", "a4" }, runs);
    }
}
