using UnityEngine;

public class DaylightController : MonoBehaviour
{
    void Start()
    {
        // Builds the singleton, which picks the daytime from the layout config. The returned name
        // is not used.
        DaytimeConfig.GetInstance().GetEnabledLight();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
