public class Singleton<T> where T : new()
{
    protected Singleton() { }

    private static T instance = default(T) == null ? new T() : default(T);

    public static T Instance{
        get
        {
            return instance;
        }
    }
}
