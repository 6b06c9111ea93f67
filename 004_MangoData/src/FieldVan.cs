using Mango.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FenteRia;

namespace Mango.Data
{
    /// <summary>
    /// Carrier of a field, both image and features
    /// </summary>
    /// <see cref="DataCart"/>
    [MangoSerialization(SerializeAs="FieldVan")]
    public class FieldVan : AbstractDataVan, IMangoSerializable
    {
        /// <summary>
        /// Method signature for an event handler that responds to FieldVan change events
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="args">Information about the change</param>
        public delegate void FieldVanChangedEventHandler(FieldVan sender, FieldVanChangeType args);


        #region Fields
        /// <summary>
        /// Scratch storage for working images. Nothing serializes it, and nothing here clears it on
        /// rollback or reset.
        /// </summary>
        private Dictionary<string, object> f_ImageCache = new Dictionary<string, object>();
        /// <summary>
        /// Set when a rollback or reset drops a cart holding a cube. The next added DataCart then
        /// reports a cube change even if it holds no cube itself. Cleared after every cart is
        /// added.
        /// </summary>
        private bool f_Rollback = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Parameterless constructor for serialization
        /// </summary>
        public FieldVan()
        {
            // ProcessRegions must never be null here, because its setter subscribes to the new
            // value's change event.
            ProcessRegions = new ProcessRegionCollection();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Get the name out of the image
        /// </summary>
        public override string Name
        {
            get
            {
                // The name falls back from cube name to cube path to a fixed placeholder, so it is
                // never null or empty.
                ICubeInfo cubeInfo = GetCubeInfo();
                if (cubeInfo != null)
                {
                    if (!string.IsNullOrEmpty(cubeInfo.Name))
                    {
                        return cubeInfo.Name;
                    }
                    if (!string.IsNullOrEmpty(cubeInfo.Path))
                    {
                        return cubeInfo.Path;
                    }
                }
                return "Undefined Name";
            }
        }

        /// <summary>
        /// Get the source image path
        /// </summary>
        public string SourcePath
        {
            get
            {
                ICubeInfo cubeInfo = GetCubeInfo();
                if (cubeInfo != null)
                {
                    if (!string.IsNullOrEmpty(cubeInfo.Path))
                    {
                        return cubeInfo.Path;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Get the image size
        /// </summary>
        public Size Size
        {
            get
            {
                ICubeInfo cubeInfo = GetCubeInfo();
                if (cubeInfo != null)
                {
                    // The cube dimensions are cast to int, so values above int.MaxValue do not
                    // fit.
                    return new Size((int)cubeInfo.Width, (int)cubeInfo.Height);
                }
                // Callers that cannot be sure an image is loaded should check HasImageData first.
                throw new InvalidOperationException("Unable to get the size of an nonexistent image!");
            }
        }

        /// <summary>
        /// Flag denoting whether or not this FieldVan has image data
        /// </summary>
        public bool HasImageData
        {
            get { return GetCubeInfo() != null; }
        }

        /// <summary>
        /// flag that determines if the cube image object should be serialized if its present
        /// should be used to serialize the drawn cube if it is present
        /// </summary>
        protected bool m_serializeCube = true;

        /// <summary>
        /// Set this flag to control whether or not the cube of this field van gets serialize br not. Only applies to the last cube serialized!
        /// </summary>
        public bool SerializeCube { set { m_serializeCube = value; } }


        private ProcessRegionCollection f_ProcessedRegions;

        /// <summary>
        /// Currently valid process regions
        /// </summary>
        public virtual ProcessRegionCollection ProcessRegions
        {
            get { return f_ProcessedRegions; }
            set
            {
                // Unhook the old collection first, or its changes would keep reaching this van
                // after replacement.
                if (f_ProcessedRegions != null)
                {
                    f_ProcessedRegions.m_collectionChangedEvent -= RegionChangedEventHandler;
                }
                f_ProcessedRegions = value;
                // The cached ROI translation was built from the old regions, so it is dropped.
                f_ProcessedRegionsROI = null;
                // A null value throws here, after the field has already been assigned.
                value.m_collectionChangedEvent += RegionChangedEventHandler;
            }
        }

        private ProcessRegionCollection f_ProcessedRegionsROI;

        /// <summary>
        /// Currently valid process regions, translated to an ROI type region collection
        /// </summary>
        public ProcessRegionCollection ProcessRegionsAsROI
        {
            get
            {
                // With no regions, or when the first region is already an ROI, the collection is
                // returned as is. Only the first region's type is checked.
                if (f_ProcessedRegions == null ||
                    f_ProcessedRegions.Count == 0 ||
                    f_ProcessedRegions.First().RoiType == ProcessRegion.ERoiType.rt_ROI)
                {
                    return f_ProcessedRegions;
                }
                // Cached until the region collection changes or is replaced;
                // RegionChangedEventHandler clears it.
                if (f_ProcessedRegionsROI != null)
                {
                    return f_ProcessedRegionsROI;
                }
                // The mask is indexed [row, column], so height comes first. For a 640x480 image
                // that is a 480x640 array, every byte 255, giving a full-frame foreground.
                byte[,] foregroundMask = new byte[
                    Size.Height,
                    Size.Width
                    ];
                ArrayUtil.AssignAll(foregroundMask, (byte)255);
                Region foreground = new Region(
                    foregroundMask,
                    Point.Empty
                    );
                foreach (ProcessRegion region in f_ProcessedRegions)
                {
                    // Each non-ROI region is cut out of the full frame. What remains, the
                    // complement, becomes the single ROI region.
                    foreground.ExcludeRegion(region.Region);
                }
                f_ProcessedRegionsROI = new ProcessRegionCollection();
                f_ProcessedRegionsROI.AddRegion(
                    new ProcessRegion(
                        foreground,
                        ProcessRegion.ERoiType.rt_ROI
                        )
                    );
                return f_ProcessedRegionsROI;
            }
        }

        /// <summary>
        /// A cache for image data, useful for when you have to do many operations on a working image
        /// </summary>
        /// <remarks>
        /// Do not put many large objects in this cache, as it is not serialized out.
        /// </remarks>
        public Dictionary<string, object> Cache
        {
            get { return f_ImageCache; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Retrieves the image file information from the images in the Cartage. Looks for the first instance of a cube info,
        /// then looks for the next instance of a cube
        /// </summary>
        /// <returns>The image file information</returns>
        public virtual ICubeInfo GetCubeInfo()
        {
            return (ICubeInfo)GetField(DataCart.m_cubeInfoFieldInfo);
        }

        /// <summary>
        /// Retrieves the cube out of the data cart, looking for the first non-null cube in the cart.
        /// </summary>
        /// <returns>The cube to work with in the data cart</returns>
        public virtual ICube GetCube()
        {
            return (ICube)GetField(DataCart.m_cubeFieldInfo);
        }

        /// <summary>
        /// Retrieves the list of components in the data cart, looking for the first non-null list in the cart.
        /// Will return a list of components in alphabetical order.
        /// </summary>
        public List<IComponentImage> GetComponentsInAlphaOrder()
        {
            List<IComponentImage> result = GetComponents();
            if (result == null)
            {
                return new List<IComponentImage>();
            }

            // sort in alphabetical order for consistency
            return result
                .OrderBy(i => i.Name.ToLowerInvariant(), new AlphaDapiAFComparer())
                .ToList();
        }
        
        /// <summary>
        /// Retrieves the list of components in the data cart, looking for the first non-null list in the cart.
        /// </summary>
        public List<IComponentImage> GetComponents()
        {
            return (List<IComponentImage>)GetField(DataCart.m_componentsFieldInfo);
        }

        /// <summary>
        /// Retrieves the mask in the data cart, looking for the first non-null list in the cart.
        /// </summary>
        public byte[,] GetMask()
        {
            return (byte[,])GetField(DataCart.m_maskFieldInfo);
        }

        /// <summary>
        /// Gets the component at the given index
        /// </summary>
        /// <param name="index">which component to retrieve</param>
        /// <returns>the component or null if it doesn't exist</returns>
        public IComponentImage GetComponent(int index)
        {
            List<IComponentImage> comps = GetComponents();
            // A negative index is not guarded and will throw inside ElementAt.
            if (comps != null && (index < comps.Count))
            {
                return comps.ElementAt(index);
            }
            return null;
        }

        /// <summary>
        /// Gets the number of component images stored in this FieldVan
        /// </summary>
        /// <returns></returns>
        public int GetComponentCount()
        {
            List<IComponentImage> comps = GetComponents();

            if (null != comps)
            {
                return comps.Count;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Return a list of component names sorted in alphabetical order
        /// the alphabetical order given ensures that DAPI and AF are first and
        /// the rest in alphabetical order
        /// </summary>
        public IEnumerable<string> GetComponentNamesInAlphaOrder()
        {
            return AlphaDapiHelpers.InAlphaDapiAFOrder(GetComponentNames());
        }

        /// <summary>
        /// Get a list of the component names
        /// </summary>
        public List<string> GetComponentNames()
        {
            var components = GetComponents();

            if (components != null)
            {
                return components
                    .ConvertAll((component) => component.Name)
                    .ToList();
            }
            else
            {
                return new List<string>();
            }
        }

        private CellSegPreviewResult f_Previewer;
        /// <summary>
        /// The currently generated preview result. Primarily used during
        /// cell segmentation
        /// </summary>
        public CellSegPreviewResult PreviewResult
        {
            get { return f_Previewer; }
            set
            {
                // Only transitions are reported: null to non-null (added) and non-null to null
                // (cleared). Swapping one preview for another updates silently.
                FieldVanChangeType types = null;
                if (value == null)
                {
                    if (f_Previewer == null)
                    {
                        // no change occured
                        return;
                    }
                    types = new FieldVanChangeType("PreviewClear");
                }
                else if (f_Previewer == null)
                {
                    types = new FieldVanChangeType("PreviewAdded");
                }
                // Assigned before notifying, so handlers see the new preview.
                f_Previewer = value;
                if (types != null)
                {
                    FieldVanChanged(types);
                }
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Override ToString to add information
        /// </summary>
        /// <returns>The string of this object</returns>
        public override string ToString()
        {
            string ss = base.ToString();
            if (!string.IsNullOrEmpty(Name))
            {
                ss = string.Format("{0} - {1}", ss, Name);
            }
            return ss;
        }
        #endregion

        #region Debug Functions
        public string DebugString
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Walks from the newest cart back to the oldest.
                AbstractDataCart cart = m_tail;
                while (cart != null)
                {
                    sb.Append(cart.DebugString);
                    cart = cart.PreviousCart;
                }
                return sb.ToString();
            }
        }
        #endregion

        #region ObjectVan
        /// <summary>
        /// Add a cart to the FieldVan
        /// </summary>
        /// <param name="cart">The cart to add</param>
        public override void AddCart(AbstractDataCart cart)
        {
            if (cart != null)
            {
                base.AddCart(cart);
                // The base adds the cart before the event fires, so handlers can read the new
                // state. A null cart is ignored and raises nothing.
                SendFieldVanChangedCartAdded(cart);
            }
        }

        /// <summary>
        /// Sends an event that a particular cart has been added with associated changes
        /// </summary>
        /// <param name="cart">The cart that was added</param>
        public void SendFieldVanChangedCartAdded(AbstractDataCart cart)
        {
            FieldVanChangeType change = new FieldVanChangeType(FieldVanChangeType.dvct_CartAdded);
            AddCartSpecificChangeTypes(cart, change);
            FieldVanChanged(change);
        }

        /// <summary>
        /// Invalidate from this step forward and
        /// fire one change type reflecting the
        /// invalid cart
        /// </summary>
        /// <param name="stepID">The step ID</param>
        public override bool InvalidateStepAndRollback(string stepID)
        {
            bool result = base.InvalidateStepAndRollback(stepID);

            // The invalid-cart event is raised only when the base actually rolled something back.
            if (true == result)
            {
                FieldVanChanged(new FieldVanChangeType(FieldVanChangeType.dvct_CartInvalid));
            }

            return result;
        }

        /// <summary>
        /// Construct a FieldVanChangeType based on information in a cart.
        /// This function is protected and is a good core of information to
        /// override when creating custom FieldVan's. However, it is expected
        /// to call the base class version FIRST!
        /// </summary>
        /// <param name="cart">A cart that needs more info than the basic event to be added</param>
        protected virtual void AddCartSpecificChangeTypes(AbstractDataCart cart, FieldVanChangeType vanChanges)
        {
            DataCart tmp = cart as DataCart;
            if (tmp != null)
            {
                // A cart that brings no cube still counts as a cube change after a rollback or
                // reset removed one.
                if (tmp.HasCube() || f_Rollback)
                {
                    vanChanges.AddChange(FieldVanChangeType.dvct_CubeChanged);
                }
                if (tmp.HasComponents())
                {
                    vanChanges.AddChange(FieldVanChangeType.dvct_ComponentChanged);
                }
            }
            // Reset whether or not the cart is a DataCart, so a pending rollback flag is consumed
            // by exactly one cart.
            f_Rollback = false;
        }

        /// <summary>
        /// Prepares the FieldVan for a rollback
        /// </summary>
        /// <param name="cart">The final cart that we expect ot rollback to. This is exclusive, and may be null</param>
        public override void PrepareToRollbackTo(AbstractDataCart cart)
        {
            // OR-ed in so that an earlier pending rollback is not lost.
            f_Rollback |= IsPreviousObjectCartValue(cart);
        }

        /// <summary>
        /// Moves the tail back to the newest cart that has no cube-bearing cart in front of it from
        /// the original tail. The flag is not set and no event is raised. A van with no cube is
        /// left as it is.
        /// </summary>
        public void RollbackToLastCube()
        {
            if (m_tail == null || !IsPreviousObjectCartValue(null))
                return;

            AbstractDataCart tmpCart = m_tail;
            // A cube exists somewhere behind the tail, so the walk stops at it.
            while (!IsPreviousObjectCartValue(tmpCart.PreviousCart))
            {
                tmpCart = tmpCart.PreviousCart;
            }
            m_tail = tmpCart;
        }

        /// <summary>
        /// Reset the FieldVan memory
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // Everything was discarded, so the next cart must announce a cube change.
            f_Rollback = true;
        }

        /// <summary>
        /// Determines if we need to remove any object fields from the FieldVan
        /// </summary>
        /// <param name="cart">Remove all object fields on carts AFTER this cart</param>
        /// <returns>True if we need to remove non-serialized fields False otherwise</returns>
        bool IsPreviousObjectCartValue(AbstractDataCart cart)
        {
            DataCart tmp = null;
            AbstractDataCart tmpCart = m_tail;
            // Scans from the tail back to the given cart, excluding it. A null cart means the
            // whole chain is scanned.
            while (tmpCart != null && tmpCart != cart)
            {
                if ((tmp = tmpCart as DataCart) != null && tmp.HasCube())
                {
                    return true;
                }
                tmpCart = tmpCart.PreviousCart;
            }
            return false;
        }

        /// <summary>
        /// Rollback all carts up to and including the one created by the creator.
        /// </summary>
        /// <param name="creator">The creator flag on the cart to rollback to</param>
        public void RollbackTo(object creator)
        {
            if (creator == null)
                return;

            AbstractDataCart tmpCart = Tail;
            // CreatedBy on every cart passed must be non-null, or Equals throws.
            while (tmpCart != null && !tmpCart.CreatedBy.Equals(creator))
            {
                tmpCart = tmpCart.PreviousCart;
            }

            // An unknown creator leaves the chain untouched.
            if (tmpCart == null)
                return;

            // Only carts from the matched one onward are dropped. The scan stops at its
            // predecessor, so the matched cart is included.
            f_Rollback |= IsPreviousObjectCartValue(tmpCart.PreviousCart);

            // The matched cart is removed too. If it was the head, the chain becomes empty.
            m_tail = tmpCart.PreviousCart;
            if (m_head == tmpCart)
            {
                m_head = null;
            }
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Adds the provided handler to the head of the event handler list
        /// </summary>
        /// <param name="handler">Callback for the event</param>
        public void AddFirstFieldVanChangedEventHandler(FieldVanChangedEventHandler handler)
        {
            // Combining the delegates this way puts the handler first in the invocation order.
            FieldVanChangedEvent = handler + FieldVanChangedEvent;
        }

        /// <summary>
        /// Handlers notified of change of this FieldVan.
        /// This is the atomic approach to system updates; others are a consequence of this being invoked.
        /// </summary>
        public FieldVanChangedEventHandler FieldVanChangedEvent;
        /// <summary>
        /// Send notification of change. Calls the callback FieldVanChanged.Invoke()
        /// </summary>
        /// <param name="vanChanges">What has changed about this FieldVan</param>
        public virtual void FieldVanChanged(FieldVanChangeType vanChanges)
        {
            if (FieldVanChangedEvent != null)
            {
                // find out if we're in GUI Thread, for all those threadsafety issues.
                Form form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
                if (form != null && form.InvokeRequired)
                {
                    // Invoke blocks until the handlers finish on the UI thread. The error is
                    // logged and rethrown so the caller still sees it.
                    form.Invoke(new Action(
                        () =>
                        {
                            try
                            {
                                FieldVanChangedEvent.Invoke(this, vanChanges);
                            }
                            catch (Exception e)
                            {
                                Log.TraceError("FieldVanChangedEvent Invoke Failed", e);
                                throw;
                            }
                        }
                        )
                        );
                    return;
                }

                // Call Invoke outside GUI thread
                FieldVanChangedEvent.Invoke(this, vanChanges);
            }
        }

        public void RegionChangedEventHandler(object sender, RegionChangeType regionChangeType)
        {
            if (sender is ProcessRegionCollection)
            {
                // Any change to the region collection invalidates the cached ROI complement.
                f_ProcessedRegionsROI = null;
            }

            // Null senders are not handled, since GetType is called on the sender.
            FieldVanChangeType changeType = RegionEventTranslator.TranslateEvent(sender.GetType(), regionChangeType);
            FieldVanChanged(changeType);
        }

        /// <summary>
        /// This callback is used whenever a phenotype result is changed
        /// inside of this Field Van. This handler forwards the change callback
        /// as a cell type change
        /// </summary>
        /// <param name="change"></param>
        /// <param name="phenotype"></param>
        protected void PhenotypeChangedEventHandler(
            PhenotypeResultCollection.PhenotypeResultChangeType change,
            PhenotypeResult phenotype
            )
        {
            // Phenotype changes are reported as cube changes, so listeners that refresh on cube
            // changes also pick these up.
            FieldVanChanged(new FieldVanChangeType(FieldVanChangeType.dvct_CubeChanged));
        }

        /// <summary>
        /// Serialize this FieldVan
        /// </summary>
        /// <param name="ser">The serializer to use for serialization</param>
        public virtual void Serialize(Serializer ser)
        {
            // Only the version and the current cube are written. Regions, mask, components, cache
            // and history are not saved.
            ser.Serialize(2, "version");
            // The m_serializeCube flag is not consulted here; the cube is always written.
            ser.Serialize(GetCube(), "cube");
        }

        /// <summary>
        /// Deserialize a FieldVan
        /// </summary>
        /// <param name="ser">The deserializer to use for deserialization</param>
        public virtual void Deserialize(Serializer ser)
        {
            // Version 2 is the only readable format. Version 1 is rejected as deprecated, and
            // anything else as unknown.
            int nDeserializedVersion = ser.Deserialize<int>("version");
            if (nDeserializedVersion == 2)
            {
                ICube cube = ser.Deserialize<ICube>("cube");
                // A null cube leaves the van empty and raises no event. Otherwise AddCart raises a
                // cart-added event.
                if (cube != null)
                {
                    AddCart(new DataCart(cube));
                }
            }
            else if (nDeserializedVersion == 1)
            {
                throw new DeprecatedException(String.Format("File Version ({0}) is no longer supported.", nDeserializedVersion));
            }
            else
                throw new ArgumentOutOfRangeException("version", String.Format("Unknown File Version ({0}) encountered reading file.", nDeserializedVersion));
        }
        #endregion
    }
}
