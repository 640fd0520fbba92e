/*
 * Adds a required integer GardenSize column to UserProfile on upgrade and drops it on downgrade,
 * registered against GardenDb under its migration identifier.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace KPlanner.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GardenDb))]
    [Migration("20260915100000_GardenExpansion")]
    public class GardenExpansion : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable with a default of 8, so each existing profile row
            // receives 8 and the add does not fail on a populated table.
            migrationBuilder.AddColumn<int>(
                name: "GardenSize",
                table: "UserProfile",
                type: "INTEGER",
                nullable: false,
                defaultValue: 8);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverting removes the column along with every stored GardenSize value.
            migrationBuilder.DropColumn(
                name: "GardenSize",
                table: "UserProfile");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
        }
    }
}
