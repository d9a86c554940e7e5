/*
 * Runs per-frame callbacks and three kinds of timers from one shared manager; nothing advances
 * unless its Update and FixedUpdate are called. Plain callbacks are kept as two multicast
 * delegates, one run from Update and one from FixedUpdate. Timers are FrameObject entries held in
 * three lists: one counted in Update calls, one in milliseconds of Time.realtimeSinceStartup, and
 * one in milliseconds of Time.time, which follows the time scale. Each Update advances every
 * entry, fires those whose interval is reached and removes those whose remaining count has run
 * out. Registration methods return a numeric id taken from one static counter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 在底层次参与时钟更新
/// </summary>
public class GlobalFrameManager
{
    /// <summary>
    /// Shared by all three timer kinds and not reset by ResetSingleton, so ids differ across kinds
    /// and resets; ids start at 1, which lets -1 mean failure.
    /// </summary>
    private static int FRAMEOBJECT_INDEX = 0;

    public delegate void Callback();
    public delegate void FrameCallback(FrameObject fo);

    private static GlobalFrameManager instance;

    /** 执行回调函数时的枚举*/
    public const int UPDATE = 1;
    public const int FIXEDUPDATE = 2;

    Callback updateCallback;
    Callback fixedUpdateCallback;

    //帧范围每帧调用一次,以帧为单位
    List<FrameObject> _frameObjects;

    //realtime范围的定时器,用realtimeSinceStartup来判断,realtime驱动
    List<FrameObject> _realTimeObjects;

    //time范围的定时器,用time来判断，time驱动
    List<FrameObject> _timeObjects;

    /// <summary>
    /// Times of the previous Update, used to measure elapsed milliseconds for the two timed lists;
    /// they start at 0, so before the first Update or ResetSingleton the whole time since startup
    /// counts as elapsed.
    /// </summary>
    private float _lastRealTime = 0;
    private float _lastTime = 0;

    private GlobalFrameManager()
	{
       
    }

    //获取全局的单利
    public static GlobalFrameManager GetInstance()
    {
        if (instance == null)
        {
            instance = new GlobalFrameManager();
        }
        return instance;
    }

    //重置单利
    public void ResetSingleton()
    {
        
        if (_frameObjects != null)
        {
            _frameObjects.Clear();
        }
        if (_realTimeObjects != null)
        {
            _realTimeObjects.Clear();
        }
        if (_timeObjects != null)
        {
            _timeObjects.Clear();
        }

        // Setting the baseline to now keeps the next Update from counting time that passed before
        // the reset.
        _lastRealTime = Time.realtimeSinceStartup;
        _lastTime = Time.time;

        updateCallback = null;
        fixedUpdateCallback = null;
    }

    #region global update callback
    /// <summary>
    /// 加入回调
    /// <para>注:</para>
    /// <para>GlobalFrameManager.GetInstance().Add(handleUpdate, GlobalFrameManager.UPDATE);</para>
    /// <para>GlobalFrameManager.GetInstance().Add(handleFixedUpdate,GlobalFrameManager.FIXEDUPDATE);</para>
    /// </summary>
    /// <param name="callback">回调函数</param>
    /// <param name="type">加入Update或者FixedUpdate,默认FIXEDUPDATE,可选参数UPDATE</param>
    public void Add(Callback callback, int type = FIXEDUPDATE)
    {
        // Registering the same callback twice for one type does nothing; any type other than
        // UPDATE goes to the FixedUpdate delegate.
        if (-1 != IndexOf(callback, type))
        {
            return;
        }
        if(type == UPDATE)
        {
            if (this.updateCallback == null)
                this.updateCallback = callback;
            else
                this.updateCallback += callback;
        }
        else
        {
            if (this.fixedUpdateCallback == null)
                this.fixedUpdateCallback = callback;
            else
                this.fixedUpdateCallback += callback;
        }
    }

    /// <summary>
    /// 移除回调
    /// <para>注:</para>
    /// <para>GlobalFrameManager.GetInstance().Remove(handleUpdate, GlobalFrameManager.UPDATE);</para>
    /// <para>GlobalFrameManager.GetInstance().Remove(handleFixedUpdate,GlobalFrameManager.FIXEDUPDATE);</para>
    /// </summary>
    /// <param name="callback">回调函数</param>
    /// <param name="type">Update或者FixedUpdate,默认FIXEDUPDATE,可选参数UPDATE</param>
    public void Remove(Callback callback, int type = FIXEDUPDATE)
    {
        // Add and Remove pass type explicitly, so IndexOf's UPDATE default does not change their
        // behaviour.
        if ( -1 == IndexOf(callback,type))
        {
            return;
        }
        if(type == UPDATE)
            this.updateCallback -= callback;
        else
            this.fixedUpdateCallback -= callback;
    }

    /// <summary>
    /// 寻找回调
    /// <para>注:</para>
    /// <para>index = GlobalFrameManager.GetInstance().IndexOf(handleUpdate);</para>
    /// <para>index = GlobalFrameManager.GetInstance().IndexOf(handleFixedUpdate,GlobalFrameManager.FIXEDUPDATE);</para>
    /// </summary>
    /// <param name="callback">回调函数</param>
    /// <param name="type">Update或者FixedUpdate,默认UPDATE,可选参数FIXEDUPDATE</param>
    /// <returns>回调的位置,找不到返回-1</returns>
    public int IndexOf(Callback callback,int type = UPDATE)
    {
        if (callback == null)
            return -1;

        Callback tempCallback = null;
        if (type == UPDATE)
            tempCallback = this.updateCallback;
        else
            tempCallback = this.fixedUpdateCallback;

        if (tempCallback == null)
            return -1;
        Delegate[] dels = tempCallback.GetInvocationList();
        // Scans from the end, so with duplicates the last position is returned; Delegate.Equals
        // matches the same method on the same target.
        for (int i = dels.Length - 1; i >= 0; i--)
        {
            if (dels[i].Equals(callback))
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Update驱动,调用回调函数
    /// </summary>
    public void Update()
    {
        if (updateCallback != null)
        {
            updateCallback();
        }

        if (_frameObjects != null && _frameObjects.Count > 0)
        {
            // Walking backwards lets RemoveAt run without skipping unvisited entries, and entries
            // added by a callback land past the start index, so they wait until the next Update;
            // the Count checks guard against a callback shrinking the list, for example through
            // ResetSingleton.
            for (int i = _frameObjects.Count - 1; i >= 0; i--)
            {
                if (_frameObjects.Count > i)
                {
                    _frameObjects[i].checkExecute();

                    if (_frameObjects.Count > i && _frameObjects[i].isFinish())
                    {
                        _frameObjects.RemoveAt(i);
                    }
                }
            }
        }
        if (_realTimeObjects != null && _realTimeObjects.Count > 0)
        {
            // Elapsed time is truncated to whole milliseconds each Update, e.g. a 16.7 ms frame
            // adds 16, so over many frames these timers run slightly late.
            int mSec = (int)(1000 * (Time.realtimeSinceStartup - _lastRealTime));
            for (int i = _realTimeObjects.Count - 1; i >= 0; i--)
            {
                if (_realTimeObjects.Count > i)
                {
                    _realTimeObjects[i].checkExecute(mSec);

                    if (_realTimeObjects.Count > i && _realTimeObjects[i].isFinish())
                    {
                        _realTimeObjects.RemoveAt(i);
                    }
                }
            }
        }
        if (_timeObjects != null && _timeObjects.Count > 0)
        {
            int mSec = (int)(1000 * (Time.time - _lastTime));
            for (int i = _timeObjects.Count - 1; i >= 0; i--)
            {
                if (_timeObjects.Count > i)
                {
                    _timeObjects[i].checkExecute(mSec);

                    if (_timeObjects.Count > i && _timeObjects[i].isFinish())
                    {
                        _timeObjects.RemoveAt(i);
                    }
                }
            }
        }
        // Updated on every call, even with no timers, so the next Update measures only its own
        // frame.
        _lastRealTime = Time.realtimeSinceStartup;
        _lastTime = Time.time;
    }

    /// <summary>
    /// FixedUpadte驱动,调用回调函数
    /// </summary>
    public void FixedUpdate()
    {
        if (fixedUpdateCallback != null)
        {
            fixedUpdateCallback();
        }
    }
    #endregion

    #region Frame 帧操作 功能块
    /**
    * 延迟参数均是以帧为单位
    * 延迟调用一个方法一次
    * @return 返回FrameObject的ID
    */
    public int waitForFrames(FrameCallback callback, int frames, params object[] args)
    {
        // Runs the callback once, after the given number of Update calls.
        return this.setFrameInterval(callback, frames, 1, args);
    }
    	
    /**
    * 延迟参数均是以帧为单位
    * 不断循环调用一个方法
    * @return 返回FrameObject的ID
    */
    public int setFrameInterval(FrameCallback callback, int frames, int times = int.MaxValue, params object[] args)
    {
        // A null callback registers nothing and returns -1; times defaults to int.MaxValue, which
        // in practice repeats without end.
        if (callback == null)
        {
            return -1;
        }
        if (_frameObjects == null)
        {
            _frameObjects = new List<FrameObject>();
        }
        FRAMEOBJECT_INDEX++;
        FrameObject fo = new FrameObject(FRAMEOBJECT_INDEX, callback, frames, times);
        // Only the first five extra arguments are kept, in param1 to param5; the rest are ignored
        // and missing ones stay null.
        if (args != null && args.Length > 0)
        {
            fo.param1 = args[0];
            fo.param2 = args.Length > 1 ? args[1] : null;
            fo.param3 = args.Length > 2 ? args[2] : null;
            fo.param4 = args.Length > 3 ? args[3] : null;
            fo.param5 = args.Length > 4 ? args[4] : null;
        }
        _frameObjects.Add(fo);
        return FRAMEOBJECT_INDEX;
    }
    	
    /**
    * 清除帧间隔调用
    * 参数均是调用setFrameInterval后获取到的返回值
    */
    public bool clearFrameInterval(int id)
    {
        // Only the frame list is searched, so ids from realtime or time timers return false here.
        // A found entry is marked with -1 rather than removed, so the next Update drops it without
        // firing.
        if (id == -1 || _frameObjects == null)
        {
            return false;
        }
        for (int i = _frameObjects.Count - 1; i >= 0; i--)
        {
            if (_frameObjects[i].frameObjectID == id)
            {
                _frameObjects[i].executeTimes = -1;
                return true;
            }
        }
        return false;
    }
    #endregion

    #region realtime定时器
    public int setRealtimeInterval(FrameCallback callback, int miltime, int excuteTimes = int.MaxValue, params object[] args)
    {
        if (callback == null)
        {
            return -1;
        }
        if (_realTimeObjects == null)
        {
            _realTimeObjects = new List<FrameObject>();
        }
        FRAMEOBJECT_INDEX++;
        FrameObject fo = new FrameObject(FRAMEOBJECT_INDEX, callback, miltime, excuteTimes);
        if (args != null && args.Length > 0)
        {
            fo.param1 = args[0];
            fo.param2 = args.Length > 1 ? args[1] : null;
            fo.param3 = args.Length > 2 ? args[2] : null;
            fo.param4 = args.Length > 3 ? args[3] : null;
            fo.param5 = args.Length > 4 ? args[4] : null;
        }
        _realTimeObjects.Add(fo);
        return FRAMEOBJECT_INDEX;
    }

    public int waitForRealTime(FrameCallback callback, int miltime, params object[] args)
    {
        return this.setRealtimeInterval(callback, miltime, 1, args);
    }

    /// <summary>
    /// Cancels every realtime entry whose callback equals the given one, not just the first, using
    /// the same -1 marker.
    /// </summary>
    public void clearRealTimeIntervalByFun(FrameCallback callback)
    {
        if (_realTimeObjects == null)
        {
            return;
        }
        for (int i = _realTimeObjects.Count - 1; i >= 0; i--)
        {
            if (_realTimeObjects[i].callback == callback)
            {
                _realTimeObjects[i].executeTimes = -1;
            }
        }
    }
    #endregion

    #region time定时器

    public int setTimeInterval(FrameCallback callback, int miltime, int excuteTimes = int.MaxValue, params object[] args)
    {
        if (callback == null)
        {
            return -1;
        }
        if (_timeObjects == null)
        {
            _timeObjects = new List<FrameObject>();
        }
        FRAMEOBJECT_INDEX++;
        FrameObject fo = new FrameObject(FRAMEOBJECT_INDEX, callback, miltime, excuteTimes);
        if (args != null && args.Length > 0)
        {
            fo.param1 = args[0];
            fo.param2 = args.Length > 1 ? args[1] : null;
            fo.param3 = args.Length > 2 ? args[2] : null;
            fo.param4 = args.Length > 3 ? args[3] : null;
            fo.param5 = args.Length > 4 ? args[4] : null;
        }
        _timeObjects.Add(fo);
        return FRAMEOBJECT_INDEX;
    }

    /// <summary>
    /// One-shot timer on Time.time: waitForTime(cb, 1000) fires on the first Update at which 1000
    /// ms of scaled time have built up. SynSendManager schedules its repeated sends this way.
    /// </summary>
    public int waitForTime(FrameCallback callback, int miltime, params object[] args)
    {
        return this.setTimeInterval(callback, miltime, 1, args);
    }
    #endregion
}

/// <summary>
/// One scheduled callback. interval and currentFrame count Update calls in the frame list and
/// milliseconds in the two timed lists, and executeTimes counts the runs left, with zero or less
/// meaning finished.
/// </summary>
public class FrameObject
{
    public int frameObjectID = 0;
    public int currentFrame = 0;
    public int interval = 0;
    public int executeTimes = 0;

    public object param1;
    public object param2;
    public object param3;
    public object param4;
    public object param5;

    public GlobalFrameManager.FrameCallback callback;

    public FrameObject(int id, GlobalFrameManager.FrameCallback cb, int iv, int et)
    {
        frameObjectID = id;
        callback = cb;
        interval = iv;
        executeTimes = et;
        currentFrame = 0;
    }

    public bool isFinish()
    {
        return executeTimes <= 0;
    }

    /// <summary>
    /// Update驱动
    /// </summary>
    public void checkExecute()
    {
        // Fires on the interval-th call after creation, e.g. interval 3 fires on the third Update;
        // interval 0 or 1 fires on every Update.
        currentFrame++;
        if (currentFrame >= interval)
        {
            currentFrame = 0;
            // The count drops before the callback, so a cleared entry at -1 goes to -2 and is not
            // called, and the callback sees the number of runs left.
            executeTimes--;
            if (callback != null && executeTimes >= 0)
            {
                callback(this);
            }
        }
    }

    /// <summary>
    /// realtime和time定时器驱动
    /// </summary>
    /// <param name="miltime">时间差</param>
    public void checkExecute(int miltime)
    {
        // Fires at most once per call and carries the excess forward. With interval 1000, 990
        // built up plus 30 gives 1020, which fires and leaves 20; a 2500 ms hitch fires once and
        // leaves 1500 for the next Update.
        currentFrame += miltime;
        if (currentFrame >= interval)
        {
            currentFrame = currentFrame - interval;
            executeTimes--;
            if (callback != null && executeTimes >= 0)
            {
                callback(this);
            }
        }
    }
};
