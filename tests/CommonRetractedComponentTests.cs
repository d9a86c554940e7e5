/*
 * Exercises CommonRetractedComponent on two items and a toggle button. A click starts a retract to
 * Target or an expand back to the starting positions, with tweens moving the items and a timer as
 * a fallback. Each Make call builds new items and a new button and stores them in the fields a, b
 * and btn. Click fires the button's handler the way a tap would. GameScene.RunTimedFrames advances
 * the tweens and the timer.
 */
using System.Collections.Generic;
using Assets.Plugins.CommonComponent;
using UnityEngine;
using Xunit;

public class CommonRetractedComponentTests
{
    static readonly Vector3 Target = new Vector3(0, -100, 0);
    static readonly Vector3 PosA = new Vector3(0, 0, 0), PosB = new Vector3(10, 0, 0);
    Transform a, b;
    GameObject btn;

    public CommonRetractedComponentTests() { GameScene.Reset(); }

    CommonRetractedComponent Make(bool reusedTween = false)
    {
        a = new GameObject("a").transform;
        b = new GameObject("b").transform;
        a.localPosition = PosA;
        b.localPosition = PosB;
        // With reusedTween, a already has a TweenPosition whose from differs from PosA, yet a must
        // stay at PosA after init.
        if (reusedTween) a.gameObject.AddComponent<TweenPosition>().from = new Vector3(50, 50, 0);
        btn = new GameObject("btn");
        btn.AddComponent<TweenRotation>();
        CommonRetractedComponent c = new GameObject("panel").AddComponent<CommonRetractedComponent>();
        c.InitRetractedComponent(new List<Transform> { a, b }, Target, btn, 0.3f, true);
        return c;
    }

    void Click() { UIEventListener.Get(btn).onClick(btn); }

    [Fact]
    public void ClickRetractsThenExpands()
    {
        CommonRetractedComponent c = Make();
        List<bool> started = new List<bool>();
        c.StartMoveCallBack = s => started.Add(s);
        // The first click retracts: OnMove and the button's rotation tween are on, and after 3
        // frames a is part-way between 0 and -100.
        Click();
        Assert.True(c.OnMove);
        Assert.True(btn.GetComponent<TweenRotation>().enabled);
        GameScene.RunTimedFrames(3);
        Assert.True(a.localPosition.y < 0 && a.localPosition.y > -100);
        // A click during a move does not reverse it; the items still end hidden at Target.
        Click();
        GameScene.RunTimedFrames(8);
        Assert.False(c.OnMove);
        Assert.False(c.CurState);
        Assert.Equal(Target, a.localPosition);
        Assert.Equal(Target, b.localPosition);
        Assert.False(a.gameObject.activeSelf || b.gameObject.activeSelf);
        // The tweens ended the move first, so the fallback timer must not flip it back.
        GameScene.RunTimedFrames(10);
        Assert.False(c.CurState);
        // The callback got one start (true) despite two clicks, because the mid-move click was
        // ignored.
        Assert.Equal(new[] { true }, started);

        // An expand shows the items at once, before they move back.
        Click();
        Assert.True(a.gameObject.activeSelf && b.gameObject.activeSelf);
        GameScene.RunTimedFrames(11);
        Assert.True(c.CurState);
        Assert.Equal(PosA, a.localPosition);
        Assert.Equal(PosB, b.localPosition);
        Assert.Equal(new[] { true, false }, started);

        // Reset snaps the items without a tween: Reset(false) to Target and retracted, Reset(true)
        // back to the starting positions.
        c.Reset(false);
        Assert.Equal(Target, b.localPosition);
        Assert.False(c.CurState);
        c.Reset(true);
        Assert.Equal(PosB, b.localPosition);
    }

    [Fact]
    public void ClicksAreIgnoredWhileBlocked()
    {
        CommonRetractedComponent partner = Make();
        Transform partnerItem = a;
        CommonRetractedComponent c = Make();
        c.AddPartner(partner);
        c.CanMove = false;
        Click();
        Assert.False(c.OnMove);
        c.CanMove = true;

        // While a partner plays its ping-pong, clicks on c are ignored; after 22 frames the
        // partner is expanded again, with its item at PosA.
        partner.PlayPingPong();
        Click();
        Assert.False(c.OnMove);
        GameScene.RunTimedFrames(22);
        Assert.True(partner.CurState);
        Assert.True(partnerItem.gameObject.activeSelf);
        Assert.Equal(PosA, partnerItem.localPosition);
        // c's own ping-pong blocks clicks the same way; once it has ended, a click starts a move.
        c.PlayPingPong();
        Click();
        Assert.False(c.OnMove);
        GameScene.RunTimedFrames(22);
        Click();
        Assert.True(c.OnMove);
    }

    [Fact]
    public void TimerEndsAMoveWithoutFinishCallbackUnlessThePanelIsDestroyed()
    {
        CommonRetractedComponent c = Make();
        Click();
        // With a's tween disabled, no finish callback comes, so the timer ends the move after 11
        // to 13 frames and leaves a retracted and hidden.
        a.GetComponent<TweenPosition>().enabled = false;
        GameScene.RunTimedFrames(11);
        Assert.True(c.OnMove);
        GameScene.RunTimedFrames(2);
        Assert.False(c.OnMove);
        Assert.False(c.CurState);
        Assert.Equal(Target, a.localPosition);
        Assert.False(a.gameObject.activeSelf);

        c = Make();
        Click();
        a.GetComponent<TweenPosition>().enabled = false;
        // Once the panel is destroyed the timer does nothing, so a stays active.
        Object.Destroy(c.gameObject);
        GameScene.RunTimedFrames(13);
        Assert.True(a.gameObject.activeSelf);
    }

    [Fact]
    public void ReusedTweenKeepsItsItemInPlaceAndEndsAPingPong()
    {
        CommonRetractedComponent c = Make(reusedTween: true);
        Assert.Equal(PosA, a.localPosition);
        c.PlayPingPong();
        GameScene.RunTimedFrames(22);
        Assert.True(c.CurState);
        Click();
        Assert.True(c.OnMove);
    }
}
