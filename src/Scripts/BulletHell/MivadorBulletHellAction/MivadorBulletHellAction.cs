/*
 * Runs one emitter of a bullet hell pattern, stepped by its owning MivadorBullethell. Timing has
 * two levels: after BHStartTime the action runs BHRepeatTimes rounds, and each round waits
 * FireSourceWaitTime, then fires FireCount volleys FireSourceInterval apart. Each volley, built by
 * CreateBullet, pops bullets from the pool and lays them out in ways and rows around the shared
 * transform, with an optional mirrored copy. The volley index scales the per-volley deltas. Each
 * round rerolls the fire count and base direction, or aims at the player.
 */
using UnityEngine;
using System;
using System.Linq;
using SCBUtility;

namespace Mivador
{
	public class MivadorBulletHellAction : ICloneable
	{
		public MivadorBullethell.MivadorBullethellTransform theTransform; //位置和发射时空 遍，所有弹幕共享 @see MivadorBulletHell.Transform
		public readonly MivadorBullethellReadonlyData ReadOnlyData; //每个action的数据，一个bullet发射源一个
 
		#region bulletHell
		private bool NextBulletHellAction = true;
		private bool CurBulletHellRealStart = false; //弹幕actions集合哪怕弹幕发射源不能实际开始
		private int CurBulletHellRepeatTimes = 0; //弹幕发射源重复次数
		private float CurBulletHellTime = 0; //弹幕发射源开始时间计时器
		private bool BulletHellFinish = false; //弹幕发射源是否结束
		#endregion

		#region BulletHellAction
		private bool NextFireSourceAction = true;
		private int CurFireSourceFireCount = 0; //弹幕发射源子弹数计数器
		private bool CurFireSourceRealStart = false; //弹幕发射源是否真正开始
		private int FireCount = 0; //弹幕发射源攻击次数
		private float CurFireSourceTime = 0; //弹幕发射源发射子弹时间计时器
		private float CurFireSourceLifeTime = 0; //弹幕发射源发射子弹生命计时器
		private float CurFireSourceDirection = 0; //弹幕发射源当前射出方向
		private float CurMirrorAxisY = 0; //镜像的Y轴坐标
		#endregion

		#region difficulty control
		protected float _damageComplement = 0f; //单个弹幕伤害弥补系数
		public float BulletDamageRatio = -1; //单个弹幕伤害最终系数
		#endregion

		#region interface
		public MivadorBulletHellAction(MivadorBullethellReadonlyData data)
		{
			ReadOnlyData = data;
		}
		public bool IsBulletHellFinish
		{
			get { return BulletHellFinish; }
		}

        public float CurrentFireSourceDirection
        {
            get { return CurFireSourceDirection; }
        }

        public object Clone()
		{
			// Makes a shallow copy: counters are copied, and ReadOnlyData and theTransform are
			// shared, so the caller must rebind theTransform.
			return (MivadorBulletHellAction)this.MemberwiseClone();
		}
		public void Reset()
		{
			//弹幕发射源重置
			CurBulletHellRepeatTimes = 0;
			CurBulletHellRealStart = false;
			CurBulletHellTime = 0;
			NextBulletHellAction = true;

			//发射源重置
			ResetBulletHellActionData();
		}
		/// <summary>
		/// Starts a new round by clearing the round's timers and counters, then rerolls its fire
		/// count and direction. That reroll reads theTransform.transform, so the transform must be
		/// set first.
		/// </summary>
		private void ResetBulletHellActionData()
		{
			NextBulletHellAction = false;
			BulletHellFinish = false;
			CurFireSourceTime = 0;
			CurFireSourceRealStart = false;
			CurFireSourceLifeTime = 0;
			CurFireSourceFireCount = 0; //当前子弹数计数

			ResetFireSourceData();//默认会重置微观的发射源计时变量
		}

		/// <summary>
		/// 重置弹幕发射源的数据
		/// </summary>
		/// <param name="bResetFireSourceTime">是否微观重置子弹发射源的发射时间 microscale</param>
		private void ResetFireSourceData(bool bResetFireSourceTime = true)
		{
			// Random.Range with ints excludes the maximum, hence the +1. FireSourceFireCount 3 and
			// Max 5 give 3, 4 or 5 volleys.
			FireCount = UnityEngine.Random.Range(ReadOnlyData.FireSourceFireCount, ReadOnlyData.FireSourceFireCountMax + 1);

			Vector3 bhPos = theTransform.transform.position; //弹幕中心
			bhPos.z = 0;
			float lossY = theTransform.transform.lossyScale.x;

			// Both bounds are truncated to int and ordered, so the base direction is a whole
			// number of degrees. Bounds of 100 and 80 give any value from 80 to 100 inclusive.
			int temFSD = Mathf.Min((int)ReadOnlyData.FireSourceDirection, (int)ReadOnlyData.FireSourceDirectionMax);
			int temFSDM = Mathf.Max((int)ReadOnlyData.FireSourceDirection, (int)ReadOnlyData.FireSourceDirectionMax);
			CurFireSourceDirection = UnityEngine.Random.Range(temFSD, temFSDM + 1);

			if (ReadOnlyData.FireSourceTargetPlayer) //跟踪玩家的弹道
			{
				Vector3 curFirePos = ReadOnlyData.BHPosition * lossY + bhPos; //当前子弹产生点坐标
                GameObject player = UnityEngine.GameObject.FindGameObjectWithTag("Player");
                if (player != null)
				{
					Vector3 vec = player.transform.position - curFirePos; //当前向量
					// A vertical vector is handled separately to avoid dividing by zero in the
					// Atan call.
					if(vec.x == 0)
					{
						if (vec.y > 0)
						{
							CurFireSourceDirection = 90;
						}
						else
						{
							CurFireSourceDirection = -90;
						}
					}
					else
					{
						CurFireSourceDirection = Mathf.Atan(vec.y / vec.x) * 180 / Mathf.PI;
						CurFireSourceDirection = (float)System.Math.Round(CurFireSourceDirection, 1);
						// Atan covers only -90 to 90, so aims into the left half get 180 added.
						// Vector (-1, 1) gives -45, then 135.
						if (vec.x < 0)
						{
							CurFireSourceDirection = 180 + CurFireSourceDirection;
						}
					}
				}
				else
				{
					// With no object tagged Player, the emitter aims straight down.
					CurFireSourceDirection = -90;
				}

				CurFireSourceDirection += ReadOnlyData.FireSourceTargetPlayerOffset; //增加偏移量
			}

			NextFireSourceAction = true;
			CurFireSourceTime = bResetFireSourceTime ? 0 : CurFireSourceTime;

		}

		private void _UpdateBulletDamage(GameObject bullet)
		{
            

		}

        /// <summary>
        /// 创建子弹给生产出来的子弹设置旋转角度参数等
        /// </summary>
        /// <param name="loopIndex"></param>
        private void CreateBullet(int loopIndex)
		{
			if (ReadOnlyData.BulletList == null)
			{ 
				return;
			}

			Vector3 lossScale = theTransform.transform.lossyScale; //扩展参数
			float lossY = theTransform.transform.lossyScale.x; //对整体的影响
			Vector3 bhPos = theTransform.transform.position; //弹幕中心
			bhPos.z = 0;


			Vector3 bhRelativePositionBuffer = ReadOnlyData.BHPosition; //弹幕发射点与bhPos的相对位置
			bhRelativePositionBuffer.x *= lossScale.x;
			bhRelativePositionBuffer.y *= lossScale.y;

			//子弹产生的初始位置
			Vector3 curFirePos = bhPos; //弹幕发射点
			curFirePos.z = 0;

			CurMirrorAxisY = (bhPos + ReadOnlyData.BHPosition).x + ReadOnlyData.BHMirrorDistanceY / 2;

        #region 角度计算 angle calculating
        float FireSourceDirection_Radian = 0; //当前填充角度循环所处的角度
            float angleStep = 0;
            // Each volley turns the base direction by FireSourceDirectionDelta. Base 270, delta 10
            // and volley 3 give 300.
            FireSourceDirection_Radian = CurFireSourceDirection + loopIndex * ReadOnlyData.FireSourceDirectionDelta;
			#region 相交度数互相补偿加上
			Vector3 eulerangles = theTransform.transform.eulerAngles;
			// Aimed shots are already in world angles, so the emitter's rotation is added only to
			// unaimed ones. That rotation is the z angle when only z is rotated, otherwise the 2D
			// angle of the emitter's right axis.
			if(ReadOnlyData.FireSourceTargetPlayer == false)
            {
                if (Mathf.Approximately(eulerangles.x, 0) && Mathf.Approximately(eulerangles.y, 0))
				{
					FireSourceDirection_Radian += eulerangles.z;
				}
				else
				{

						Vector2 curDir = theTransform.transform.right;
						float theZ = MathUtility.AngleBetween(Vector2.right, curDir, MathUtility.AngleSignFlag.Angle360);
						FireSourceDirection_Radian += theZ;
	
				}

            }
			#endregion

			if (ReadOnlyData.FireSourceBulletWays != 1)
			{
				// A full circle spreads the ways evenly, with no bullet repeated at both 0 and
				// 360. Other angles put the first and last way at the edges: 5 ways over 60 around
				// 90 give 60, 75, 90, 105 and 120.
				if(ReadOnlyData.FireSourceFireAngle == 360)
				{
					angleStep = 360f / ReadOnlyData.FireSourceBulletWays;
				}
				else
				{
					FireSourceDirection_Radian -= ReadOnlyData.FireSourceFireAngle / 2;
					angleStep = ReadOnlyData.FireSourceFireAngle / (float)(ReadOnlyData.FireSourceBulletWays - 1);
				}
			}
        #endregion

        #region Y轴位置计算
        // Bullets of one way sit in a row across the direction, spaced width/(count-1). Odd counts
        // put one bullet on the centre line: 3 over width 2 give -1, 0 and 1. Even counts shift by
        // half a step: 4 over width 3 give -1.5, -0.5, 0.5 and 1.5.
        float widthAddition = 0;
            bool isOdd = false;
            if (ReadOnlyData.FireSourceFireWayBulletCount % 2 == 1)
            {
                isOdd = true;
            }

            if (ReadOnlyData.FireSourceFireWayBulletCount > 1)
            {
                widthAddition = ReadOnlyData.FireSourceFireWayWidth / (ReadOnlyData.FireSourceFireWayBulletCount - 1);
            }
        #endregion

        for (int i = 0; i < ReadOnlyData.FireSourceBulletWays; i++)
			{
				for (int j = 0; j < ReadOnlyData.FireSourceFireWayBulletCount; j++)
				{
					// A bullet that cannot be popped is skipped, but its row position j still
					// counts, leaving a gap.
					GameObject theBullet = ReadOnlyData.BulletList.PopObject();

					if (theBullet == null || theTransform == null)
                    {
						continue;
					}
					theBullet.layer = theTransform.layerID; //从弹幕中得到当前layerID

					#region bullet component init
					MivadorBulletActionComponent theBulletBase = theBullet.GetComponent<MivadorBulletActionComponent>();
					if (theBulletBase == null)
					{
						theBulletBase = theBullet.AddComponent<MivadorBulletActionComponent>();
					}
					// Motion data and parent are set before ResetData below, so the bullet starts
					// from this volley's settings.
					theBulletBase.ReadOnlyData = ReadOnlyData.BulletActionlist;
					theBulletBase.parentBulletHellAction = this;
					switch (ReadOnlyData.SEMode)
					{
						case 0://不爆炸
							{
								theBulletBase.HasBulletHellAfterDeath = false;
								break;
							}
						case 1://立即爆炸
							{
								theBulletBase.HasBulletHellAfterDeath = true;
								theBulletBase.ExplosionTime = ReadOnlyData.SETime;
								break;
							}
						case 2://时间过后爆炸
							{
								theBulletBase.HasBulletHellAfterDeath = true;
								// Mode 2 counts SETime from when the round started firing, so
								// later volleys explode sooner. SETime 3, fired 1.2 s in, leaves
								// 1.8.
								theBulletBase.ExplosionTime = ReadOnlyData.SETime - CurFireSourceLifeTime;
								break;
							}
					}
					#endregion
					// The placement direction is set first, and the bullet's own heading is offset
					// further below.
					theBullet.transform.eulerAngles = new Vector3(0, 0, FireSourceDirection_Radian);

					float FireSourceFireRadius = 0;
					// The distance from the fire point grows by FireSourceFireRadiusDelta each
					// volley and scales with the emitter's x scale.
					FireSourceFireRadius = ReadOnlyData.FireSourceFireRadius + loopIndex * ReadOnlyData.FireSourceFireRadiusDelta;
					FireSourceFireRadius *= Mathf.Abs(lossY);

					theBullet.transform.position = new Vector3(bhRelativePositionBuffer.x, bhRelativePositionBuffer.y, theBullet.transform.position.z);
					theBullet.transform.position = theBullet.transform.position + curFirePos;
					theBullet.transform.position += new Vector3(FireSourceFireRadius * Mathf.Cos(FireSourceDirection_Radian * Mathf.Deg2Rad), FireSourceFireRadius * Mathf.Sin(FireSourceDirection_Radian * Mathf.Deg2Rad), 0);
					theBullet.transform.position += ReadOnlyData.FireSourceFireWayBulletCount > 1 ? (isOdd ? new Vector3((j - ReadOnlyData.FireSourceFireWayBulletCount / 2) * widthAddition * Mathf.Cos((FireSourceDirection_Radian + 90) * Mathf.Deg2Rad), (j - ReadOnlyData.FireSourceFireWayBulletCount / 2) * widthAddition * Mathf.Sin((FireSourceDirection_Radian + 90) * Mathf.Deg2Rad), 0) : new Vector3(((float)(widthAddition / 2.0) + (j - ReadOnlyData.FireSourceFireWayBulletCount / 2) * widthAddition) * Mathf.Cos((FireSourceDirection_Radian + 90) * Mathf.Deg2Rad), ((float)(widthAddition / 2.0) + (j - ReadOnlyData.FireSourceFireWayBulletCount / 2) * widthAddition) * Mathf.Sin((FireSourceDirection_Radian + 90) * Mathf.Deg2Rad), 0)) : Vector3.zero; //每一波子弹排布


					Vector3 bulletEuler = theBullet.transform.eulerAngles;
					// FireSourceBulletAngle turns the heading away from the placement direction,
					// with its own per-volley delta.
					bulletEuler.z += ReadOnlyData.FireSourceBulletAngle + loopIndex * ReadOnlyData.FireSourceBulletAngleDelta; //子弹发射方向
					theBullet.transform.eulerAngles = bulletEuler;
					theBulletBase.InitSpeed = loopIndex * ReadOnlyData.FireSourceBulletSpeedDelta;
					theBulletBase.bMirror = false;
					if (ReadOnlyData.BHMirrorY) //如果需要镜像，创建镜像子弹
					{
						GameObject theBullet2 = ReadOnlyData.BulletList.PopObject();
						theBullet2.layer = theTransform.layerID;
						theBullet2.transform.position = theBullet.transform.position;
						// Negating the angles and turning by -180 reflects the heading across a
						// vertical line, so z 30 becomes 150.
						theBullet2.transform.eulerAngles = -theBullet.transform.eulerAngles;
						theBullet2.transform.Rotate(0, 0, -180, Space.Self);

						#region bullet component init
						MivadorBulletActionComponent theBulletBase2 = theBullet2.GetComponent<MivadorBulletActionComponent>();
						if (theBulletBase2 == null)
						{
							theBulletBase2 = theBullet2.AddComponent<MivadorBulletActionComponent>();
						}
						theBulletBase2.ReadOnlyData = ReadOnlyData.BulletActionlist;
						theBulletBase2.parentBulletHellAction = this;
						switch (ReadOnlyData.SEMode)
						{
							case 0://不爆炸
								{
									theBulletBase2.HasBulletHellAfterDeath = false;
									break;
								}
							case 1://立即爆炸
								{
									theBulletBase2.HasBulletHellAfterDeath = true;
									theBulletBase2.ExplosionTime = ReadOnlyData.SETime;
									break;
								}
							case 2://时间过后爆炸
								{
									theBulletBase2.HasBulletHellAfterDeath = true;
									theBulletBase2.ExplosionTime = ReadOnlyData.SETime - CurFireSourceLifeTime;
									break;
								}
						}
						#endregion

						theBulletBase2.InitSpeed = loopIndex * ReadOnlyData.FireSourceBulletSpeedDelta;
						theBulletBase2.bMirror = true;

						// Moves the copy to 2·axis − x, so axis 0 and bullet x 1.5 give -1.5. The
						// axis is the centre's x plus the unscaled BHPosition.x plus half of
						// BHMirrorDistanceY.
						theBullet2.transform.Translate(2 * (CurMirrorAxisY - theBullet.transform.position.x), 0, 0, Space.World); //相对轴坐标镜像
						theBulletBase2.ResetData(); //重置一遍newly创建对象的data
						_UpdateBulletDamage(theBullet2);
					}

					theBulletBase.ResetData(); //重置一遍newly创建对象的data
					_UpdateBulletDamage(theBullet);
				}
				FireSourceDirection_Radian += angleStep;
			}

		}

        private void StepFireSource(float deltaTime)
		{
			// The wait is checked before this step's time is added, and the overshoot carries over
			// into the interval timer.
			if (!CurFireSourceRealStart && CurFireSourceTime >= ReadOnlyData.FireSourceWaitTime)
			{
				CurFireSourceTime -= ReadOnlyData.FireSourceWaitTime;
				CurFireSourceRealStart = true;
			}

			// A zero fire count marks every repeat as done, which ends the action in Step.
			if (FireCount <= 0)
			{
				CurBulletHellRepeatTimes = ReadOnlyData.BHRepeatTimes;
				return;
			}

			if (CurFireSourceRealStart) //一个理应发射的bullet的发射源时间开始计数
			{
				// At most one volley fires per Step, even if deltaTime spans several intervals;
				// the leftover time carries over by subtraction.
				if (NextFireSourceAction)
				{
					NextFireSourceAction = false;
					CreateBullet(CurFireSourceFireCount);

					CurFireSourceFireCount++;
				}

				CurFireSourceTime += deltaTime;
				if (CurFireSourceTime >= ReadOnlyData.FireSourceInterval)
				{
					NextFireSourceAction = true;
					CurFireSourceTime -= ReadOnlyData.FireSourceInterval;
				}
				CurFireSourceLifeTime += deltaTime;
			}
			else
			{
				CurFireSourceTime += deltaTime;
			}

			// Ends the round. Step resets the fire source on its next call, and the repeat count
			// moves towards BHRepeatTimes.
			if (CurFireSourceFireCount >= FireCount)
			{
				NextBulletHellAction = true;
				CurBulletHellRepeatTimes++;
			}

		}

		public void Step(float deltaTime)
		{
			// A zero or negative deltaTime leaves the action frozen.
			if (BulletHellFinish || deltaTime <= 0)
			{
				return;
			}

			// This is checked before the timer advances, so firing begins on the Step after the
			// one that reaches BHStartTime.
			if (CurBulletHellTime >= ReadOnlyData.BHStartTime) //BHStartTime发射源开始的时间
			{
				CurBulletHellRealStart = true;
			}

			if (CurBulletHellRealStart) //发射源开始后发射一堆针对某一方向的子弹
			{
				if (NextBulletHellAction)
				{
					ResetBulletHellActionData();
				}

				StepFireSource(deltaTime);
			}

			CurBulletHellTime += deltaTime;
			// A BHRepeatTimes of 0 or less ends the action at the end of its first Step.
			if (CurBulletHellRepeatTimes >= ReadOnlyData.BHRepeatTimes) //弹幕发射器重复的次数控制
			{
				BulletHellFinish = true;
			}
		}


		#endregion
    }
}
