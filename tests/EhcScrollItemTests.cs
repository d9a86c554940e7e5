/*
 * Checks that EhcScrollItem.AddItem places, activates and reports an item once per visible period.
 * Further adds are ignored until SetVisible(false) ends the period.
 */
using System.Collections.Generic;
using Assets.Scripts.Client.CommonComponent;
using UnityEngine;
using Xunit;

public class EhcScrollItemTests
{
    public EhcScrollItemTests() { GameScene.Reset(); }

    [Fact]
    public void AddItemPlacesAndShowsOncePerVisiblePeriod()
    {
        GameObject go = new GameObject("item");
        go.SetActive(false);
        EhcScrollItem item = go.AddComponent<EhcScrollItem>();
        List<string> calls = new List<string>();
        EhcScrollItem.ScrollItem data = new EhcScrollItem.ScrollItem
        {
            id = 7,
            itemType = 2,
            pos = new Vector3(5, 6, 0),
            callBack = hidden => calls.Add("page " + hidden),
            addInfoCallBack = (g, id, type) => calls.Add("info " + (g == go) + " " + id + " " + type + " " + g.activeSelf + " " + g.transform.localPosition),
        };
        // On the first add, callBack gets false before addInfoCallBack runs, and by then the
        // object is already active at pos.
        item.AddItem(data);
        Assert.True(go.activeSelf);
        Assert.Equal(new[] { "page False", "info True 7 2 True (5.0, 6.0, 0.0)" }, calls);

        data.pos = new Vector3(1, 1, 0);
        // A second add while visible makes no calls and does not move the object.
        item.AddItem(data);
        Assert.Equal(2, calls.Count);
        Assert.Equal(new Vector3(5, 6, 0), go.transform.localPosition);

        item.SetVisible(false);
        // Hiding twice reports callBack(true) only once. After that, the next add runs the full
        // sequence again with the new id and position.
        item.SetVisible(false);
        Assert.False(go.activeSelf);
        data.id = 8;
        item.AddItem(data);
        Assert.Equal(new[] { "page True", "page False", "info True 8 2 True (1.0, 1.0, 0.0)" }, calls.GetRange(2, 3));
    }
}
