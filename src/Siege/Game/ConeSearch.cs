/*
 * Tests whether a spatial object lies inside a circular sector bounded by two edges. SetParameters
 * must run first: it stores the apex and the radius that ObjectInShape divides by, and it turns
 * two headings into edge end points.
 */
namespace Dalvodor.Siege.Game
{
	public class ConeSearch : Dalvodor.Lockstep.SpatialSystem.IOverlapShape
	{
		public Dalvodor.Lockstep.Math.Vector2Fixed centerPoint { get; set; }

		public long shapeRadius { get; set; }

		public Dalvodor.Lockstep.Math.Vector2Fixed leftLinePoint;

		public Dalvodor.Lockstep.Math.Vector2Fixed rightLinePoint;

		public ConeSearch()
		{
		}

		public bool ObjectInShape(Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
		{
			// Cross product of the object's offset from the apex with the left edge vector, each
			// term divided by 1000. With the edge pointing along +Y, a point on the +X side gives
			// a positive value.
			long leftDistanceToList = ((spatialObject.spPosition.X - centerPoint.X) * (leftLinePoint.Y - centerPoint.Y) / 1000) - ((spatialObject.spPosition.Y - centerPoint.Y) * (leftLinePoint.X - centerPoint.X) / 1000);
			// Dividing by shapeRadius cancels the radius factor that SetParameters put into the
			// edge vector, so the result can be compared with the object's spRadius.
			long leftDistanceToOne = leftDistanceToList * 1000 / shapeRadius;
			long rightDistanceToList = ((spatialObject.spPosition.X - centerPoint.X) * (rightLinePoint.Y - centerPoint.Y) / 1000) - ((spatialObject.spPosition.Y - centerPoint.Y) * (rightLinePoint.X - centerPoint.X) / 1000);
			long rightDistanceToOne = rightDistanceToList * 1000 / shapeRadius;
			if (leftDistanceToOne >= -spatialObject.spRadius && rightDistanceToOne <= spatialObject.spRadius && Dalvodor.Lockstep.SpatialSystem.SpatialPartition.ObjectInRadius(centerPoint, this.shapeRadius, spatialObject))
			{
				return true;
			}
			return false;
		}

		public void SetParameters(Dalvodor.Lockstep.Math.Vector2Fixed centerPoint, long radius, int centerHeading, int leftHeadingOffset, int rightHeadingOffset)
		{
			this.centerPoint = centerPoint;
			this.shapeRadius = radius;
			// Headings are summed and then divided with integer truncation: centerHeading 90000
			// plus an offset of -30000 gives heading 60.
			int leftHeading = (int)(centerHeading + leftHeadingOffset) / 1000;
			int rightHeading = (int)(centerHeading + rightHeadingOffset) / 1000;
		    leftLinePoint = centerPoint + new Dalvodor.Lockstep.Math.Vector2Fixed(
				(long)Dalvodor.Lockstep.Math.Trig.Sin(leftHeading),
				(long)Dalvodor.Lockstep.Math.Trig.Cos(leftHeading)
			) * radius;
			rightLinePoint = centerPoint + new Dalvodor.Lockstep.Math.Vector2Fixed(
				(long)Dalvodor.Lockstep.Math.Trig.Sin(rightHeading),
				(long)Dalvodor.Lockstep.Math.Trig.Cos(rightHeading)
			) * radius;
		}
	}
}
