using UnityEngine;

namespace Assets.ToolPhysicsAdjuster
{
    // The points of a polygon shape's object, as its description writes them.
    public class PolyUserData : MonoBehaviour
    {
        public string Points;
    }
}
