/*
 * Sets the render queue of every material on this object's renderer and on all its descendants,
 * either from a panel depth and offset or from an explicit value. The queue is panelDepth*1000
 * plus the offset, so depth 3 and offset 5 give 3005, and each object's ParticleSystemParams
 * offset is added on top.
 */
using UnityEngine;

public class UIParticleRenderQ : MonoBehaviour
{
    public int BelongPanelDepth = 1;
    public int RenderQOffset = 5;
    public int RenderQ = -1;
    void Awake()
    {
        // A RenderQ other than -1 set in the inspector takes precedence over the depth and offset.
        if (RenderQ != -1)
            setRenderQDirectly(RenderQ);
        else
            setRenderQ(BelongPanelDepth, RenderQOffset);
    }
    public void setRenderQ(int panelDepth, int offsetQ)
    {
        BelongPanelDepth = panelDepth;
        RenderQOffset = offsetQ;
        RenderQ = panelDepth * 1000 + offsetQ;
        setRenderQDirectly(RenderQ);
    }

    public void setRenderQDirectly(int renderQ)
    {
        RenderQ = renderQ;
        FindAndSetRenderQ(this.gameObject.transform);
    }

    private void FindAndSetRenderQ(Transform tf)
    {
        if (tf == null)
        {
            return;
        }
        if (tf.gameObject.GetComponent<Renderer>() && tf.gameObject.GetComponent<Renderer>().materials != null)
        {
            int offset = 0;
            ParticleSystemParams ps = tf.gameObject.GetComponent<ParticleSystemParams>();
            if(ps)
            {
                offset = ps.renderQOfffset;
            }
            // Renderer.materials yields per-renderer material instances, so the shared material
            // assets keep their own queue.
            foreach (Material tmpMat in tf.gameObject.GetComponent<Renderer>().materials)
            {
                if (tmpMat)
                {
                    tmpMat.renderQueue = RenderQ + offset;
                }
            }
        }
        for (int i = tf.childCount - 1; i >= 0; i--)
        {
            FindAndSetRenderQ(tf.GetChild(i));
        }
    }

}
