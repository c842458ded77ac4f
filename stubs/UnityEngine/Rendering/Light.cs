// Stand-in for UnityEngine.Light: lights nothing; keeps its type and intensity.
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public sealed class Light : Behaviour
    {
        [SerializeField] LightType m_Type = LightType.Point;
        [SerializeField] float m_Intensity = 1f;

        public LightType type { get { return m_Type; } set { m_Type = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
    }
}
