using UnityEngine;

namespace Assets.ToolPhysicsAdjuster
{
    // The pivot gizmo: its axis handles, the children XAxis, YAxis and ZAxis, are Size long.
    public class PivotBehavior : MonoBehaviour
    {
        public float Size = 1f;

        void Update()
        {
            PlaceHandle("XAxis", Vector3.right);
            PlaceHandle("YAxis", Vector3.up);
            PlaceHandle("ZAxis", Vector3.forward);
        }

        void PlaceHandle(string handleName, Vector3 axis)
        {
            var handle = transform.Find(handleName);
            handle.localPosition = axis * (Size / 2);
            handle.localScale = Vector3.one * (Size / 20) + axis * (Size * 0.95f);
        }
    }
}
