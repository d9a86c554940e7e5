/*
 * Once on Awake, fits the UIRoot's manual height to a 1280-wide design, e.g. 1280*1920/1080 gives
 * 2275 on a 1080 by 1920 screen, then removes itself.
 */
using UnityEngine;

public class UpdateUIRoot : MonoBehaviour
{
    private void Awake()
	{
        UIRoot root = GetComponent<UIRoot>();
        root.scalingStyle = UIRoot.Scaling.Constrained;
        root.manualHeight = 1280 * Screen.height / Screen.width;
        gameObject.SetActive(false);
        gameObject.SetActive(true);

        Destroy(this);
	}
}
