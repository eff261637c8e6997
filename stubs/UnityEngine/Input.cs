// Stand-in for the engine's input (UnityEngine.Input, Touch, Gyroscope): no device; the driver sets the touches of the coming frames.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public float updateInterval { get; set; } = 0.0167f;
        public Quaternion attitude => Quaternion.identity;
        public Vector3 gravity => new Vector3(0, -1, 0);
        public Vector3 rotationRate => Vector3.zero;
        public Vector3 rotationRateUnbiased => Vector3.zero;
        public Vector3 userAcceleration => Vector3.zero;
    }

    public static class Input
    {
        private static readonly Gyroscope gyroscope = new Gyroscope();
        private static Touch[] current = new Touch[0];
        public static Gyroscope gyro => gyroscope;
        public static int touchCount => current.Length;
        public static Touch[] touches => (Touch[])current.Clone();
        public static Touch GetTouch(int index) => current[index];

        /// <summary>Driver: the touches the game sees from now on (an empty array lifts every finger).</summary>
        public static void SetTouches(params Touch[] touches) { current = touches ?? new Touch[0]; }
    }
}
