/*
 * An ordered list of qb_Point built through AddPoint, with curPoint tracking the most recently
 * added point. GetPoints returns the live list, so changes made by callers change the stroke.
 * GetCurPoint returns null until the first AddPoint.
 */
using System.Collections.Generic;

using UnityEngine;

public class qb_Stroke
{
	List<qb_Point> points;
	qb_Point curPoint;
		
	public qb_Stroke()
	{
		this.points = new List<qb_Point>();
	}
	
	public qb_Point AddPoint(Vector3 position, Vector3 upVector, Vector3 dirVector)
	{
		qb_Point newPoint = new qb_Point(position, upVector, dirVector);
		this.points.Add(newPoint);
		this.curPoint = newPoint;
		return this.curPoint;
	}
	
	public List<qb_Point> GetPoints()
	{
		return this.points;	
	}
	
	public qb_Point GetCurPoint()
	{
		return this.curPoint;	
	}
}
