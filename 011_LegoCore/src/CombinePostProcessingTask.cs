/*
 * Builds the arguments for a post-processing run that combines images. The constructor first
 * writes two task files into the folder that holds the reference file, then adds their paths, the
 * reference path and the output path as quoted command-line options, and finally applies
 * saturation handling. CreateInfoTaskFile writes one line per input description, and
 * CreateMarkerTaskFile writes one marker name per line. Both helpers log any failure and rethrow
 * it, so the constructor throws and never builds arguments that point at a file that wasn't
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FenteRia;

namespace Lego.Core
{
  // Creates a task file for combining two tif files
  public class CombinePostProcessingTask : PostProcessingTaskWithScaling
  {
    public CombinePostProcessingTask(
        List<InputDescription> inputFileInfo,
        string refPath,
        string toPath,
        string[] markerNames,
        int scaleValue,
        Scanner.Data.SaturationProtectionType satProtectType,
        int numberOfCycles,
        string ppPath=null) 
      :base(ppPath, "combine", "3.1.0.1", "-combine")
    {
      // This estimate comes from looking at log files in a build a/f 3404.
      UpdateEstimatedRunTime(360 * numberOfCycles);

      // Create a task files for the application.
      string infoTaskFile = CreateInfoTaskFile(inputFileInfo, refPath);
      // Both task files are written before any argument refers to them. They land in refPath's
      // directory, so refPath must contain a directory part.
      string markerTaskFile = CreateMarkerTaskFile(markerNames, refPath);

      m_args.Add("--task-file");
      m_args.Add(QuoteEncapsulate(infoTaskFile));
      m_args.Add("--marker-task-file");
      m_args.Add(QuoteEncapsulate(markerTaskFile));      
      m_args.Add("--ref-file");
      m_args.Add(QuoteEncapsulate(refPath));
      m_args.Add("--to-file");
      m_args.Add(QuoteEncapsulate(toPath));

      HandleSaturationProtection(scaleValue, satProtectType);
    }

    private string CreateInfoTaskFile(List<InputDescription> inputDescriptions, string refPath)
    {
      FileStream file = null;

      // FileMode.Create truncates an existing combineData.ctf, so a second task built for the same
      // reference folder overwrites the first task's file.
      string filename = Path.Combine(
        Path.GetDirectoryName(refPath),
        "combineData.ctf");

      try
      {
        // runs the equivalent of os.path.mkdirs(os.path.dirname(taskFilename)) if the parent dir
        // doesn't exist
        DirectoryUtils.ValidateParentFolder(filename);

        file = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite);

        // Disposing the writer also closes the FileStream opened above.
        using (StreamWriter sr = new StreamWriter(file))
        {
          foreach (InputDescription inputDescription in inputDescriptions)
          {
            // [path] -amount:[amount] -keep [0,1,2],
            sr.WriteLine($"{QuoteEncapsulate(inputDescription.Path)} " +
              $"-amount:{inputDescription.SubtractAmount.ToString(System.Globalization.CultureInfo.InvariantCulture)} " +
              $"-keep {inputDescription.ChannelsToKeep.Select(QuoteEncapsulate).Aggregate((allChannels, thisChannel) => allChannels + " " + thisChannel)}");
          }
        }
      }
      catch (Exception e)
      {
        Log.TraceError("Problem with creating combine task file:", e, filename);

        // These are unrecoverable errors, rethrow exception.
        throw;
      }

      return filename;
    }

    private string CreateMarkerTaskFile(IEnumerable<string> markerNames, string refPath)
    {
      FileStream file = null;

      string filename = Path.Combine(
        Path.GetDirectoryName(refPath),
        "combineMarkers.txt");

      try
      {
        // runs the equivalent of os.path.mkdirs(os.path.dirname(taskFilename)) if the parent dir 
        // doesn't exist
        DirectoryUtils.ValidateParentFolder(filename);

        file = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite);

        using (var sr = new StreamWriter(file))
        {
          // Names are written in the given order, one per line; an empty sequence leaves an empty
          // file.
          foreach (string markerName in markerNames)
          {
            sr.WriteLine(markerName);
          }
        }
      }
      catch (Exception e)
      {
        Log.TraceError("Problem with creating combine task file:", e, filename);

        // These are unrecoverable errors, rethrow exception.
        throw;
      }

      return filename;
    }

    /// <summary>
    /// Plain data for one combine input, which becomes one line of combineData.ctf.
    /// </summary>
    public class InputDescription
    {
      public string Path;
      public double SubtractAmount;
      public string[] ChannelsToKeep;
    }
  }      
}
