/*
 * Serializable pair of a name and a TextAsset, editable wherever it is used as a field.
 */
using UnityEngine;
[System.Serializable]
public class DataClass
{
    public string name;
    public TextAsset text;
}
