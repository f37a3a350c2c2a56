/*
 * Maps PROJECTS rows, each giving a project's text identifier, its display name and a schema name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

[Table("PROJECTS")]
public record EntityProject
{
    [Key]
    [Column("ID")]
    public string? Identifier { get; init; }

    [Column("NAME")]
    public string? Name { get; init; }
    
    [Column("SCHEMA_NAME")]
    public string? SchemaName { get; init; }
}
