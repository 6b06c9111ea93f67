/*
 * Base for lazy stages that wrap a sequence of rows and yield rows in turn, so stages chain into a
 * pipeline.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace PelbeTor
{
  public abstract class FieldRowSource : IEnumerable<FieldRow>, ISink
  {
    public FieldRowSource(IEnumerable<FieldRow> source)
    {
      m_source = source;
      Name = "No Name";
    } // FieldRowSource

    public virtual String Description
    {
      get { return this.GetType().Name; }
    }

    public virtual string PipelineDescription
    {
      get
      {
        List<string> desc = new List<string>();
        GetPipelineDescription(desc);
        return String.Join(" ~ ", desc.ToArray());
      }
    }
    /// <summary>
    /// Recurses into the source first when it is a stage, so descriptions run from the innermost
    /// source to this stage. A source that is not a stage is named by its type.
    /// </summary>
    private void GetPipelineDescription(List<string> desc)
    {
      if (this.m_source is FieldRowSource)
      {
        FieldRowSource source = (FieldRowSource)this.m_source;
        source.GetPipelineDescription(desc);
      }
      else
      {
        if(m_source == null)
        {
          desc.Add("[null]");
        }
        else
        {
          desc.Add(m_source.GetType().ToString());
        }
      }
      desc.Add(Description);
    }

    public string Name { get; set; }

    public abstract IEnumerator<FieldRow> GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    /// <summary>
    /// Runs the pipeline to its end and disposes each row, and with it the row's fields.
    /// </summary>
    public void Sink()
    {
      foreach (FieldRow fr in this)
      {
        fr.Dispose();
      }
    }

    protected IEnumerable<FieldRow> m_source;
  } // class FieldRowSource
}
