using System;
using Norvevik.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data {

  using FenteRia;

  using Mango.Serialization;

  /// <summary>
  /// Class to organize and list <see cref="SnapshotVanListEntry"/>.
  /// </summary>
  public class SnapshotVanList : IEnumerable<SnapshotVanListEntry>, SuppressEventsClient, IMangoSerializable, IDisposable {
    #region Enums

    /// <summary>
    /// Enum to define the serialization style.
    /// </summary>
    public enum SerializationStyle {
      /// <summary>
      /// Serialize all data.
      /// </summary>
      AllData,

      /// <summary>
      /// Serialize only training data.
      /// </summary>
      TrainingData,

      /// <summary>
      /// Serialize without data.
      /// </summary>
      NoData
    }
    #endregion


    #region Delegate

    /// <summary>
    /// Delegate for selection changed event.
    /// </summary>
    /// <param name="list">List of the selected <see cref="SnapshotVanListEntry"/>.</param>
    public delegate void SnapshotVanListSelectionChangedHandler(List<SnapshotVanListEntry> list);
    #endregion

    #region Fields
    List<SnapshotVanListEntry> sourceVanList = new List<SnapshotVanListEntry>();

    SerializationStyle style;

    SuppressEventsToken suppressEventsToken;

    SnapshotVanListEntry.SnapshotVanListEntryChangedHandler SnapshotVanListEntryChanged;
    SnapshotVanListEntry.SnapshotVanListEntryChangedHandler SnapshotVanListEntryAdded;
    SnapshotVanListEntry.SnapshotVanListEntryChangedHandler SnapshotVanListEntryRemoved;
    SnapshotVanListEntry.SnapshotVanListEntryChangedHandler SnapshotVanListEntryPreRemove;
    FieldVan.FieldVanChangedEventHandler SnapshotVanChanged;

    //returns SnapshotVanEntries
    SnapshotVanListSelectionChangedHandler SnapShotVanSelectionChanged;

    Action SnapshotvanSelectionChangedComplete;
    #endregion

    #region Constructors


    /// <summary>
    /// Creates a new instance of <see cref="SnapshotVanList"/>.
    /// </summary>
    public SnapshotVanList() {

    }

    #endregion

    #region Properties

    /// <summary>
    /// Sets a style of serialization. See <see cref="SerializationStyle"/>.
    /// </summary>
    public SerializationStyle SerializeStyle { set { style = value; } }


    /// <summary>
    /// Gets the count of the list.
    /// </summary>
    public int Count => sourceVanList.Count;

    /// <summary>
    /// Gets the data at <paramref name="index"/> in the list.
    /// </summary>
    /// <param name="index">Index to process</param>
    /// <returns></returns>
    public SnapshotVanListEntry this[int index] => sourceVanList[index];

    /// <summary>
    /// Gets the number of pixels in this list.
    /// </summary>
    public long PixelCount {
      // Entries whose data returns no cube info add nothing. An empty list gives 0. The total is
      // summed as long, so large cubes added together do not overflow int.
      get {
        ICubeInfo info = null;
        long count = 0;
        foreach (SnapshotVanListEntry data in sourceVanList) {
          ICubeInfo newInfo = data.Data.GetCubeInfo();
          info = newInfo;
          if (info == null) {
            continue;
          }
          count += info.PixelCount;
        }
        return count;
      }
    }

    /// <summary>
    /// Gets a <see cref="SuppressEventsToken"/>. Events should be suppressed while this setting is set to true.
    /// Automatically set to null upon entering a using statement for suppress events.
    /// </summary>
    public SuppressEventsToken SuppressEvents {
      get { return suppressEventsToken; }
      set { suppressEventsToken = value; }
    }

    #endregion

    #region Events

    /// <summary>
    /// Event a <see cref="SnapshotVanListEntry"/> has changed.
    /// </summary>
    public event SnapshotVanListEntry.SnapshotVanListEntryChangedHandler SnapshotVanListEntryChangedEvent {
      // Lock-free add. The new combined delegate is stored only if the field still holds the
      // delegate that was read. If another thread changed it in between, the loop reads again,
      // spinning briefly before retrying. The same pattern is used by every event accessor below.
      add {
        System.Threading.SpinWait sw = new System.Threading.SpinWait();
        while (true) {
          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler handler = this.SnapshotVanListEntryChanged;
          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler newHandler = (SnapshotVanListEntry.SnapshotVanListEntryChangedHandler)Delegate.Combine(handler, value);
          // CompareExchange returns the value it found. If that equals the delegate read above,
          // the swap went through.
          if (handler == System.Threading.Interlocked.CompareExchange(ref this.SnapshotVanListEntryChanged, newHandler, handler)) {
            break;
          }

          sw.SpinOnce();
        }
      }

      // Delegate.Remove with a handler that is not subscribed returns the delegate unchanged, so
      // the exchange still succeeds and the loop ends.
      remove {
        System.Threading.SpinWait sw = new System.Threading.SpinWait();
        while (true) {
          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler handler = this.SnapshotVanListEntryChanged;
          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler newHandler = (SnapshotVanListEntry.SnapshotVanListEntryChangedHandler)Delegate.Remove(handler, value);
          if (handler == System.Threading.Interlocked.CompareExchange(ref this.SnapshotVanListEntryChanged, newHandler, handler)) {
            break;
          }

          sw.SpinOnce();
        }
      }
    }

    /// <summary>
    /// Event a <see cref="SnapshotVan"/> has been added.
    /// </summary>
    public event SnapshotVanListEntry.SnapshotVanListEntryChangedHandler SnapshotVanListEntryAddedEvent {
      add {
        System.Threading.SpinWait sw = new System.Threading.SpinWait();
        while (true) {
          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler handler = this.SnapshotVanListEntryAdded;

          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler newHandler = (SnapshotVanListEntry.SnapshotVanListEntryChangedHandler)Delegate.Combine(handler, value);

          if (handler == System.Threading.Interlocked.CompareExchange(ref this.SnapshotVanListEntryAdded, newHandler, handler)) {
            break;
          }

          sw.SpinOnce();
        }
      }

      remove {
        System.Threading.SpinWait sw = new System.Threading.SpinWait();

        while (true) {
          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler handler = this.SnapshotVanListEntryAdded;

          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler newHandler = (SnapshotVanListEntry.SnapshotVanListEntryChangedHandler)Delegate.Remove(handler, value);

          if (handler == System.Threading.Interlocked.CompareExchange(ref this.SnapshotVanListEntryAdded, newHandler, handler)) {
            break;
          }

          sw.SpinOnce();
        }
      }
    }

    /// <summary>
    /// Event a <see cref="SnapshotVan"/> has been removed.
    /// </summary>
    public event SnapshotVanListEntry.SnapshotVanListEntryChangedHandler SnapshotVanListEntryRemovedEvent {
      add {
        System.Threading.SpinWait sw = new System.Threading.SpinWait();
        while (true) {
          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler handler = this.SnapshotVanListEntryRemoved;

          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler newHandler = (SnapshotVanListEntry.SnapshotVanListEntryChangedHandler)Delegate.Combine(handler, value);

          if (handler == System.Threading.Interlocked.CompareExchange(ref this.SnapshotVanListEntryRemoved, newHandler, handler)) {
            break;
          }

          sw.SpinOnce();
        }
      }

      remove {
        System.Threading.SpinWait sw = new System.Threading.SpinWait();

        while (true) {
          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler handler = this.SnapshotVanListEntryRemoved;

          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler newHandler = (SnapshotVanListEntry.SnapshotVanListEntryChangedHandler)Delegate.Remove(handler, value);

          if (handler == System.Threading.Interlocked.CompareExchange(ref this.SnapshotVanListEntryRemoved, newHandler, handler)) {
            break;
          }

          sw.SpinOnce();
        }
      }
    }

    /// <summary>
    /// Event a <see cref="SnapshotVan"/> is about to be removed.
    /// </summary>
    public event SnapshotVanListEntry.SnapshotVanListEntryChangedHandler SnapshotVanListEntryPreRemoveEvent {
      add {
        System.Threading.SpinWait sw = new System.Threading.SpinWait();
        while (true) {
          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler handler = this.SnapshotVanListEntryPreRemove;

          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler newHandler = (SnapshotVanListEntry.SnapshotVanListEntryChangedHandler)Delegate.Combine(handler, value);

          if (handler == System.Threading.Interlocked.CompareExchange(ref this.SnapshotVanListEntryPreRemove, newHandler, handler)) {
            break;
          }

          sw.SpinOnce();
        }
      }

      remove {
        System.Threading.SpinWait sw = new System.Threading.SpinWait();

        while (true) {
          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler handler = this.SnapshotVanListEntryPreRemove;

          SnapshotVanListEntry.SnapshotVanListEntryChangedHandler newHandler = (SnapshotVanListEntry.SnapshotVanListEntryChangedHandler)Delegate.Remove(handler, value);

          if (handler == System.Threading.Interlocked.CompareExchange(ref this.SnapshotVanListEntryPreRemove, newHandler, handler)) {
            break;
          }

          sw.SpinOnce();
        }
      }
    }

    /// <summary>
    /// Event a <see cref="SnapshotVan"/> has changed.
    /// </summary>
    public event FieldVan.FieldVanChangedEventHandler SnapshotVanChangedEvent {
      add {
        System.Threading.SpinWait sw = new System.Threading.SpinWait();

        while (true) {
          FieldVan.FieldVanChangedEventHandler handler = this.SnapshotVanChanged;

          FieldVan.FieldVanChangedEventHandler newHandler = (FieldVan.FieldVanChangedEventHandler)Delegate.Combine(handler, value);

          if (handler == System.Threading.Interlocked.CompareExchange(ref this.SnapshotVanChanged, newHandler, handler)) {
            break;
          }

          sw.SpinOnce();
        }
      }

      remove {
        System.Threading.SpinWait sw = new System.Threading.SpinWait();

        while (true) {
          FieldVan.FieldVanChangedEventHandler handler = this.SnapshotVanChanged;

          FieldVan.FieldVanChangedEventHandler newHandler = (FieldVan.FieldVanChangedEventHandler)Delegate.Remove(handler, value);

          if (handler == System.Threading.Interlocked.CompareExchange(ref this.SnapshotVanChanged, newHandler, handler)) {
            break;
          }

          sw.SpinOnce();
        }
      }
    }


    /// <summary>
    /// Event the selection of the list has changed.
    /// </summary>
    public event SnapshotVanListSelectionChangedHandler SnapshotVanSelectionChangedEvent {
      add {
        System.Threading.SpinWait sw = new System.Threading.SpinWait();

        while (true) {
          SnapshotVanListSelectionChangedHandler handler = this.SnapShotVanSelectionChanged;

          SnapshotVanListSelectionChangedHandler newHandler = (SnapshotVanListSelectionChangedHandler)Delegate.Combine(handler, value);

          if (handler == System.Threading.Interlocked.CompareExchange(ref this.SnapShotVanSelectionChanged, newHandler, handler)) {
            break;
          }

          sw.SpinOnce();
        }
      }

      remove {
        System.Threading.SpinWait sw = new System.Threading.SpinWait();

        while (true) {
          SnapshotVanListSelectionChangedHandler handler = this.SnapShotVanSelectionChanged;

          SnapshotVanListSelectionChangedHandler newHandler = (SnapshotVanListSelectionChangedHandler)Delegate.Remove(handler, value);

          if (handler == System.Threading.Interlocked.CompareExchange(ref this.SnapShotVanSelectionChanged, newHandler, handler)) {
            break;
          }

          sw.SpinOnce();
        }
      }
    }

    /// <summary>
    /// Event the handling of a selection change has completed.
    /// </summary>
    public event Action SnapshotVanSelectionChangedCompleteEvent {
      add {
        System.Threading.SpinWait sw = new System.Threading.SpinWait();

        while (true) {
          Action handler = SnapshotvanSelectionChangedComplete;

          Action newHandler = (Action)Delegate.Combine(handler, value);

          if (handler == System.Threading.Interlocked.CompareExchange(ref SnapshotvanSelectionChangedComplete, newHandler, handler)) {
            break;
          }

          sw.SpinOnce();
        }
      }

      remove {
        System.Threading.SpinWait sw = new System.Threading.SpinWait();

        while (true) {
          Action handler = this.SnapshotvanSelectionChangedComplete;

          Action newHandler = (Action)Delegate.Remove(handler, value);

          if (handler == System.Threading.Interlocked.CompareExchange(ref this.SnapshotvanSelectionChangedComplete, newHandler, handler)) {
            break;
          }

          sw.SpinOnce();
        }
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Creates a new instance that has copies the <see cref="SnapshotVan"/> from the
    /// old list for use in a new run.
    /// </summary>
    /// <returns>Returns a new <see cref="SnapshotVanList"/> instance.</returns>
    public SnapshotVanList CloneForNewRun() {
      // The new list gets only run-specific copies of the data made by SnapshotVan.CloneForNewRun.
      // Event subscribers, selection state and serialization style are not carried over.
      SnapshotVanList list = new SnapshotVanList();

      foreach (SnapshotVanListEntry entry in sourceVanList) {
        // This cast assumes every entry's Data is a SnapshotVan. Any other type throws
        // InvalidCastException.
        list.Add(((SnapshotVan)entry.Data).CloneForNewRun());
      }
      return list;
    }

    /// <summary>
    /// True only for 0 &lt;= index &lt; Count. For example, with 3 entries, Exists(2) is true, and
    /// Exists(3) and Exists(-1) are false.
    /// </summary>
    public bool Exists(int index) {
      if (index >= 0) {
        return (index < this.sourceVanList.Count);
      }
      else return false;
    }

    /// <summary>
    /// Gets the number of pixels in this list if the data in the list
    /// were to be resampled with the parameters in <paramref name="resampling"/>.
    /// </summary>
    /// <param name="resampling"><see cref="ResampleSettings"/> to use to resample.</param>
    /// <returns></returns>
    public long PixelCountAtResamplingOf(ResampleSettings resampling) {
      // Same sum as PixelCount, but each cube reports its pixel count after the given resampling.
      ICubeInfo info = null;
      long count = 0;
      foreach (SnapshotVanListEntry data in sourceVanList) {
        ICubeInfo newInfo = data.Data.GetCubeInfo();
        info = newInfo;
        if (info == null) {
          continue;
        }
        count += info.PixelCountWithPostSampling(resampling);
      }
      return count;
    }

    /// <summary>
    /// Adds a new <see cref="SnapshotVan"/> to this list.
    /// </summary>
    /// <param name="cubeSource">An object that implements <see cref="ICubeSource"/>.</param>
    public void Add(ICubeSource cubeSource) {
      Add(new SnapshotVan(cubeSource));
    }

    /// <summary>
    /// Adds a new <see cref="SnapshotVan"/> to this list.
    /// </summary>
    /// <param name="van">A <see cref="SnapshotVan"/>.</param>
    public void Add(SnapshotVan van) {
      SnapshotVanListEntry item = new SnapshotVanListEntry(van);

      // The entry is in the list and wired up before Added fires, so handlers can already find it
      // by index or enumeration.
      this.sourceVanList.Add(item);
      AddCallbacks(item);
      if (SnapshotVanListEntryAdded != null) {
        SnapshotVanListEntryAdded(item);
      }
    }

    /// <summary>
    /// Finds a <see cref="SnapshotVan"/> and returns it's index in this list.
    /// </summary>
    /// <param name="van"> A <see cref="SnapshotVan"/>.</param>
    /// <returns></returns>
    public int FindDataIndex(SnapshotVan van) {
      // Matches by reference, not Equals. Returns -1 when no entry holds this exact van.
      return sourceVanList.FindIndex(delegate (SnapshotVanListEntry a) { return ((object)a.Data == (object)van); });
    }

    /// <summary>
    /// Sets the selection of the entries in this list based on <paramref name="entriesToSelect"/>.
    /// </summary>
    /// <param name="entriesToSelect"></param>
    public void SetSelectedData(ICollection<SnapshotVanListEntry> entriesToSelect) {
      // Each Selected assignment would otherwise raise its own selection-changed notification.
      // Suppressing them and raising one notification after the using block ends gives subscribers
      // exactly one update.
      using (SuppressEvents suppress = new SuppressEvents(this)) {
        foreach (SnapshotVanListEntry entry in this) {
          // Contains on the collection that is passed in decides membership. An empty collection
          // deselects every entry. A null collection throws inside the loop, while events are
          // still suppressed.
          entry.Selected = (entriesToSelect.Contains(entry));
        }
      }
      OnSnapshotVanListSelectionChanged();
    }

    /// <summary>
    /// Gets a copy of the <see cref="SnapshotVan"/> of the selected entries in this list.
    /// The <see cref="SnapshotVan"/> that is selected will remain in this list and
    /// added to the new list that is returned.
    /// </summary>
    /// <returns>Returns a list of type <see cref="SnapshotVan"/> of the selected entries.</returns>
    public List<SnapshotVan> SelectedData() {
      // Returns a new list, but it holds the same SnapshotVan objects as the entries.
      return ConvertEntryListToSnapshotVanList(this.Where(a => a.Selected));
    }


    /// <summary>
    /// Gets a copy of the <see cref="SnapshotVan"/> of the entries in processing in this list.
    /// The <see cref="SnapshotVan"/> that is in processing will remain in this list and
    /// added to the new list that is returned.
    /// </summary>
    /// <returns>Returns a list of type <see cref="SnapshotVan"/> of the entries in processing.</returns>
    public List<SnapshotVan> ProcessData() {
      return ConvertEntryListToSnapshotVanList(this.Where(a => a.InProcessing));
    }


    /// <summary>
    /// Converts a list of list type <see cref="SnapshotVanListEntry"/> to a new list
    /// list of type <see cref="SnapshotVan"/>.
    /// </summary>
    /// <param name="entryList">List of type<see cref="SnapshotVanListEntry"/> to convert.</param>
    /// <returns>List of type <see cref="SnapshotVan"/>.</returns>
    public static List<SnapshotVan> ConvertEntryListToSnapshotVanList(IEnumerable<SnapshotVanListEntry> entryList) {
      List<SnapshotVan> list = new List<SnapshotVan>();
      foreach (SnapshotVanListEntry entry in entryList) {
        list.Add(entry.SnapshotData);
      }
      return list;
    }



    /// <summary>
    /// Gets an enumerable list for items that are in training.
    /// </summary>
    /// <returns>Returns an IEnumerator that allows the data to be traversed.</returns>
    public IEnumerable<SnapshotVanListEntry> TrainingData() {
      // Lazy: InTraining is read when the result is enumerated, not when this method is called.
      return this.Where(a => a.InTraining);
    }

    /// <summary>
    /// Gets an enumerable list of items that correspond to a specific <see cref="SnapshotVan"/>
    /// </summary>
    /// <param name="data">A <see cref="SnapshotVan"/> to filter the list on.</param>
    /// <returns></returns>
    public IEnumerable<SnapshotVanListEntry> Contains(SnapshotVan data) {
      // Matches by reference identity. The result is lazy and filters sourceVanList at the time it
      // is enumerated.
      return sourceVanList.Where(a => (object)a.Data == (object)data);
    }

    /// <summary>
    /// Attached to the entry's changed event in AddCallbacks. It forwards to
    /// SnapshotVanListEntryChanged unless events are suppressed.
    /// </summary>
    private void EntryRemoved(SnapshotVanListEntry data) {
      if (SuppressEvents) { return; }
      if (SnapshotVanListEntryChanged != null) { SnapshotVanListEntryChanged(data); }
    }

    /// <summary>
    /// Runs when an entry asks to be removed. PreRemove fires while the entry is still in the list,
    /// then Removed fires after it is gone, and the callbacks are detached last. If the entry is
    /// not in this list, this throws. While events are suppressed, nothing is removed at all.
    /// </summary>
    private void FieldVanEntryRemove(FieldVanListEntry a) {
      if (SuppressEvents) { return; }

      SnapshotVanListEntryPreRemove?.Invoke(a as SnapshotVanListEntry);
      // The entry arrives as a FieldVanListEntry and is cast with "as". A different subtype
      // becomes null, Remove then returns false, and the exception is thrown.
      if (!this.sourceVanList.Remove(a as SnapshotVanListEntry))
        throw new ArgumentException(String.Format("Should have been able to remove FieldVan {0} from the list. It was not in the list.", a));

      SnapshotVanListEntryRemoved?.Invoke(a as SnapshotVanListEntry);

      RemoveCallBacks(a as SnapshotVanListEntry);
    }


    /// <summary>
    /// A single entry's selection change triggers a new snapshot of the whole selection.
    /// </summary>
    private void FieldVanEntrySelectionChanged(FieldVanListEntry entry) {
      if (SuppressEvents) { return; }
      OnSnapshotVanListSelectionChanged();
    }

    /// <summary>
    /// An update from one of the samples was posted. Package the current selected
    /// list, and post that.
    /// </summary>
    public void OnSnapshotVanListSelectionChanged() {
      // The selection handler gets a new list of the selected entries, taken when the event fires.
      // The Complete event then fires even when nobody listens for the selection.
      if (SuppressEvents) { return; }

      // Collect all the selected items in the van list
      if (this.SnapShotVanSelectionChanged != null) {
        // This is a copy, so handlers can keep it or change it without touching sourceVanList.
        var selectedList = new List<SnapshotVanListEntry>(this.sourceVanList.Where(a => a.Selected));
        this.SnapShotVanSelectionChanged(selectedList);
      }
      this.SnapshotvanSelectionChangedComplete?.Invoke();

    }


    /// <summary>
    /// Forwards an entry change to subscribers unless events are suppressed.
    /// </summary>
    private void EntryChanged(SnapshotVanListEntry a) {
      if (SuppressEvents) { return; }
      if (this.SnapshotVanListEntryChanged != null) {
        this.SnapshotVanListEntryChanged(a);
      }
    }

    /// <summary>
    /// Forwards a data change, with its change type, unless events are suppressed.
    /// </summary>
    private void FieldVanChanged(FieldVan a, FieldVanChangeType b) {
      if (SuppressEvents) { return; }
      if (SnapshotVanChanged != null) {
        SnapshotVanChanged(a, b);
      }
    }


    /// <summary>
    /// Every entry that enters the list must pass through here, either from Add or from
    /// Deserialize, so that its events are routed to this list. Data is checked for null before the
    /// data handler is attached.
    /// </summary>
    private void AddCallbacks(SnapshotVanListEntry a) {
      a.SnapshotVanListEntryChangedEvent += new SnapshotVanListEntry.SnapshotVanListEntryChangedHandler(EntryRemoved);
      a.FieldVanListEntryRemoveEvent += new FieldVanListEntry.FieldVanListEntryChangedHandler(FieldVanEntryRemove);
      a.FieldVanListEntrySelectionChangedEvent += new FieldVanListEntry.FieldVanListEntryChangedHandler(FieldVanEntrySelectionChanged);

      // Data is attached with AddFirst, so this list's handler is called ahead of handlers that
      // were already there.
      if (a.Data != null) {
        a.Data.AddFirstFieldVanChangedEventHandler(new FieldVan.FieldVanChangedEventHandler(FieldVanChanged));
      }
    }
    /// <summary>
    /// Detaches the entry and its data from this list. It is called once an entry has been removed
    /// and on Dispose.
    /// </summary>
    private void RemoveCallBacks(SnapshotVanListEntry a) {
      a.SnapshotVanListEntryChangedEvent -= new SnapshotVanListEntry.SnapshotVanListEntryChangedHandler(EntryRemoved);
      a.FieldVanListEntryRemoveEvent -= new FieldVanListEntry.FieldVanListEntryChangedHandler(FieldVanEntryRemove);
      a.FieldVanListEntrySelectionChangedEvent -= new FieldVanListEntry.FieldVanListEntryChangedHandler(FieldVanEntrySelectionChanged);

      if (a.Data != null) {
        a.Data.FieldVanChangedEvent -= new FieldVan.FieldVanChangedEventHandler(FieldVanChanged);
      }

    }

    /// <summary>
    /// Gets an enumerator.
    /// </summary>
    /// <returns></returns>
    public IEnumerator<SnapshotVanListEntry> GetEnumerator() {
      // Enumerates sourceVanList directly. Adding or removing entries during a foreach over this
      // list makes List throw InvalidOperationException.
      return ((IEnumerable<SnapshotVanListEntry>)this.sourceVanList).GetEnumerator();
    }



    IEnumerator IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }


    #endregion

    #region IMangoSerializable Members

    /// <summary>
    /// Serializes this object. It uses the <see cref="SerializationStyle"/> specified in
    /// this object to control how the list is serialized.
    /// </summary>
    /// <param name="ser"></param>
    public virtual void Serialize(Serializer ser) {
      switch (style) {
        case SerializationStyle.AllData:
          break;
        case SerializationStyle.TrainingData:
          // An entry keeps its cube only if it is in training or its SnapshotVan has at least one
          // training region. Every other entry gets SerializeCube = false, and nothing here sets
          // that flag back to true.
          foreach (SnapshotVanListEntry entry in this.sourceVanList) {
            if (entry.InTraining == false && ((SnapshotVan)entry.Data).TrainingRegions.Count <= 0)
              entry.Data.SerializeCube = false;
          }
          break;
        case SerializationStyle.NoData:
          // The entries are still written under "L", but none of their cubes are.
          foreach (SnapshotVanListEntry entry in this.sourceVanList) {
            //Don't serialize data
            entry.Data.SerializeCube = false;
          }
          break;
        default:
          break;
      }
      // The style only applies to this one call. It falls back to AllData afterwards, so a later
      // Serialize writes everything unless SerializeStyle is set again.
      style = SerializationStyle.AllData;
      // Version 1 is written first so that Deserialize can reject layouts it does not know before
      // it reads the list under "L".
      ser.Serialize(1, "V");
      ser.Serialize(sourceVanList, "L");
    }

    public virtual void Deserialize(Serializer ser) {
      // Only version 1 is accepted. Any other value throws before sourceVanList is replaced, so
      // the current list stays as it was.
      int version = ser.Deserialize<int>("V");
      if (version == 1) {
        sourceVanList = ser.Deserialize<List<SnapshotVanListEntry>>("L");
      }
      else throw new ArgumentOutOfRangeException("version", String.Format("Version {0} is not one that I understand.", version));
      // Deserialized entries do not have this list's handlers attached yet. Without this loop,
      // changes, removals and selection changes on them would never reach this list's events.
      foreach (SnapshotVanListEntry entry in sourceVanList) {
        AddCallbacks(entry);
      }
    }
    #endregion

    #region IDispose

    /// <summary>
    /// Callbacks are detached before the list field is nulled. Once nulled, later calls that read
    /// sourceVanList, such as Count or enumeration, throw NullReferenceException.
    /// </summary>
    public void Dispose() {
      foreach (SnapshotVanListEntry van in sourceVanList)
        RemoveCallBacks(van);
      this.sourceVanList = null;

      SnapShotVanSelectionChanged = null;
      SnapshotVanListEntryAdded = null;
      SnapshotVanListEntryChanged = null;
      SnapshotVanListEntryPreRemove = null;
      SnapshotVanListEntryRemoved = null;
    }

    #endregion
  }
}
