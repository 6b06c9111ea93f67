/*
 * Measures and stores per-objective stage offsets relative to an origin recorded with the 4x
 * objective. Set4XOrigin records the origin, with a separate one for the LWD path. UpdateTable
 * then stores the current position minus that origin for each wizard state's objective, and
 * ApplyObjectiveOffset and MoveToOrigin move the stage using these values. OffsetTable,
 * ObjectiveTable and ExposureTable are assigned from outside and must be set before any method
 * reads them. ResetOffsetsTable and SaveOffsetTable read and write the persisted values through
 * HpMinusLpOffset, and IsOffsetTableValid checks them against configured tolerances.
 */
using FenteRia;
using Mango.Data;
using Scanner.Data;
using Scanner.Hardware;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Lego.Data.ConfigHelper;
using static Lego.Widgets.Wizard.state.AlignmentWizardState;

namespace AlignmentApp.Core
{
    using Lego.Acquisition;
    using Lego.Data;
    using Lego.Util;
    using Dralaren.Acquisition;

    public class ObjectiveOffsetModel : BaseAlignmentAppModel
    {
        public ObjectiveOffsetModel(ILegoServiceScanner scanner) : base(scanner) { }

        /// <summary>
        /// These are the origins captured by Set4XOrigin, one for the standard path and one for the
        /// LWD path, and every method with an isLwd flag chooses between them.
        /// </summary>
        private PointD_3D posAtOrigin;
        private PointD_3D posAtOriginLWD;

        /// <summary>
        /// Keys are objective names. ObjectiveTable maps each wizard state to one of these names,
        /// and ExposureTable gives the brightfield exposure for that state.
        /// </summary>
        private Dictionary<string, PointD_3D> offsetTable;
        private Dictionary<ObjectiveOffsetWizardModel.ProgressState, string> objectiveTable;
        private Dictionary<ObjectiveOffsetWizardModel.ProgressState, float> exposureTable;

        public Dictionary<string, PointD_3D> OffsetTable { get => offsetTable; set => offsetTable = value; }
        public Dictionary<ObjectiveOffsetWizardModel.ProgressState, string> ObjectiveTable { get => objectiveTable; set => objectiveTable = value; }
        public Dictionary<ObjectiveOffsetWizardModel.ProgressState, float> ExposureTable { get => exposureTable; set => exposureTable = value; }

        /// <summary>Checks that the objectives in the offset table are installed</summary>
        public bool IsSetUp(out MessageForUserDto msgDto)
        {
            msgDto = null;
            var isValid = true;
            var errMsg = string.Empty;
            var requiredObjectives = OffsetTable.Keys;
            // Every key must be an installed objective, except StatusBar10xMag, which is only
            // checked on Scantrex configurations and otherwise counts as present. If any name is
            // missing, the result is false and msgDto carries a warning that lists those names. If
            // none are missing, msgDto stays null.
            foreach (var requiredName in requiredObjectives)
            {
                var contains = false;
                if (requiredName != StatusBar10xMag)
                {
                    contains = Scanner.ScopeInfo.Objectives.Any(z => z.Name == requiredName);
                }
                else if (ConfigHelper.IsScantrex)
                {
                    contains = Scanner.ScopeInfo.Objectives.Any(z => z.Name == requiredName);
                }
                else
                {
                    contains = true;
                }

                if (!contains)
                {
                    errMsg += Sep + requiredName;
                }

                isValid &= contains;
            }
            if (!isValid)
            {
                errMsg = Objective20xAndLwd20xArentInstalled + errMsg.Trim();

                msgDto = new MessageForUserDto(errMsg, Warning);
            }

            return isValid;
        }
        public void Set4XOrigin(bool isLwd)
        {
            // The current stage position becomes the origin for the chosen path, and later
            // UpdateTable calls measure against it.
            if (isLwd)
            {
                posAtOriginLWD = Scanner.StageInfo.CurrentPosition;
            }
            else
            {
                posAtOrigin = Scanner.StageInfo.CurrentPosition;
            }
        }
        public void UpdateTable(ObjectiveOffsetWizardModel.ProgressState status, bool isLwd)
        {
            // A state with no objective mapping is ignored and the table is left unchanged.
            if (!objectiveTable.ContainsKey(status))
            {
                return;
            }
            var objectiveName = objectiveTable[status];
            var origin = isLwd ? posAtOriginLWD : posAtOrigin;
            // The offset is the current position minus the origin. For example, origin (100, 200,
            // 50) and current (103, 198, 52) give (3, -2, 2).
            offsetTable[objectiveName] = Scanner.StageInfo.CurrentPosition - origin.ToSizeD_3D;
        }

        public PointD_3D MoveToOrigin(bool isLwd)
        {
            var returnOrigin = isLwd ? posAtOriginLWD : posAtOrigin;
            Scanner.MoveToXYZ(returnOrigin);
            return returnOrigin;
        }
        public void ApplyObjectiveOffset(ObjectiveOffsetWizardModel.ProgressState status)
        {
            // The Dictionary indexer throws if status is not in ObjectiveTable. An objective with
            // no stored offset leaves the stage where it is.
            var objName = objectiveTable[status];
            if (!offsetTable.ContainsKey(objName))
            {
                return;
            }
            var pos = Scanner.StageInfo.CurrentPosition;
            var offset = offsetTable[objName];
            // Adding the stored offset to the current position reverses the subtraction in
            // UpdateTable, so a move from the origin returns to where that objective was measured.
            var destPos = pos + offset.ToSizeD_3D;
            Scanner.MoveToXYZ(destPos);
        }
        public void MoveScannerZ(bool isLwd)
        {
            // This local hides the field of the same name. Only the Z of the chosen origin is
            // used, so X and Y stay where they are.
            var posAtOrigin = isLwd ? posAtOriginLWD : this.posAtOrigin;
            Scanner.MoveToZ(posAtOrigin.Z);
        }

        public PointD_3D GetOriginSite(bool isLwd)
        {
            return isLwd ? posAtOriginLWD : posAtOrigin;
        }

        /// <summary>
        /// Makes the taker
        /// </summary>
        /// <param name="z">objective type</param>
        /// <returns>a taker</returns>
        internal (ILiveViewTaker<ushort[,]> BFLiveViewTaker, SharpnessTabulatorBF SharpnessTabulator) CreateTakers(ObjectiveOffsetWizardModel.ProgressState z)
        {
            // Both tables must contain z. The taker and the tabulator both use white color-wheel
            // light and the objective found by name in ScopeInfo.
            var objectiveName = objectiveTable[z];
            var exposure = exposureTable[z];

            var bfLiveViewTaker = Scanner.BFMonoInPlaceTaker(objectiveName, exposure, ColorWheelColor.White);
            var objective = Scanner.ScopeInfo.GetObjectiveByName(objectiveName);
            var sharpnessTabulator = new SharpnessTabulatorBF(Scanner, new AcqResolution(objective, 1), ColorWheelColor.White.ToString());

            return (bfLiveViewTaker, sharpnessTabulator);
        }

        public void ResetOffsetsTable()
        {
            // The objective names stay the same, but any measured offsets are replaced by the
            // values HpMinusLpOffset.Get returns.
            OffsetTable = OffsetTable.Keys.ToDictionary(z => z, z => HpMinusLpOffset.Get(z));
        }
        public void SaveOffsetTable()
        {
            // Every entry is persisted, including ones that were not remeasured in this session.
            foreach (var key in OffsetTable.Keys)
            {
                var name = key;
                var offset = OffsetTable[key];
                HpMinusLpOffset.Set(name, offset);
            }
        }
        public bool IsOffsetTableValid(out string msg)
        {
            // Here isValid becomes true once any entry exceeds a tolerance, which is why the
            // method returns its negation.
            var isValid = false; PointD_3D offset;
            var error = new StringBuilder();
            var bottomLimit = AlignmentXYOffsetTolerance;

            var toleranceZ = global::Scanner.Data.ConfigHelperBase.AlignmentZOffsetTolerance;

            foreach (var kv in OffsetTable)
            {
                offset = kv.Value;
                // X and Y share the XY tolerance and Z has its own. Each axis is compared by
                // absolute value, so with a tolerance of 5 an offset of -6 is reported.
                var editX = Math.Abs(offset.X) > bottomLimit;
                offset = kv.Value;
                var editY = Math.Abs(offset.Y) > bottomLimit;
                offset = kv.Value;
                var editZ = Math.Abs(offset.Z) > toleranceZ;

                if (editX)
                {
                    error.AppendLine(string.Format("{0} X > {2}  ({1} um)", kv.Key, offset.X, bottomLimit));
                }

                if (editY)
                {
                    error.AppendLine(string.Format("{0} Y > {2}  ({1} um)", kv.Key, offset.Y, bottomLimit));
                }

                if (editZ)
                {
                    error.AppendLine(string.Format("{0} Z > {2}  ({1} um)", kv.Key, offset.Z, toleranceZ));
                }

                // Every entry is checked, so msg lists each axis that is out of tolerance, not
                // only the first one found.
                isValid |= editX || editY || editZ;
            }
            msg = error.ToString();
            return !isValid;
        }

        public PointD_3D MoveStageToAlign(int slideIndex, bool isLwd)
        {
            var returnOrigin = GetOriginSite(isLwd);
            // The stage goes to the alignment region around the origin's X and Y with a fixed 3000
            // by 2000 size, and then to the origin's Z.
            MoveToAlignmentRegion(slideIndex, returnOrigin.XY, new SizeD(3000d, 2000d));
            MoveScannerZ(isLwd);
            return returnOrigin;
        }
    }
}
