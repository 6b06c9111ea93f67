/*
 * Base for pipeline stages that wrap an upstream sequence of columns; subclasses supply the
 * enumeration. Sink drives a whole pipeline from its last stage, and PipelineDescription walks
 * back through every stage that is itself a FieldColumnSource to build a readable chain.
 */
using System.Collections;
using System.Collections.Generic;


namespace PelbeTor
{
    ///<summary>An enumerable that can be sipped to.</summary>
    public abstract class FieldColumnSource: IEnumerable<FieldColumn>, ISink
    {
        protected IEnumerable<FieldColumn> m_source;

        public FieldColumnSource(IEnumerable<FieldColumn> source)
        {
            m_source = source;
            Name = "EmptyPipelineReduction";
        }

        /// <summary>
        /// Defaults to the runtime type name, so a subclass shows up under its own class name
        /// unless it overrides this.
        /// </summary>
        public virtual string Description { get { return GetType().Name; } }

        public string PipelineDescription
        {
            get
            {
                var eachDescription = new List<string>();
                // Because the recursion appends upstream stages before its own entry, the result
                // reads from source to end, for example "opaque > FieldColumnLogger" when the
                // first stage was built with a null source.
                AppendPipelineDescription(eachDescription);
                return string.Join(" > ", eachDescription.ToArray());
            }
        }

        public string Name { get; set; }

        public abstract IEnumerator<FieldColumn> GetEnumerator();

        /// <summary>
        /// Pulling every column through the pipeline and disposing each one as soon as it arrives
        /// releases the fields' resources without holding more than one column at a time here.
        /// </summary>
        public void Sink()
        {
            foreach (var variable in this)
                variable.Dispose();
        }

        private void AppendPipelineDescription(List<string> eachDescription)
        {
            if (m_source is FieldColumnSource)
                ((FieldColumnSource)m_source).AppendPipelineDescription(eachDescription);
            else
            {
                // A non-stage source ends the recursion; it is named by its full type name, or
                // "opaque" if absent.
                if (m_source == null)
                    eachDescription.Add("opaque");
                else
                    eachDescription.Add(m_source.GetType().ToString());
            }
            eachDescription.Add(Description);
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
