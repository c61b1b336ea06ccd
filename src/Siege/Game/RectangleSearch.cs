/*
 * Tests whether circular spatial objects overlap a rotated rectangle, using fixed-point values
 * whose products are rescaled by 1000. SetParameters must run first: it stores the size, truncates
 * the heading to a whole angle for the Trig lookups, and rotates the four corners around the
 * centre. ObjectInShape then takes the object's signed distance from each edge line in turn. It
 * rejects the object as soon as it lies farther outside any edge than its radius.
 */
using System;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
  public class RectangleSearch : IOverlapShape
  {
    long length;
    long width;
    public Vector2Fixed cornerOne, cornerTwo, cornerThree, cornerFour;
    public Vector2Fixed centerPoint { get; set; }
    public long shapeRadius { get; set; }

    /// <summary>
    /// Example: take length 4000 and width 2000, centred on the origin, with a heading whose Sin is
    /// 0 and Cos is 1000; the corners are (-1000, 2000), (-1000, -2000), (1000, -2000) and (1000,
    /// 2000). A point at (-1500, 0) gives distOne 2000 and area 500, so it fails at radius 0 but
    /// passes this edge at radius 600. The centre gives -1000.
    /// </summary>
    public bool ObjectInShape(ISpatialObject spatialObject)
    {
      //have to do the math for each point with respect to the line formed from it to the next in the xy plane
      //and see if it is outside the wall
      //swapped order on last two since it rotates CW not CCW
      long distOne = ((spatialObject.spPosition.X - cornerOne.X) * (cornerTwo.Y - cornerOne.Y) / 1000) - ((spatialObject.spPosition.Y - cornerOne.Y) * (cornerTwo.X - cornerOne.X) / 1000);
      // A cross product divided by the edge's length is the signed distance from the edge line,
      // positive on the outer side; an object is dropped only when its centre is more than
      // spRadius beyond the edge.
      long area = distOne * 1000 / length;
      if (area > spatialObject.spRadius)
      {
        return false;
      }
      long distTwo = ((spatialObject.spPosition.X - cornerTwo.X) * (cornerThree.Y - cornerTwo.Y) / 1000) - ((spatialObject.spPosition.Y - cornerTwo.Y) * (cornerThree.X - cornerTwo.X) / 1000);
      // Edges two-three and four-one span the width, hence this divisor; a zero length or width
      // makes these long divisions throw DivideByZeroException.
      long altArea = distTwo * 1000 / width;
      if (altArea > spatialObject.spRadius)
      {
        return false;
      }
      long distThree = ((spatialObject.spPosition.X - cornerThree.X) * (cornerFour.Y - cornerThree.Y) / 1000) - ((spatialObject.spPosition.Y - cornerThree.Y) * (cornerFour.X - cornerThree.X) / 1000);
      long betterArea = distThree * 1000 / length;
      if (betterArea > spatialObject.spRadius)
      {
        return false;
      }
      long distFour = ((spatialObject.spPosition.X - cornerFour.X) * (cornerOne.Y - cornerFour.Y) / 1000) - ((spatialObject.spPosition.Y - cornerFour.Y) * (cornerOne.X - cornerFour.X) / 1000);
      long lastArea = distFour * 1000 / width;
      if (lastArea > spatialObject.spRadius)
      {
        return false;
      }
      return true;
    }

    public void SetParameters(Vector2Fixed centerPoint, long length, long width, long heading)
    {
      this.centerPoint = centerPoint;
      this.length = length;
      this.width = width;
      // length + width is at least the half-diagonal sqrt(length² + width²) / 2, so every corner
      // lies within shapeRadius of centerPoint.
      shapeRadius = length + width;
      // Integer division drops the heading's last three digits, so 45999 becomes 45 before the Cos
      // and Sin lookups.
      int discreteHeading = (int)(heading / 1000);
      int headingCos = Dalvodor.Lockstep.Math.Trig.Cos(discreteHeading);
      int headingSin = Dalvodor.Lockstep.Math.Trig.Sin(discreteHeading);
      // Corners sit half the length along the heading axis and half the width across it from
      // centerPoint; odd sizes lose their remainder.
      long correctedLength = length / 2;
      long correctedWidth = width / 2;
      // rotate corner points
      cornerOne = centerPoint + new Vector2Fixed((correctedLength * headingSin / 1000) - (correctedWidth * headingCos / 1000), (correctedLength * headingCos / 1000) + (correctedWidth * headingSin / 1000));
      cornerTwo = centerPoint + new Vector2Fixed((-correctedLength * headingSin / 1000) - (correctedWidth * headingCos / 1000), (-correctedLength * headingCos / 1000) + (correctedWidth * headingSin / 1000));
      cornerThree = centerPoint + new Vector2Fixed((-correctedLength * headingSin / 1000) - (-correctedWidth * headingCos / 1000), (-correctedLength * headingCos / 1000) - (correctedWidth * headingSin / 1000));
      cornerFour = centerPoint + new Vector2Fixed((correctedLength * headingSin / 1000) - (-correctedWidth * headingCos / 1000), (correctedLength * headingCos / 1000) - (correctedWidth * headingSin / 1000));
    }
  }
}
