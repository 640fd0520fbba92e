/*
 * Adds a required text column EducationMode to UserProfile when applied, and removes it again when
 * reverted.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace KPlanner.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GardenDb))]
    [Migration("20260919090000_EducationMode")]
    public class EducationMode : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder m)
        {
            // The column is non-nullable, so every existing UserProfile row gets "Lisans" as the
            // column is added.
            m.AddColumn<string>(
                name: "EducationMode",
                table: "UserProfile",
                type: "TEXT",
                nullable: false,
                defaultValue: "Lisans");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder m)
        {
            // Reverting drops the column and discards every stored EducationMode value.
            m.DropColumn(name: "EducationMode", table: "UserProfile");
        }
    }
}
