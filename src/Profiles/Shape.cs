/*
 * Models a 2D collision shape that is either a circle, given by a radius, or a rectangle, given by
 * four local corners in order around its edge, and tests it against other entities' shapes.
 * Rectangle corners are moved into world space with each entity's TransformMatrix before testing,
 * while circles use only the entity's WorldPosition. Collide picks a test from the pair of kinds:
 * circle-circle, polygon separating axes, circle inside rectangle, or circle against segment. Each
 * test fills a ParticleSlot from the pool with a unit Offset and a penetration Weight, or returns
 * null when nothing touches. Write and Read carry the kind and its defining values through a
 * binary stream.
 */
using App.Contracts;
using Contracts;
using Layout;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Statistics;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Profiles
{
    public class Shape : Protocols.ISerializable
    {
        public enum ShapeKind { Rectangle, Circle }

        private float width; // width for rectangle
        private float height; // height for rectangle

        /// <summary>
        /// Local corners in order around the rectangle, so 1-2, 2-3, 3-4 and 4-1 are its edges;
        /// InitRectangle and Read set them, and every rectangle test reads them.
        /// </summary>
        private Vector2 corner1;
        private Vector2 corner2;
        private Vector2 corner3;
        private Vector2 corner4;

        /// <summary>
        /// Set by SetCircle or SetRadius; CollideCircleInsideRectangle adds it to the depth, so
        /// when that runs through CollideWithPoint, the rectangle's own value of this field is
        /// used.
        /// </summary>
        private float radius;
        private ShapeKind kind;
        private float boundingRadius; // radius of circle or radius of biggest bounding circle for rectangle

        /// <summary>
        /// Public static fields, so every caller shares these two instances, and a later SetRadius,
        /// SetCircle or InitRectangle on one is seen everywhere.
        /// </summary>
        public static Shape UnitRectangle = new Shape(1f, 1f, 0f, 0f);
        public static Shape HalfUnitRectangle = new Shape(0.5f, 0.5f, 0f, 0f);

        public float GetWidth()
        {
            return this.width;
        }

        /// <summary>
        /// Private, so width and height change only through InitRectangle and Read.
        /// </summary>
        private void SetWidth(float value)
        {
            this.width = value;
        }

        public float GetHeight()
        {
            return this.height;
        }

        private void SetHeight(float value)
        {
            this.height = value;
        }

        public float GetRadius()
        {
            return this.radius;
        }

        public void SetRadius(float value)
        {
            this.radius = value;
        }

        public ShapeKind GetKind()
        {
            return this.kind;
        }

        /// <summary>
        /// Leaves every field at its default, which is kind Rectangle with all corners at zero,
        /// until InitRectangle, SetCircle or Read is called.
        /// </summary>
        public Shape()
        {
        }

        public Shape(float circleRadius)
        {
            this.SetCircle(circleRadius);
        }

        /// <summary>
        /// Switches the shape to a circle; the corner, width and height fields keep their earlier
        /// values.
        /// </summary>
        public void SetCircle(float circleRadius)
        {
            this.SetRadius(circleRadius * 1f);
            this.kind = ShapeKind.Circle;
            this.boundingRadius = circleRadius;
        }

        public Shape(float rectangleWidth, float rectangleHeight, float offsetX = 0f, float offsetY = 0f)
        {
            this.InitRectangle(rectangleWidth, rectangleHeight, offsetX, offsetY);
        }

        /// <summary>
        /// Centers the rectangle on the offset, with the Y offset subtracted. Example: width 2,
        /// height 1 and offsets (0, 1) give corners (-1, -1.5), (1, -1.5), (1, -0.5), (-1, -0.5).
        /// The bounding radius is the half-diagonal, sqrt(1 + 0.25) ≈ 1.118 here.
        /// </summary>
        public void InitRectangle(float rectangleWidth, float rectangleHeight, float offsetX, float offsetY)
        {
            this.SetWidth(rectangleWidth * 1f);
            this.SetHeight(rectangleHeight * 1f);
            this.kind = ShapeKind.Rectangle;
            float halfWidth = this.GetWidth() / 2f;
            float halfHeight = this.GetHeight() / 2f;
            this.boundingRadius = (float)Math.Sqrt((double)(halfWidth * halfWidth + halfHeight * halfHeight));
            this.corner1 = new Vector2(-halfWidth + offsetX, -halfHeight - offsetY);
            this.corner2 = new Vector2(halfWidth + offsetX, -halfHeight - offsetY);
            this.corner3 = new Vector2(halfWidth + offsetX, halfHeight - offsetY);
            this.corner4 = new Vector2(-halfWidth + offsetX, halfHeight - offsetY);
        }

        /// <summary>
        /// For a circle, the world position and the diameter are passed to AreaQuery and
        /// TransformMatrix is not used. For a rectangle, the four transformed corners are reduced
        /// to an axis-aligned box running from their smallest X and Y to their largest, which
        /// covers the rectangle at any rotation.
        /// </summary>
        public AreaQuery GetBounds(IEntity entity)
        {
            if (this.kind == ShapeKind.Circle)
            {
                return new AreaQuery(new Vector2(entity.WorldPosition.X, entity.WorldPosition.Y), this.GetRadius() * 2f, this.GetRadius() * 2f);
            }
            Vector2 point1 = Vector2.Transform(this.corner1, entity.TransformMatrix);
            Vector2 point2 = Vector2.Transform(this.corner2, entity.TransformMatrix);
            Vector2 point3 = Vector2.Transform(this.corner3, entity.TransformMatrix);
            Vector2 point4 = Vector2.Transform(this.corner4, entity.TransformMatrix);
            float minX = this.MinOf(point1.X, point2.X, point3.X, point4.X);
            float maxX = this.MaxOf(point1.X, point2.X, point3.X, point4.X);
            float minY = this.MinOf(point1.Y, point2.Y, point3.Y, point4.Y);
            float maxY = this.MaxOf(point1.Y, point2.Y, point3.Y, point4.Y);
            return new AreaQuery(new Vector2(minX, minY), new Vector2(maxX, maxY));
        }

        /// <summary>
        /// Compares the axis-aligned boxes around both transformed rectangles, not the rotated
        /// rectangles themselves. The comparisons are strict, so boxes that only share an edge do
        /// not overlap. A circle on either side throws.
        /// </summary>
        public bool Overlaps(IEntity entity, IEntity other)
        {
            if (other.Collider().kind != ShapeKind.Rectangle || this.kind != ShapeKind.Rectangle)
            {
                throw new Exception("not supported");
            }
            Vector2 point1 = Vector2.Transform(this.corner1, entity.TransformMatrix);
            Vector2 point2 = Vector2.Transform(this.corner2, entity.TransformMatrix);
            Vector2 point3 = Vector2.Transform(this.corner3, entity.TransformMatrix);
            Vector2 point4 = Vector2.Transform(this.corner4, entity.TransformMatrix);
            Vector2 otherPoint1 = Vector2.Transform(other.Collider().corner1, other.TransformMatrix);
            Vector2 otherPoint2 = Vector2.Transform(other.Collider().corner2, other.TransformMatrix);
            Vector2 otherPoint3 = Vector2.Transform(other.Collider().corner3, other.TransformMatrix);
            Vector2 otherPoint4 = Vector2.Transform(other.Collider().corner4, other.TransformMatrix);
            float minX = this.MinOf(point1.X, point2.X, point3.X, point4.X);
            float maxX = this.MaxOf(point1.X, point2.X, point3.X, point4.X);
            float minY = this.MinOf(point1.Y, point2.Y, point3.Y, point4.Y);
            float maxY = this.MaxOf(point1.Y, point2.Y, point3.Y, point4.Y);
            float otherMinX = this.MinOf(otherPoint1.X, otherPoint2.X, otherPoint3.X, otherPoint4.X);
            float otherMaxX = this.MaxOf(otherPoint1.X, otherPoint2.X, otherPoint3.X, otherPoint4.X);
            float otherMinY = this.MinOf(otherPoint1.Y, otherPoint2.Y, otherPoint3.Y, otherPoint4.Y);
            float otherMaxY = this.MaxOf(otherPoint1.Y, otherPoint2.Y, otherPoint3.Y, otherPoint4.Y);
            return minX < otherMaxX && maxX > otherMinX && maxY > otherMinY && minY < otherMaxY;
        }

        private float MinOf(float first, float second, float third, float fourth)
        {
            return Math.Min(first, Math.Min(second, Math.Min(third, fourth)));
        }

        private float MaxOf(float first, float second, float third, float fourth)
        {
            return Math.Max(first, Math.Max(second, Math.Max(third, fourth)));
        }

        /// <summary>
        /// A null pool is replaced by a new ParticlePool(1) for this call only. Every non-null
        /// result has Primary set to entity and Secondary set to other. Weight is the penetration
        /// depth and Offset a unit direction; in the circle-circle case Offset points from entity
        /// toward other.
        /// </summary>
        public ParticleSlot Collide(IEntity entity, IEntity other, ParticlePool pool)
        {
            if (pool == null)
            {
                pool = new ParticlePool(1);
            }
            Shape otherShape = other.Collider();
            Vector2 position = new Vector2(entity.WorldPosition.X, entity.WorldPosition.Y);
            Vector2 otherPosition = new Vector2(other.WorldPosition.X, other.WorldPosition.Y);
            if (this.kind == ShapeKind.Circle && other.Collider().kind == ShapeKind.Circle)
            {
                float radiusSum = this.GetRadius() + otherShape.GetRadius();
                Vector2 direction = otherPosition - position;
                float distance = direction.Length();
                // Concentric circles have no direction between them, so a fixed (1, 0) axis is
                // used and the depth becomes the full radius sum.
                if ((double)distance < 1E-06)
                {
                    distance = 0f;
                    direction = new Vector2(1f, 0f);
                }
                // Touching circles count because the test is <=. Example: radii 1 and 2 with
                // centers 2.5 apart give Weight 0.5 along the line between the centers.
                if (distance <= radiusSum)
                {
                    ParticleSlot slot = pool.Acquire();
                    slot.Primary = entity;
                    slot.Secondary = other;
                    slot.Weight = radiusSum - distance;
                    slot.Offset = direction;
                    slot.Offset.Normalize();
                    return slot;
                }
            }
            else if (this.kind == ShapeKind.Rectangle && otherShape.kind == ShapeKind.Rectangle)
            {
                // Both rectangles go to CollidePolygons in corner order, so their vertex lists
                // follow the 1-2-3-4 winding.
                Vector2 point1 = Vector2.Transform(this.corner1, entity.TransformMatrix);
                Vector2 point2 = Vector2.Transform(this.corner2, entity.TransformMatrix);
                Vector2 point3 = Vector2.Transform(this.corner3, entity.TransformMatrix);
                Vector2 point4 = Vector2.Transform(this.corner4, entity.TransformMatrix);
                Vector2 otherPoint1 = Vector2.Transform(otherShape.corner1, other.TransformMatrix);
                Vector2 otherPoint2 = Vector2.Transform(otherShape.corner2, other.TransformMatrix);
                Vector2 otherPoint3 = Vector2.Transform(otherShape.corner3, other.TransformMatrix);
                Vector2 otherPoint4 = Vector2.Transform(otherShape.corner4, other.TransformMatrix);
                ParticleSlot slot = this.CollidePolygons(new Vector2[]
                {
                    point1,
                    point2,
                    point3,
                    point4
                }, new Vector2[]
                {
                    otherPoint1,
                    otherPoint2,
                    otherPoint3,
                    otherPoint4
                }, pool);
                if (slot != null)
                {
                    slot.Primary = entity;
                    slot.Secondary = other;
                    return slot;
                }
            }
            else if (this.kind == ShapeKind.Circle && otherShape.kind == ShapeKind.Rectangle)
            {
                // The circle's center is tested for lying inside the rectangle first. If it is not
                // inside, the four edges are tried in corner order and the first hit wins, so a
                // circle crossing two edges reports only the earlier one.
                Vector2 otherPoint1 = Vector2.Transform(otherShape.corner1, other.TransformMatrix);
                Vector2 otherPoint2 = Vector2.Transform(otherShape.corner2, other.TransformMatrix);
                Vector2 otherPoint3 = Vector2.Transform(otherShape.corner3, other.TransformMatrix);
                Vector2 otherPoint4 = Vector2.Transform(otherShape.corner4, other.TransformMatrix);
                // The other shape's stored height and width serve as the distances between its
                // opposite sides.
                ParticleSlot slot = this.CollideCircleInsideRectangle(position, otherPoint1, otherPoint2, otherPoint3, otherPoint4, otherShape.GetHeight(), otherShape.GetWidth(), pool);
                if (slot == null)
                {
                    slot = this.CollideCircleWithSegment(position, otherPoint1, otherPoint2, pool);
                }
                if (slot == null)
                {
                    slot = this.CollideCircleWithSegment(position, otherPoint2, otherPoint3, pool);
                }
                if (slot == null)
                {
                    slot = this.CollideCircleWithSegment(position, otherPoint3, otherPoint4, pool);
                }
                if (slot == null)
                {
                    slot = this.CollideCircleWithSegment(position, otherPoint4, otherPoint1, pool);
                }
                if (slot != null)
                {
                    slot.Primary = entity;
                    slot.Secondary = other;
                    return slot;
                }
            }
            else if (this.kind == ShapeKind.Rectangle && otherShape.kind == ShapeKind.Circle)
            {
                // Reuses the circle-rectangle branch with the roles swapped, then restores Primary
                // and Secondary and negates Offset so the direction is given from this entity's
                // side.
                ParticleSlot slot = otherShape.Collide(other, entity, pool);
                if (slot != null)
                {
                    slot.Primary = entity;
                    slot.Secondary = other;
                    slot.Offset = -slot.Offset;
                    return slot;
                }
            }
            return null;
        }

        /// <summary>
        /// Treats the point as the center of a circle, using this shape's radius field, inside this
        /// rectangle, so a slot is returned only when the point lies strictly inside; circles
        /// throw.
        /// </summary>
        public ParticleSlot CollideWithPoint(IEntity entity, Vector2 point, ParticlePool pool)
        {
            if (this.kind != ShapeKind.Rectangle)
            {
                throw new Exception("Can only be called on rectangles");
            }
            Vector2 point1 = Vector2.Transform(this.corner1, entity.TransformMatrix);
            Vector2 point2 = Vector2.Transform(this.corner2, entity.TransformMatrix);
            Vector2 point3 = Vector2.Transform(this.corner3, entity.TransformMatrix);
            Vector2 point4 = Vector2.Transform(this.corner4, entity.TransformMatrix);
            return this.CollideCircleInsideRectangle(point, point1, point2, point3, point4, this.GetHeight(), this.GetWidth(), pool);
        }

        /// <summary>
        /// The center is inside when its projections onto edge 1-2 and edge 2-3 both fall strictly
        /// between each edge's ends. This is tested without square roots by comparing dot products
        /// with squared lengths. Inside, the distance to each of the four sides is measured, the
        /// nearer side of each opposite pair gives a depth and a normal, and the shallower of the
        /// two pairs wins.
        /// </summary>
        private ParticleSlot CollideCircleInsideRectangle(Vector2 center, Vector2 first, Vector2 second, Vector2 third, Vector2 fourth, float rectangleHeight, float rectangleWidth, ParticlePool pool)
        {
            Vector2 fromFirst = center - first;
            Vector2 fromSecond = center - second;
            Vector2 firstEdge = second - first;
            Vector2 secondEdge = third - second;
            float alongFirst = Vector2.Dot(fromFirst, firstEdge);
            float firstLengthSquared = Vector2.Dot(firstEdge, firstEdge);
            float alongSecond = Vector2.Dot(secondEdge, fromSecond);
            float secondLengthSquared = Vector2.Dot(secondEdge, secondEdge);
            if ((double)alongFirst > 0.0 && (double)alongFirst < (double)firstLengthSquared && (double)alongSecond > 0.0 && (double)alongSecond < (double)secondLengthSquared)
            {
                secondEdge.Normalize();
                firstEdge.Normalize();
                // Distances from sides 1-2 and 2-3; the far distances come from the stored height
                // and width. Example: width 4, height 2, near 0.5 and side 1 give far 1.5 and
                // other side 3, so depth 0.5 along the corner-2-to-3 direction wins and Weight is
                // 0.5 plus the radius.
                float nearDistance = Vector2.Dot(fromFirst, secondEdge);
                float sideDistance = Vector2.Dot(fromSecond, -firstEdge);
                float farDistance = rectangleHeight - nearDistance;
                float otherSideDistance = rectangleWidth - sideDistance;
                // A distance of zero or less means the center sits on or beyond a side, so no
                // inside hit is reported.
                if ((double)nearDistance <= 0.0 || (double)sideDistance <= 0.0 || (double)farDistance <= 0.0 || (double)otherSideDistance <= 0.0)
                {
                    return null;
                }
                ParticleSlot slot = pool.Acquire();
                Vector2 firstNormal = secondEdge;
                Vector2 secondNormal = -firstEdge;
                float firstDepth = nearDistance;
                float secondDepth = sideDistance;
                // Each normal points from the nearer side of its pair into the rectangle.
                if ((double)farDistance < (double)nearDistance)
                {
                    firstDepth = farDistance;
                    firstNormal = -secondEdge;
                }
                if ((double)otherSideDistance < (double)sideDistance)
                {
                    secondDepth = otherSideDistance;
                    secondNormal = firstEdge;
                }
                // On a tie, the pair of sides 2-3 and 4-1 is used.
                if ((double)firstDepth < (double)secondDepth)
                {
                    slot.Weight = firstDepth + this.GetRadius();
                    slot.Offset = firstNormal;
                }
                else
                {
                    slot.Weight = secondDepth + this.GetRadius();
                    slot.Offset = secondNormal;
                }
                return slot;
            }
            return null;
        }

        /// <summary>
        /// Solves |start + t(end - start) - center|² = radius² as a quadratic in t; roots in [0, 1]
        /// are where the circle's boundary crosses the segment. A segment whose squared length is
        /// at most 1e-8, a miss (negative discriminant) and an exact tangent (zero discriminant)
        /// all return null.
        /// </summary>
        private ParticleSlot CollideCircleWithSegment(Vector2 center, Vector2 start, Vector2 end, ParticlePool pool)
        {
            float deltaX = end.X - start.X;
            float deltaY = end.Y - start.Y;
            Vector2 toStart = start - center;
            Vector2 toEnd = end - center;
            float quadraticA = deltaX * deltaX + deltaY * deltaY;
            float quadraticB = 2f * (deltaX * (start.X - center.X) + deltaY * (start.Y - center.Y));
            float quadraticC = (start.X - center.X) * (start.X - center.X) + (start.Y - center.Y) * (start.Y - center.Y) - this.GetRadius() * this.GetRadius();
            float discriminant = quadraticB * quadraticB - 4f * quadraticA * quadraticC;
            float epsilon = 1E-08f;
            if ((double)quadraticA <= (double)epsilon || (double)discriminant < 0.0)
            {
                return null;
            }
            if ((double)discriminant == 0.0)
            {
                return null;
            }
            float firstRoot = (float)((-quadraticB + Math.Sqrt((double)discriminant)) / (double)(2f * quadraticA));
            float secondRoot = (float)((-quadraticB - Math.Sqrt((double)discriminant)) / (double)(2f * quadraticA));
            bool firstOnSegment = 0f <= firstRoot && firstRoot <= 1f;
            bool secondOnSegment = 0f <= secondRoot && secondRoot <= 1f;
            Vector2 secondHit = new Vector2(start.X + secondRoot * deltaX, start.Y + secondRoot * deltaY);
            Vector2 firstHit = new Vector2(start.X + firstRoot * deltaX, start.Y + firstRoot * deltaY);
            ParticleSlot slot = pool.Acquire();
            float startDistance = toStart.Length();
            float endDistance = toEnd.Length();
            // Both crossings lie on the segment, so a chord of it is inside the circle. Offset
            // points from the center to the chord's midpoint, and Weight is how far that midpoint
            // lies inside the radius. Example: radius 1 with the chord 0.6 from the center gives
            // Weight 0.4.
            if (firstOnSegment & secondOnSegment)
            {
                slot.Offset = (firstHit + secondHit) / 2f - center;
                slot.Weight = this.GetRadius() - slot.Offset.Length();
                slot.Offset.Normalize();
            }
            else
            {
                // With exactly one crossing on the segment, one endpoint is inside the circle.
                if (!(firstOnSegment | secondOnSegment))
                {
                    return null;
                }
                Vector2 normal = new Vector2(-deltaY, deltaX);
                normal.Normalize();
                // normalDistance is the dot product of the unit normal (-dy, dx) with start -
                // center, which is the distance from the center to the segment's line. When it is
                // negative, the center lies on the side the normal points to, and null is
                // returned.
                float normalDistance = Vector2.Dot(normal, toStart);
                if (normalDistance < 0f)
                {
                    return null;
                }
                // projection is the dot product of the edge vector with center - start. Within [0,
                // |edge|²], the closest point of the line falls on the segment, so depth is
                // measured to the line; otherwise it is measured to the nearer endpoint.
                float projection = Vector2.Dot(new Vector2(deltaX, deltaY), -toStart);
                if (projection >= 0f && projection <= deltaX * deltaX + deltaY * deltaY)
                {
                    slot.Weight = this.GetRadius() - normalDistance;
                    slot.Offset = normal;
                }
                else
                {
                    if (startDistance < endDistance)
                    {
                        slot.Offset = toStart;
                    }
                    else
                    {
                        slot.Offset = toEnd;
                    }
                    slot.Weight = this.GetRadius() - slot.Offset.Length();
                }
                slot.Offset.Normalize();
            }
            return slot;
        }

        /// <summary>
        /// Separating-axis test over every edge normal of both polygons; each polygon is a vertex
        /// list in order around it, and the edge indices wrap with %. Both polygons are projected
        /// onto each axis, and intervals that are disjoint on any axis mean the polygons are apart,
        /// so null is returned. Otherwise the axis with the smallest overlap gives Weight, and
        /// Offset is that axis negated, with its sign set by which side of the edge the other
        /// polygon's vertices lie on.
        /// </summary>
        public ParticleSlot CollidePolygons(Vector2[] first, Vector2[] second, ParticlePool pool)
        {
            // Starts at float.MaxValue so the first finite overlap replaces it.
            float minOverlap = 3.40282347E+38f;
            float axisX = 0f;
            float axisY = 0f;
            int firstStart = 0;
            int secondStart = 0;
            int firstCount = first.Length;
            int secondCount = second.Length;
            int firstEnd = firstStart + firstCount;
            int secondEnd = secondStart + secondCount;
            for (int i = firstStart; i < firstEnd; i++)
            {
                float startX = first[i].X;
                float startY = first[i].Y;
                float endX = first[(i + 1) % firstCount].X;
                float endY = first[(i + 1) % firstCount].Y;
                // Left-hand normal (-dy, dx) of the edge, scaled to unit length so that overlaps
                // on different axes are measured on one scale.
                float normalX = startY - endY;
                float normalY = -(startX - endX);
                float length = (float)Math.Sqrt((double)(normalX * normalX + normalY * normalY));
                normalX /= length;
                normalY /= length;
                float firstMin = normalX * first[0].X + normalY * first[0].Y;
                float firstMax = firstMin;
                for (int j = firstStart; j < firstEnd; j++)
                {
                    float projection = normalX * first[j].X + normalY * first[j].Y;
                    if ((double)projection < (double)firstMin)
                    {
                        firstMin = projection;
                    }
                    else if ((double)projection > (double)firstMax)
                    {
                        firstMax = projection;
                    }
                }
                int side = 0;
                float secondMin = normalX * second[0].X + normalY * second[0].Y;
                float secondMax = secondMin;
                for (int k = secondStart; k < secondEnd; k++)
                {
                    // Subtracts the orientation sign of each vertex of the second polygon relative
                    // to this edge; the sign of the total shows which side most of them lie on and
                    // sets the direction of the chosen axis.
                    side -= Shape.Orientation(startX, startY, endX, endY, second[k].X, second[k].Y);
                    float projection = normalX * second[k].X + normalY * second[k].Y;
                    if ((double)projection < (double)secondMin)
                    {
                        secondMin = projection;
                    }
                    else if ((double)projection > (double)secondMax)
                    {
                        secondMax = projection;
                    }
                }
                // The intervals overlap when second's minimum falls inside first's interval or
                // first's minimum falls inside second's; they are disjoint only when both checks
                // fail. Example: [0, 2] and [1, 3] overlap by min(2, 3) - max(0, 1) = 1, and
                // intervals that only touch give overlap 0, which is still a contact.
                if ((double)firstMin > (double)secondMin || (double)firstMax < (double)secondMin)
                {
                    if ((double)secondMin > (double)firstMin || (double)secondMax < (double)firstMin)
                    {
                        return null;
                    }
                }
                float overlap = Math.Min(firstMax, secondMax) - Math.Max(firstMin, secondMin);
                // When one interval contains the other, the smaller gap between their ends is
                // added, so the depth covers pushing the inner one fully out. Example: [0, 4]
                // around [1, 2] gives 1 + min(1, 2) = 2.
                if ((double)firstMin < (double)secondMin && (double)firstMax > (double)secondMax || (double)secondMin < (double)firstMin && (double)secondMax > (double)firstMax)
                {
                    float minGap = Math.Abs(firstMin - secondMin);
                    float maxGap = Math.Abs(firstMax - secondMax);
                    if ((double)minGap < (double)maxGap)
                    {
                        overlap += minGap;
                    }
                    else
                    {
                        overlap += maxGap;
                    }
                }
                if ((double)overlap < (double)minOverlap)
                {
                    minOverlap = overlap;
                    // A zero side total keeps the normal as computed.
                    axisX = (side >= 0) ? normalX : (-normalX);
                    axisY = (side >= 0) ? normalY : (-normalY);
                }
            }
            // Same pass over the second polygon's edges, with the side total taken from the first
            // polygon's vertices and the sign test reversed.
            for (int edge = secondStart; edge < secondEnd; edge++)
            {
                float startX = second[edge].X;
                float startY = second[edge].Y;
                float endX = second[(edge + 1) % secondCount].X;
                float endY = second[(edge + 1) % secondCount].Y;
                float normalX = startY - endY;
                float normalY = -(startX - endX);
                float length = (float)Math.Sqrt((double)(normalX * normalX + normalY * normalY));
                normalX /= length;
                normalY /= length;
                int side = 0;
                float firstMin = normalX * first[0].X + normalY * first[0].Y;
                float firstMax = firstMin;
                for (int m = firstStart; m < firstEnd; m++)
                {
                    float projection = normalX * first[m].X + normalY * first[m].Y;
                    side -= Shape.Orientation(startX, startY, endX, endY, first[m].X, first[m].Y);
                    if ((double)projection < (double)firstMin)
                    {
                        firstMin = projection;
                    }
                    else if ((double)projection > (double)firstMax)
                    {
                        firstMax = projection;
                    }
                }
                float secondMin = normalX * second[0].X + normalY * second[0].Y;
                float secondMax = secondMin;
                for (int n = secondStart; n < secondEnd; n++)
                {
                    float projection = normalX * second[n].X + normalY * second[n].Y;
                    if ((double)projection < (double)secondMin)
                    {
                        secondMin = projection;
                    }
                    else if ((double)projection > (double)secondMax)
                    {
                        secondMax = projection;
                    }
                }
                if ((double)firstMin > (double)secondMin || (double)firstMax < (double)secondMin)
                {
                    if ((double)secondMin > (double)firstMin || (double)secondMax < (double)firstMin)
                    {
                        return null;
                    }
                }
                float overlap = Math.Min(firstMax, secondMax) - Math.Max(firstMin, secondMin);
                if ((double)firstMin < (double)secondMin && (double)firstMax > (double)secondMax || (double)secondMin < (double)firstMin && (double)secondMax > (double)firstMax)
                {
                    float minGap = Math.Abs(firstMin - secondMin);
                    float maxGap = Math.Abs(firstMax - secondMax);
                    if ((double)minGap < (double)maxGap)
                    {
                        overlap += minGap;
                    }
                    else
                    {
                        overlap += maxGap;
                    }
                }
                if ((double)overlap < (double)minOverlap)
                {
                    minOverlap = overlap;
                    axisX = (side < 0) ? normalX : (-normalX);
                    axisY = (side < 0) ? normalY : (-normalY);
                }
            }
            // Reached only when no axis separated the polygons.
            ParticleSlot slot = pool.Acquire();
            slot.Offset = new Vector2(-axisX, -axisY);
            slot.Weight = minOverlap;
            return slot;
        }

        /// <summary>
        /// Sign of the 2D cross product of (first - origin) and (second - origin): 1 or -1
        /// depending on the turn direction, and 0 when the three points are collinear. The float
        /// overload uses the same formula.
        /// </summary>
        public static int Orientation(Vector2 origin, Vector2 first, Vector2 second)
        {
            return Math.Sign((first.X - origin.X) * (second.Y - origin.Y) - (first.Y - origin.Y) * (second.X - origin.X));
        }

        public static int Orientation(float originX, float originY, float firstX, float firstY, float secondX, float secondY)
        {
            return Math.Sign((firstX - originX) * (secondY - originY) - (firstY - originY) * (secondX - originX));
        }

        /// <summary>
        /// Twice the signed area of the triangle; it is positive when the points run
        /// counterclockwise in standard axes.
        /// </summary>
        private float SignedArea(Vector2 first, Vector2 second, Vector2 third)
        {
            return first.X * (second.Y - third.Y) + second.X * (third.Y - first.Y) + third.X * (first.Y - second.Y);
        }

        /// <summary>
        /// Swaps second and third when the area is negative, so the edge tests in IntersectsSector
        /// can assume one winding; collinear points are left as they are.
        /// </summary>
        private void EnsureCounterClockwise(Vector2 first, ref Vector2 second, ref Vector2 third)
        {
            if ((double)this.SignedArea(first, second, third) < 0.0)
            {
                Vector2 swap = third;
                third = second;
                second = swap;
            }
        }

        /// <summary>
        /// float.Epsilon is the smallest positive float, so this is in effect area &lt;= 0:
        /// collinear and clockwise points both count.
        /// </summary>
        private bool IsNotCounterClockwise(Vector2 first, Vector2 second, Vector2 third)
        {
            return this.SignedArea(first, second, third) <= float.Epsilon;
        }

        /// <summary>
        /// Tests the local, untransformed corners against a triangle that approximates the cone:
        /// apex at origin, reach range and half-width range*tan(halfAngle). direction is assumed to
        /// be a unit vector. The rectangle is split into the triangles (1,2,3) and (1,3,4), and the
        /// result is true if the cone overlaps either of them.
        /// </summary>
        public bool IntersectsSector(Vector2 origin, Vector2 direction, float halfAngle, float range)
        {
            // Example: range 10 and halfAngle π/4 give halfSpread 10, so the cone triangle's far
            // corners lie at 10·direction plus or minus 10 along the perpendicular.
            float halfSpread = range * (float)Math.Tan((double)halfAngle);
            Vector2 side = new Vector2(direction.Y, -direction.X);
            Vector2 leftPoint = range * direction - side * halfSpread;
            Vector2 rightPoint = range * direction + side * halfSpread;
            // Corners are taken relative to origin so the apex of the cone sits at zero.
            Vector2 firstPoint = this.corner1 - origin;
            Vector2 secondPoint = this.corner2 - origin;
            Vector2 thirdPoint = this.corner3 - origin;
            this.EnsureCounterClockwise(firstPoint, ref secondPoint, ref thirdPoint);
            this.EnsureCounterClockwise(Vector2.Zero, ref leftPoint, ref rightPoint);
            Shape.Triangle shapeTriangle = new Shape.Triangle(firstPoint, secondPoint, thirdPoint);
            Shape.Triangle sectorTriangle = new Shape.Triangle(Vector2.Zero, leftPoint, rightPoint);
            // Two triangles are separated when all three vertices of one lie on or outside one
            // edge of the other; touching counts as separated because IsNotCounterClockwise
            // includes zero. The first pass tests triangle (1,2,3) and the second tests (1,3,4);
            // two separated passes give false.
            int pass = 0;
            while (true)
            {
                bool separated = false;
                for (int i = 0; i < 3; i++)
                {
                    int next = (i + 1) % 3;
                    if (this.IsNotCounterClockwise(shapeTriangle.GetVertex(i), shapeTriangle.GetVertex(next), sectorTriangle.GetVertex(0)) && this.IsNotCounterClockwise(shapeTriangle.GetVertex(i), shapeTriangle.GetVertex(next), sectorTriangle.GetVertex(1)) && this.IsNotCounterClockwise(shapeTriangle.GetVertex(i), shapeTriangle.GetVertex(next), sectorTriangle.GetVertex(2)))
                    {
                        separated = true;
                    }
                }
                for (int j = 0; j < 3; j++)
                {
                    int next = (j + 1) % 3;
                    if (this.IsNotCounterClockwise(sectorTriangle.GetVertex(j), sectorTriangle.GetVertex(next), shapeTriangle.GetVertex(0)) && this.IsNotCounterClockwise(sectorTriangle.GetVertex(j), sectorTriangle.GetVertex(next), shapeTriangle.GetVertex(1)) && this.IsNotCounterClockwise(sectorTriangle.GetVertex(j), sectorTriangle.GetVertex(next), shapeTriangle.GetVertex(2)))
                    {
                        separated = true;
                    }
                }
                if (!separated)
                {
                    return true;
                }
                pass++;
                firstPoint = this.corner1 - origin;
                secondPoint = this.corner3 - origin;
                thirdPoint = this.corner4 - origin;
                this.EnsureCounterClockwise(firstPoint, ref secondPoint, ref thirdPoint);
                shapeTriangle = new Shape.Triangle(firstPoint, secondPoint, thirdPoint);
                if (pass >= 2)
                {
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Layout: one kind byte, then either the radius or the eight corner coordinates. Width,
        /// height and boundingRadius are not written; Read works them out from what it reads.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write((byte)this.kind);
            ShapeKind currentKind = this.kind;
            if (currentKind != ShapeKind.Rectangle)
            {
                if (currentKind == ShapeKind.Circle)
                {
                    NetSerializers.WriteFloatBits(writer, this.GetRadius());
                }
            }
            else
            {
                NetSerializers.WriteFloatBits(writer, this.corner1.X);
                NetSerializers.WriteFloatBits(writer, this.corner1.Y);
                NetSerializers.WriteFloatBits(writer, this.corner2.X);
                NetSerializers.WriteFloatBits(writer, this.corner2.Y);
                NetSerializers.WriteFloatBits(writer, this.corner3.X);
                NetSerializers.WriteFloatBits(writer, this.corner3.Y);
                NetSerializers.WriteFloatBits(writer, this.corner4.X);
                NetSerializers.WriteFloatBits(writer, this.corner4.Y);
            }
        }

        /// <summary>
        /// Width, height and bounding radius are rebuilt from the corner distances |1-2|, |2-3| and
        /// half the diagonal |1-3|; for a rectangle that half-diagonal equals the one InitRectangle
        /// computes.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            // A kind byte that is neither Rectangle nor Circle is stored as it is, and nothing
            // more is read.
            this.kind = (ShapeKind)reader.ReadByte();
            ShapeKind currentKind = this.kind;
            if (currentKind != ShapeKind.Rectangle)
            {
                if (currentKind == ShapeKind.Circle)
                {
                    // SetCircle also restores the bounding radius.
                    this.SetCircle(reader.ReadSingle());
                }
            }
            else
            {
                this.corner1 = default(Vector2);
                this.corner2 = default(Vector2);
                this.corner3 = default(Vector2);
                this.corner4 = default(Vector2);
                this.corner1.X = reader.ReadSingle();
                this.corner1.Y = reader.ReadSingle();
                this.corner2.X = reader.ReadSingle();
                this.corner2.Y = reader.ReadSingle();
                this.corner3.X = reader.ReadSingle();
                this.corner3.Y = reader.ReadSingle();
                this.corner4.X = reader.ReadSingle();
                this.corner4.Y = reader.ReadSingle();
                this.SetWidth(Vector2.Distance(this.corner1, this.corner2));
                this.SetHeight(Vector2.Distance(this.corner2, this.corner3));
                this.boundingRadius = Vector2.Distance(this.corner1, this.corner3) / 2f;
            }
        }

        /// <summary>
        /// X extent of the bounding circle around position; Y and Z are ignored. Example: X 10 with
        /// a bounding radius of 1.118 gives 8.882 to 11.118.
        /// </summary>
        public float GetMinExtent(Vector3 position)
        {
            return position.X - this.boundingRadius;
        }

        public float GetMaxExtent(Vector3 position)
        {
            return position.X + this.boundingRadius;
        }

        [DefaultMember("Item")]
        private struct Triangle
        {
            public Triangle(Vector2 first, Vector2 second, Vector2 third)
            {
                this.first = first;
                this.second = second;
                this.third = third;
            }

            /// <summary>
            /// Returns one of the three vertices; an index outside 0 to 2 throws.
            /// </summary>
            public Vector2 GetVertex(int index)
            {
                switch (index)
                {
                    case 0:
                        return this.first;
                    case 1:
                        return this.second;
                    case 2:
                        return this.third;
                    default:
                        throw new Exception();
                }
            }

            private Vector2 first;
            private Vector2 second;
            private Vector2 third;
        }
    }
}
