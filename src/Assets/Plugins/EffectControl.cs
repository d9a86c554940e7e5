/*
 * Manages an effect's render queue and its lifetime in frames. The render queue is moduleDepth*300
 * + panelDepth*10 + addDepth, written to every shared material of every Renderer under this
 * object, inactive ones included. Assigning a new value to any of the three depth properties
 * recomputes it, and Awake applies serialized depths unless all three are zero. Update counts
 * frames and raises NeedRecycle once EffectFrame frames have passed, and Reset clears the count so
 * the object can be reused.
 */
using UnityEngine;

namespace Assets.Plugins
{
public class EffectControl : MonoBehaviour
{
    public System.Int32 _moduleDepth;
    public System.Int32 _panelDepth;
    public System.Int32 _addDepth;

    public System.Int32 ModuleDepth
    {
        get
        {
            return _moduleDepth;
        }
        set
        {
            // AdjustRenderQ runs with the new value before it is stored here; AdjustRenderQ also
            // stores it.
            if (_moduleDepth != value)
            {
                AdjustRenderQ(value, PanelDepth, AddDepth);
            }

            _moduleDepth = value;
        }
    }

    public System.Int32 PanelDepth
    {
        get
        {
            return _panelDepth;
        }
        set
        {
            if (_panelDepth != value)
            {
                AdjustRenderQ(ModuleDepth, value, AddDepth);
            }
            _panelDepth = value;
        }
    }

    private System.Int32 _frameFromEffectBegin = 0;//特效播放总共执行了多少帧
    private System.Int32 _effectFrame = -1;//特效播放多少帧后回收
    public bool hadDestroy = false;//是否已经在scene中被销毁掉，防止通过ondestroy进行effectcontrol回收容器

    public System.Int32 EffectFrame
    {
        get
        {
            return _effectFrame;
        }
        set
        {
            _effectFrame = value;
        }
    }

    private bool _needRecycle = false;
    private string _effectName = "";
    public string EffectName
    {
        get
        {
            return _effectName;
        }
        set
        {
            _effectName = value;
        }
    }
    public bool NeedRecycle
    {
        get
        {
            return _needRecycle;
        }
        set
        {
            _needRecycle = value;
        }
    }

    private void Update()
    {
        // Once the effect is flagged, counting stops until Reset.
        if (_needRecycle)
        {
            return;
        }
        _frameFromEffectBegin++;
        // An EffectFrame of -1 disables recycling. Example: with EffectFrame 60, the 60th Update
        // after Reset sets NeedRecycle.
        if (_effectFrame != -1 && _frameFromEffectBegin >= _effectFrame)
        {
            _needRecycle = true;
        }
    }

    public void Reset()
    {
        _frameFromEffectBegin = 0;
        _effectFrame = -1;
        _needRecycle = false;
    }

    public System.Int32 AddDepth
    {
        get
        {
            return _addDepth;
        }
        set
        {
            if (value != _addDepth)
            {
                AdjustRenderQ(ModuleDepth, PanelDepth, value);
            }
            _addDepth = value;
        }
    }

    private System.Int32 _renderQ = 0;
    public System.Int32 RenderQ
    {
        get
        {
            return _renderQ;
        }
    }

    private void Awake()
    {
        // When all three depths are zero, materials keep their existing queue.
        if (_moduleDepth != 0 || _panelDepth != 0 || _addDepth != 0)
        {
            AdjustRenderQ(_moduleDepth, _panelDepth, _addDepth);
        }
    }

    public void AdjustRenderQ(int moduleDepth, int panelDepth, int addDepth)
    {
        _moduleDepth = moduleDepth;
        _panelDepth = panelDepth;
        _addDepth = addDepth;
        // Example: module 2, panel 3, add 1 gives 600 + 30 + 1 = 631. A panel stays below the next
        // module only while panelDepth*10 + addDepth is under 300.
        _renderQ = moduleDepth * 300 + panelDepth * 10 + addDepth;
        SetRenderQ(_renderQ);
    }

    /// <summary>
    /// Can be called directly with any value; it overwrites _renderQ without updating the three
    /// depth fields.
    /// </summary>
    public void SetRenderQ(int renderQ)
    {
        _renderQ = renderQ;
        Renderer[] renders = transform.GetComponentsInChildren<Renderer>(true);

        if (renders != null && renders.Length > 0)
        {
            for (int i = 0, max = renders.Length; i < max; ++i)
            {
                // sharedMaterials are shared assets, so the new queue applies to every renderer
                // that uses the same material.
                Material[] materials = renders[i].sharedMaterials;
                if (materials != null && materials.Length > 0)
                {
                    for (int j = 0; j < materials.Length; j++)
                    {
                        materials[j].renderQueue = _renderQ;
                    }
                }
            }
        }
    }

    private void OnDestroy()
    {
        hadDestroy = true;
    }
}
}
