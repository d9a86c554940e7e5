using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Unity does not serialize a Dictionary, so these entries exist only at runtime and are not saved
/// with the object.
/// </summary>
public class FastGUIOutput : MonoBehaviour
{
    //Key为ModuleControllerType 和 ModuleLoadType 的或值， 和 ResourceControllerType & ResourceLoadType
    public Dictionary<int, int> references = new Dictionary<int, int>();
}
