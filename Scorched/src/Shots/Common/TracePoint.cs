/*
 * Holds one point of a shot's trail: where it is, its color and how long it lasts, each settable
 * after construction.
 */
using System;
using Microsoft.Xna.Framework;

namespace Scorched.Shots.Common
{
    public class TracePoint
    {
        public Vector3 Point { get; set; }
        public TimeSpan LifeTime { get; set; }
        public Color Color { get; set; }

        public TracePoint(Vector3 point, Color color, TimeSpan lifeTime)
        {
            Point = point;
            Color = color;
            LifeTime = lifeTime;
        }
    }
}
