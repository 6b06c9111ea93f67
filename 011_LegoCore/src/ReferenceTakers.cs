/*
 * Runs brightfield and fluorescence reference acquisition as instrument tasks. Each task creates a
 * fresh failure list, builds an acquisition taker on the shared scanner, and forwards the taker's
 * news and status events while it runs. The handlers are removed in a finally block. The
 * fluorescence task first tries to locate a site, then runs its taker with that site, or with none
 * if locating failed, and gathers the taker's failed references.
 */
#region using ...

using System;


#endregion using ...

namespace Lego.Core
{
    using Data     = Mango.Data;
    using Acq      = Lego.Acquisition;
    using Util     = FenteRia;
    /// <summary>
    /// Does brightfield acquisition of a reference image.
    /// </summary>
    public class ReferenceTakerBF : ReferenceHelperBase
    {
        public ReferenceTakerBF( Acq.ILegoSlideScanner scanner )
            : base( scanner, "Brightfield Reference", "Takes a Brightfield reference" )
        {
            UpdateEstimatedRunTime( BrightfieldReferenceEstimatedTime );
        }

        protected override void ProcessImpl()
        {
            // A new list per run; the brightfield path adds nothing to it, so it stays empty
            // unless something else writes to it.
            ReferenceFailures = new System.Collections.Generic.List<string>();

            var bf_ref_taker = new Acq.BrightfieldReferenceTaker( m_scanner );
            try
            {
                bf_ref_taker.NewsEvent += OnNewsEvent;
                bf_ref_taker.StatusDetailsEvent += OnStatusDetails;

                // Handlers are attached before Process and detached in finally, so the taker never
                // keeps this task alive through its events, even if Process throws.
                bf_ref_taker.Process( m_cancelToken );
            }
            finally
            {
                bf_ref_taker.StatusDetailsEvent -= OnStatusDetails;
                bf_ref_taker.NewsEvent -= OnNewsEvent;
            }
        }
    }

    /// <summary>
    /// This is a task to acquire fluorescence references for a slide scan set up.
    /// </summary>
    public class ReferenceTakerFL : ReferenceHelperBase
    {
        /// <summary>
        /// Coverage, filter set and flow-cell flag are fixed by the constructor and handed on to
        /// the site locator and the fluorescence taker in ProcessImpl.
        /// </summary>
        internal  Acq.FluorescenceReferenceTaker.Coverage m_coverage;

        internal  Data.ExcitedFilterPair[]           m_filters;

        internal  bool
            m_useFlowCellArtifact;

        public ReferenceTakerFL( Acq.ILegoSlideScanner scanner, bool forCodex )
            : base( scanner, "Fluorescence Reference", 
                    forCodex ? CodexDescription : "Takes fluorescence references" )
        {
            // The Codex setup uses microfluidics coverage, the Codex filters and a flow-cell
            // artifact. The slide setup uses slide coverage and no artifact, and its time estimate
            // depends on whether the configuration is Scantrex.
            if( forCodex )
            {
                m_coverage = Acq.FluorescenceReferenceTaker.Coverage.Microfluidics;
                m_filters = FiltersHelper.CodexFilters;
                m_useFlowCellArtifact = true;

                UpdateEstimatedRunTime( CodexReferenceEstimatedTime );
            }
            else
            {
                m_coverage = Acq.FluorescenceReferenceTaker.Coverage.Slides;
                m_useFlowCellArtifact = false;
                m_filters = FiltersHelper.GetSlideFiltersBasedOnIsScantrex;

                if( Lego.Data.ConfigHelper.IsScantrex )
                    UpdateEstimatedRunTime( AllSlidesReferenceEstimatedTime );
                else
                    UpdateEstimatedRunTime( MotifReferenceEstimatedTime );
            }
        }
        #region Private Members ...

        static string CodexDescription => "Takes fluorescence references for the Codex filters";

        #endregion Private Members ...

        #region IInstrumentTask Members ...

        protected override void ProcessImpl()
        {
            Acq.ShadingReferenceSiteLocator locator;

            ReferenceFailures = new System.Collections.Generic.List<string>();

            // Stays null if locating throws, and the fluorescence taker is then built with no
            // site.
            FenteRia.PointD_3D? func_locate_site = null;

            //-----------------------------------------------
            // Locate a site with a flow cell artifact in it.

            try
            {
                FireNewsEvent( "Locating site for fluorescence references." );
                locator = new Acq.ShadingReferenceSiteLocator( m_scanner, m_useFlowCellArtifact );
                locator.Process( m_cancelToken );

                func_locate_site = locator.Site;

                FireStatusDetailsEvent( "Flow-cell artifact located." );
            }
            catch( Exception exc )
            {
                // A locate failure is logged and recorded but not rethrown, so reference
                // acquisition still goes ahead.
                Util.Log.TraceError( "Error locating a site for fluorescence reference scan.", exc );
                ReferenceFailures.Add( "Error locating a site for fluorescence references." );
            }

            //-----------------------------------------------
            // Proceed with contructing the FL reference taker.
            var func_fluor_ref_taker = new Lego.Acquisition.FluorescenceReferenceTaker( m_scanner,
                m_filters, m_coverage, func_locate_site );
            
            FireNewsEvent( "Takes fluorescence references" );

            // Constructed a fluor taker so now add the hooks.
            try
            {
                func_fluor_ref_taker.NewsEvent += OnNewsEvent;
                func_fluor_ref_taker.StatusDetailsEvent += OnStatusDetails;

                func_fluor_ref_taker.Process( m_cancelToken );
            }
            finally
            {
                // Remove the hooks
                ReferenceFailures.AddRange( func_fluor_ref_taker.FailedReferences );

                func_fluor_ref_taker.StatusDetailsEvent -= OnStatusDetails;
                func_fluor_ref_taker.NewsEvent -= OnNewsEvent;
            }
        }

        #endregion IInstrumentTask Members ...
    }
}
