/*
 * Object table settings for the count statistics table. The lists of offered statistic tags come
 * from ObjectTableContents, and the list of position tags shrinks when the procedure has no
 * tissue.
 */
using System;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Views
{
    [MangoSerializationAttribute(SerializeAs = "ObjectCountingTableViewSettings")]
    public class ObjectCountingTableViewSettings: ObjectTableViewSettings, IMangoSerializable
    {
        public ObjectCountingTableViewSettings() : base(StatisticsTableType.stt_count) { }

        /// <summary>
        /// This returns the full position list whether or not tissue is present, for example to
        /// recognise tags that are hidden at the moment.
        /// </summary>
        public override string[] AllPositionStats
        {
            get
            {
                return ObjectTableContents.AvailablePositionStats;
            }
        }
        public override string[] AvailablePositionStats
        {
            get
            {
                // Without tissue, the list omits the two classifier-region tags. That gives 4
                // position tags instead of 6.
                if (ProcedureHasTissue)
                    return ObjectTableContents.AvailablePositionStats;
                else
                    return ObjectTableContents.AvailablePositionStatsNoTissue;
            }
        }

        public override string[] AvailableShapeStats
        {
            get { return ObjectTableContents.AvailableShapeStats; }
        }
        public override string[] AvailableComponentStats
        {
            get { return ObjectTableContents.AvailableComponentStats; }
        }

        public override bool CompatibleWith(FieldVan data)
        {
            // Any data is accepted, including null.
            return true;
        }

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            int ser_v = ser.Deserialize<int>("Version");
            // The base state is read before the version check, so a bad version throws with the
            // localised message only after the base fields are consumed.
            base.Deserialize(ser);
            if (ser_v != 1)
                throw new ArgumentOutOfRangeException("Hrr", string.Format(ViewText.B_ObjectTableViewSettings_UnexpectedSerializationVersion_, ser_v));
        }
    }
}
