namespace PelbeTor
{
    /// <summary>
    /// Encapsulates the 'Consume the IEnumerable till nothing is left' pattern
    /// </summary>
    public interface ISink
    {
        /// <summary>
        /// Consumes an enumerable by pulling it until it stops, useful when you
        /// care about the side effects of enough of an IEnumerable being pulled
        /// that it finishes its operation.
        /// </summary>
        void Sink();
    }
}
