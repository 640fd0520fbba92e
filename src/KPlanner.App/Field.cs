/*
 * Describes one editable property: its label, its input kind and its optional choices.
 */
namespace KPlanner.App;
public record Field(string Property,string Label,string Kind="text",string[]? Options=null);
