/*
 * Carries one microscope change as a type tag plus an untyped payload, and formats notifications
 * and trinocular positions as display text. The constructor stores the payload without checking
 * it, so the tag decides which typed property is meaningful: ButtonPressed pairs with ButtonId,
 * ObjectiveChanged with Objective, and so on. ToString switches on the tag, reads the matching
 * property, and prefixes the short label from the PublicName extension for NotificationType.
 */
using System;
using Mango.Data; // For the type fields in the class
using Dralaren;

namespace Dralaren.Acquisition
{

   public static class NotificationTypeHelper
   {
      /// <summary>
      /// Returns the short labels used as the prefix in ScopeNotification.ToString; e.g.
      /// EpiFilterChanged gives "Filter".
      /// </summary>
      public static string PublicName(this ScopeNotification.NotificationType n)
      {
         switch (n)
         {
            case ScopeNotification.NotificationType.ButtonPressed:
               return @"Button";

            case ScopeNotification.NotificationType.EpiFilterChanged:
               return @"Filter";

            case ScopeNotification.NotificationType.LampBrightnessChanged:
               return @"Brightness";

            case ScopeNotification.NotificationType.LampStateChanged:
               return @"Lamp";

            case ScopeNotification.NotificationType.ImagingModeChanged:
               return @"Mode";

            case ScopeNotification.NotificationType.ObjectiveChanged:
               return @"Objective";

            case ScopeNotification.NotificationType.ShutterChanged:
               return @"Shutter";

            case ScopeNotification.NotificationType.TrinocChanged:
               return @"Trinoc";

            // Reached only for values outside the eight members; the exception thrown is the one
            // EnumUtils.UnrecognizedException returns.
            default:
               throw FenteRia.EnumUtils.UnrecognizedException(n, @"Unrecognized scope notification type");
         }
      }


      /// <summary>
      /// Used by the TrinocChanged case of ToString and by TrinocPositionWrapper.Name.
      /// </summary>
      public static string PublicName(this TrinocPosition t)
      {
         switch (t)
         {
            case TrinocPosition.CameraOnly:
                     return @"Camera only";

                  case TrinocPosition.Shared:
                     return @"Shared";

                  case TrinocPosition.ViewOnly:
                     return @"View only";

                  case TrinocPosition.Unknown:
                     return @"Unknown";

                  case TrinocPosition.Unsupported:
                     return @"Unsupported";

                  case TrinocPosition.Unmounted:
                     return @"Unmounted";

                  default:
                     throw FenteRia.EnumUtils.UnrecognizedException(t, @"Unrecognized TrinocPosition value");
         }
      }
   }

   [global::System.Diagnostics.CodeAnalysis.SuppressMessage(@"Microsoft.Naming", @"CA1720:IdentifiersShouldNotContainTypeNames", MessageId = @"object")]
   public class ScopeNotification
   {
      public enum NotificationType
      {
         ButtonPressed,
         EpiFilterChanged,
         LampBrightnessChanged,
         LampStateChanged,
         ImagingModeChanged,
         ObjectiveChanged,
         ShutterChanged,
         TrinocChanged
      }

      private NotificationType mType;
      public NotificationType Type
      {
         get { return mType; }
         private set { mType = value; }
      }

      /// <summary>
      /// Holds whatever the constructor received; each typed property casts it, so reading one that
      /// doesn't match the payload throws InvalidCastException, and the int and enum properties
      /// throw NullReferenceException on a null payload.
      /// </summary>
      private object mObject;

      public ScopeNotification(NotificationType type, object value)
      {
         Type = type;
         mObject = value;
      }

      /// <summary>
      /// Objective and FilterPair are reference casts, so a null payload yields null, which
      /// ToString prints as "none".
      /// </summary>
      public Objective Objective
      {
         get { return (Objective)mObject; }
      }

      public FilterPair FilterPair
      {
         get { return (FilterPair)mObject; }
      }

      /// <summary>
      /// ButtonId and LampBrightness both unbox the same field; they differ only in which
      /// notification type they are meant for.
      /// </summary>
      public int ButtonId
      {
         get { return (int)mObject; }
      }

      public int LampBrightness
      {
         get { return (int)mObject; }
      }

      /// <summary>
      /// The enum properties unbox the payload, which must have been boxed as that exact enum or
      /// its underlying int type.
      /// </summary>
      public LampState LampState
      {
         get { return (LampState)mObject; }
      }

      public ShutterState ShutterState
      {
         get { return (ShutterState)mObject; }
      }

      public EImagingMode ImagingMode
      {
         get { return (EImagingMode)mObject; }
      }

      public TrinocPosition TrinocPosition
      {
         get { return (TrinocPosition)mObject; }
      }

      public override string ToString()
      {
         switch (Type)
         {
            // The default case comes first but is still taken only when no other label matches,
            // e.g. for a tag cast from 8.
            default:
               throw FenteRia.EnumUtils.UnrecognizedException(this.Type, @"Unrecognized Notification type");
            case NotificationType.ButtonPressed:
               // For a ButtonPressed tag with payload 3 this gives "Button: 3".
               return string.Format(@"{0}: {1}", this.Type.PublicName(), ButtonId);

            case NotificationType.EpiFilterChanged:
               return string.Format(@"{0}: {1}", Type.PublicName(), FilterPair == null ? @"none" : FilterPair.DisplayName);

            case NotificationType.LampBrightnessChanged:
               return string.Format(@"{0}: {1}", this.Type.PublicName(), LampBrightness);

            case NotificationType.LampStateChanged:
                  return string.Format(@"{0}: {1}", this.Type.PublicName(), this.LampState.PublicName());

            case NotificationType.ImagingModeChanged:
                  return string.Format(@"{0}: {1}", this.Type.PublicName(), this.ImagingMode.PublicName());

            case NotificationType.ObjectiveChanged:
                  return string.Format(@"{0}: {1}", this.Type.PublicName(), Objective == null ? @"none" : Objective.DisplayName);

            case NotificationType.ShutterChanged:
               return string.Format(@"{0}: {1}", this.Type.PublicName(), this.ShutterState.PublicName());

            case NotificationType.TrinocChanged:
               return string.Format(@"{0}: {1}", this.Type.PublicName(), this.TrinocPosition.PublicName());
         }
      }
   }
}
