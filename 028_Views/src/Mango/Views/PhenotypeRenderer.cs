/*
 * Draws phenotype results for a schema, taking them from a snapshot field. Its serialized form
 * carries a version number, the base renderer's state and a visibility flag. Deserialize reads
 * older versions that lack some of these parts.
 */
namespace Mango.Views
{
  using System;
  using Mango.Data;
  using Mango.Serialization;

  [MangoSerializationAttribute(SerializeAs = "PhenotypeRenderer")]
  public class PhenotypeRenderer : AbstractPhenotypeRenderer
  {
      public PhenotypeRenderer() { }

      public PhenotypeRenderer(bool visible) : base(visible) { }

    protected override PhenotypeResultCollection GetPhenotypes(FieldVan van, Guid schemaId)
    {
      // There are no phenotypes to draw for any field that is not a snapshot, or for an empty
      // schema id.
      SnapshotVan s = van as SnapshotVan;
      if (s != null && (Guid.Empty != schemaId))
      {
        return s.PhenotypesForSchema(schemaId);
      }

      return null;
    }

    //---------------------------------------------------------------------------------
    public override void Serialize(Serializer ser)
    {
      // Writes in the order version, base state, Visible, which Deserialize must read back in the
      // same order.
      ser.Serialize(3, "version");
      base.Serialize(ser);

      ser.Serialize(Visible, "Visible");
    }

    //---------------------------------------------------------------------------------
    public override void Deserialize(Serializer ser)
    {
      int version = ser.Deserialize<int>("version");
      // Base state was only written from version 3 on. Version 1 reads nothing more. Version 2
      // reads only Visible. Any other version throws.
      if (version >= 3)
      {
        base.Deserialize(ser);
      }

      switch (version)
      {
      case 1:
        break;

      case 2:
      case 3:
        m_visible = ser.Deserialize<bool>("Visible");
        break;

      default:
        throw new ArgumentOutOfRangeException("version", string.Format("{0} is an unrecognized version", version));
      }
    }
  }
}
