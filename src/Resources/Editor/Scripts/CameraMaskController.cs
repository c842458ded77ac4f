/*
 * Switches the attached camera's culling mask each frame. While the object tagged Player is
 * moving, the camera renders only layer 28; while the player stands still, it renders nothing.
 */
using UnityEngine;

public class CameraMaskController : MonoBehaviour
{
	GameObject playerObj;
	Vector3 currentPos;
	Camera owner;

	// Use this for initialization
	void Start()
	{
		owner = GetComponent<Camera>();
		if (owner == null)
		{
			print("can't find camera!");
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (playerObj == null)
		{
			playerObj = GameObject.FindGameObjectWithTag("Player");
			if (playerObj != null)
			{
				currentPos = playerObj.transform.position;
			}
		}
		else
		{
			// A change in position since the last frame counts as movement. The first frame after
			// the player is found only stores the position, so the mask is left unchanged that
			// frame.
			if(currentPos != playerObj.transform.position)
			{
				currentPos = playerObj.transform.position;
				owner.cullingMask = 1 << 28;
			}
			else
			{
				owner.cullingMask = 0;
			}
		}
		
	}
}
