using System;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// How fields are picked for acquisition from a classified slide: which tissue category
    /// counts, the kind of selection, how many fields, the coverage threshold (percent) and an
    /// optional sub-grid of field positions.
    /// </summary>
    public class SelectionStrategy : IMangoSerializable, IValueEqualityComparable<SelectionStrategy>
    {
        public enum SelectionType
        {
            WholeField,
            DetailLevel,
            BestField,
            BestBlock,
            FixedNumberOfFields,
            AllFieldsMeetingThreshold,
            TopFieldsMeetingThreshold,
            RandomFieldsMeetingThreshold,
        }

        /// <summary>Sub-grid of field positions: GridSize1..5 take every 2nd field (offset 0 or 1)
        /// or every 3rd field (offset 0, 1 or 2) in both directions.</summary>
        public enum GridSize
        {
            NotUsed,
            GridSize1,
            GridSize2,
            GridSize3,
            GridSize4,
            GridSize5,
        }

        private const int kVersion = 1;

        public SelectionStrategy() : this(string.Empty, SelectionType.WholeField, 0, 0, GridSize.NotUsed) { }

        public SelectionStrategy(string categoryOfInterest, SelectionType type, int numberOfFields, int threshold, GridSize grid)
        {
            CategoryOfInterest = categoryOfInterest;
            StrategyType = type;
            NumberOfFields = numberOfFields;
            Threshold = threshold;
            Grid = grid;
        }

        public string CategoryOfInterest { get; private set; }
        public SelectionType StrategyType { get; private set; }
        public int NumberOfFields { get; private set; }
        /// <summary>Required coverage in percent.</summary>
        public int Threshold { get; private set; }
        public GridSize Grid { get; private set; }

        /// <summary>True if field (x, y) (indices, not coordinates) lies on the chosen grid.</summary>
        public static bool IsPointOnSelectionGrid(int x, int y, GridSize grid)
        {
            int period, offset;
            switch (grid)
            {
                case GridSize.NotUsed: return true;
                case GridSize.GridSize1: period = 2; offset = 0; break;
                case GridSize.GridSize2: period = 2; offset = 1; break;
                case GridSize.GridSize3: period = 3; offset = 0; break;
                case GridSize.GridSize4: period = 3; offset = 1; break;
                case GridSize.GridSize5: period = 3; offset = 2; break;
                default: throw EnumUtils.UnrecognizedException(grid, nameof(grid));
            }
            return x % period == offset && y % period == offset;
        }

        public bool ValueEquals(SelectionStrategy other)
        {
            return other != null && StringUtil.EqualsSafe(CategoryOfInterest, other.CategoryOfInterest) &&
                   StrategyType == other.StrategyType && NumberOfFields == other.NumberOfFields &&
                   Threshold == other.Threshold && Grid == other.Grid;
        }

        public void Serialize(Serializer ser)
        {
            ser.Serialize(kVersion, "Version");
            ser.Serialize(CategoryOfInterest, nameof(CategoryOfInterest));
            ser.Serialize(StrategyType, nameof(StrategyType));
            ser.Serialize(NumberOfFields, nameof(NumberOfFields));
            ser.Serialize(Threshold, nameof(Threshold));
            ser.Serialize(Grid, nameof(Grid));
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            if (version != kVersion)
                throw new DeprecatedException($"SelectionStrategy version {version} is not supported");
            CategoryOfInterest = ser.Deserialize<string>(nameof(CategoryOfInterest));
            StrategyType = ser.Deserialize<SelectionType>(nameof(StrategyType));
            NumberOfFields = ser.Deserialize<int>(nameof(NumberOfFields));
            Threshold = ser.Deserialize<int>(nameof(Threshold));
            Grid = ser.Deserialize<GridSize>(nameof(Grid));
        }
    }
}
