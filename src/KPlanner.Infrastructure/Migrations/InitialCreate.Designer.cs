using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace KPlanner.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(GardenDb))]
    [Migration("20260914055602_InitialCreate")]
    public partial class InitialCreate : Migration
    {
    }
}
