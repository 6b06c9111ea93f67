/*
 * Holds an array of spectral library elements with name lookup, adding and removing, and
 * compatibility checks against spectral segment rules. It also checks that wavelengths match
 * across elements, compares libraries by value and deep-copies through the serializer. Elements is
 * replaced with a new array on each change rather than changed in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;

using Mango.Serialization;
using FenteRia;

namespace Mango.Data
{
    [MangoSerializationAttribute(SerializeAs = "SpectralLibraryBase")]
    public class AbstractSpectralLibrary :
        IEnumerable<SpectralLibraryElement>, IValueEqualityComparable<AbstractSpectralLibrary>, IMangoSerializable, IDeepCopyable<AbstractSpectralLibrary>
    {
        #region Properties

        
        public SpectralLibraryElement[] Elements { get; protected set; }
        
        /// <summary>
        /// Each stain becomes a selected element not marked as coming from the default library, and
        /// the new array replaces Elements.
        /// </summary>
        protected void ConvertToISpectralLibraryElements(List<AbstractStain> stains)
        {
            bool selected = true;
            var libraryElements = new List<SpectralLibraryElement>();

            foreach (AbstractStain stain in stains)
            {
                libraryElements.Add(
                    new SpectralLibraryElement(
                        selected,
                        stain,
                        fromDefaultLibrary: false)
                );
            }

            Elements = libraryElements.ToArray();
        }

        public SpectralLibraryElement this[int i]
        {
            get
            {
                return Elements[i];
            }
      }

        /// <summary>
        /// Returns the first element whose stain name matches by NameHelpers.NamesMatch, or null if
        /// none does.
        /// </summary>
        public SpectralLibraryElement GetNamedElement(string elementName)
        {
            foreach (var element in Elements)
            {
                if (NameHelpers.NamesMatch(element.Stain.Name, elementName))
                    return element;
            }
            return null;
        }

        /// <summary>
        /// Filters out every reference equal to element; an absent element leaves the array
        /// untouched.
        /// </summary>
        public void RemoveElement(SpectralLibraryElement element)
        {
            if (Elements.Contains(element))
            {
                Elements = Elements.Where(c => c != element).ToArray();
            }
        }

        /// <summary>
        /// The element is appended first so ValidateWellFormed sees it. On an ArgumentException it
        /// is removed and the exception rethrown, so a rejected element does not stay in the
        /// library.
        /// </summary>
        public void AddElement(SpectralLibraryElement element)
        {
            var list = Elements.ToList();
            list.Add(element);
            try
            {
                Elements = list.ToArray();
                ValidateWellFormed();
            }
            catch (ArgumentException)
            {
                // Defensive removal:
                // Hacky code where algorithms are adding habitually stains with a wrong basis to a library, but then catching the ArgumentException.
                RemoveElement(element);
                throw;
            }
        }
        
        /// <summary>
        /// The base accepts any content; AddElement's rollback expects rejection as an
        /// ArgumentException.
        /// </summary>
        public virtual void ValidateWellFormed()
        {
        }
        #endregion

        #region Compatibility
        public bool IsCompatibleWith(ICubeInfo cubeInfo)
		{
			return this.IsCompatibleWith(cubeInfo.SpectralSegments);
		}

		/// <summary>
		/// An empty library counts as compatible. Only selected elements are checked, so if none is
		/// selected, All returns true.
		/// </summary>
		public bool IsCompatibleWith<T>(IEnumerable<T> rules) where T : SpectralSegmentRules
		{
			if (Elements.Count() == 0)
				return true;

			return Elements.Where(i => i.Selected).All(e => e.IsCompatibleWith(rules));
		}

		/// <summary>
		/// Unlike IsCompatibleWith, an empty library gives false. A non-empty library with no
		/// selected elements still gives true.
		/// </summary>
		public bool IsSupersetOf<T>(IEnumerable<T> rules) where T : SpectralSegmentRules
		{
			if (Elements.Count() == 0)
				return false;

			// The rules are turned into a list once, so each element's superset check reuses it.
			var rule_l = rules.ToList();
            return Elements.Where(i => i.Selected).All(e => e.Stain.SpectralBases.ToList().IsSupersetOf(rule_l));
		}
		#endregion

		/// <summary>
		/// With fewer than two elements nothing is checked. Otherwise every element must define
		/// wavelengths equal to the first element's, or an exception is thrown.
		/// </summary>
		public void AssertWavelengthsAreIdentical()
		{
			if (Elements.Length < 2)
			{
				return;
			}
			float[] ws = null;
			foreach (var e in Elements)
			{
				float[] ws2 = e.Wavelengths();
				if (ws2 == null)
				{
					throw new Exception("Found a stain without wavelengths defined");
				}
				if (ws == null)
				{
					ws = ws2;
				}
				else if (!ArrayUtil.ElementsEqual(ws, ws2))
				{
					throw new Exception("Wavelengths of spectral library not identical");
				}
			}
		}

		/// <summary>
		/// Uses only the first element, so it assumes the wavelengths match across elements; it
		/// returns null for an empty library.
		/// </summary>
		public float[] Wavelengths()
		{
			if (this.Count() > 0)
			{
				return this.First().Wavelengths();											
			}
			else
			{
				return null;
			}
		}

		#region IEnumerable<SpectralLibraryElement> Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public IEnumerator<SpectralLibraryElement> GetEnumerator()
		{
			return ((IEnumerable<SpectralLibraryElement>)Elements).GetEnumerator();
		}

		#endregion

		/// <summary>
		/// The same array reference, including both being null, counts as equal. Otherwise lengths
		/// must match and elements are compared pairwise with ValueEqualsSafe.
		/// </summary>
		public bool ValueEquals(AbstractSpectralLibrary rhs)
		{
			if (rhs.Elements != Elements)
			{
				if (rhs.Elements == null || Elements == null || rhs.Elements.Length != Elements.Length)
				{
					return false;
				}

				for (int i = 0; i < Elements.Length; i++)
				{
					if (!Elements[i].ValueEqualsSafe(rhs.Elements[i]))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Copies by a serializer round trip. The "as" cast yields null if the copy is not an
		/// AbstractSpectralLibrary.
		/// </summary>
		public AbstractSpectralLibrary DeepCopy()
		{
			return Serializer.DeepCopyOf(this) as AbstractSpectralLibrary;
		}

		public virtual void Serialize(Serializer ser)
        {
			//version 1
            ser.Serialize(1, "version");
			ser.Serialize(Elements, "Elements");
        }

        /// <summary>
        /// Only version 1 is readable; any other number throws ArgumentOutOfRangeException.
        /// </summary>
        public virtual void Deserialize(Serializer ser)
        {
            int ver = ser.Deserialize<int>("version");
            switch (ver)
            {
                case 1:
                    {
                        Elements = ser.Deserialize<SpectralLibraryElement[]>("Elements");
                        break;
                    }
                default:    //unrecognized version
                    throw new System.ArgumentOutOfRangeException("ver", String.Format("Unrecognized version {0}", ver));
            }            
        }
    }
}
