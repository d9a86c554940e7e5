/*
 * Maps each event name to a multicast delegate of callBack listeners, and on dispatch invokes
 * every listener registered under the MyEvent's name. GetInstance lazily creates one shared
 * dispatcher, but the public constructor also allows separate ones.
 */
using System;
using System.Collections.Generic;

public class EventDispatcher
{
    private static EventDispatcher _instance;

    private Dictionary<string, Delegate> _dic = new Dictionary<string, Delegate>();

    public EventDispatcher(){}

    public static EventDispatcher GetInstance()
    {
        if (_instance == null)
        {
            _instance = new EventDispatcher();
        }
        return _instance;
    }

    public delegate void callBack(MyEvent e);

    /// <summary>
    /// A null callback is ignored, and a callback already present under the name is not added
    /// again, so each listener runs at most once per dispatch.
    /// </summary>
    public void addEventListener(string name, callBack callBack)
    {
        if(callBack == null)
        {
            return;
        }
        Delegate listeners;
        if(_dic.TryGetValue(name, out listeners))
        {
            if (listeners != callBack)
            {
                List<Delegate> list = new List<Delegate>(listeners.GetInvocationList());
                if (!list.Contains(callBack))
                {
                    _dic[name] = Delegate.Combine(listeners, callBack);
                }
            }
        }
        else
        {
            _dic[name] = callBack;
        }
    }

    public void removeEventListener(string name, callBack callBack)
    {
        Delegate listeners;
        if (_dic.TryGetValue(name, out listeners))
        {
            // Delegate.Remove takes out the last occurrence; when nothing remains the name is
            // dropped, so the map holds no empty entries.
            Delegate remaining = Delegate.Remove(listeners, callBack);
            if (remaining == null)
            {
                _dic.Remove(name);
            }
            else
            {
                _dic[name] = remaining;
            }
        }
    }

    public void dispatch(MyEvent e)
    {
        Delegate listeners;
        if (_dic.TryGetValue(e.name, out listeners))
        {
            // Listeners run in the order they were added; an exception in one stops the rest.
            callBack callBack = listeners as callBack;
            if (callBack != null)
            {
                callBack(e);
            }
        }
    }
}
