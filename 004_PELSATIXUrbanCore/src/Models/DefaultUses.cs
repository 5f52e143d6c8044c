using System.Drawing;

namespace PELSATIX.Urban.Core.Models;

public static class DefaultUses
{
    /// <summary>
    /// A new use with a new id, coloured by name; unknown names are grey.
    /// </summary>
    public static Use Create(string name)
    {
        var color = name switch
        {
            "Public" => Color.FromArgb(90, 160, 220),
            "Residential" => Color.FromArgb(250, 210, 90),
            "Retail" => Color.FromArgb(230, 90, 80),
            "Office" => Color.FromArgb(170, 120, 210),
            _ => Color.FromArgb(190, 190, 190),
        };
        return new Use(Guid.NewGuid(), name, color);
    }
}
