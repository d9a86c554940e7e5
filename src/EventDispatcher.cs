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

    public void addEventListener(string name, callBack callBack)
    {
        if(callBack == null)
        {
            return;
        }
        Delegate val;
        if(_dic.TryGetValue(name, out val))
        {
            if (val != callBack)
            {
                List<Delegate> list = new List<Delegate>(val.GetInvocationList());
                if (!list.Contains(callBack))
                {
                    _dic[name] = Delegate.Combine(val, callBack);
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
        Delegate val;
        if (_dic.TryGetValue(name, out val))
        {
            Delegate val2 = Delegate.Remove(val, callBack);
            if (val2 == null)
            {
                _dic.Remove(name);
            }
            else
            {
                _dic[name] = val2;
            }
        }
    }

    public void dispatch(MyEvent e)
    {
        Delegate val;
        if (_dic.TryGetValue(e.name, out val))
        {
            callBack callBack = val as callBack;
            if (callBack != null)
            {
                callBack(e);
            }
        }
    }
}
