/// <summary>
/// EventDispatcher派发的事件，name为事件名，data为事件数据
/// </summary>
public class MyEvent
{
    public string name;
    public object data;

    /// <summary>
    /// Keeps both arguments as given; either may be null.
    /// </summary>
    public MyEvent(string name, object data)
    {
        this.name = name;
        this.data = data;
    }
}
