using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace KPlanner.Infrastructure.Migrations;

/// <inheritdoc />
// Carries no [DbContext]/[Migration] attribute, so Migrate never runs it: GardenService's
// EnsureResourceColumnsAsync adds these columns on every start, and a discovered migration would
// fail with "duplicate column name" on every database that already holds them.
public class ResourceReadingState : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder m)
    {
        // Non-null columns need defaults so existing resources stay valid: empty tags, not
        // favourite, position zero. LastReadAt stays nullable, so null marks a resource never
        // read.
        m.AddColumn<string>("Tags", "AcademicResource", "TEXT", nullable: false, defaultValue: "");
        m.AddColumn<bool>("Favorite", "AcademicResource", "INTEGER", nullable: false, defaultValue: false);
        m.AddColumn<int>("LastReadPosition", "AcademicResource", "INTEGER", nullable: false, defaultValue: 0);
        m.AddColumn<DateTime>("LastReadAt", "AcademicResource", "TEXT", nullable: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder m)
    {
        // Each drop loses that column's stored reading state, and Up cannot restore it.
        m.DropColumn("Tags", "AcademicResource");
        m.DropColumn("Favorite", "AcademicResource");
        m.DropColumn("LastReadPosition", "AcademicResource");
        m.DropColumn("LastReadAt", "AcademicResource");
    }
}
