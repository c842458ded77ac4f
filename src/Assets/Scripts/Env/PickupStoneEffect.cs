/*
 * Flashes the stone's _ColorOffset in a loop: after ColorChangeOffset seconds it sets white, and
 * after ColorChangeDuration more it resets to zero. One timer serves both phases and is zeroed at
 * each switch.
 */
using UnityEngine;

public class PickupStoneEffect : MonoBehaviour {
    private MeshRenderer stoneRenderer;
    public float ColorChangeOffset = 5f;
    public float ColorChangeDuration = 0.05f;
    private Color targetColor = new Color(1, 1, 1, 1);
    private bool isColorChanged = false;
    private float eplasedTime = 0;

    // Use this for initialization
    void Start () {
		if (stoneRenderer == null)
        {
            stoneRenderer = GetComponentInChildren<MeshRenderer>();
        }
	}
	
	// Update is called once per frame
	void Update () {
        if (stoneRenderer == null)
        {
            stoneRenderer = GetComponentInChildren<MeshRenderer>();

        }
        if (isColorChanged)
        {
            // With the defaults, white shows for about 0.05 s every 5 s. Each phase ends on the
            // first frame after its time has passed.
            if (eplasedTime < ColorChangeDuration)
            {
                eplasedTime += Time.deltaTime;
                return;
            }
            // Reading material makes a per-renderer instance, so only this stone changes colour.
            stoneRenderer.material.SetColor("_ColorOffset", new Color(0, 0, 0, 0));
            isColorChanged = false;
            eplasedTime = 0;
        }
        else
        {
            if (eplasedTime < ColorChangeOffset)
            {
                eplasedTime += Time.deltaTime;
                return;
            }
            stoneRenderer.material.SetColor("_ColorOffset", targetColor);
            isColorChanged = true;
            eplasedTime = 0;
        }

    }
}
