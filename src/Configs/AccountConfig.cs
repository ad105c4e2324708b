/*
 * Configures the EF Core model for account rows: single-column and composite indexes, a
 * database-generated Serial, and JSON columns for debits and credits. Most composite indexes lead
 * with Serial, so a lookup scoped by Serial and narrowed by business, number, name, external id or
 * parent can use an index prefix.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ProjectLegolas.XAdapter.Entities;

namespace ProjectLegolas.XAdapter.Configs;
public class AccountConfig : IEntityTypeConfiguration<AccountEntity> {
    public void Configure(EntityTypeBuilder<AccountEntity> builder) {
        builder.HasIndex(x => x.BusinessId);
        builder.HasIndex(x => x.Serial);
        builder.HasIndex(x => x.IsDeleted);
        builder.HasIndex(x => x.ExternalId);
        builder.HasIndex(x => x.ParentId);
        builder.HasIndex(x => x.Name);
        builder.HasIndex(x => x.Number);

        // Each pair with and without IsDeleted lets queries that filter deleted rows and queries
        // that ignore them both match an index.
        builder.HasIndex(x => new { x.Serial, x.BusinessId });
        builder.HasIndex(x => new { x.Serial, x.BusinessId, x.IsDeleted });
        builder.HasIndex(x => new { x.Serial, x.Number });
        builder.HasIndex(x => new { x.Serial, x.Number, x.IsDeleted });

        builder.HasIndex(x => new { x.Serial, x.IsDeleted });
        builder.HasIndex(x => new { x.Serial, x.Name, x.IsDeleted });
        builder.HasIndex(x => new { x.Serial, x.ExternalId });
        builder.HasIndex(x => new { x.Serial, x.ExternalId, x.IsDeleted });
        builder.HasIndex(x => new { x.Serial, x.ParentId, x.IsDeleted });
        builder.HasIndex(x => new { x.Serial, x.ParentId, x.Name, x.IsDeleted });

        // The database numbers rows on insert; an update never writes Serial.
        builder.Property(x => x.Serial).ValueGeneratedOnAdd().Metadata.SetAfterSaveBehavior(PropertySaveBehavior.Ignore);

        // jsonb is a PostgreSQL column type, so this mapping ties the model to that provider.
        builder.Property(x => x.Debits).HasColumnType("jsonb");
        builder.Property(x => x.Credits).HasColumnType("jsonb");
    }
}
