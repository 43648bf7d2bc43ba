// Type: Scorched.World.TerraformerSettings
using Scorched;
using Scorched.Conf;
using System;

namespace Scorched.World
{
    /// <summary>
    /// Holds the parameters for generating terrain: min/max ranges for the main hills, a second set
    /// of ranges prefixed "dissort", and a Random built from a stored seed so that a run can be
    /// repeated from Seed.
    /// </summary>
    public class TerraformerSettings
    {
        private int seed;
        /// <summary>
        /// Rebuilt whenever the seed changes, so the same seed always yields the same number
        /// sequence.
        /// </summary>
        private Random random;

        private string terrainTypeName;
        
        private int numberOfHills;
        private int maxHeight;
        private int minHeight;
        private int maxRadius;
        private int minRadius;
        private double maxPointyness;
        private double minPointyness;
        private double maxSteepness;
        private double minSteepness;

        private int dissortNumberOfHills;
        private int dissortMaxHeight;
        private int dissortMinHeight;
        private int dissortMaxRadius;
        private int dissortMinRadius;
        private double dissortMaxPointyness;
        private double dissortMinPointyness;
        private double dissortMaxSteepness;
        private double dissortMinSteepness;

        public TerraformerSettings()
        {
            LoadDefault();
        }

        private void LoadDefault()
        {
            // Draws a seed from an unseeded Random. The upper bound of Next is exclusive, so the
            // seed is never Int32.MaxValue.
            this.seed = new Random().Next(Int32.MinValue, Int32.MaxValue);
            this.random = new Random(seed);

            this.terrainTypeName = "Random";
            // Assigns through the property setters, so the steepness and pointyness values from
            // Configuration are range-checked, and an out-of-range one makes the constructor
            // throw.
            this.NumberOfHills = Configuration.TerraformerPreferedNumberOfHills;
            this.MaxHeight = Configuration.TerraformerPreferedMaxHeight;
            this.MinHeight = Configuration.TerraformerPreferedMinHeight;
            this.MaxRadius = Configuration.TerraformerPreferedMaxRadius;
            this.MinRadius = Configuration.TerraformerPreferedMinRadius;
            this.MaxSteepness = Configuration.TerraformerPreferedMaxSteepness;
            this.MinSteepness = Configuration.TerraformerPreferedMinSteepness;
            this.MaxPointyness = Configuration.TerraformerPreferedMaxPointyness;
            this.MinPointyness = Configuration.TerraformerPreferedMinPointyness;
            // The dissort defaults describe 2000 small hills: height 3–6, radius 8–20, steepness
            // 1, and pointyness at the lowest accepted value.
            this.DissortNumberOfHills = 2000;
            this.DissortMaxHeight = 6;
            this.DissortMinHeight = 3;
            this.DissortMaxRadius = 20;
            this.DissortMinRadius = 8;
            this.DissortMaxSteepness = 1;
            this.DissortMinSteepness = 1;
            this.DissortMaxPointyness = 0.0000001;
            this.DissortMinPointyness = 0.0000001;         
        }
        
        /// <summary>
        /// Replaces the Random object itself; a reference obtained earlier from Random keeps
        /// producing the old sequence.
        /// </summary>
        public void SeedRandom(int seed)
        {
            this.seed = seed;
            this.random = new Random(this.seed);
        }

        public int Seed { get { return seed; } }
        public Random Random { get { return random; } }

        public String TerrainTypeName { get { return terrainTypeName; } set { terrainTypeName = value; } }
        /// <summary>
        /// These setters do no validation, and no setter checks that a min is at or below its max.
        /// </summary>
        public int NumberOfHills { get { return numberOfHills; } set { numberOfHills = value; } }
        public int MaxHeight { get { return maxHeight; } set { maxHeight = value; } }
        public int MinHeight { get { return minHeight; } set { minHeight = value; } }
        public int MaxRadius { get { return maxRadius; } set { maxRadius = value; } }
        public int MinRadius { get { return minRadius; } set { minRadius = value; } }
        public double MinPointyness
        {
            get { return minPointyness; }
            set
            {
                // Accepts 0.0000001 to 0.001 inclusive. On failure it throws a plain Exception and
                // leaves the old value in place.
                if (value < 0.0000001 || value > 0.001)
                {
                    throw new Exception("Pointyness out of range. Should be between 0.0000001 and 0.001");
                }
                minPointyness = value;
            }
        }
        public double MaxPointyness
        {
            get { return maxPointyness; }
            set
            {
                // Unlike MinPointyness, this compares in single precision, so values within float
                // rounding of a bound are treated as equal to it.
                if ((float)value < 0.0000001f || (float)value > 0.001f)
                {
                    throw new Exception("Pointyness out of range. Should be between 0.0000001 and 0.001");
                }
                maxPointyness = value;
            }
        }
        public double MinSteepness
        {
            get { return minSteepness; }
            set
            {
                // Steepness is accepted from 1.0 to 4.0 inclusive, compared in single precision.
                if ((float)value < 1 || (float)value > 4)
                {
                    throw new Exception("Steepness out of range. Should be between 1.0 and 4.0");
                }
                minSteepness = value;
            }
        }
        public double MaxSteepness
        {
            get { return maxSteepness; }
            set
            {
                if ((float)value < 1 || (float)value > 4)
                {
                    throw new Exception("Steepness out of range. Should be between 1.0 and 4.0");
                }
                maxSteepness = value;
            }
        }

        /// <summary>
        /// No range checks on the dissort counts, heights or radii.
        /// </summary>
        public int DissortNumberOfHills { get { return dissortNumberOfHills; } set { dissortNumberOfHills = value; } }
        public int DissortMaxHeight { get { return dissortMaxHeight; } set { dissortMaxHeight = value; } }
        public int DissortMinHeight { get { return dissortMinHeight; } set { dissortMinHeight = value; } }
        public int DissortMaxRadius { get { return dissortMaxRadius; } set { dissortMaxRadius = value; } }
        public int DissortMinRadius { get { return dissortMinRadius; } set { dissortMinRadius = value; } }
        public double DissortMinPointyness
        {
            get { return dissortMinPointyness; }
            set
            {
                // Same inclusive range as MinPointyness, compared in double precision.
                if (value < 0.0000001 || value > 0.001)
                {
                    throw new Exception("Pointyness out of range. Should be between 0.0000001 and 0.001");
                }
                dissortMinPointyness = value;
            }
        }
        public double DissortMaxPointyness
        {
            get { return dissortMaxPointyness; }
            set
            {
                if (value < 0.0000001 || value > 0.001)
                {
                    throw new Exception("Pointyness out of range. Should be between 0.0000001 and 0.001");
                }
                dissortMaxPointyness = value;
            }
        }
        public double DissortMinSteepness
        {
            get { return dissortMinSteepness; }
            set
            {
                // Dissort steepness uses the same 1.0–4.0 inclusive range, compared in double
                // precision.
                if (value < 1 || value > 4)
                {
                    throw new Exception("Steepness out of range. Should be between 1.0 and 4.0");
                }
                dissortMinSteepness = value;
            }
        }
        public double DissortMaxSteepness
        {
            get { return dissortMaxSteepness; }
            set
            {
                if (value < 1 || value > 4)
                {
                    throw new Exception("Steepness out of range. Should be between 1.0 and 4.0");
                }
                dissortMaxSteepness = value;
            }
        }
    }
}
