using System;
using UnityEngine;

public class UpdateUIRoot : MonoBehaviour
{
    private void Awake()
	{
        UIRoot root = base.GetComponent<UIRoot>();
        root.scalingStyle = UIRoot.Scaling.Constrained;
        root.manualHeight = 1280 * Screen.height / Screen.width;
        base.gameObject.SetActive(false);
        base.gameObject.SetActive(true);

        UnityEngine.Object.Destroy(this);
	}
}
