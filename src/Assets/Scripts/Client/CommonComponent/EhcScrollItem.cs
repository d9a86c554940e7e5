/*
 * One reusable item of a scroll view, holding its layout data in ScrollItem and tracking whether
 * its GameObject is active. AddItem fills a free item, one with enableInit true, by storing the
 * data, setting visibility, placing it at pos and calling addInfoCallBack so the caller can fill
 * in its content. SetVisible(false) marks the item free again.
 */
using UnityEngine;

namespace Assets.Scripts.Client.CommonComponent
{
    public class EhcScrollItem : MonoBehaviour
    {
        public delegate void AddInfoCallBack(GameObject go, int id, int type = 0);

        public delegate void LastPageCallBack(bool state = true);

        public struct ScrollItem
        {
            public int id;
            public int itemType;
            public float width;
            public float height;
            public float xLeft;
            public float xRight;
            public float yTop;
            public float yBottom;
            public Vector3 pos;
            public LastPageCallBack callBack;
            public AddInfoCallBack addInfoCallBack;
        }

        public ScrollItem scrollItem;
        private bool active;
        private bool enableInit = true;

        public bool GoActive
        {
            get { return active; }
        }

        /// <summary>
        /// Does nothing while the item is in use; call SetVisible(false) or SetEnableInit(true)
        /// first to refill it.
        /// </summary>
        public void AddItem(ScrollItem item, bool value = true)
        {
            if (enableInit)
            {
                Init(item);
                SetVisible(value);
                SetEnableInit(false);
                gameObject.transform.localPosition = scrollItem.pos;
                if (scrollItem.addInfoCallBack != null)
                {
                    scrollItem.addInfoCallBack(this.gameObject, scrollItem.id, scrollItem.itemType);
                }
            }
        }

        public void Init(ScrollItem scrollItem)
        {
            this.scrollItem = scrollItem;
        }

        public void SetEnableInit(bool value)
        {
            enableInit = value;
        }

        public bool GetEnableInit()
        {
            return enableInit;
        }

        public void SetVisible(bool value)
        {
            // Only a real change acts; active starts false whatever the GameObject's actual state
            // is.
            if (value != active)
            {
                gameObject.SetActive(value);
                active = value;
                // callBack receives the inverse of the new visibility: false when shown, true when
                // hidden.
                if (scrollItem.callBack != null)
                {
                    if (active)
                    {
                        scrollItem.callBack(false);
                    }
                    else
                    {
                        scrollItem.callBack(true);
                    }
                }
                if (!value)
                {
                    SetEnableInit(true);
                }
            }
        }
    }
}
