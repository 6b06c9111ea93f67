using Cyvirel.ClassifierData;

namespace Mango.Data
{
    public partial class TrainingRegion
    {
        /// <summary>For the serializer and derived regions read from a file.</summary>
        protected TrainingRegion() { }
    }

    public partial class ClassificationRegion
    {
        protected ClassificationRegion() { }

        /// <summary>A manually drawn classification region of the given class.</summary>
        public ClassificationRegion(Region r, ClassInfo info) : base(r, info) { }
    }

    public partial class EditRegion
    {
        protected EditRegion() { }

        /// <summary>A drawn edit region of the given class.</summary>
        public EditRegion(Region r, ClassInfo info) : base(r, info) { }
    }
}
