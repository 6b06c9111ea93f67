/*
 * Loads images and offsets into an Acapella variable container as script-side lists named by the
 * caller. Each method first runs a "void name()" script to create the list. It then runs Add
 * scripts that append values already set in the container.
 */
using System.Collections.Generic;
using Acapella;
using FenteRia;

namespace Scanner.Data
{
  static public  class BeadAnalysisHelper
  {
    public static void PushImages(
      AcapellaEngine engine,
      AcapellaContainer vars,
      List< ushort[,] > images,
      string name)
    {
      string p;

      {
        string definition = string.Format( "void {0}()", name);
        p = definition;
        Log.TraceDebug( p);
        using (var script = new AcapellaScript())
        {
          engine.ParseCommands(script, p);
          engine.RunScript(script, vars);
        }
      }

      // Each image is stored as name_imageN, for example homeImages_image0 and homeImages_image1,
      // and appended in list order. An empty list leaves only the declared list.
      for (int i = 0; i != images.Count; i ++)
      {
        string arrayName = string.Format("{0}_image{1}", name, i);
        vars.SetArray( images[i], arrayName);
        using (var script = new AcapellaScript())
        {
          p = string.Format("{0}.Add( {1});", name, arrayName);
          Log.TraceDebug( p);
          engine.ParseCommands( script, p);
          engine.RunScript( script, vars);
        }
      }
    }

    public static void PushOffset(
      AcapellaEngine engine,
      AcapellaContainer vars,
      SizeD offset,
      string name)
    {
      string def;
      using (var script = new AcapellaScript())
      {
        string p = string.Format("void {0}()", name);
        def = p;
        Log.TraceDebug( def);
        engine.ParseCommands( script, def);
        engine.RunScript( script, vars);
      }

      var values = new List<double>() { offset.Width, offset.Height};

      using (var script = new AcapellaScript())
      {
        string command = string.Format("{0}.Add( {1});", name, "p");
        Log.TraceDebug( command);
        engine.ParseCommands( script, command);
        // The single parsed Add script runs twice, with scalar p set first to Width and then to
        // Height, so the list receives Width followed by Height.
        foreach( var p in values)
        {
          vars.SetScalar( p, "p");
          engine.RunScript(script, vars);
        }
      }
    }
  }
}
