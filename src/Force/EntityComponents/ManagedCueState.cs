namespace Force.EntityComponents
{
    /// <summary>
    /// States a managed sound cue passes through.
    /// </summary>
    enum ManagedCueState
    {
        Idle,
        Waiting,
        Active,
        Finished
    }
}
