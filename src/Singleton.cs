/// <summary>
/// Holds one shared T, built by new T() when Singleton&lt;T&gt;'s statics initialize, and exposes
/// it through Instance.
/// </summary>
public class Singleton<T> where T : new()
{
    protected Singleton() { }

    private static T instance = new T();

    public static T Instance{
        get
        {
            return instance;
        }
    }
}
