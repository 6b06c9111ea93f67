/*
 * Draws training phenotypes for a schema, taking them from a snapshot field. Its serialized form
 * carries a version number, the base renderer's state and a visibility flag. Version 1 data has
 * only the flag.
 */
namespace Mango.Views
{
  using System;
  using Mango.Data;
  using Mango.Serialization;

  [MangoSerializationAttribute(SerializeAs = "PhenotypeTrainingRenderer")]
  public class PhenotypeTrainingRenderer : AbstractPhenotypeRenderer
  {
      public PhenotypeTrainingRenderer() { }

      public PhenotypeTrainingRenderer(bool visible) : base(visible) { }

    protected override PhenotypeResultCollection GetPhenotypes(FieldVan van, Guid schemaId)
    {
      // There are no training phenotypes for any field that is not a snapshot, or for an empty
      // schema id.
      SnapshotVan s = van as SnapshotVan;
      if (s != null && (Guid.Empty != schemaId))
      {
        return s.TrainingPhenotypesForSchema(schemaId);
      }

      return null;
    }

    //---------------------------------------------------------------------------------
    public override void Serialize(Serializer ser)
    {
      // Writes in the order version, base state, Visible, which Deserialize must read back in the
      // same order.
      ser.Serialize(2, "version");
      base.Serialize(ser);

      ser.Serialize(Visible, "Visible");
    }

    //---------------------------------------------------------------------------------
    public override void Deserialize(Serializer ser)
    {
      int version = ser.Deserialize<int>("version");
      // Base state is read only for version 2. Both versions then read Visible, and any other
      // version throws.
      if (version >= 2)
      {
        base.Deserialize(ser);
      }

      switch (version)
      {
      case 1:
      case 2:
        m_visible = ser.Deserialize<bool>("Visible");
        break;

      default:
        throw new ArgumentOutOfRangeException("version", string.Format("{0} is an unrecognized version", version));
      }
    }
  }
}
