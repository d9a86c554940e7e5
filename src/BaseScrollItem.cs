/*
 * Contract for scroll item views: subclasses supply a position for each index, take one data
 * object or a whole list, and reset their position.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class BaseScrollItem : MonoBehaviour
{
    public abstract Vector2 GetPositionByIndex(int index);

    public abstract void SetData(object data);

    public abstract void ResetData(List<object> dataList);

    public abstract void ResetPos();
}
