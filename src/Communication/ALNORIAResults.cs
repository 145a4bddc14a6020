namespace ALNORIA.Communication
{
    /// <summary>
    /// Result of an EnumerationRequest; values of 4 and above are read as Unknown.
    /// </summary>
    public enum ALNORIAEnumerationResult : byte
    {
        Success = 0,
        EndOfBus = 1,
        Unknown = 4
    }

    /// <summary>
    /// Result of an operation as the devices report it; values of 10 and above are read as Unknown.
    /// </summary>
    public enum ALNORIAOperationResult : byte
    {
        Success = 0,
        Busy = 1,
        Failed = 2,
        Unknown = 10
    }
}
