namespace ZalraRia.Beacon.Conversion
{
    /// <summary>Why an imported server's address cannot be used; None when it parsed.</summary>
    public enum ImportProblem
    {
        None = 0,
        MissingAddress,
        InvalidAddress
    }

    /// <summary>What an import does with one server: add it, or skip it and why.</summary>
    public enum ImportOutcome
    {
        Add,
        MissingAddress,
        InvalidAddress,
        MissingName,
        /// <summary>Its address or an alias is already saved, or taken by an earlier server of the same file.</summary>
        AlreadySaved,
        /// <summary>Its name is already saved, or taken by an earlier server of the same file.</summary>
        DuplicateName
    }
}
