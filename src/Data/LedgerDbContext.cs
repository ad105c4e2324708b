using Microsoft.EntityFrameworkCore;
using ProjectLegolas.XAdapter.Entities;

namespace ProjectLegolas.XAdapter.Data;

/// <summary>
/// Applies every entity configuration of this assembly (Configs/). The jsonb columns need a
/// PostgreSQL provider, chosen by whoever builds the options.
/// </summary>
public class LedgerDbContext(DbContextOptions<LedgerDbContext> options) : DbContext(options) {
    public DbSet<AccountEntity> Accounts => Set<AccountEntity>();
    public DbSet<JournalEntryEntity> JournalEntries => Set<JournalEntryEntity>();

    protected override void OnModelCreating(ModelBuilder modelBuilder) =>
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(LedgerDbContext).Assembly);
}
