/*
 * Checks once, one second after start, whether any collider on the grass mask lies within reach of
 * this sprite. If one does, it spawns a black child copy of the sprite on the obstacle layer.
 * Awake fixes the ray origin, the ray length and the starting angle. The coroutine then waits and
 * runs AngleRayTest, which casts rays from startAngle to endAngle in angleStep increments and
 * stops at the first hit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreateObstacle : MonoBehaviour
{
	public float startAngle;
	public float endAngle = 180f;			//圆扫描区域终止角度，可在面板上輸入
	public float angleStep = 15f;           //角度步进值，可在面板上輸入
	
	public LayerMask grassMask;             //雜草遮罩层
	public int obstacleLayer = 23;			//变色障碍的层次，可在面板上輸入

	private SpriteRenderer sr;              //图片信息
	private Vector2 spriteSize;				//图片尺寸
	private float rayRadius;				//射线长度值
	private float currentAngle;				//当前角度

	private Vector2 spriteOrigin;			//从左下角开始的坐标点xy
	private float fireRadius = 1.35f;			//燃烧半径,根据人物尺寸自己调整

	void Awake()
	{
		sr = GetComponent<SpriteRenderer>();
		spriteSize = sr.size;
		// Shifts the transform position by half the sprite size on each axis, which lands on the
		// sprite's centre when the position marks its lower-left corner.
		spriteOrigin = new Vector2(transform.position.x + spriteSize.x * 0.5f, transform.position.y + spriteSize.y * 0.5f);
		// The ray reaches half the sprite's larger side plus fireRadius, so a 2 by 1 sprite gives
		// 1 + 1.35 = 2.35.
		rayRadius = Mathf.Max(spriteSize.x, spriteSize.y) * 0.5f + fireRadius;
		currentAngle = startAngle;
	}

	void Start () {
		StartCoroutine("RayTest");
	}

	private IEnumerator RayTest()
	{
		yield return new WaitForSeconds(1f);
		AngleRayTest();
		yield return null;
	}

	private void AngleRayTest()
	{
		while(currentAngle <= endAngle)
		{
			//直接由圆的方程求射线终点
			float curRadian = Mathf.Deg2Rad * currentAngle;
			// Subtracting spriteOrigin leaves only the circle offset, so after normalising the
			// direction is (cos, sin) of the angle; at 90 degrees this is (0, 1).
			Vector2 targetOrigin = new Vector2(spriteOrigin.x + rayRadius * Mathf.Cos(curRadian), spriteOrigin.y + rayRadius * Mathf.Sin(curRadian))
									- spriteOrigin;
			targetOrigin = targetOrigin.normalized;
			RaycastHit2D hitInfo = Physics2D.Raycast(spriteOrigin, targetOrigin, rayRadius, grassMask);
			if (hitInfo.collider != null)
			{
				//戳中障碍物了
				GenerateObstacle();
				// The sweep ends at the first hit, so one sweep creates at most one obstacle.
				break;
			}
			currentAngle += angleStep;
		}
		// Resets the angle so a later call sweeps again from startAngle.
		currentAngle = startAngle;
	}

	//生成障碍
	private void GenerateObstacle()
	{
		GameObject obstacleObj = new GameObject("Obstacle") { layer = obstacleLayer, transform = { position = transform.position } };
		obstacleObj.AddComponent<SpriteRenderer>();
		SpriteRenderer obstableSR = obstacleObj.GetComponent<SpriteRenderer>();
		//shader的障碍会根据颜色进行渲染，所以这里初始是黑色
		obstableSR.sprite = sr.sprite;
		obstableSR.color = new Color(0,0,0,1);

		// Passing true keeps the world position already set. The local scale is then forced to 1
		// so the copy matches this sprite's size.
		obstacleObj.transform.SetParent(transform, true);
		obstacleObj.transform.localScale = new Vector3(1,1,1);
		
	}
}
