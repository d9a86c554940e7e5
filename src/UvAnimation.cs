/*
 * Animates a renderer's main texture by moving its offset each frame, either stepping through a
 * grid of tiles or scrolling horizontally. Awake sets the texture scale to one tile, rotates the
 * mesh UVs by the chosen quarter turn and records the start time. Update waits out the delay and
 * then computes the offset. reset restarts the delay and the clock, so a finished Once animation
 * plays again.
 */
using UnityEngine;

public class UvAnimation : MonoBehaviour
{
    public int uvAnimationTileX = 1;
    public int uvAnimationTileY = 1;
    public float framesPerSecond = 10.0f;
    public float offsetSpeed = 0.03f;

    public enum RotationMode
    {
        ENull,
        E90,
        E180,
        E270,
    }

    public RotationMode rotation = RotationMode.ENull;

    public enum PlayMode
    {
        Once,
        Loop,
    }

    public PlayMode playMode = PlayMode.Once;
    public float delay = 0f;

    private Vector2 size = Vector2.zero;
    private Vector2 offset = Vector2.zero;
    private float step = 1;
    private bool isFinish = false;
    private bool isGrid = false;
    private Mesh myMesh;
    private float fDelay;
    private float fStartTime;
    

    void Awake()
    {
        fDelay = delay;
        // One tile's share of the texture, e.g. 4 by 2 tiles give 0.25 by 0.5.
        size = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
        GetComponent<Renderer>().material.SetTextureScale("_MainTex", size);

        isGrid = (uvAnimationTileX > 1 || uvAnimationTileY > 1);

        MeshFilter mf  = GetComponent<MeshFilter>();
        if (mf)
            myMesh = mf.mesh;

        if (myMesh)
        {
            Vector2[] uvs = myMesh.uv;
            // On this object's mesh instance, E90 maps (u,v) to (v,1-u), E180 maps it to (1-u,1-v)
            // and E270 maps it to (1-v,u).
            switch(rotation)
            {
                case RotationMode.ENull:
                    //no change
                    break;
                case RotationMode.E90:
                {
                    for(int i = 0; i < uvs.Length; i++)
                    {
                        uvs[i] = new Vector2(uvs[i].y, 1- uvs[i].x);
                    }
                }
                    break;
                case RotationMode.E180:
                {
                    for(int i = 0; i < uvs.Length; i++)
                    {
                        uvs[i] = new Vector2(1- uvs[i].x, 1- uvs[i].y);
                    }
                }
                    break;
                case RotationMode.E270:
                {
                    for(int i = 0; i < uvs.Length; i++)
                    {
                        uvs[i] = new Vector2(1- uvs[i].y, uvs[i].x);
                    }
                }
                    break;
            }
            myMesh.uv = uvs;
        }

        if (delay > 0)
            GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(-1, 0));
        fStartTime = Time.time;
    }

    // Update is called once per frame
    void Update () {
        delay -= Time.deltaTime;
        // While the delay runs, or after a Once animation has ended, the offset is held at (-1,0).
        if(delay > 0 || isFinish)
        {
            GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(-1, 0));
            return;
        }

        if (isGrid)
        {
            // Tile index from the time since start minus the delay. With 4 by 2 tiles at 10 fps,
            // 0.55 s gives index 5, which is column 1, row 1 and offset (0.25, 0); rows are
            // counted from the top.
            int index = (int)((Time.time - fStartTime - fDelay) * framesPerSecond);
            // Once ends when the last tile is reached, e.g. index 7 of 8. That tile is still shown
            // for this frame, and the next Update holds the offset.
            if(playMode == PlayMode.Once && index > uvAnimationTileX * uvAnimationTileY - 2)
            {
                isFinish = true;
            }
            index = index % (uvAnimationTileX * uvAnimationTileY);
            int idx = index % uvAnimationTileX;
            int idy = index / uvAnimationTileX;

            offset = new Vector2(idx * size.x, 1.0f - size.y - idy * size.y); 
        }
        else
        {

            switch (playMode)
            {
                case PlayMode.Once:
                    if (step < 0)
                    {
                        isFinish = true;
                        step = 1;
                    }
                    break;
                case PlayMode.Loop:
                    if (step < 0)
                    {
                        step = 1;
                    }
                    break;
            }

            // Scrolls from 1 down by offsetSpeed per frame, so the speed depends on the frame
            // rate; at 0.03, 34 frames pass before step drops below 0 and either wraps to 1 or
            // finishes.
            offset = new Vector2(step, 0);
            step -= offsetSpeed;
        }
        GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset);

    }

    public void reset()
    {
        isFinish = false;
        delay = fDelay;
        fStartTime = Time.time;
    }
}
