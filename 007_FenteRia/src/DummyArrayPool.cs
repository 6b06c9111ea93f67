namespace FenteRia
{
    /// <summary>
    /// A placeholder array pool that just does normal memory allocation.
    /// </summary>
    public class DummyArrayPool<T> : IArrayPool<T>
    {
        /// <summary>
        /// Each call returns a fresh zeroed array, never a reused one.
        /// </summary>
        public T[] Alloc(int length)
        {
            return new T[length];
        }

        /// <summary>
        /// Buffers are not tracked, so freeing is optional and freeing twice is harmless.
        /// </summary>
        public void Free(T[] buffer)
        {
            // do nothing (memory is reclaimed by the garbage collector)
        }
    }  //end class DummyArrayPool
}
