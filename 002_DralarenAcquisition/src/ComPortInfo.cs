/*
 * Describes one serial or USB port assigned to a hardware device, and writes and reads its fields
 * through a versioned Mango serializer. Serialize writes a version number first, then the five
 * fields under fixed keys. Deserialize reads the version, accepts only 1, and reads the fields
 * back in the same order.
 */
using System;
namespace Dralaren.Acquisition
{
   public class ComPortInfo : Mango.Serialization.IMangoSerializable
   {
      public enum ComPortType
      {
         RS232,
         USB
      }

      public enum DeviceType
      {
         Scope,
         Stage,
         Tonebox
      }

      private ComPortInfo() { } // for the serializer, which creates the object before Deserialize

      /// <summary>
      /// Leaves Description null.
      /// </summary>
      public ComPortInfo(string name, string displayName, DeviceType deviceType, ComPortType portType)
         : this(name, displayName, deviceType, portType, null)
      {
      }

      public ComPortInfo(string name, string displayName, DeviceType deviceType, ComPortType portType, string description)
      {
         Name = name;
         DisplayName = displayName;
         HWDeviceType = deviceType;
         PortType = portType;
         Description = description;
      }

      private string mName;
      /// <summary>
      /// Name is the only property with a public setter; the others change only through the
      /// constructors or Deserialize.
      /// </summary>
      public string Name
      {
         get { return mName; }
         set { mName = value; }
      }

      private string mDisplayName;
      public string DisplayName
      {
         get { return mDisplayName; }
         private set { mDisplayName = value; }
      }

      private ComPortType mPortType;
      public ComPortType PortType
      {
         get { return mPortType; }
         private set { mPortType = value; }
      }

      private DeviceType mDeviceType;
      public DeviceType HWDeviceType
      {
         get { return mDeviceType; }
         private set { mDeviceType = value; }
      }

      private string mDescription;
      public string Description
      {
         get { return mDescription; }
         private set { mDescription = value; }
      }

      public void Serialize(Mango.Serialization.Serializer ser)
      {
         // The version must be written first because Deserialize reads it before any field to
         // decide how to read the rest.
         ser.Serialize(1, @"VERSION");
         ser.Serialize(Name, @"Name");
         ser.Serialize(DisplayName, @"DisplayName");
         ser.Serialize(PortType, @"PortType");
         ser.Serialize(HWDeviceType, @"HWDeviceType");
         ser.Serialize(Description, @"Description");
      }

      public void Deserialize(Mango.Serialization.Serializer ser)
      {
         int ver = ser.Deserialize<int>(@"VERSION");
         // Any other version, e.g. 0 or 2, throws ArgumentOutOfRangeException with the number in
         // the message, and no field has been assigned at that point.
         if (ver == 1)
         {
            Name = ser.Deserialize<string>(@"Name");
            DisplayName = ser.Deserialize<string>(@"DisplayName");
            PortType = ser.Deserialize<ComPortType>(@"PortType");
            HWDeviceType = ser.Deserialize<DeviceType>(@"HWDeviceType");
            Description = ser.Deserialize<string>(@"Description");
         }
         else
         {
            throw new ArgumentOutOfRangeException(@"ver", string.Format(@"Unsupported version {0}", ver));
         }
      }
   }
}
