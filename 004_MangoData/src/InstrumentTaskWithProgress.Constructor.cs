namespace Mango.Data
{
    public abstract partial class InstrumentTaskWithProgress
    {
        protected InstrumentTaskWithProgress(InstrumentTaskType type, string name, string description)
            : base(type, name, description)
        {
        }
    }
}
