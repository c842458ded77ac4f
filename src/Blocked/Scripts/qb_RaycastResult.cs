/*
 * Pairs a success flag with a RaycastHit so both can be passed around as one object.
 */
using UnityEngine;

public class qb_RaycastResult
{
	public bool success = false;
	public RaycastHit hit;
	
	public qb_RaycastResult(bool success, RaycastHit hit)
	{
		this.success = success;
		this.hit = hit;
	}
}
