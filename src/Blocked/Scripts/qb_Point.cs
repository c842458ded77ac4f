/*
 * Data holder for a point with a position, an up vector and a direction vector; UpdatePoint sets
 * these three and leaves rotation as it is.
 */
using UnityEngine;

public class qb_Point
{
	public Vector3 position;
	public Vector3 upVector;
	public Vector3 dirVector;
	public Quaternion rotation;
		
	public qb_Point()
	{
		// The default constructor sets position, up and direction all to Vector3.zero.
		this.UpdatePoint(Vector3.zero, Vector3.zero, Vector3.zero);	
	}

    public qb_Point(Vector3 incomingPos, Vector3 incomingUpVector, Vector3 incomingDirVector)
    {
        this.UpdatePoint(incomingPos, incomingUpVector, incomingDirVector);
    }

    public void UpdatePoint(Vector3 incomingPos, Vector3 incomingUpVector, Vector3 incomingDirVector)
    {
        this.position = incomingPos;
        this.upVector = incomingUpVector;
        this.dirVector = incomingDirVector;
    }
}
