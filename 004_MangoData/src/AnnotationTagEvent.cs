using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Serialization;
using Newtonsoft.Json;

namespace Mango.Data
{
	/// <summary>
	/// Specialized event type for adding, removing, or renaming tags of an annotation.
	/// </summary>
	[MangoSerialization(SerializeAs="AnnotationTagEvent")]
	
		public partial class AnnotationTagEvent : AnnotationEvent
	{
		const int tagEventSerializationVersion = 1;

		string[] tagArguments;

		#region Construction
		/// <summary>
		/// Initializes a new instance of the <see cref="AnnotationTagEvent"/> class.
		/// </summary>
		/// <param name="type">The type of tag event (Added, Removed, or Renamed).</param>
		/// <param name="userName">Name of the user who effected the change.</param>
		/// <param name="tags">If type is Added or Removed, a sequence of tags added or removed. If type is Renamed, a sequence of two
		/// strings: the original tag name and then what its new name will be.</param>
		/// <param name="path">The path at which I exist.</param>
		public AnnotationTagEvent(EventType type, string userName, IEnumerable<string> tags, string path = null)
			: base(type, userName, path)
		{
			// Each tag event type gets its own argument check before the arguments are copied, so
			// later changes to the caller's sequence do not affect the event.
			switch (type)
			{
				case EventType.TagsAdded:
				case EventType.TagsRemoved:
					ValidateTags(tags);
					tagArguments = tags.ToArray();
					break;
				case EventType.TagRenamed:
					ValidateTagRename(tags);
					tagArguments = tags.ToArray();
					break;
				default:
					throw new ArgumentException("Not a tag event type.");
			}
		}

		/// <summary>
		/// A tag containing any of these characters is rejected by IsTagNameValid.
		/// </summary>
		static char[] invalidCharacters = @"\/*?%{}=+&""'".ToArray();

		/// <summary>
		/// Determines if the tag name is valid for use in an annotation.
		/// </summary>
		/// <param name="name">Tag to test.</param>
		/// <param name="whyNot">If name has an error, set to the message explaining what the errorsis.</param>
		/// <returns>True if the tag name is valid, otherwise false.</returns>
		public static bool IsTagNameValid(string name, out string whyNot)
		{
			whyNot = String.Empty;
			if (String.IsNullOrEmpty(name))
			{
				whyNot = "tag name may not be empty";
				return false;
			}

			if (!name.StartsWith(@"#"))
			{
				whyNot = "tag name must start with '#'";
				return false;
			}

			// Rejects the single "#" name, which passes the two checks above.
			if (String.IsNullOrEmpty(name.Substring(1)))
			{
				whyNot = "tag name is just '#'";
				return false;
			}

			// Only space and tab are tested; other whitespace such as newlines passes.
			if (name.Contains(' ') || name.Contains('\t'))
			{
				whyNot = "tag name must not contain whitespace";
				return false;
			}

			if (name.Substring(1).Contains(@"#"))
			{
				whyNot = "only the start of a tag name may contain a '#'.";
				return false;
			}

			if (name.IndexOfAny(invalidCharacters) != -1)
			{
				whyNot = "tag name contains an invalid character, any of " + new String(invalidCharacters);
				return false;
			}

			return true;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the arguments of the tag event (i.e, what tags are being modified).
		/// </summary>
		public IEnumerable<String> TagArguments
		{
			get { return tagArguments; }
		}

		/// <summary>
		/// Gets the original tag name in a tag rename event.
		/// </summary>
		public String RenameFrom
		{
			get
			{
				return TagArguments.ElementAt(0);
			}
		}

		/// <summary>
		/// Gets the new tag name in a tag rename event.
		/// </summary>
		public String RenameTo
		{
			get
			{
				return TagArguments.ElementAt(1);
			}
		}

		#endregion

		/// <summary>
		/// Validates parameters for TagsAdded and TagsRemoved event types.
		/// </summary>
		/// <param name="a">Sequence of tags.</param>
		void ValidateTags(IEnumerable<string> a)
		{
			if (a == null) throw new ArgumentNullException("tags");

			//Strings start with #, don't end with it, and don't contain whitespace
			string whyNot;
			foreach (string temp in a)
			{
				if (!IsTagNameValid(temp, out whyNot))
				{
					throw new ArgumentException(whyNot);
				}
			}

			//all tags must be unique
			if (a.Select(t => t.ToLowerInvariant()).Distinct().Count() != a.Count())
			{
				throw new ArgumentException("Duplicate tags are not allowed!");
			}
		}

		/// <summary>
		/// Checks arguments for TagRenamed event type.
		/// </summary>
		/// <param name="a">Sequence of strings being validated as tags.</param>
		void ValidateTagRename(IEnumerable<string> a)
		{
			if (a == null) throw new ArgumentNullException("tags");
			// A rename holds exactly the old name then the new name, which RenameFrom and RenameTo
			// read by position.
			if (a.Count() != 2) throw new ArgumentException("TagRenamed must have exactly two arguments.");
			if (a.ElementAt(0) == null || a.ElementAt(1) == null)
				throw new ArgumentNullException("cannot rename to or from null!");

			string whyNot;
			// Only the new name is checked for form; the old name only has to exist, which
			// ValidateEvent enforces.
			if (!IsTagNameValid(a.ElementAt(1), out whyNot))
			{
				throw new ArgumentException(whyNot);
			}

			// Comparison is case-sensitive here, so "#a" to "#A" passes this check, though
			// ValidateEvent then refuses it.
			if (a.ElementAt(0).Equals(a.ElementAt(1), StringComparison.InvariantCulture))
			{
				throw new ArgumentException("Cannot rename tag to something equal to its original value!");
			}
		}


		#region Serialization

		public override void Serialize(Serializer ser)
		{
			// The version is written before the base fields so Deserialize can read it first.
			ser.Serialize(tagEventSerializationVersion, "serializationversion");
			base.Serialize(ser);

			ser.Serialize(tagArguments, "tagArguments");
		}

		public override void Deserialize(Serializer ser)
		{
			int serializationVersion = ser.Deserialize<int>("serializationversion");
			base.Deserialize(ser);

			// Only version 1 is understood; any other value throws rather than loading a partial
			// event.
			if (serializationVersion == tagEventSerializationVersion)
			{
				tagArguments = ser.Deserialize<String[]>("tagArguments");
			}
			else throw SerializerUtilities.MakeBadVersionException(this, serializationVersion, "tag event");
		}
		#endregion

		public override string ToString()
		{
			String format = "Type={0}, User={1}, TimeStamp={2}, Tags={3}";
			object[] args = new object[4] { Type, UserName, TimeStamp, 
				 FenteRia.StringUtil.ConcatenateEnglish(TagArguments, false) };
			return String.Format(format, args);
		}
	}
}
