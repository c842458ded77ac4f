using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// 风力吹动
/// </summary>
public class BlowImpl : MonoBehaviour, IBlow
{
    
}
