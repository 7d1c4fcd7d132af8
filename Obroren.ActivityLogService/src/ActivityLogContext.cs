/*
 * Configures an Entity Framework Core context that stores ResourceLog rows in a SQLite file under
 * the given log location. It creates any missing folders when the context is configured.
 * ActivityLogger creates a new instance for each operation, so the directory checks run each time
 * a context is configured.
 */
using Microsoft.EntityFrameworkCore;

namespace Obroren.ActivityLogService;

internal class ActivityLogContext : DbContext
{
	/// <summary>
	/// Root folder supplied by the caller; the database file sits in its ActivityLog subfolder.
	/// </summary>
	private readonly string _logLocation;
	public ActivityLogContext(string logLocation)
	{
		_logLocation = logLocation;
	}
	public DbSet<ResourceLog> ResourceLogs { get; set; }
	protected override void OnConfiguring(DbContextOptionsBuilder options)
	{
		if (!Directory.Exists(_logLocation))
		{
			Directory.CreateDirectory(_logLocation);
		}

		// For example, with logLocation "logs" the database file becomes
		// logs/ActivityLog/activity-log.db.
		var activityFolder = Path.Combine(_logLocation, "ActivityLog");

		if (!Directory.Exists(activityFolder))
		{
			Directory.CreateDirectory(activityFolder);
		}

		var dbPath = Path.Combine(activityFolder, $"{"activity-log"}.db");

		// Quoting the path keeps a Data Source value that contains spaces or semicolons intact
		// within the connection string.
		options.UseSqlite($"Data Source=\"{dbPath}\"");
	}

	protected override void OnModelCreating(ModelBuilder modelBuilder)
	{
		try
		{
			modelBuilder.Entity<ResourceLog>().Property(c => c.GuId).IsRequired();
			modelBuilder.Entity<ResourceLog>().Property(c => c.ResourcePath).IsRequired();
			modelBuilder.Entity<ResourceLog>().Property(c => c.ActionDate).IsRequired();
			modelBuilder.Entity<ResourceLog>().Property(c => c.ActionBy).IsRequired();
			modelBuilder.Entity<ResourceLog>().Property(c => c.ActionType).IsRequired();
			modelBuilder.Entity<ResourceLog>().Property(c => c.GuId).HasMaxLength(40);
			modelBuilder.Entity<ResourceLog>().Property(c => c.ResourcePath).HasMaxLength(1024);
			modelBuilder.Entity<ResourceLog>().Property(c => c.ActionBy).HasMaxLength(255);
			modelBuilder.Entity<ResourceLog>().Property(c => c.ActionType).HasMaxLength(255);
			// These two indexes support the lookups by resource path and by GuId that
			// ActivityLogger performs.
			modelBuilder.Entity<ResourceLog>().HasIndex(b => b.ResourcePath);
			modelBuilder.Entity<ResourceLog>().HasIndex(b => b.GuId);
			modelBuilder.Entity<ResourceLog>(b => {
				// Set primary key
				b.HasKey(e => e.AuditEntryId);
				// Set auto primary key increment
				b.Property(e => e.AuditEntryId).ValueGeneratedOnAdd();
			});
		} catch(Exception e)
		{
			// Model-building errors are printed along with any inner exception and then rethrown,
			// so building the context still fails.
			Console.WriteLine(e.ToString());
			if(e.InnerException != null)
			{
				Console.WriteLine("\nInner Exception:" + e.InnerException.ToString());
			}
			throw;
		}
	}
}
