/*
 * Polygon physics shape; the parser fills Points from the points element, in the order they are
 * written.
 */
using BelnoFen.SpaceRPG.Common.Xml.XmlDataObjects.XmlPrimitives;

namespace Assets.Scripts
{
    public class XmlPhysicsShapePolygon : XmlPhysicsBaseShape
    {
        public XmlVector2[] Points { get; set; }
    }
}
