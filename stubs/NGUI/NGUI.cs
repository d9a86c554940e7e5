// Stand-in for the NGUI plug-in: the widgets, listener and tweens the game calls. Nothing is drawn;
// clicks are delivered by calling a listener's onClick, as NGUI's camera would.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }

    public Scaling scalingStyle = Scaling.Flexible;
    public int manualHeight = 720;
}

public class UICamera : MonoBehaviour
{
    public static bool EnterKeyDown;
    public static bool EnterKeyUp;

    public int eventReceiverMask = -1;
}

public class UIFont : MonoBehaviour
{
}

public class UIAtlas : MonoBehaviour
{
}

public class UILabel : MonoBehaviour
{
    public string text = "";
    public UIFont bitmapFont;
    public int depth;
}

public class UIProgressBar : MonoBehaviour
{
    /// <summary>
    /// Holds any float as given, while NGUI's UIProgressBar clamps value to the range 0 to 1.
    /// </summary>
    public float value;
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }
}

public class EventDelegate
{
    public delegate void Callback();

    private readonly Callback _callback;

    public EventDelegate(Callback callback)
    {
        _callback = callback;
    }

    public static void Execute(List<EventDelegate> list)
    {
        // A null list throws here, while NGUI's Execute skips a null list.
        foreach (EventDelegate del in list.ToArray())
        {
            del._callback();
        }
    }
}

public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop, PingPong }

    public Style style = Style.Once;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    public List<EventDelegate> onPingPongFinished = new List<EventDelegate>();

    private float _factor;
    private int _direction = 1;
    private bool _back;

    public void PlayForward()
    {
        Play(1);
    }

    public void PlayReverse()
    {
        Play(-1);
    }

    private void Play(int direction)
    {
        _direction = direction;
        _back = false;
        enabled = true;
    }

    public void ResetToBeginning()
    {
        _factor = _direction > 0 ? 0f : 1f;
        _back = false;
        OnUpdate(_factor);
    }

    void Update()
    {
        int direction = _back ? -_direction : _direction;
        float step = duration > 0f ? Time.deltaTime / duration : 1f;
        // Steps linearly by Time.deltaTime with no animation curve or start delay, unlike NGUI's
        // UITweener, which samples its animationCurve and honours delay.
        _factor = Mathf.Clamp01(_factor + direction * step);
        OnUpdate(_factor);
        bool atEnd = direction > 0 ? _factor >= 1f : _factor <= 0f;
        if (!atEnd)
        {
            return;
        }
        if (style == Style.PingPong)
        {
            _back = !_back;
            if (!_back)
            {
                EventDelegate.Execute(onPingPongFinished);
            }
        }
        else if (style == Style.Loop)
        {
            _factor = direction > 0 ? 0f : 1f;
        }
        else
        {
            enabled = false;
            EventDelegate.Execute(onFinished);
        }
    }

    protected abstract void OnUpdate(float factor);
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        transform.localPosition = from + (to - from) * factor;
    }
}

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        transform.localEulerAngles = from + (to - from) * factor;
    }
}
