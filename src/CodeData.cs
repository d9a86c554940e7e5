/*
 * Asset holding a byte array that is serialized but hidden in the Inspector.
 */
using UnityEngine;
[System.Serializable]
public class CodeData : ScriptableObject
{
    [HideInInspector]
    public byte[] data;
}
