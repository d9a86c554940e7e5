using UnityEngine;
/// <summary>
/// 配置数据包，每个DataClass对应一个配置表
/// </summary>
public class ConfigData : ScriptableObject
{
    public DataClass[] dataClassArr;
}
