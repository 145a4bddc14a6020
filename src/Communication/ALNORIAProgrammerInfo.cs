/*
 * Abstract, read-only description that concrete programmer types fill with serial, location and
 * use flag.
 */
namespace ALNORIA.Communication
{
    public abstract class ALNORIAProgrammerInfo
    {
        public abstract string SerialNumber { get; }
        public abstract uint LocationId { get; }
        public abstract bool InUse { get; }
    }
}
