namespace OBRELIA.Obdario.DiagnosticTool.Annotations
{
    /// <summary>How an entity marked <see cref="UsedImplicitlyAttribute"/> is used.</summary>
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// The only value defined, so every usage resolves to this kind.
        /// </summary>
        Default
    }

    /// <summary>What of an entity marked <see cref="UsedImplicitlyAttribute"/> is used.</summary>
    public enum ImplicitUseTargetFlags
    {
        Default
    }
}
