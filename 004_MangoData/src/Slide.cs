using FenteRia;
using System;


namespace Mango.Data
{
  /// <summary>
  /// Manages identifying information about a slide and metadata (other than gross dimensions and channel info).
  /// </summary>
  /// <remarks>For a given lab, a slide ID should be unique. However for various reasons, such as
  /// user error, barcode failure, etc., it is possible that slides on multiple labs can have the same
  /// error. It is recommended that slide.LabID + slide.SlideID be used as a key for uniqueness.
  /// </remarks>
  ///
  public class Slide : IValueEqualityComparable<Slide>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="Slide"/> class.
    /// </summary>
    /// <param name="labId">The lab id is a configurable identifier typically set by an administrator.</param>
    /// <param name="slideId">.</param>
    public Slide(string labId, string slideId)
    {
      // The constructor stores both IDs without the character transformation the setters apply and
      // fires no ChangedEvent.
      this._labId = labId;
      this._slideId = slideId;
    }

    /// <summary>
    /// Fired when one or more of the fields has been changed.
    /// </summary>
    /// <remarks>
    /// Reacting to this event allows any attached objects (such as annotations
    /// and data directories) to ensure the paths on disk and on such object data is consistent.
    /// </remarks>
    public event Action<Slide> ChangedEvent;

    #region Overides
    /// <summary>
    /// Gets a string representation of the slide that can be used to identify
    /// an instance uniquely.
    /// </summary>
    /// <returns>A unique string.</returns>
    public override string ToString()
    {
      // The hyphen is not escaped, so different LabID and SlideID pairs that contain hyphens can
      // produce the same string.
      return string.Format("{0}-{1}", LabID, SlideID);
    }
    #endregion

    #region Data
    /// <summary>
    /// Gets or sets the Lab ID corresponding to the lab where the imaging was performed.
    /// </summary>
    /// <remarks>A valid value should follow directory naming conventions as it will sometimes
    ///directly correspond to part of a directory listing:
    /// for example, given TmaLab/Slide001, the LabID is TmaLab </remarks>
    ///
    public string LabID
    {
      get { return _labId; }

      set
      {
        if (value != _labId)
        {
          // The compare is against the raw value but the stored value is transformed, so setting
          // an untransformed value again stores it again and fires ChangedEvent again.
          _labId = SlideIdTextMapper.TransformInvalidCharacters(value);
          this.onchanged();
        }
      }
    }


    /// <summary>
    /// Gets or sets an identifier for the slide.
    /// </summary>
    /// <remarks>A valid value should follow directory naming conventions.
    /// for example, given TmaLab/Slide001, the SlideID is Slide001 </remarks>
    public string SlideID
    {
      get { return _slideId; }

      set
      {
        if (value != _slideId)
        {
          // Same as LabID: a value needing transformation fires ChangedEvent on every set, even
          // when the stored result does not change.
          _slideId = SlideIdTextMapper.TransformInvalidCharacters(value);
          this.onchanged();
        }
      }
    }


    /// <summary>
    /// Gets or sets the barcode for a slide.
    /// </summary>
    public string Barcode
    {
      get { return _barcode; }
      set { _barcode = value; }
    }

    private string _labId;


    /// <summary>
    /// Performs a value equality comparison.
    /// </summary>
    /// <param name="rhs">The rhs.</param>
    /// <returns>True if they are equal by value.</returns>
    public bool ValueEquals(Slide rhs)
    {
      // Equality uses LabID and SlideID only, so Barcode differences are ignored.
      if (LabID == rhs.LabID)
        return SlideID == rhs.SlideID;
      else
        return false;
    }

    private string _slideId;
    private string _barcode;

    #endregion

    #region ChangedEvent

    private void onchanged()
    {
      // The null check covers a slide with no subscribers.
      if (ChangedEvent != null)
      {
        this.ChangedEvent(this);
      }
    }

    #endregion
  }


}
