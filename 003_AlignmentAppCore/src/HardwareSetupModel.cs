/*
 * Reads and edits which objectives and epi-filter pairs sit in each turret position of the
 * connected scanner. The stores come from the scanner's scope in Setup, so Setup must run before
 * anything else that touches them. CurrentMode picks the store that the listing, assigning and
 * stepping methods act on. Null turret slots are shown as EMPTY_ENTRY, and choosing EMPTY_ENTRY
 * clears a slot. Assignments are saved straight away. The factory kit loaders add kit items to the
 * stores, skipping any item the store already holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FenteRia;
using Lego.Data;
using Mango.Data;
using Mango.Serialization;
using Dralaren.Acquisition;
using Scanner.Data;

namespace AlignmentApp.Core
{
  public class HardwareSetupModel : BaseAlignmentAppModel
  {
    public HardwareSetupModel(Lego.Acquisition.ILegoServiceScanner scanner) : base(scanner) { }

    public enum StoreType
    {
      Objective,
      EpiFilter,
    }

    /// <summary>
    /// Starts as Objective, the first enum member, until a caller sets CurrentMode.
    /// </summary>
    private StoreType currentMode;

    private ObjectiveStore objectiveStore;
    private FilterPairStore epiFilterStore;

    /// <summary>
    /// Shown for null turret slots when listing, and read back when assigning, where it means
    /// "clear this slot".
    /// </summary>
    public static string EMPTY_ENTRY = "Empty";

    public StoreType CurrentMode
    {
      get { return currentMode; } set { currentMode = value; }
    }
    private ObjectiveStore Objectives
    {
      get { return objectiveStore; }
      set { objectiveStore = value; }
    }
    private FilterPairStore EpiFilters
    {
      get { return epiFilterStore; }
      set { epiFilterStore = value; }
    }

    public void Setup()
    {
      // Position 0 is made accessible on both turrets before the stores are read.
      Scanner.MakeEpiFilterAccessible(0);
      Scanner.MakeObjectiveAccessible(0);

      // ScopeInfo must be a Scope here, because otherwise "as" yields null and the member access
      // throws.
      Objectives = (Scanner.ScopeInfo as Scope).ObjectiveStore;
      EpiFilters = (Scanner.ScopeInfo as Scope).FilterStore;
    }

    public bool CheckRequiredObjFilterMissing()
    {
      // Each flag is true when its named item is absent from the mounted items, so the method
      // returns true if either one is missing.
      bool hasObj = !Objectives.Mounted.Any(z => z.Name == "Apo 60x Oil");
      bool hasFilter = !EpiFilters.Mounted.Any(z => z.DisplayName == "TRITC-Cy3-A");
      return hasFilter || hasObj;
    }

    public List<string> GetMountedStoreItems()
    {
      if (CurrentMode == StoreType.Objective)
      {
        var items = Objectives.MountedByPosition;
        // One entry per turret position, with nulls turned into EMPTY_ENTRY, so list indices match
        // position indices.
        return items.Select(z => z == null ? EMPTY_ENTRY : z.DisplayName).ToList();
      }

      var epiItems = EpiFilters.MountedByPosition;
      return epiItems.Select(z => z == null ? EMPTY_ENTRY : z.DisplayName).ToList();
    }

    public List<string> GetUnmountedStoreItems()
    {
      if (CurrentMode == StoreType.Objective)
      {
        var items = Objectives.Unmounted;
        return items.Select(z => z.DisplayName).ToList();
      }

      var epiItems = EpiFilters.Unmounted;
      return epiItems.Select(z => z.DisplayName).ToList();
    }

    public string GetMountedItemByIndex(int index)
    {
      if (CurrentMode == StoreType.Objective)
      {
        // The index must lie within MountedByPosition, or the array access throws.
        return Objectives.MountedByPosition[index] == null ? EMPTY_ENTRY : Objectives.MountedByPosition[index].DisplayName;
      }

      return EpiFilters.MountedByPosition[index] == null ? EMPTY_ENTRY : EpiFilters.MountedByPosition[index].DisplayName;
    }

    public string GetFilterInfo(int index)
    {
      var filter = EpiFilters.MountedByPosition[index];

      if (filter != null)
      {
        // A manufacturer of "<None>" is shown as "Generic".
        var manufacturer = string.Compare(filter.EmissionFilter.FixedFilter.Manufacturer, "<None>") == 0 ? "Generic" : filter.EmissionFilter.FixedFilter.Manufacturer;
        var infoBuilder = new StringBuilder();

        infoBuilder.AppendFormat("Name: {0}\nManufacturer: {1}\nEm Part#: {2}\nExc Part#: {3}\nType:{4}", filter.DisplayName, manufacturer, filter.EmissionFilter.FixedFilter.PartNumber, filter.ExcitationFilter.FixedFilter.PartNumber, filter.BandTypeText());
        infoBuilder.AppendLine();
        infoBuilder.AppendLine("Excitation Band Ranges");

        // BandNames is read with the same index as TransmissionBands. A null or "Non" name prints
        // only the range, for example "350-400 ".
        for (int i = 0; i < filter.ExcitationFilter.FixedFilter.TransmissionBands.Length; i++)
        {
          var serializeableRange = filter.ExcitationFilter.FixedFilter.TransmissionBands[i];
          bool hasBandName = filter.ExcitationFilter.BandNames[i] != null && !filter.ExcitationFilter.BandNames[i].Equals("Non");

          if (hasBandName)
            infoBuilder.AppendFormat("{0}-{1}({2}) ", serializeableRange.Min, serializeableRange.Max, filter.ExcitationFilter.BandNames[i]);
          else
            infoBuilder.AppendFormat("{0}-{1} ", serializeableRange.Min, serializeableRange.Max);
        }

        infoBuilder.AppendLine();
        infoBuilder.AppendLine("Emission Band Ranges");

        // Emission bands are printed as ranges only, without band names.
        foreach (var band in filter.EmissionFilter.FixedFilter.TransmissionBands)
        {
          infoBuilder.AppendFormat("{0}-{1} ", band.Min, band.Max);
        }

        return infoBuilder.ToString();
      }

      return "There is no filter mounted at this location.";
    }

    internal static string BaseKitPath
    {
      get
      {
        // With fake hardware, kits come from a TestData folder one level above the application.
        // Otherwise they come from the common application data folder.
        return global::Scanner.Data.ConfigHelperBase.UseFakeHardware ?
          Path.GetFullPath(Path.Combine(AssemblyUtil.ApplicationLocation(), @"..\TestData\SerializableData")) :
          Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"CSOFT\KitLoader");
      }
    }

    public void LoadFactoryObjectiveKits()
    {
      var factoryPath = Path.Combine(BaseKitPath, @"Hardware\Objective");

      if (!Directory.Exists(factoryPath))
        return;

      // A missing folder, or one with no matching files, returns without changing the store.
      var objFiles = Directory.GetFiles(factoryPath, "*.Objective.kit");

      if (objFiles.Length < 1)
        return;

      foreach (var file in objFiles)
      {
        Log.TraceInformation("Loading Objective Kit File: " + file + " to Objective Store.");
        var kit = Serializer.DeserializeFromFile<List<Objective>>(file, "Objective kit");

        // Null entries in a kit are skipped. An objective whose DisplayName is already in the
        // store is not added, so the first file loaded keeps that name. The store is not saved
        // here.
        foreach (var objective in kit.Where(z => z != null))
        {
          if (!Objectives.AllItems.Any(z => z.DisplayName == objective.DisplayName))
          {
            Objectives.AddItem(objective);
            Log.TraceInformation("Kit Objective " + objective.DisplayName + " added to store.");
          }
        }
      }
    }

    public void LoadFactoryFilterKits()
    {
      var factoryPath = Path.Combine(BaseKitPath, @"Hardware\Filters");

      if (!Directory.Exists(factoryPath))
        return;

      // Unlike the objective loader, this pattern takes every .kit file in the Filters folder.
      var filterFiles = Directory.GetFiles(factoryPath, "*.kit");

      if (filterFiles.Length < 1)
        return;

      foreach (var file in filterFiles)
      {
        Log.TraceInformation("Loading Filter Kit File: " + file + " to Filter Store.");
        var kit = Serializer.DeserializeFromFile<FilterPairKit>(file, "filter Kit");

        foreach (var filter in kit.Filters)
        {
          // Duplicates are found by IDString rather than by display name. The store is not saved
          // here.
          if (!EpiFilters.AllItems.Any(z => z.IDString == filter.IDString))
          {
            EpiFilters.AddItem(filter);
            Log.TraceInformation("Kit Filter " + filter.DisplayName + " added to store.");
          }
        }
      }
    }

    public bool CheckCanOpen()
    {
      if (Scanner != null && Scanner.IsConnected)
      {
        // Requires a connected scanner whose scope has both stores.
        return (Scanner.ScopeInfo as Scope).ObjectiveStore != null && (Scanner.ScopeInfo as Scope).FilterStore != null;
      }

      return false;
    }

    public void AssignItemToTurret(int index, string itemName)
    {
      if (CurrentMode == StoreType.Objective)
      {
        var objective = Objectives.MountedByPosition[index];

        // Returns early, without saving, when the slot already holds the requested item.
        if ((objective == null && itemName.Equals(EMPTY_ENTRY))
          || (objective != null && objective.DisplayName.Equals(itemName)))
          return;

        // The new item is found by display name among the unmounted items. First throws if no
        // match exists, so itemName should come from GetAssignableItems.
        Objectives.MountedByPosition[index] = itemName.Equals(EMPTY_ENTRY) ? null : Objectives.Unmounted.First(z => z.DisplayName.Equals(itemName));
        Objectives.Save();

        return;
      }

      var filter = EpiFilters.MountedByPosition[index];

      // Only a matching mounted filter returns early. An empty slot given EMPTY_ENTRY still writes
      // null and saves.
      if (filter != null && filter.DisplayName.Equals(itemName))
        return;

      EpiFilters.MountedByPosition[index] = itemName.Equals(EMPTY_ENTRY) ? null : EpiFilters.Unmounted.First(z => z.DisplayName.Equals(itemName));
      EpiFilters.Save();
    }

    public int MakeTurretItemAvailable(int index, int stepSize)
    {
      if (CurrentMode == StoreType.Objective)
      {
        int arrayLength = Objectives.MountedByPosition.Length;
        // Steps around the turret with wraparound. For example, index 0, stepSize -1 and length 6
        // give (0 - 1 + 6) % 6 = 5. This holds while stepSize is not below -length.
        int objectiveIndex = (index + stepSize + arrayLength) % arrayLength;

        Scanner.MakeObjectiveAccessible(objectiveIndex);

        return objectiveIndex;
      }
      else
      {
        int arrayLength = EpiFilters.MountedByPosition.Length;
        int emIndex = (index + stepSize + arrayLength) % arrayLength;

        Scanner.MakeEpiFilterAccessible(emIndex);

        return emIndex;
      }
    }

    public IEnumerable<string> GetAssignableItems(int index)
    {
      // Because of the two Prepend calls, the currently mounted name (if any) comes first, then
      // EMPTY_ENTRY, then the unmounted items.
      var result = GetUnmountedStoreItems().Prepend(EMPTY_ENTRY);

      if (CurrentMode == StoreType.Objective)
      {
        if (Objectives.MountedByPosition[index] != null)
          result = result.Prepend(Objectives.MountedByPosition[index].DisplayName);
      }
      else
      {
        if (EpiFilters.MountedByPosition[index] != null)
          result = result.Prepend(EpiFilters.MountedByPosition[index].DisplayName);
      }

      return result;
    }
  }
}
