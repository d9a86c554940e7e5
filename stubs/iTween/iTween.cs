// Stand-in for the iTween plug-in: keeps what was asked of which GameObject; nothing moves.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween
{
    public static List<KeyValuePair<GameObject, Hashtable>> moveBy = new List<KeyValuePair<GameObject, Hashtable>>();
    public static List<KeyValuePair<GameObject, Hashtable>> rotateBy = new List<KeyValuePair<GameObject, Hashtable>>();

    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            hash[args[i]] = args[i + 1];
        }
        return hash;
    }

    /// <summary>
    /// Unlike iTween, nothing moves: target and arguments are only appended to moveBy.
    /// </summary>
    public static void MoveBy(GameObject target, Hashtable args)
    {
        moveBy.Add(new KeyValuePair<GameObject, Hashtable>(target, args));
    }

    public static void RotateBy(GameObject target, Hashtable args)
    {
        rotateBy.Add(new KeyValuePair<GameObject, Hashtable>(target, args));
    }
}
