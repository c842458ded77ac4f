/*
 * Drawer attribute that carries a float min and max for a slider; the constructor stores both
 * without checking them.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.ObjectDrawers
{
    public class FloatSliderAttribute : ObjectDrawerAttribute
    {
        public float min;
        public float max;

        public FloatSliderAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
