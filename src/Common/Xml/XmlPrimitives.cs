/*
 * Data that the shape parser fills: a base with offset and angle, and box and circle subclasses
 * that add size and radius.
 */
namespace BelnoFen.SpaceRPG.Common.Xml.XmlDataObjects.XmlPrimitives
{
    public class XmlVector2
    {
        /// <summary>
        /// Nullable, though ParseVector sets both.
        /// </summary>
        public float? X { get; set; }
        public float? Y { get; set; }
    }

    public abstract class XmlPhysicsBaseShape
    {
        public XmlVector2 Offset { get; set; }

        // Degrees.
        public float Angle { get; set; }
    }

    public class XmlPhysicsShapeBox : XmlPhysicsBaseShape
    {
        public XmlVector2 Size { get; set; }
    }

    public class XmlPhysicsShapeCircle : XmlPhysicsBaseShape
    {
        public float Radius { get; set; }
    }
}
