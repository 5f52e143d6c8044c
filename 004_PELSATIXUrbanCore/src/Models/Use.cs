using System.Drawing;

namespace PELSATIX.Urban.Core.Models;

/// <summary>
/// A land use. Elements share one instance and compare by reference.
/// </summary>
public class Use(Guid id, string name, Color color)
{
    public Guid Id { get; } = id;
    public string Name { get; set; } = name;
    public Color Color { get; set; } = color;
}
