using System;

/// <summary>
/// Migrations view model.
/// </summary>
public class MigrationsViewModel
{
    public string MigrationName { get; set; }
    /// <summary>
    /// Schema version number of the applied update, paired with MigrationName.
    /// </summary>
    public int Version { get; set; }
}
