// The sequence and enumerator contracts that Iterators.SeedEnumerable implements and the
// StringResources runtime (SlideScanner.cs) walks; they mirror IEnumerable<T>/IEnumerator<T>.

internal interface IReleasable
{
    void Release();
}

internal interface IStepEnumerator
{
    bool MoveNext();

    object GetCurrent();

    void Reset();
}

internal interface IGenericEnumerator<T> : IStepEnumerator, IReleasable
{
    new T GetCurrent();
}

internal interface IStepSequence
{
    IStepEnumerator GetStepper();
}

internal interface IGenericSequence<T> : IStepSequence
{
    IGenericEnumerator<T> GetEnumerator();
}
