/*
 * An Entity Framework Core context that maps resources, their logs, properties and versions to a
 * SQLite file at /DbStoreData/Storage.db, the same directory that holds the content files.
 * OnModelCreating sets the keys, required columns, maximum lengths and indexes for each entity.
 * Resource is keyed by FullPath, and the other entities point to it through that value. Snapshot
 * is configured and seeded with one row, but it has no DbSet here. Any error raised while the
 * model is built is written to the console with its inner exception and then rethrown.
 */
using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obroren.Storage.Database;

internal class FileStoreDbContext : DbContext
{
    public DbSet<Resource> Resources { get; set; }
    public DbSet<ResourceLog> ResourceLogs { get; set; }
    public DbSet<ResourceProperty> ResourceProperties { get; set; }
    public DbSet<ResourceVersion> ResourceVersions { get; set; }

    /// <summary>
    /// The data source is fixed in code, so every instance of this context opens the same database
    /// file.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder options)
        => options.UseSqlite("Data Source=/DbStoreData/Storage.db");

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        try
        {
            // The seed row is taken from the clock whenever the model is built, so its id and
            // CreationDate depend on when that happens; the id is the UTC time as 14 digits, from
            // year to second.
            var dt = DateTime.UtcNow;
            modelBuilder.Entity<Snapshot>().HasKey(c => c.SnapshotId);
            modelBuilder.Entity<Snapshot>().HasData(
               new Snapshot { SnapshotId = dt.ToString("yyyyMMddHHmmss"), CreationDate = dt }
               );
            // FullPath is the primary key, so no two resources can share a path; children refer to
            // their parent by storing this value in ParentPath.
            modelBuilder.Entity<Resource>().HasKey(r => r.FullPath);
            modelBuilder.Entity<Resource>().Property(c => c.FullPath).HasMaxLength(1024);
            modelBuilder.Entity<Resource>().Property(b => b.ParentPath).HasMaxLength(1024);
            modelBuilder.Entity<Resource>().Property(b => b.Id).HasMaxLength(38);
            modelBuilder.Entity<Resource>().Property(b => b.Name).HasMaxLength(255);
            modelBuilder.Entity<Resource>().Property(b => b.CheckSum).HasMaxLength(128);
            modelBuilder.Entity<Resource>().Property(b => b.ParentPath).IsRequired();
            modelBuilder.Entity<Resource>().Property(b => b.Name).IsRequired();
            modelBuilder.Entity<Resource>().Property(b => b.IsCollection).IsRequired();
            modelBuilder.Entity<Resource>().Property(b => b.CreationDate).IsRequired();
            modelBuilder.Entity<Resource>().Property(c => c.Id).IsRequired();
            modelBuilder.Entity<Resource>().Property(c => c.VersionLabel).IsRequired();
            modelBuilder.Entity<Resource>().Property(c => c.ContentLength).IsRequired();
            modelBuilder.Entity<Resource>().Property(c => c.ModificationDate).IsRequired();
            modelBuilder.Entity<Resource>().Property(c => c.Owner).IsRequired();
            modelBuilder.Entity<Resource>().Property(c => c.CheckSum).IsRequired();
            modelBuilder.Entity<Resource>().HasIndex(b => b.FullPath);
            modelBuilder.Entity<Resource>().HasIndex(b => b.ParentPath);
            modelBuilder.Entity<Resource>().HasIndex(b => b.Name);
            modelBuilder.Entity<Resource>().HasIndex(b => b.Id);
            modelBuilder.Entity<ResourceLog>().Property(c => c.FullPath).IsRequired();
            modelBuilder.Entity<ResourceLog>().Property(c => c.ActionDate).IsRequired();
            modelBuilder.Entity<ResourceLog>().Property(c => c.ActionBy).IsRequired();
            modelBuilder.Entity<ResourceLog>().Property(c => c.ActionType).IsRequired();
            modelBuilder.Entity<ResourceLog>().Property(c => c.FullPath).HasMaxLength(1024);
            modelBuilder.Entity<ResourceLog>().Property(c => c.ActionBy).HasMaxLength(255);
            modelBuilder.Entity<ResourceLog>().Property(c => c.ActionType).HasMaxLength(255);
            modelBuilder.Entity<ResourceLog>().HasIndex(b => b.FullPath);
            // The database assigns Id on insert, so new log rows are added with Id left at 0.
            modelBuilder.Entity<ResourceLog>(b =>
            {
                b.HasKey(e => e.Id);
                b.Property(e => e.Id).ValueGeneratedOnAdd();
            });

            modelBuilder.Entity<ResourceProperty>().Property(c => c.FullPath).IsRequired();
            modelBuilder.Entity<ResourceProperty>().Property(c => c.Name).IsRequired();
            modelBuilder.Entity<ResourceProperty>().Property(c => c.Value).IsRequired();
            modelBuilder.Entity<ResourceProperty>().Property(c => c.FullPath).HasMaxLength(1024);
            modelBuilder.Entity<ResourceProperty>().Property(c => c.Name).HasMaxLength(255);
            // With FullPath and Name as the key, a resource has at most one value per property
            // name; setting the same name again must update that row rather than add a second one.
            modelBuilder.Entity<ResourceProperty>().HasKey(c => new { c.FullPath, c.Name });
            modelBuilder.Entity<ResourceProperty>().HasIndex(b => b.FullPath);

            modelBuilder.Entity<ResourceVersion>().Property(c => c.FullPath).IsRequired();
            modelBuilder.Entity<ResourceVersion>().Property(c => c.VersionLabel).IsRequired();
            // With path plus label as the key, a label is unique within one resource but may
            // repeat across different resources.
            modelBuilder.Entity<ResourceVersion>().HasKey(b => new { b.FullPath, b.VersionLabel });
            modelBuilder.Entity<ResourceVersion>().Property(c => c.SuccessorVersionLabel).IsRequired();
            modelBuilder.Entity<ResourceVersion>().Property(c => c.ContentLength).IsRequired();
            modelBuilder.Entity<ResourceVersion>().Property(c => c.CreationDate).IsRequired();
            modelBuilder.Entity<ResourceVersion>().Property(c => c.Owner).IsRequired();
            // Comment is the only optional ResourceVersion column, though the entity itself
            // defaults it to an empty string.
            modelBuilder.Entity<ResourceVersion>().Property(c => c.Comment).IsRequired(false);
            modelBuilder.Entity<ResourceVersion>().Property(c => c.CheckSum).IsRequired();
            modelBuilder.Entity<ResourceVersion>().Property(c => c.FullPath).HasMaxLength(1024);
            modelBuilder.Entity<ResourceVersion>().Property(c => c.VersionLabel).HasMaxLength(255);
            modelBuilder.Entity<ResourceVersion>().Property(c => c.SuccessorVersionLabel).HasMaxLength(255);
            modelBuilder.Entity<ResourceVersion>().Property(c => c.Owner).HasMaxLength(255);
            modelBuilder.Entity<ResourceVersion>().Property(c => c.CheckSum).HasMaxLength(128);
            modelBuilder.Entity<ResourceVersion>().HasIndex(b => b.FullPath);
        }
        catch (Exception exc)
        {
            Console.WriteLine(exc.ToString());
            if (exc.InnerException != null)
            {
                Console.WriteLine("\nInner Exception:" + exc.InnerException.ToString());
            }
            // The bare throw keeps the original exception and stack trace, so building the context
            // still fails after the console output.
            throw;
        }
    }
}
/// <summary>
/// A creation time and a string id; the context above makes SnapshotId the key and seeds one row.
/// </summary>
public class Snapshot
{
    public DateTime CreationDate { get; set; }
    public string SnapshotId { get; set; } = string.Empty;
}
