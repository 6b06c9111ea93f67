using System;
using System.Collections.Generic;

namespace Mango.Data
{
	/// <summary>
	/// Provides string constants for serializing annotations.
	/// </summary>
	public static class AnnotationStrings
	{
		/// <summary>
		/// Gets a collection of all the known event types.
		/// </summary>
		public static IEnumerable<AnnotationEvent.EventType> Types
		{
			// Only types in typeMap are listed; Created, Reviewed outcomes and tag events without
			// an entry are left out.
			get { return typeMap.Keys; }
		}

		/// <summary>
		/// Gets a collection of the publically-viewable names for all applicable event types.
		/// </summary>
		public static IEnumerable<String> PublicNames
		{
			// Values come in the same order as Types, so the two sequences can be zipped.
			get { return typeMap.Values; }
		}

		/// <summary>
		/// Gets the public name for a particular event type.
		/// </summary>
		/// <param name="type">The event type whose public name should be retrieved.</param>
		/// <returns>The public name.</returns>
		public static string GetPublicName(AnnotationEvent.EventType type)
		{
			string ret = null;
			if (!AnnotationStrings.typeMap.TryGetValue(type, out ret))
			{
				// Types without a public name fall back to the enum member name, so this never
				// returns null.
				ret = type.ToString();
			}
			return ret;
		}

		/// <summary>
		/// Gets the public name for a particular annotation.
		/// </summary>
		/// <param name="anno">The annotation whose public name should be retrieved.</param>
		/// <returns>The public name.</returns>
		public static string GetPublicName(AnnotationBase anno)
		{
			string ret = null;
			// The lookup uses the exact runtime type, so a subclass of a listed annotation class
			// falls back to ToString.
			if (!typeNames.TryGetValue(anno.GetType(), out ret))
			{
				ret = anno.ToString();
			}
			return ret;
		}

		/// <summary>
		/// Also used as the typeMap value for FlaggedForAlgoDevelopment, so changing it changes
		/// that displayed name.
		/// </summary>
		public const string AlgoDevEventName = @"inForm Project";
		public const string AnalysisEventName = @"inForm Batch";

		//lookup for public names for event types
		static Dictionary<AnnotationEvent.EventType, string> typeMap = new Dictionary<AnnotationEvent.EventType, string> 
		{
			{ AnnotationEvent.EventType.FlaggedForReview, @"uploaded"},
			{ AnnotationEvent.EventType.FlaggedForAcquisition, @"acquisition requested"},
			{ AnnotationEvent.EventType.Acquired,  @"multispectral image available"},
			{ AnnotationEvent.EventType.AcquisitionFailed, @"acquisition failed"},
			{ AnnotationEvent.EventType.ReviewRejected, @"requires attention"},
			{ AnnotationEvent.EventType.Ignored, @"ignored during sourcing"},
			{ AnnotationEvent.EventType.Deleted, @"deleted"},
			{ AnnotationEvent.EventType.Exported, @"annotations exported"},
			{ AnnotationEvent.EventType.FlaggedForAnalysis, @"multispectral image available to batch"},
			{ AnnotationEvent.EventType.FlaggedForAlgoDevelopment, AlgoDevEventName},
			{ AnnotationEvent.EventType.FlaggedForDescription, @"selected to represent a slide"}
		};

		//lookup for public names for annotation classes
		static Dictionary<Type, string> typeNames = new Dictionary<Type, string> 
		{
			{ typeof(RectangleAnnotation), @"manual rectangle" },
			{ typeof(TMASectorAnnotation), @"tissue microarray sector" },
			{ typeof(TMACoreAnnotation), @"tissue microarray core" },
			{ typeof(ROIAnnotation), @"region of interest" },
			{ typeof(ClassifyAnnotation), @"classified area" },
			{ typeof(ClassifyFieldAnnotation), @"classified field" }
		};
	}
}
