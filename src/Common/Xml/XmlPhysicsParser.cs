/*
 * Builds one physics shape from its XML element: the type element chooses box, circle or polygon
 * and the matching child element fills it, then the offset and angle that all shapes share are
 * set. Numbers parse with the invariant culture, so the decimal mark is a dot on any machine.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Assets.Scripts;
using BelnoFen.SpaceRPG.Common.Xml.XmlDataObjects.XmlPrimitives;

namespace BelnoFen.SpaceRPG.Common.Xml.Parsers
{
    public static class XmlPhysicsParser
    {
        // One <shape>: its <type> (box, circle or polygon), <offset>x;y</offset>, <angle>, and <size>x;y</size>,
        // <radius> or <points>x;y x;y ...</points> by type.
        public static XmlPhysicsBaseShape ParseShape(XElement xShape)
        {
            XmlPhysicsBaseShape shape;
            var type = xShape.Element("type").Value;
            switch (type)
            {
                case "box":
                    shape = new XmlPhysicsShapeBox {Size = ParseVector(xShape.Element("size").Value)};
                    break;
                case "circle":
                    shape = new XmlPhysicsShapeCircle {Radius = ParseFloat(xShape.Element("radius").Value)};
                    break;
                case "polygon":
                    // Points are split on any run of whitespace, newlines included: "0;0 1;0  0;1"
                    // gives three points in that order.
                    var points = xShape.Element("points").Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    shape = new XmlPhysicsShapePolygon {Points = points.Select(ParseVector).ToArray()};
                    break;
                default:
                    throw new FormatException("Unknown shape type: " + type);
            }
            shape.Offset = ParseVector(xShape.Element("offset").Value);
            shape.Angle = ParseFloat(xShape.Element("angle").Value);
            return shape;
        }

        static XmlVector2 ParseVector(string text)
        {
            // "1.5;-2" gives X 1.5 and Y -2; a part past the second is ignored.
            var parts = text.Split(';');
            return new XmlVector2 {X = ParseFloat(parts[0]), Y = ParseFloat(parts[1])};
        }

        static float ParseFloat(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
