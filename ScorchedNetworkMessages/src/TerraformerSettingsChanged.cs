/*
 * Carries the full set of terrain-generation settings: a seed, a terrain type name, and two
 * parallel groups of hill parameters, the base group and a Dissort group. Counts, heights and
 * radii travel as 32-bit integers, and pointyness and steepness travel as 64-bit doubles. The
 * reading constructor and ToNetOutgoingMessage list the same twenty fields in the same order after
 * the MessageBase header.
 */
using Lidgren.Network;

namespace ScorchedNetworkMessages {
    public class TerraformerSettingsChanged : MessageBase {
        public int RandomSeed;
        public string TerrainTypeName;

        /// <summary>
        /// These are the base hill parameters; each range is a Max/Min pair, with Max written
        /// before Min.
        /// </summary>
        public int NumberOfHills;
        public int MaxHeight;
        public int MinHeight;
        public int MaxRadius;
        public int MinRadius;
        public double MaxPointyness;
        public double MinPointyness;
        public double MaxSteepness;
        public double MinSteepness;
        /// <summary>
        /// The Dissort group mirrors the base group field for field and follows it on the wire.
        /// </summary>
        public int DissortNumberOfHills;
        public int DissortMaxHeight;
        public int DissortMinHeight;
        public int DissortMaxRadius;
        public int DissortMinRadius;
        public double DissortMaxPointyness;
        public double DissortMinPointyness;
        public double DissortMaxSteepness;
        public double DissortMinSteepness;

        public TerraformerSettingsChanged() : base(MessageType.TerraformerSettingsChanged) {
        }

        public TerraformerSettingsChanged(NetIncomingMessage message) : base(message) {
            RandomSeed = message.ReadInt32();
            TerrainTypeName = message.ReadString();

            // The base group starts right after the name: five ints, then four doubles.
            NumberOfHills = message.ReadInt32();
            MaxHeight = message.ReadInt32();
            MinHeight = message.ReadInt32();
            MaxRadius = message.ReadInt32();
            MinRadius = message.ReadInt32();
            MaxPointyness = message.ReadDouble();
            MinPointyness = message.ReadDouble();
            MaxSteepness = message.ReadDouble();
            MinSteepness = message.ReadDouble();

            // The Dissort group uses the same five-int, four-double layout; reading an int where a
            // double was written would misalign every following field.
            DissortNumberOfHills = message.ReadInt32();
            DissortMaxHeight = message.ReadInt32();
            DissortMinHeight = message.ReadInt32();
            DissortMaxRadius = message.ReadInt32();
            DissortMinRadius = message.ReadInt32();
            DissortMaxPointyness = message.ReadDouble();
            DissortMinPointyness = message.ReadDouble();
            DissortMaxSteepness = message.ReadDouble();
            DissortMinSteepness = message.ReadDouble();
        }

        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            // Adding a field means inserting its write and its read at the same position, and the
            // int versus double type must also match.
            message.Write(RandomSeed);
            message.Write(TerrainTypeName);
            message.Write(NumberOfHills);
            message.Write(MaxHeight);
            message.Write(MinHeight);
            message.Write(MaxRadius);
            message.Write(MinRadius);
            message.Write(MaxPointyness);
            message.Write(MinPointyness);
            message.Write(MaxSteepness);
            message.Write(MinSteepness);
            message.Write(DissortNumberOfHills);
            message.Write(DissortMaxHeight);
            message.Write(DissortMinHeight);
            message.Write(DissortMaxRadius);
            message.Write(DissortMinRadius);
            message.Write(DissortMaxPointyness);
            message.Write(DissortMinPointyness);
            message.Write(DissortMaxSteepness);
            message.Write(DissortMinSteepness);
            return message;
        }
    }
}
