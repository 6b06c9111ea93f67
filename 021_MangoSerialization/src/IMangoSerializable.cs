/*
 * Contract for objects that write and read their own state through a Serializer.
 */
namespace Mango.Serialization {
  public interface IMangoSerializable {
    void Serialize(Serializer ser);
    void Deserialize(Serializer ser);
  }
}
