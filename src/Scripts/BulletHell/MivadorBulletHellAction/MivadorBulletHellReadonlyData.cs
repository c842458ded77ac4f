/*
 * Holds the motion parameters for one bullet, built from a table row dictionary or left at zero by
 * the parameterless constructor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mivador
{
	[System.Serializable]
	public class MivadorBulletActionReadonlyData
	{
		public float Duration;
		public float Speed;
		public float Accelerate;
		public float AngleSpeed;
		public float AngleAccelerate;
		public float RotateSpeed;

        public MivadorBulletActionReadonlyData()
        {
        }

        public MivadorBulletActionReadonlyData(Dictionary<string, object> dict,CoordinateSystem theCoordinateSystem)
		{
			// Values are unboxed straight to float, so each key must exist and hold a boxed float,
			// or the lookup or cast throws.
			Duration = (float)dict["duration"];
			Speed = (float)dict["speed"] / 100.0f; //游戏为了减少小数点，将数值乘100倍然后在excel里面取整
			Accelerate = (float)dict["acce"] / 100.0f;
			// In the right-half system all three angular values are negated, so angularV 30
			// becomes -30. Duration and the speeds are unaffected.
			if (theCoordinateSystem == CoordinateSystem.RightHalfCoordinateSystem)
			{
				// 保证坐标系为右手坐标系
				AngleSpeed = -(float)dict["angularV"];
				AngleAccelerate = -(float)dict["angularA"];
				RotateSpeed = -(float)dict["rotation"];
			}
			else
			{
				AngleSpeed = (float)dict["angularV"];
				AngleAccelerate = (float)dict["angularA"];
				RotateSpeed = (float)dict["rotation"];
			}
		}


	}
}
