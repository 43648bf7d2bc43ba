/*
 * Keeps a shot's trail as a list of timed points and builds two vertex strips from them, one
 * spread vertically and one horizontally around each point. AddPoint appends one point and two
 * vertices to each strip, so vertices 2i and 2i+1 of both strips belong to point i. Update ages
 * every point and drops expired points together with their vertex pairs. The Get methods copy the
 * strips and fade each point's alpha by its remaining life.
 */
#region Directives
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Scorched.Conf;
#endregion

namespace Scorched.Shots.Common
{
    public class Trace
    {
        #region Fields
        private TimeSpan tracePointLifeTime;
        private List<TracePoint> points;
        private List<VertexPositionColor> horizontal;
        private List<VertexPositionColor> vertical;
        /// <summary>
        /// Both offsets are half the configured tracer width, so each pair of vertices spans the
        /// full width around its point; the horizontal offset runs along both X and Z.
        /// </summary>
        private Vector3 offsetVertical;
        private Vector3 offsetHorizontal;
        #endregion

        #region Constructor
        public Trace(TimeSpan tracePointLifeTime)
        {
            this.tracePointLifeTime = tracePointLifeTime;
            this.points = new List<TracePoint>();
            this.horizontal = new List<VertexPositionColor>();
            this.vertical = new List<VertexPositionColor>();
            offsetVertical = new Vector3(0f, Configuration.TracerWidth / 2, 0);
            offsetHorizontal = new Vector3(Configuration.TracerWidth / 2, 0, Configuration.TracerWidth / 2);
        }
        #endregion

        #region AddPoint
        public void AddPoint(TracePoint tracePoint)
        {
            this.points.Add(tracePoint);

            this.vertical.Add(new VertexPositionColor(tracePoint.Point + offsetVertical, tracePoint.Color));
            this.vertical.Add(new VertexPositionColor(tracePoint.Point - offsetVertical, tracePoint.Color));

            this.horizontal.Add(new VertexPositionColor(tracePoint.Point + offsetHorizontal, tracePoint.Color));
            this.horizontal.Add(new VertexPositionColor(tracePoint.Point - offsetHorizontal, tracePoint.Color));
        }
        #endregion

        #region Update
        public void Update(TimeSpan timeElapsed)
        {
            // Expired entries are only collected inside the loop and removed after it, because
            // removing while indexing would shift later points and break the i to 2i pairing
            // during the scan.
            List<TracePoint> pointsToRemove = new List<TracePoint>();
            List<VertexPositionColor> verticalToRemove = new List<VertexPositionColor>();
            List<VertexPositionColor> horizontalToRemove = new List<VertexPositionColor>();

            for (int i = 0; i < this.points.Count; i++)
            {
                // This assignment through the list indexer compiles only because TracePoint is a
                // class, so the change lands on the stored point.
                this.points[i].LifeTime -= timeElapsed;

                if (this.points[i].LifeTime <= TimeSpan.Zero)
                {
                    pointsToRemove.Add(points[i]);
                    verticalToRemove.Add(vertical[i * 2]);
                    verticalToRemove.Add(vertical[i * 2 + 1]);
                    horizontalToRemove.Add(horizontal[i * 2]);
                    horizontalToRemove.Add(horizontal[i * 2 + 1]);
                }
            }

            foreach (TracePoint p in pointsToRemove) this.points.Remove(p);
            foreach (VertexPositionColor p in verticalToRemove) this.vertical.Remove(p);
            foreach (VertexPositionColor p in horizontalToRemove) this.horizontal.Remove(p);
        }
        #endregion

        #region GetLines
        /// <summary>
        /// Gibt die Schussverlaufsbahn als Höhenkreuz zurück
        /// </summary>
        public VertexPositionColor[] GetVerticalLine()
        {
            VertexPositionColor[] result = this.vertical.ToArray();

            for (int i = 0; i < this.points.Count; i++)
            {
                if (this.points[i].Color != Configuration.TracerUndergroundColor)
                {
                    // Alpha is 255 times remaining life divided by full life: with a 2 s lifetime
                    // and 0.5 s left, 255 × 0.25 = 63.75, which is truncated to 63. Points with
                    // the underground colour keep their alpha.
                    result[i * 2].Color.A = (byte)(255f * this.points[i].LifeTime.Ticks / this.tracePointLifeTime.Ticks);
                    result[i * 2 + 1].Color.A = (byte)(255f * this.points[i].LifeTime.Ticks / this.tracePointLifeTime.Ticks);
                }
            }

            return result;
        }

        /// <summary>
        /// Works like GetVerticalLine but fades a copy of the horizontal strip, using the same
        /// vertex pairing.
        /// </summary>
        public VertexPositionColor[] GetHorizontalLine()
        {
            VertexPositionColor[] result = this.horizontal.ToArray();

            for (int i = 0; i < this.points.Count; i++)
            {
                if (this.points[i].Color != Configuration.TracerUndergroundColor)
                {
                    result[i * 2].Color.A = (byte)(255f * points[i].LifeTime.Ticks / this.tracePointLifeTime.Ticks);
                    result[i * 2 + 1].Color.A = (byte)(255f * points[i].LifeTime.Ticks / this.tracePointLifeTime.Ticks);
                }
            }
            return result;
        }
        #endregion

        #region Get Trace for radar
        /// <summary>
        /// Returns the first and last trail points as radar coordinates, X paired with negated Z;
        /// with two or fewer points both ends are Vector2.Zero.
        /// </summary>
        public KeyValuePair<Vector2, Vector2> GetTraceForRadar()
        {
            KeyValuePair<Vector2, Vector2> trace = new KeyValuePair<Vector2, Vector2>(Vector2.Zero, Vector2.Zero);

            if (points.Count > 2)
            {
                trace = new KeyValuePair<Vector2, Vector2>(
                    new Vector2(points[0].Point.X, -1f * points[0].Point.Z),
                    new Vector2(points[points.Count - 1].Point.X, -1f * points[points.Count - 1].Point.Z));
            }

            return trace;
        }
        #endregion
    }
}
